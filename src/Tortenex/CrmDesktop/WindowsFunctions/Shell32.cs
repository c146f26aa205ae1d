using System;
using System.Runtime.InteropServices;

namespace Tortenex.CrmDesktop.WindowsFunctions
{
    /// <summary>
    /// shell32.dll calls the client makes directly.
    /// </summary>
    public static class Shell32
    {
        // Adds, changes or removes the notification-area icon that lpData describes.
        [DllImport("shell32.dll", EntryPoint = "Shell_NotifyIconW", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool Shell_NotifyIcon(NIM dwMessage, [In] NotifyIconData lpData);

        // Names the process for the taskbar's grouping of its windows.
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SetCurrentProcessExplicitAppUserModelID(string AppID);
    }

    /// <summary>
    /// The dwMessage of Shell_NotifyIcon.
    /// </summary>
    public enum NIM : uint
    {
        NIM_ADD = 0x0,
        NIM_MODIFY = 0x1,
        NIM_DELETE = 0x2,
        NIM_SETFOCUS = 0x3,
        NIM_SETVERSION = 0x4
    }

    /// <summary>
    /// Which members of NotifyIconData are valid (uFlags).
    /// </summary>
    [Flags]
    public enum NIF : uint
    {
        NIF_MESSAGE = 0x1,
        NIF_ICON = 0x2,
        NIF_TIP = 0x4,
        NIF_STATE = 0x8,
        NIF_INFO = 0x10,
        NIF_GUID = 0x20,
        NIF_REALTIME = 0x40,
        NIF_SHOWTIP = 0x80
    }

    /// <summary>
    /// The balloon's icon and behaviour (dwInfoFlags).
    /// </summary>
    [Flags]
    public enum NIIF : uint
    {
        NIIF_NONE = 0x0,
        NIIF_INFO = 0x1,
        NIIF_WARNING = 0x2,
        NIIF_ERROR = 0x3,
        NIIF_USER = 0x4,
        NIIF_NOSOUND = 0x10,
        NIIF_LARGE_ICON = 0x20,
        NIIF_RESPECT_QUIET_TIME = 0x80
    }

    /// <summary>
    /// NOTIFYICONDATAW: a class, so the one instance is kept and changed between calls and is
    /// passed to Shell_NotifyIcon by reference.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class NotifyIconData
    {
        public int cbSize = Marshal.SizeOf<NotifyIconData>();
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
        // Shares its place with uTimeout in the native structure.
        public uint uVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szInfoTitle;
        public NIIF dwInfoFlags;
        public Guid guidItem;
        public IntPtr hBalloonIcon;
    }
}
