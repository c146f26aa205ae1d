namespace MelneDor.Common.Wrappers
{
    /// <summary>
    /// Win32 window style bits, for GetWindowLong/SetWindowLong with <see cref="Win32Wrapper.GwlExstyle"/>.
    /// </summary>
    public static class Win32WindowStyle
    {
        /// <summary>Extended window styles (WS_EX_*).</summary>
        [System.Flags]
        public enum ExtendedWindowStyles : uint
        {
            /// <summary>WS_EX_TOOLWINDOW: a tool window, kept out of the taskbar and Alt+Tab.</summary>
            WsExToolwindow = 0x00000080
        }
    }
}
