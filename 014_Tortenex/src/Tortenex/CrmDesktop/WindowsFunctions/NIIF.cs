using System;

namespace Tortenex.CrmDesktop.WindowsFunctions
{
    /// <summary>
    /// The dwInfoFlags of NotifyIconData: the balloon's icon and behaviour.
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
}
