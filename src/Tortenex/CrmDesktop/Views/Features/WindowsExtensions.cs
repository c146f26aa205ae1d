/*
 * Brings a window to the top even when another process owns the foreground; a null window is
 * ignored, and otherwise the work is queued through DispatcherHelper.CheckBeginInvokeOnUi.
 */
using System;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Views.Windows;
using MelneDor.Common.Wrappers;
namespace Tortenex.CrmDesktop.Views.Features;

public static class WindowsExtensions
{
   
    public static void BringToFrontFromExternal(this WindowBase win)
    {
        if (win != null)
        {
            DispatcherHelper.CheckBeginInvokeOnUi(() =>
            {
                uint currThread = WinHandles.NativeMethods.GetWindowThreadProcessId(win.WindowHandle, IntPtr.Zero);
                uint activeThread = WinHandles.NativeMethods.GetWindowThreadProcessId(WinHandles.NativeMethods.GetForegroundWindow(), IntPtr.Zero);

                // Attaching the foreground thread's input to this window's thread lets Windows
                // accept the z-order change. The threads are detached again right after
                // SetWindowPos, so they share input state only for this step.
                WinHandles.NativeMethods.AttachThreadInput(activeThread, currThread, true);

                WinHandles.NativeMethods.SetWindowPos(
                                win.WindowHandle,
                                new IntPtr(0), // HWND_TOP
                                0,
                                0,
                                0,
                                0,
                                0x0001 | 0x0002 | 0x0040); // SWP_NOSIZE | SWP_NOMOVE | SWP_SHOWWINDOW

                WinHandles.NativeMethods.AttachThreadInput(activeThread, currThread, false);

                // Show runs after the native z-order change, and each call is then logged through
                // the ILogWrapper from the service locator.
                win.Show();
                CommonServiceLocator.ServiceLocator.Current.GetInstance<ILogWrapper>().Info("BringToForegroundFromExternal is called");
            });
        }
    }
}
