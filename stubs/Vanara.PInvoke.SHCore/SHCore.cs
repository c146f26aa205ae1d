// Stand-in for Vanara.PInvoke.SHCore (package Vanara.PInvoke.SHCore, not served): GetDpiForMonitor from
// shcore.dll and MONITOR_DPI_TYPE, as that package declares them.
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static partial class SHCore
    {
        public enum MONITOR_DPI_TYPE
        {
            MDT_EFFECTIVE_DPI = 0,
            MDT_ANGULAR_DPI = 1,
            MDT_RAW_DPI = 2,
            MDT_DEFAULT = MDT_EFFECTIVE_DPI,
        }

        [DllImport("shcore.dll", ExactSpelling = true)]
        public static extern HRESULT GetDpiForMonitor(HMONITOR hmonitor, MONITOR_DPI_TYPE dpiType, out uint dpiX, out uint dpiY);
    }
}
