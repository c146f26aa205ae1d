// Stand-in for WinUIEx (package WinUIEx, not served): the Window extension methods that the project calls,
// done through the window's AppWindow and the Win32 calls WinUIEx itself makes.
using System.Runtime.InteropServices;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Windows.Graphics;

namespace WinUIEx
{
    public static class WindowExtensions
    {
        /// <summary>The window's HWND.</summary>
        public static nint GetWindowHandle(this Window window)
        {
            ArgumentNullException.ThrowIfNull(window);
            return WinRT.Interop.WindowNative.GetWindowHandle(window);
        }

        /// <summary>DPI of the monitor the window is on (96 = 100%).</summary>
        public static uint GetDpiForWindow(this Window window) => NativeMethods.GetDpiForWindow(window.GetWindowHandle());

        /// <summary>Sets the window's (and taskbar's) icon from an .ico file path.</summary>
        public static void SetIcon(this Window window, string iconPath)
        {
            window.AppWindow.SetIcon(iconPath);
        }

        /// <summary>Brings the window to the foreground.</summary>
        public static bool BringToFront(this Window window) => NativeMethods.SetForegroundWindow(window.GetWindowHandle());

        /// <summary>Shows the window (activating it).</summary>
        public static void Show(this Window window)
        {
            window.AppWindow.Show(true);
        }

        /// <summary>Hides the window.</summary>
        public static void Hide(this Window window)
        {
            window.AppWindow.Hide();
        }

        /// <summary>Restores a minimized or maximized window.</summary>
        public static void Restore(this Window window)
        {
            if (window.AppWindow.Presenter is OverlappedPresenter presenter)
            {
                presenter.Restore();
            }
            else
            {
                NativeMethods.ShowWindow(window.GetWindowHandle(), NativeMethods.SW_RESTORE);
            }
        }

        public static void Minimize(this Window window)
        {
            if (window.AppWindow.Presenter is OverlappedPresenter presenter)
            {
                presenter.Minimize();
            }
            else
            {
                NativeMethods.ShowWindow(window.GetWindowHandle(), NativeMethods.SW_MINIMIZE);
            }
        }

        public static void Maximize(this Window window)
        {
            if (window.AppWindow.Presenter is OverlappedPresenter presenter)
            {
                presenter.Maximize();
            }
            else
            {
                NativeMethods.ShowWindow(window.GetWindowHandle(), NativeMethods.SW_MAXIMIZE);
            }
        }

        /// <summary>Sets the window size in device-independent units (scaled by the window's DPI).</summary>
        public static void SetWindowSize(this Window window, double width, double height)
        {
            float scale = window.GetDpiForWindow() / 96f;
            window.AppWindow.Resize(new SizeInt32((int)(width * scale), (int)(height * scale)));
        }

        /// <summary>Moves the window to (x, y) in screen pixels and sets its size in device-independent units.</summary>
        public static void MoveAndResize(this Window window, double x, double y, double width, double height)
        {
            float scale = window.GetDpiForWindow() / 96f;
            window.AppWindow.MoveAndResize(new RectInt32((int)x, (int)y, (int)(width * scale), (int)(height * scale)));
        }

        /// <summary>
        /// Centers the window on the work area of the monitor it is on; width and height, when given, are in
        /// device-independent units and resize the window first.
        /// </summary>
        public static void CenterOnScreen(this Window window, double? width = null, double? height = null)
        {
            AppWindow appWindow = window.AppWindow;
            float scale = window.GetDpiForWindow() / 96f;
            int w = width.HasValue ? (int)(width.Value * scale) : appWindow.Size.Width;
            int h = height.HasValue ? (int)(height.Value * scale) : appWindow.Size.Height;
            DisplayArea area = DisplayArea.GetFromWindowId(appWindow.Id, DisplayAreaFallback.Nearest);
            RectInt32 work = area.WorkArea;
            appWindow.MoveAndResize(new RectInt32(work.X + ((work.Width - w) / 2), work.Y + ((work.Height - h) / 2), w, h));
        }

        private static class NativeMethods
        {
            internal const int SW_MAXIMIZE = 3;
            internal const int SW_MINIMIZE = 6;
            internal const int SW_RESTORE = 9;

            [DllImport("user32.dll")]
            internal static extern uint GetDpiForWindow(nint hwnd);

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool SetForegroundWindow(nint hWnd);

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool ShowWindow(nint hWnd, int nCmdShow);
        }
    }
}
