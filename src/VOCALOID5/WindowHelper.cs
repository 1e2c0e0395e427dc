/*
 * Moves a WPF window to the bottom or top of the z-order with the Win32 SetWindowPos call, keeping
 * its position and size because SWP_NOMOVE and SWP_NOSIZE make the zero coordinates ignored. The
 * window must already have a native handle, that is, have been shown, for the call to reach it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace Ralleria.VOCALOID.VOCALOID5
{
    class WindowHelper
    {
        private static readonly IntPtr HWND_TOP = new IntPtr(0);
        private static readonly IntPtr HWND_BOTTOM = new IntPtr(1);
        const UInt32 SWP_NOSIZE = 0x0001;
        const UInt32 SWP_NOMOVE = 0x0002;

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        public static void SendWpfWindowBack(System.Windows.Window window)
        {
            SetWindowPos(new WindowInteropHelper(window).Handle, HWND_BOTTOM, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE);
        }

        public static void SendWpfWindowTop(System.Windows.Window window)
        {
            SetWindowPos(new WindowInteropHelper(window).Handle, HWND_TOP, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE);
        }
    }
}
