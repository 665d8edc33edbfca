/*
 * Wraps a native window handle and uses the current process's main window as the owner of WPF
 * dialogs, so a dialog is tied to that window instead of standing alone.
 */
using System.Diagnostics;
using Autodesk.Revit.UI;
using System.Windows.Interop;

namespace Calrerel.Stratus.Works.Revit.Helpers
{
    class WindowOwnerHelper
    {
        nint _Hwnd;

        public WindowOwnerHelper(nint hwnd)
        {
            _Hwnd = hwnd;
        }

        public nint Handle
        {
            get { return _Hwnd; }
        }

        // Return WindowOwnerHelper encapsulating Revit application main window

        public static WindowOwnerHelper ApplicationWindow
        {
            get
            {
                // A new wrapper is built on each access, reading the process's main window handle
                // at that moment.
                return new WindowOwnerHelper(
                  Process.GetCurrentProcess().MainWindowHandle);
            }
        }

        public static void SetOwnerToApplicationWindow(System.Windows.Window window)
        {
            WindowInteropHelper wih = new WindowInteropHelper(window);

            wih.Owner = WindowOwnerHelper.ApplicationWindow.Handle;
        }
    }
}
