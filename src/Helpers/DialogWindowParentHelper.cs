/*
 * Exposes the current process's main window handle through IWin32Window, so dialogs can take that
 * window as their owner. The handle is captured once, at construction.
 */
using System;
using System.Diagnostics;
using System.Windows.Interop;

namespace Calrerel.Stratus.Works.Revit.Helpers
{
    public class DialogWindowParentHelper : IWin32Window
    {
        IntPtr _hwnd;

        public DialogWindowParentHelper()
        {
            Process process = Process.GetCurrentProcess();

            _hwnd = process.MainWindowHandle;
        }
        public IntPtr Handle
        {
            get { return _hwnd; }
        }
    }
}
