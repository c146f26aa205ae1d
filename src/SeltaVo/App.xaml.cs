using System;
using System.Linq;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using PInvoke;
using SeltaVo.Service;
using SeltaVo.ViewModel;
using WinRT.Interop;
using WinUIEx;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;

namespace SeltaVo
{
    /// <summary>
    /// Static helpers that resolve the main window and drive its presenter and z-order; every
    /// property below recomputes from Window, so they all depend on a window having been resolved
    /// first.
    /// </summary>
    public static class App
    {
        /// <summary>
        /// Cached once set; later resolutions through Window or InitiailizeApp overwrite or reuse
        /// it.
        /// </summary>
        static Window _window;

        /// <summary>
        /// The running application; view models read its resources as App.Current.Resources.
        /// </summary>
        public static Application Current => Application.Current;

        /// <summary>
        /// Resolve the main window of the application
        /// </summary>
        public static void InitiailizeApp()
        {
            // The cast yields null when the registered IMediaLibraryWindow is not a Window,
            // leaving _window null so the Window property retries on its next read.
            _window = ServiceLocator.Current.GetInstance<IMediaLibraryWindow>() as Window;
        }

        /// <summary>
        /// Get the Current Window
        /// </summary>
        public static Window Window => _window ?? (_window = ServiceLocator.Current.GetAllInstances<IMediaLibraryWindow>().
                                          FirstOrDefault() as Window);

        // The WindowNative.GetWindowHandle() method returns an HWND and
        // can only be called after you've created a Window object.

        /// <summary>
        /// Get the Current Window handle
        /// </summary>
        public static IntPtr WindowHandle => WindowNative.GetWindowHandle(Window);

        /// <summary>
        /// Get the current WindowId
        /// </summary>
        public static WindowId WindowId => Win32Interop.GetWindowIdFromWindow(WindowHandle);

        /// <summary>
        /// Get the Current AppWindow
        /// </summary>
        public static AppWindow AppWindow => AppWindow.GetFromWindowId(WindowId);

        /// <summary>
        /// Is the window in full screen mode
        /// </summary>
        public static bool IsFullScreen => AppWindow.Presenter.Kind == AppWindowPresenterKind.FullScreen;

        /// <summary>
        /// Get the current XamlRoot
        /// </summary>
        public static XamlRoot XamlRoot => Window.Content.XamlRoot;

        /// <summary>
        /// Set the app window to full screen
        /// </summary>
        public static void SetToFullScreen()
        {
            // Returning early avoids queuing a redundant presenter switch on the UI thread.
            if (IsFullScreen)
            {
                return;
            }

            // The presenter change is dispatched through DispatcherHelper so it runs on the UI
            // thread even when called from a background thread.
            DispatcherHelper.CheckBeginInvokeOnUi(() =>
                                                  {
                                                      AppWindow.SetPresenter(AppWindowPresenterKind.FullScreen);
                                                  });
        }

        /// <summary>
        /// Restore the window from full screen to normal
        /// </summary>
        public static void SetToNormalScreen()
        {
            // Only leaves full screen; a window already in a normal or other presenter is left as
            // it is.
            if (IsFullScreen)
            {
                DispatcherHelper.CheckBeginInvokeOnUi(() =>
                                                      {
                                                          AppWindow.SetPresenter(AppWindowPresenterKind.Default);
                                                      });
            }
        }

        /// <summary>
        /// Bring the current application to the front of the screen
        /// </summary>
        public static void BringToFront()
        {
            // All window calls run on the UI thread, and any exception is logged rather than
            // thrown back to the caller.
            DispatcherHelper.CheckBeginInvokeOnUi(() =>
                                                  {
                                                      try
                                                                {
                                                                    // Restore is only called on a visible window.
                                                                    if(AppWindow.IsVisible)
                                                                    {
                                                                        Window.Restore();
                                                                    }

                                                                    // Move the window to the top
                                                                    User32.SetWindowPos(WindowHandle,
                                                                                        (IntPtr)User32.SpecialWindowHandles.HWND_TOPMOST, 0,
                                                                                        0, 0, 0, User32.SetWindowPosFlags.SWP_NOMOVE | User32.SetWindowPosFlags.SWP_NOSIZE);
                                                                    // Setting HWND_TOPMOST then HWND_NOTOPMOST lifts the
                                                                    // window above others without leaving it pinned on
                                                                    // top; SWP_NOACTIVATE keeps the second call from
                                                                    // changing focus.
                                                                    User32.SetWindowPos(WindowHandle,
                                                                                        (IntPtr)User32.SpecialWindowHandles.HWND_NOTOPMOST,
                                                                                        0, 0, 0, 0, User32.SetWindowPosFlags.SWP_NOSIZE | User32.SetWindowPosFlags.SWP_NOACTIVATE | User32.SetWindowPosFlags.SWP_NOMOVE);
                                                                }
                                                                catch(Exception e)
                                                                {
                                                                    // Failures are swallowed after logging, so callers
                                                                    // get no signal that the window was not raised.
                                                                    Logger.WriteException("App BringToFront", e);
                                                                }
                                                  });
        }
    }
}
