// Common: a small working replacement for the maker's shared library, written from the program's calls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// Text box into which only the digits '0' to '9' can be typed or pasted. Text set from code is not filtered.
    /// </summary>
    public class NumericTextBox : TextBox
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NumericTextBox"/> class.
        /// </summary>
        public NumericTextBox()
        {
            InputMethod.SetIsInputMethodEnabled(this, false);
            DataObject.AddPastingHandler(this, this.OnPasting);
        }

        /// <summary>
        /// Rejects typed text that is not digits.
        /// </summary>
        /// <param name="e">Event data.</param>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (!NumericTextBox.IsDigits(e.Text))
            {
                e.Handled = true;
            }

            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Rejects the space key, which a text box inserts without a text input event.
        /// </summary>
        /// <param name="e">Event data.</param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Tells whether every character of the text is a digit '0' to '9'.
        /// </summary>
        /// <param name="text">Text to check.</param>
        /// <returns>true when the text is not null and all its characters are digits.</returns>
        private static bool IsDigits(string text)
        {
            if (text == null)
            {
                return false;
            }

            foreach (char c in text)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Cancels a paste whose text is not digits.
        /// </summary>
        /// <param name="sender">The text box.</param>
        /// <param name="e">Event data.</param>
        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (!NumericTextBox.IsDigits(e.SourceDataObject.GetData(DataFormats.UnicodeText) as string))
            {
                e.CancelCommand();
            }
        }
    }
}
