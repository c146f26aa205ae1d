using System;
using System.Runtime.InteropServices;
using static Tortenex.CrmDesktop.WindowsFunctions.Delegates;

namespace Tortenex.CrmDesktop.WindowsFunctions
{
    /// <summary>
    /// comctl32.dll window-subclassing calls.
    /// </summary>
    public static class Comctl32
    {
        // Installs pfnSubclass in the message chain of hWnd under the id uIdSubclass.
        [DllImport("comctl32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowSubclass(IntPtr hWnd, SubClassProc pfnSubclass, uint uIdSubclass, uint dwRefData);

        // Passes a message on to the next handler in the window's subclass chain.
        [DllImport("comctl32.dll")]
        public static extern int DefSubclassProc(IntPtr hWnd, uint uMsg, IntPtr wParam, IntPtr lParam);
    }
}
