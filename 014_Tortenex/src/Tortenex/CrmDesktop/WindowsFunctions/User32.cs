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
    }
}
