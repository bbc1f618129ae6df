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
        /// Rejects typed text with a character that is not allowed.
        /// </summary>
        /// <param name="e">Event data.</param>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (!this.IsAllowed(e.Text))
            {
                e.Handled = true;
            }

            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Tells whether a character may be typed or pasted.
        /// </summary>
        /// <param name="c">The character.</param>
        /// <returns>true for printable ASCII, ' ' to '~'.</returns>
        protected virtual bool IsAllowedCharacter(char c)
        {
            return ' ' <= c && c <= '~';
        }

        /// <summary>
        /// Tells whether every character of the text may be typed or pasted.
        /// </summary>
        /// <param name="text">Text to check.</param>
        /// <returns>true when the text is not null and all its characters are allowed.</returns>
        private bool IsAllowed(string text)
        {
            if (text == null)
            {
                return false;
            }

            foreach (char c in text)
            {
                if (!this.IsAllowedCharacter(c))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Cancels a paste with a character that is not allowed.
        /// </summary>
        /// <param name="sender">The text box.</param>
        /// <param name="e">Event data.</param>
        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (!this.IsAllowed(e.SourceDataObject.GetData(DataFormats.UnicodeText) as string))
            {
                e.CancelCommand();
            }
        }
    }
}
