namespace Tortenex.CrmDesktop.WindowsFunctions
{
    /// <summary>
    /// The dwMessage of Shell_NotifyIcon: what to do with the tray icon.
    /// </summary>
    public enum NIM : uint
    {
        NIM_ADD = 0x0,
        NIM_MODIFY = 0x1,
        NIM_DELETE = 0x2,
        NIM_SETFOCUS = 0x3,
        NIM_SETVERSION = 0x4
    }
}
