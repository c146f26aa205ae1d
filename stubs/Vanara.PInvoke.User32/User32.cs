// Stand-in for Vanara.PInvoke.User32 (package Vanara.PInvoke.User32, not served): the user32.dll calls that
// the project makes through Vanara.PInvoke.User32, with the structs and enums they take, declared as that
// package declares them (handles HWND, HMONITOR, HMENU, POINT, RECT, SIZE, COLORREF come from the served
// Vanara.PInvoke.Shared).
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static partial class User32
    {
        private const string Lib_User32 = "user32.dll";

        public enum WindowLongFlags
        {
            GWL_WNDPROC = -4,
            GWLP_HINSTANCE = -6,
            GWLP_HWNDPARENT = -8,
            GWL_ID = -12,
            GWL_STYLE = -16,
            GWL_EXSTYLE = -20,
            GWL_USERDATA = -21,
        }

        /// <summary>
        /// Only the styles listed here are declared, unlike Vanara's WindowStyles, which also names
        /// others such as WS_OVERLAPPED, WS_MINIMIZE and WS_CLIPCHILDREN; other bits can still be
        /// combined in as raw uint values.
        /// </summary>
        [Flags]
        public enum WindowStyles : uint
        {
            WS_MAXIMIZEBOX = 0x00010000,
            WS_MINIMIZEBOX = 0x00020000,
            WS_THICKFRAME = 0x00040000,
            WS_SYSMENU = 0x00080000,
            WS_BORDER = 0x00800000,
            WS_DLGFRAME = 0x00400000,
            WS_CAPTION = 0x00C00000,
            WS_VISIBLE = 0x10000000,
            WS_CHILD = 0x40000000,
            WS_POPUP = 0x80000000,
        }

        /// <summary>
        /// Fewer extended styles are declared than in Vanara's WindowStylesEx, which also has
        /// members such as WS_EX_CONTROLPARENT and WS_EX_NOREDIRECTIONBITMAP.
        /// </summary>
        [Flags]
        public enum WindowStylesEx : uint
        {
            WS_EX_DLGMODALFRAME = 0x00000001,
            WS_EX_TOPMOST = 0x00000008,
            WS_EX_TRANSPARENT = 0x00000020,
            WS_EX_TOOLWINDOW = 0x00000080,
            WS_EX_WINDOWEDGE = 0x00000100,
            WS_EX_CLIENTEDGE = 0x00000200,
            WS_EX_APPWINDOW = 0x00040000,
            WS_EX_LAYERED = 0x00080000,
            WS_EX_NOACTIVATE = 0x08000000,
        }

        [Flags]
        public enum SetWindowPosFlags : uint
        {
            SWP_NOSIZE = 0x0001,
            SWP_NOMOVE = 0x0002,
            SWP_NOZORDER = 0x0004,
            SWP_NOREDRAW = 0x0008,
            SWP_NOACTIVATE = 0x0010,
            SWP_FRAMECHANGED = 0x0020,
            SWP_SHOWWINDOW = 0x0040,
            SWP_HIDEWINDOW = 0x0080,
            SWP_NOCOPYBITS = 0x0100,
            SWP_NOOWNERZORDER = 0x0200,
            SWP_NOSENDCHANGING = 0x0400,
            SWP_DEFERERASE = 0x2000,
            SWP_ASYNCWINDOWPOS = 0x4000,
        }

        [Flags]
        public enum LayeredWindowAttributes
        {
            LWA_COLORKEY = 0x00000001,
            LWA_ALPHA = 0x00000002,
        }

        [Flags]
        public enum MenuFlags : uint
        {
            MF_ENABLED = 0x00000000,
            MF_BYCOMMAND = 0x00000000,
            MF_STRING = 0x00000000,
            MF_GRAYED = 0x00000001,
            MF_DISABLED = 0x00000002,
            MF_CHECKED = 0x00000008,
            MF_POPUP = 0x00000010,
            MF_BYPOSITION = 0x00000400,
            MF_SEPARATOR = 0x00000800,
        }

        public enum MonitorFlags
        {
            MONITOR_DEFAULTTONULL = 0,
            MONITOR_DEFAULTTOPRIMARY = 1,
            MONITOR_DEFAULTTONEAREST = 2,
        }

        [Flags]
        public enum MonitorInfoFlags : uint
        {
            MONITORINFOF_PRIMARY = 1,
        }

        /// <summary>
        /// Only five metrics are declared here, where Vanara's SystemMetric lists the full set of
        /// SM_ indexes.
        /// </summary>
        public enum SystemMetric
        {
            SM_CXSCREEN = 0,
            SM_CYSCREEN = 1,
            SM_CXDRAG = 68,
            SM_CYDRAG = 69,
            SM_CMONITORS = 80,
        }

        /// <summary>System-wide parameters for SystemParametersInfo (the ones the project asks for).</summary>
        public enum SPI : uint
        {
            /// <summary>
            /// Only the work-area query is declared, where Vanara's SPI holds the full list of
            /// actions.
            /// </summary>
            SPI_GETWORKAREA = 0x0030,
        }

        /// <summary>Virtual-key codes.</summary>
        public enum VK : ushort
        {
            /// <summary>
            /// A small subset of keys, where Vanara's VK lists every virtual-key code, including
            /// letters, digits and function keys; GetKeyState takes a plain int, so other codes can
            /// still be passed.
            /// </summary>
            VK_LBUTTON = 0x01,
            VK_RBUTTON = 0x02,
            VK_CANCEL = 0x03,
            VK_MBUTTON = 0x04,
            VK_XBUTTON1 = 0x05,
            VK_XBUTTON2 = 0x06,
            VK_SHIFT = 0x10,
            VK_CONTROL = 0x11,
            VK_MENU = 0x12,
            VK_LWIN = 0x5B,
            VK_RWIN = 0x5C,
        }

        /// <summary>Filled in by the system for WM_GETMINMAXINFO: the window's maximized size and position and its tracking limits.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MINMAXINFO
        {
            public POINT reserved;
            public SIZE maxSize;
            public POINT maxPosition;
            public SIZE minTrackSize;
            public SIZE maxTrackSize;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct MONITORINFOEX
        {
            public uint cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public MonitorInfoFlags dwFlags;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szDevice;
        }

        [DllImport(Lib_User32, SetLastError = true, EntryPoint = "GetWindowLongW")]
        public static extern int GetWindowLong(HWND hWnd, WindowLongFlags nIndex);

        [DllImport(Lib_User32, SetLastError = true, EntryPoint = "SetWindowLongW")]
        public static extern int SetWindowLong(HWND hWnd, WindowLongFlags nIndex, int dwNewLong);

        [DllImport(Lib_User32, SetLastError = true, ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPos(HWND hWnd, HWND hWndInsertAfter, int X, int Y, int cx, int cy, SetWindowPosFlags uFlags);

        [DllImport(Lib_User32, ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWindowVisible(HWND hWnd);

        [DllImport(Lib_User32, ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShowWindow(HWND hWnd, ShowWindowCommand nCmdShow);

        [DllImport(Lib_User32, SetLastError = true, ExactSpelling = true)]
        public static extern HWND SetFocus(HWND hWnd);

        [DllImport(Lib_User32, ExactSpelling = true)]
        public static extern HWND GetActiveWindow();

        [DllImport(Lib_User32, SetLastError = true, ExactSpelling = true)]
        public static extern HWND SetActiveWindow(HWND hWnd);

        [DllImport(Lib_User32, ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(HWND hWnd);

        [DllImport(Lib_User32, SetLastError = true, ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetLayeredWindowAttributes(HWND hwnd, COLORREF crKey, byte bAlpha, LayeredWindowAttributes dwFlags);

        [DllImport(Lib_User32, ExactSpelling = true)]
        public static extern uint GetDpiForWindow(HWND hwnd);

        [DllImport(Lib_User32, ExactSpelling = true)]
        public static extern MenuFlags EnableMenuItem(HMENU hMenu, uint uIDEnableItem, MenuFlags uEnable);

        [DllImport(Lib_User32, SetLastError = true, EntryPoint = "PostMessageW")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostMessage(HWND hWnd, uint Msg, IntPtr wParam = default, IntPtr lParam = default);

        [DllImport(Lib_User32, SetLastError = true, ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetCursorPos(out POINT lpPoint);

        [DllImport(Lib_User32, SetLastError = true, ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetPhysicalCursorPos(out POINT lpPoint);

        [DllImport(Lib_User32, ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ScreenToClient(HWND hWnd, ref POINT lpPoint);

        [DllImport(Lib_User32, ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ClientToScreen(HWND hWnd, ref POINT lpPoint);

        [DllImport(Lib_User32, ExactSpelling = true)]
        public static extern short GetKeyState(int nVirtKey);

        [DllImport(Lib_User32, ExactSpelling = true)]
        public static extern int GetSystemMetrics(SystemMetric nIndex);

        [DllImport(Lib_User32, ExactSpelling = true)]
        public static extern int GetSystemMetricsForDpi(SystemMetric nIndex, uint dpi);

        [DllImport(Lib_User32, ExactSpelling = true)]
        public static extern HMONITOR MonitorFromWindow(HWND hwnd, MonitorFlags dwFlags);

        [DllImport(Lib_User32, ExactSpelling = true)]
        public static extern HMONITOR MonitorFromPoint(POINT pt, MonitorFlags dwFlags);

        [DllImport(Lib_User32, CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetMonitorInfo(HMONITOR hMonitor, ref MONITORINFOEX lpmi);

        [DllImport(Lib_User32, SetLastError = true, CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SystemParametersInfo(SPI uiAction, uint uiParam, IntPtr pvParam, uint fWinIni);

        /// <summary>Reads a system parameter whose value is the struct T (e.g. SPI_GETWORKAREA into a RECT).</summary>
        public static bool SystemParametersInfo<T>(SPI uiAction, out T pvParam)
            where T : struct
        {
            IntPtr mem = Marshal.AllocHGlobal(Marshal.SizeOf<T>());
            try
            {
                bool ok = SystemParametersInfo(uiAction, (uint)Marshal.SizeOf<T>(), mem, 0);
                pvParam = ok ? Marshal.PtrToStructure<T>(mem) : default;
                return ok;
            }
            finally
            {
                Marshal.FreeHGlobal(mem);
            }
        }
    }
}
