// Common: a small working replacement for the maker's shared library, written from the program's calls.
using System.Windows;
using System.Windows.Media;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// Sets up text rendering of windows.
    /// </summary>
    public static class TextFormattingModeSetup
    {
        /// <summary>
        /// Sets <see cref="TextOptions.TextFormattingModeProperty"/> of the window to <see cref="TextFormattingMode.Display"/>.
        /// </summary>
        /// <param name="window">The window.</param>
        public static void SetTextFormattingMode(Window window)
        {
            TextOptions.SetTextFormattingMode(window, TextFormattingMode.Display);
        }
    }
}
