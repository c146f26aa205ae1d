using DisplayFunctions;
using System;
using Vanara.PInvoke;
using Windows.Foundation;
using static Vanara.PInvoke.User32;

namespace Tortenex.CrmDesktop.DisplayFunctions
{
    /// <summary>
    /// Static helpers over User32 calls; every failure returns a default Point, so callers cannot
    /// tell a failed call from a cursor really at 0,0.
    /// </summary>
    public static class Mouse
    {
        /// <summary>
        /// Gets the <see cref="Point"/> of the mouse position with the influence of DPI scalings.
        /// </summary>
        /// <returns>If an error occurs, the return value is a default <see cref="Point"/>.</returns>
        /// <remarks>
        /// Shorthand for <see cref="User32.GetPhysicalCursorPos(out POINT)">GetPhysicalCursorPos</see>
        /// </remarks>
        public static Point GetPhysicalMousePosition()
        {
            // The physical variant reads the position in raw screen pixels, regardless of the
            // calling thread's DPI awareness.
            if (!User32.GetPhysicalCursorPos(out POINT windowsPoint))
            {
                // A default Point is (0,0), which is also a valid screen position.
                return new Point();
            }

            return new Point(windowsPoint.x, windowsPoint.y);
        }

        /// <summary>
        /// Gets the <see cref="Point"/> of the mouse position without the influence of DPI scalings.
        /// </summary>
        /// <returns>If an error occurs, the return value is a default <see cref="Point"/>.</returns>
        /// <remarks>
        /// Shorthand for <see cref="User32.GetCursorPos(out POINT)">GetCursorPos</see>
        /// </remarks>
        public static Point GetMousePosition()
        {
            // GetCursorPos returns coordinates in the calling thread's DPI-awareness context, so
            // the result can differ from the physical variant on scaled displays.
            if (!User32.GetCursorPos(out POINT windwowsPoint))
            {
                return new Point();
            }

            return new Point(windwowsPoint.x, windwowsPoint.y);
        }

        /// <summary>
        /// Gets the <see cref="Point"/> of the mouse position relative to window.
        /// </summary>
        /// <param name="hWnd">Handle to window</param>
        /// <returns>If an error occurs, the return value is a default <see cref="Point"/>.</returns>
        public static Point GetMousePositionToWindowNative(IntPtr hWnd)
        {
            // Screen coordinates are read first because ScreenToClient converts an existing point
            // in place.
            if (!User32.GetCursorPos(out POINT windowsPoint))
            {
                return new Point();
            }

            // Converts to the window's client area, so points left of or above the client origin
            // come back negative.
            if (!User32.ScreenToClient(hWnd, ref windowsPoint))
            {
                return new Point();
            }

            return new Point(windowsPoint.x, windowsPoint.y);
        }

        /// <summary>
        /// Gets the <see cref="Point"/> of the mouse position relative to window respecting DPI scalings.
        /// </summary>
        /// <param name="hWnd">Handle to window</param>
        /// <returns>If an error occurs, the return value is a default <see cref="Point"/>.</returns>
        /// <remarks>
        /// This is a multi step function
        /// <code>
        /// <see cref="GetMousePositionToWindowNative(IntPtr)">GetMousePositionToWindowNative(hWnd)</see>
        /// <see cref="Display.GetWindowDPIScale(IntPtr)">GetWindowDPIScale(hWnd)</see>
        /// </code>
        /// </remarks>
        public static Point GetMousePositionToWindowScaled(IntPtr hWnd)
        {
            // A failure in the native step yields (0,0), which still goes through scaling and
            // stays (0,0).
            Point mousePoint = GetMousePositionToWindowNative(hWnd);

            // Dividing by the scale turns device pixels into scaled units; for example, at a scale
            // of 1.5 a native x of 300 becomes 200.
            DpiScale dpiScale = Display.GetWindowDPIScale(hWnd);
            return new Point(mousePoint.X / dpiScale.DpiScaleY, mousePoint.Y / dpiScale.DpiScaleY);
        }

        /// <summary>
        /// Gets the <see cref="MouseButtonState"/> for the specified native MouseButton.
        /// </summary>
        /// <remarks>
        /// This is a native windows function. It gets amost real life data of mouse keys.
        /// </remarks>
        /// <param name="button">The specified <see cref="MouseButton">MouseButton</see></param>
        /// <returns>The <see cref="MouseButtonState">MouseButtonState</see> for the specified <see cref="MouseButton">MouseButton</see></returns>
        public static MouseButtonState GetMouseButtonStateNative(MouseButton button)
        {
            // An unmatched button leaves the code at 0 and still goes to GetKeyState.
            int virtualKeyCode = 0;
            switch (button)
            {
                case MouseButton.Left:
                    virtualKeyCode = (int)VK.VK_LBUTTON;
                    break;
                case MouseButton.Middle:
                    virtualKeyCode = (int)VK.VK_MBUTTON;
                    break;
                case MouseButton.Right:
                    virtualKeyCode = (int)VK.VK_RBUTTON;
                    break;
                case MouseButton.XButton1:
                    virtualKeyCode = (int)VK.VK_XBUTTON1;
                    break;
                case MouseButton.XButton2:
                    virtualKeyCode = (int)VK.VK_XBUTTON2;
                    break;
            }

            // The high bit (0x8000) of GetKeyState means the key is down. The state is as the
            // thread's message queue last saw it, not the live hardware state.
            if ((User32.GetKeyState(virtualKeyCode) & 0x8000) == 0)
            {
                return MouseButtonState.Released;
            }

            return MouseButtonState.Pressed;
        }
    }
}
