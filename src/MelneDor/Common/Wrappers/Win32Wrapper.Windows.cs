using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using Microsoft.UI.Xaml.Media.Imaging;

namespace MelneDor.Common.Wrappers
{
    /// <summary>
    /// The desktop's top-level windows for screen sharing: finding one by title, listing the ones that can be
    /// shared, and printing one into a bitmap.
    /// </summary>
    public partial class Win32Wrapper : IWin32Wrapper
    {
        /// <summary>
        /// These values come from the Win32 headers and must equal the native constants.
        /// </summary>
        private const int GWL_EXSTYLE = -20;
        private const long WS_EX_TOOLWINDOW = 0x00000080L;
        private const long WS_EX_APPWINDOW = 0x00040000L;
        private const uint GW_OWNER = 4;
        private const uint PW_RENDERFULLCONTENT = 0x00000002;
        private const uint DIB_RGB_COLORS = 0;

        /// <summary>
        /// EnumWindows calls back synchronously, so the delegate only needs to live for the length
        /// of that call.
        /// </summary>
        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        /// <summary>
        /// The major version the system reports (.NET reads it without the compatibility shim, so Windows 10 and 11
        /// both give 10).
        /// </summary>
        public int GetWindowsMajorVersion() => Environment.OSVersion.Version.Major;

        [DllImport("user32.dll", EntryPoint = "FindWindowW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool EnumWindows(EnumWindowsProc callback, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "GetWindowTextLengthW", CharSet = CharSet.Unicode)]
        private static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "GetWindowTextW", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int maxCount);

        [DllImport("user32.dll")]
        private static extern IntPtr GetWindow(IntPtr hWnd, uint cmd);

        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW")]
        private static extern IntPtr GetWindowLongPtr(IntPtr hWnd, int index);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hdc);

        [DllImport("user32.dll", EntryPoint = "PrintWindow")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool PrintWindowNative(IntPtr hWnd, IntPtr hdc, uint flags);

        [DllImport("gdi32.dll")]
        private static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        private static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int width, int height);

        [DllImport("gdi32.dll")]
        private static extern IntPtr SelectObject(IntPtr hdc, IntPtr obj);

        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeleteObject(IntPtr obj);

        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeleteDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        private static extern int GetDIBits(IntPtr hdc, IntPtr bitmap, uint start, uint lines, byte[] bits, ref BITMAPINFOHEADER info, uint usage);

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct BITMAPINFOHEADER
        {
            public uint biSize;
            public int biWidth;
            public int biHeight;
            public ushort biPlanes;
            public ushort biBitCount;
            public uint biCompression;
            public uint biSizeImage;
            public int biXPelsPerMeter;
            public int biYPelsPerMeter;
            public uint biClrUsed;
            public uint biClrImportant;
        }

        public int FindWindowIdByTitle(string title)
        {
            return (int)FindWindow(null, title);
        }

        public List<ApplicationWindow> GetApplicationWindows(ICollection<IntPtr> presentationWindowIds)
        {
            var windows = new List<ApplicationWindow>();
            // Returning true from the callback continues the enumeration, so every top-level
            // window is visited.
            EnumWindows((hWnd, _) =>
            {
                // Hidden windows are skipped, even those in the presentation list.
                if (!IsWindowVisible(hWnd))
                {
                    return true;
                }

                string title = GetTitle(hWnd);
                // Presentation windows are listed whatever their title or style. A null list means
                // there are none.
                bool isPresentationWindow = presentationWindowIds != null && presentationWindowIds.Contains(hWnd);
                if (isPresentationWindow || IsShareableAppWindow(hWnd, title))
                {
                    windows.Add(new ApplicationWindow(hWnd, title));
                }

                return true;
            }, IntPtr.Zero);
            return windows;
        }

        /// <summary>
        /// An application's main window as the taskbar shows it: it has a title, and it either has no owner and is
        /// no tool window, or asks for a taskbar button itself.
        /// </summary>
        private static bool IsShareableAppWindow(IntPtr hWnd, string title)
        {
            // Windows without a title never count.
            if (string.IsNullOrWhiteSpace(title))
            {
                return false;
            }

            long exStyle = GetWindowLongPtr(hWnd, GWL_EXSTYLE).ToInt64();
            // WS_EX_APPWINDOW gives a window a taskbar button even if it is owned or a tool
            // window.
            if ((exStyle & WS_EX_APPWINDOW) != 0)
            {
                return true;
            }

            // Otherwise the window must have no owner and must not be a tool window.
            return GetWindow(hWnd, GW_OWNER) == IntPtr.Zero && (exStyle & WS_EX_TOOLWINDOW) == 0;
        }

        private static string GetTitle(IntPtr hWnd)
        {
            int length = GetWindowTextLength(hWnd);
            // Zero means either no title or an error; both give an empty string.
            if (length <= 0)
            {
                return string.Empty;
            }

            // One extra character leaves room for the terminating null; a 5-character title needs
            // a capacity of 6.
            var text = new StringBuilder(length + 1);
            GetWindowText(hWnd, text, text.Capacity);
            return text.ToString();
        }

        /// <summary>
        /// The window's screen rectangle; false (rect left as it was) when the handle is not a window.
        /// </summary>
        public static bool GetWindowRect(IntPtr windowId, ref Rect rect)
        {
            if (!GetWindowRect(windowId, out RECT windowRect))
            {
                return false;
            }

            // RECT holds edges while Rect takes a size; for example Left 100 and Right 400 give a
            // width of 300.
            rect = new Rect(windowRect.Left, windowRect.Top, windowRect.Right - windowRect.Left, windowRect.Bottom - windowRect.Top);
            return true;
        }

        public BitmapSource PrintWindow(IntPtr windowId)
        {
            if (!GetWindowRect(windowId, out RECT rect))
            {
                return null;
            }

            int width = rect.Right - rect.Left;
            int height = rect.Bottom - rect.Top;
            // An empty rectangle has nothing to print.
            if (width <= 0 || height <= 0)
            {
                return null;
            }

            // The bitmap is made compatible with the screen DC rather than the memory DC, which
            // starts with a 1×1 monochrome bitmap.
            IntPtr screenDc = GetDC(IntPtr.Zero);
            IntPtr memoryDc = CreateCompatibleDC(screenDc);
            IntPtr bitmap = CreateCompatibleBitmap(screenDc, width, height);
            // The previous object is kept so it can be selected back before the bitmap is deleted.
            IntPtr previous = SelectObject(memoryDc, bitmap);
            try
            {
                // PW_RENDERFULLCONTENT also captures windows drawn through DirectX, which plain
                // PrintWindow can leave blank.
                if (!PrintWindowNative(windowId, memoryDc, PW_RENDERFULLCONTENT))
                {
                    return null;
                }

                // A negative height asks for the rows top-down, 32 bits a pixel (BGRA), as WriteableBitmap holds them.
                var header = new BITMAPINFOHEADER
                {
                    biSize = (uint)Marshal.SizeOf<BITMAPINFOHEADER>(),
                    biWidth = width,
                    biHeight = -height,
                    biPlanes = 1,
                    biBitCount = 32,
                };
                // Four bytes per pixel, so 800×600 needs 1,920,000 bytes.
                var pixels = new byte[width * height * 4];
                // GetDIBits needs the bitmap to be deselected from any DC before it reads the
                // bits.
                SelectObject(memoryDc, previous);
                // A return of zero means no rows were copied.
                if (GetDIBits(memoryDc, bitmap, 0, (uint)height, pixels, ref header, DIB_RGB_COLORS) == 0)
                {
                    return null;
                }

                // PrintWindow leaves the alpha bytes unset: the picture is opaque.
                for (int i = 3; i < pixels.Length; i += 4)
                {
                    pixels[i] = 0xFF;
                }

                // With every alpha byte at 255, premultiplied BGRA equals the plain values, so the
                // bytes can be copied in unchanged.
                var image = new WriteableBitmap(width, height);
                using (Stream stream = image.PixelBuffer.AsStream())
                {
                    stream.Write(pixels, 0, pixels.Length);
                }

                // Invalidate makes the image redraw with the new pixels.
                image.Invalidate();
                return image;
            }
            finally
            {
                // This runs on every path, including the early null returns. The bitmap is
                // deselected before it is deleted, and the DCs are freed after it.
                SelectObject(memoryDc, previous);
                DeleteObject(bitmap);
                DeleteDC(memoryDc);
                ReleaseDC(IntPtr.Zero, screenDc);
            }
        }
    }
}
