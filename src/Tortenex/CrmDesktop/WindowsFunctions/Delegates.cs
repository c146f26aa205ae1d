using System;
using Vanara.PInvoke;

namespace Tortenex.CrmDesktop.WindowsFunctions
{
    /// <summary>
    /// Callback signatures of the Win32 calls declared in this namespace.
    /// </summary>
    public static class Delegates
    {
        /// <summary>
        /// MonitorEnumProc: called once per monitor by EnumDisplayMonitors; returning false stops
        /// the enumeration.
        /// </summary>
        public delegate bool EnumMonitors(IntPtr hMonitor, IntPtr hdcMonitor, ref RECT lprcMonitor, IntPtr dwData);

        /// <summary>
        /// SUBCLASSPROC: sees each message of a subclassed window (Comctl32.SetWindowSubclass).
        /// </summary>
        public delegate int SubClassProc(IntPtr hWnd, uint uMsg, IntPtr wParam, IntPtr lParam, IntPtr uIdSubclass, uint dwRefData);
    }
}
