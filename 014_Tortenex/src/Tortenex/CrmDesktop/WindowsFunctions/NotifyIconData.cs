using System;
using System.Runtime.InteropServices;

namespace Tortenex.CrmDesktop.WindowsFunctions
{
    /// <summary>
    /// NOTIFYICONDATAW: the tray icon data passed to Shell_NotifyIcon. A class, so one instance can be
    /// kept and sent again (the shell receives a pointer to it).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class NotifyIconData
    {
        public uint cbSize = (uint)Marshal.SizeOf(typeof(NotifyIconData));
        public IntPtr hWnd;
        public uint uID;
        public NIF uFlags;
        public uint uCallbackMessage;
        public IntPtr hIcon;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szTip;
        public uint dwState;
        public uint dwStateMask;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szInfo;
        // The union of uTimeout and uVersion; the client sets the version.
        public uint uVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szInfoTitle;
        public NIIF dwInfoFlags;
        public Guid guidItem;
        public IntPtr hBalloonIcon;
    }
}
