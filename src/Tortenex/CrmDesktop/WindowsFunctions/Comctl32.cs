using System;
using System.Runtime.InteropServices;

namespace Tortenex.CrmDesktop.WindowsFunctions
{
    /// <summary>
    /// comctl32.dll calls the client makes directly: window subclassing.
    /// </summary>
    public static class Comctl32
    {
        // Installs pfnSubclass for hWnd under uIdSubclass; dwRefData is handed back to each call.
        [DllImport("comctl32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowSubclass(IntPtr hWnd, Delegates.SubClassProc pfnSubclass, nuint uIdSubclass, nuint dwRefData);

        // Passes a message on to the next handler in the window's subclass chain.
        [DllImport("comctl32.dll")]
        public static extern int DefSubclassProc(IntPtr hWnd, uint uMsg, IntPtr wParam, IntPtr lParam);
    }
}
