using System;
using System.Runtime.InteropServices;

namespace Tortenex.CrmDesktop.WindowsFunctions
{
    /// <summary>
    /// shell32.dll calls the client makes directly.
    /// </summary>
    public static class Shell32
    {
        // Sets the AppUserModelID of the process, which groups its windows and tray entries on the
        // taskbar; returns an HRESULT (0 on success).
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string AppID);

        // Adds, modifies or deletes a notification-area (tray) icon, as dwMessage says.
        [DllImport("shell32.dll", EntryPoint = "Shell_NotifyIconW", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool Shell_NotifyIcon(NIM dwMessage, [In] NotifyIconData lpData);
    }
}
