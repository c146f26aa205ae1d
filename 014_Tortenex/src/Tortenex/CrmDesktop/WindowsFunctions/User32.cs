using System;
using System.Runtime.InteropServices;

namespace Tortenex.CrmDesktop.WindowsFunctions
{
    /// <summary>
    /// user32.dll calls the client makes directly.
    /// </summary>
    public static class User32
    {
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumDisplayMonitors(IntPtr hdc, IntPtr lprcClip, Delegates.EnumMonitors lpfnEnum, IntPtr dwData);

        // Sets a window's long-pointer value (index -8, GWLP_HWNDPARENT, makes hWnd owned by dwNewLong).
        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW", SetLastError = true)]
        public static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);
    }
}
