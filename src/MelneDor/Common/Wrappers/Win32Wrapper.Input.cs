using System;
using System.Runtime.InteropServices;

namespace MelneDor.Common.Wrappers
{
    /// <summary>
    /// Cursor position, point conversion between screen and client coordinates, synthetic keyboard input,
    /// window styles and monitor scaling, as the CLM player's views and popups use them.
    /// </summary>
    public partial class Win32Wrapper
    {
        /// <summary>GetWindowLong index of the window style.</summary>
        public const int GwlStyle = -16;

        /// <summary>GetWindowLong index of the extended window style.</summary>
        public const int GwlExstyle = -20;

        private const int MDT_EFFECTIVE_DPI = 0;
        private const double DefaultDpi = 96.0;

        /// <summary>A point in pixels (POINT).</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Win32Point
        {
            public int X;
            public int Y;
        }

        /// <summary>Which axis a length lies on, so that the monitor's DPI of that axis is used.</summary>
        public enum LengthDirection
        {
            Vertical,
            Horizontal
        }

        /// <summary>A low-level hook callback (SetWindowsHookEx).</summary>
        public delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        /// <summary>INPUT.type.</summary>
        public enum InputType : uint
        {
            MOUSE = 0,
            KEYBOARD = 1,
            HARDWARE = 2
        }

        /// <summary>KEYBDINPUT.dwFlags.</summary>
        [Flags]
        public enum KEYEVENTF : uint
        {
            EXTENDEDKEY = 0x0001,
            KEYUP = 0x0002,
            UNICODE = 0x0004,
            SCANCODE = 0x0008
        }

        /// <summary>Virtual-key codes (the ones the program sends).</summary>
        public enum VirtualKeyShort : ushort
        {
            SHIFT = 0x10,
            CONTROL = 0x11,
            LEFT = 0x25,
            UP = 0x26,
            RIGHT = 0x27,
            DOWN = 0x28
        }

        /// <summary>One synthetic input event for SendInput.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct INPUT
        {
            public InputType type;
            public InputUnion U;
        }

        /// <summary>The union of the three input kinds; its size is that of the largest (MOUSEINPUT).</summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct InputUnion
        {
            [FieldOffset(0)]
            public MOUSEINPUT mi;
            [FieldOffset(0)]
            public KEYBDINPUT ki;
            [FieldOffset(0)]
            public HARDWAREINPUT hi;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MOUSEINPUT
        {
            public int dx;
            public int dy;
            public int mouseData;
            public uint dwFlags;
            public uint time;
            public UIntPtr dwExtraInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct KEYBDINPUT
        {
            public VirtualKeyShort wVk;
            public ushort wScan;
            public KEYEVENTF dwFlags;
            public int time;
            public UIntPtr dwExtraInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HARDWAREINPUT
        {
            public uint uMsg;
            public ushort wParamL;
            public ushort wParamH;
        }

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetCursorPos(ref Win32Point lpPoint);

        [DllImport("user32.dll")]
        public static extern IntPtr WindowFromPoint(Win32Point point);

        /// <summary>The ancestor of a window: gaFlags 1 the parent, 2 the root, 3 the root owner.</summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetAncestor(IntPtr hWnd, uint gaFlags);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ScreenToClient(IntPtr hWnd, ref Win32Point lpPoint);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ClientToScreen(IntPtr hWnd, ref Win32Point lpPoint);

        /// <summary>Sends the events in order; cbSize is the marshalled size of one INPUT. Returns how many were sent.</summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint SendInput(uint nInputs, INPUT[] pInputs, int cbSize);

        [DllImport("user32.dll", EntryPoint = "GetWindowLongW", SetLastError = true)]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongW", SetLastError = true)]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong);

        [DllImport("shcore.dll")]
        private static extern int GetDpiForMonitor(IntPtr hmonitor, int dpiType, out uint dpiX, out uint dpiY);

        /// <summary>
        /// Turns a length in physical pixels on the given monitor into device-independent points (1/96 inch),
        /// with that monitor's effective DPI on the given axis. Where the DPI cannot be read, 96 is taken.
        /// </summary>
        public static double PixelsToPoints(int pixels, LengthDirection direction, IntPtr hMonitor)
        {
            double dpi = DefaultDpi;
            if (GetDpiForMonitor(hMonitor, MDT_EFFECTIVE_DPI, out uint dpiX, out uint dpiY) == 0)
            {
                uint axisDpi = direction == LengthDirection.Horizontal ? dpiX : dpiY;
                if (axisDpi > 0)
                {
                    dpi = axisDpi;
                }
            }
            return pixels * DefaultDpi / dpi;
        }
    }
}
