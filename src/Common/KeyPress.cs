using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Calrerel.Stratus.Works.Revit.Common
{
    /// <summary>
    /// Sends keystrokes to Revit's main window, for steps the API cannot do itself (leaving an
    /// editor with Esc).
    /// </summary>
    public static class KeyPress
    {
        private const uint WM_KEYDOWN = 0x0100;
        private const uint WM_KEYUP = 0x0101;
        private const uint WM_CHAR = 0x0102;

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Posts each character of <paramref name="keys"/> to Revit's main window in turn, as a key
        /// down, the character and a key up. Control characters such as Esc ("\u001B") use their
        /// code as the virtual key.
        /// </summary>
        public static void Keys(string keys)
        {
            if (string.IsNullOrEmpty(keys)) return;

            // The add-in runs inside Revit's process, so its main window is Revit's.
            IntPtr revitWindow = Process.GetCurrentProcess().MainWindowHandle;
            if (revitWindow == IntPtr.Zero) return;

            foreach (char key in keys)
            {
                // Letters map to their upper-case virtual key; other characters are sent as is.
                IntPtr virtualKey = new IntPtr(char.ToUpperInvariant(key));
                PostMessage(revitWindow, WM_KEYDOWN, virtualKey, IntPtr.Zero);
                PostMessage(revitWindow, WM_CHAR, new IntPtr(key), IntPtr.Zero);
                PostMessage(revitWindow, WM_KEYUP, virtualKey, IntPtr.Zero);
            }
        }
    }
}
