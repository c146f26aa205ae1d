/*
 * Adds an extension that raises any window to the foreground on the UI thread.
 */
using System;
using Microsoft.UI.Xaml;
using PInvoke;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Pickers;
using SeltaVo.Utils;
using WinUIEx;
using Windows.Storage;
using Microsoft.UI.Windowing;

namespace SeltaVo.CustomWindows;
public static class WindowExExtensions
{
    public static void BringToFrontEx(this Window window)
    {
        // Making the window topmost and then at once not topmost raises it above other windows
        // without leaving it pinned there. The size and move flags keep its bounds, so the zero
        // coordinates are ignored, and the second call skips activation.
        ThreadingUtil.RunOnUI(() =>
        {
            // need to restore if window is minimized/closed
            if (window.AppWindow.IsVisible)
                window.Restore();

            // set at top
            User32.SetWindowPos(window.GetWindowHandle(), new IntPtr(-1), 0, 0, 0, 0,
                User32.SetWindowPosFlags.SWP_NOSIZE | User32.SetWindowPosFlags.SWP_NOMOVE);

            // restore to not top
            User32.SetWindowPos(window.GetWindowHandle(), new IntPtr(-2), 0, 0, 0, 0,
                User32.SetWindowPosFlags.SWP_NOSIZE | User32.SetWindowPosFlags.SWP_NOMOVE | User32.SetWindowPosFlags.SWP_NOACTIVATE);
        });
    }
}
