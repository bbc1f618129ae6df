// Common: a small working replacement for the maker's shared library, written from the program's calls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// Text box into which only printable ASCII characters (' ' to '~') can be typed or pasted. The IME is off.
    /// </summary>
    public class InputLimitationTextBox : TextBox
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InputLimitationTextBox"/> class.
        /// </summary>
        public InputLimitationTextBox()
        {
            InputMethod.SetIsInputMethodEnabled(this, false);
            DataObject.AddPastingHandler(this, this.OnPasting);
        }

        /// <summary>
        /// Rejects typed text that is not printable ASCII.
        /// </summary>
        /// <param name="e">Event data.</param>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (!InputLimitationTextBox.IsPrintableAscii(e.Text))
            {
                e.Handled = true;
            }

            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Tells whether every character of the text is printable ASCII.
        /// </summary>
        /// <param name="text">Text to check.</param>
        /// <returns>true when the text is not null and all its characters are ' ' to '~'.</returns>
        private static bool IsPrintableAscii(string text)
        {
            if (text == null)
            {
                return false;
            }

            foreach (char c in text)
            {
                if (c < ' ' || c > '~')
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Cancels a paste whose text is not printable ASCII.
        /// </summary>
        /// <param name="sender">The text box.</param>
        /// <param name="e">Event data.</param>
        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (!InputLimitationTextBox.IsPrintableAscii(e.SourceDataObject.GetData(DataFormats.UnicodeText) as string))
            {
                e.CancelCommand();
            }
        }
    }
}
