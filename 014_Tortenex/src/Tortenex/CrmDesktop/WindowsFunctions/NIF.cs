using System;

namespace Tortenex.CrmDesktop.WindowsFunctions
{
    /// <summary>
    /// The uFlags of NotifyIconData: which of its members hold valid data.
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
}
