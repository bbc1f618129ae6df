// Common: a small working replacement for the maker's shared library, written from the program's calls.
using System.Windows.Input;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// Text box into which only the digits '0' to '9' can be typed or pasted. Text set from code is not filtered.
    /// </summary>
    public class NumericTextBox : InputLimitationTextBox
    {
        /// <summary>
        /// Tells whether a character may be typed or pasted.
        /// </summary>
        /// <param name="c">The character.</param>
        /// <returns>true for the digits '0' to '9'.</returns>
        protected override bool IsAllowedCharacter(char c)
        {
            return '0' <= c && c <= '9';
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
    }
}
