// Stand-in for Seagull.Security.Interop.WindowsHandle (wraps a Win32 window handle as an IWin32Window).
using System;
using System.Windows.Forms;

namespace Seagull.Security.Interop
{
    public class WindowsHandle : IWin32Window
    {
        public WindowsHandle(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; private set; }

        /// <summary>True when the window stands for an open window of this process.</summary>
        public static bool IsValidWindow(IWin32Window window)
        {
            return window != null && window.Handle != IntPtr.Zero && Control.FromHandle(window.Handle) != null;
        }
    }
}
