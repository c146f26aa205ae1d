/*
 * Overlays a borderless, transparent, click-through window, hidden from the taskbar, on top of
 * either a parent WindowBase or a FrameworkElement. Each constructor subscribes to the parent's
 * move, size, state, layout or AppWindow change events, makes the parent the owner, and shows the
 * window. Every such event calls UpdateWindowSettings, which recomputes the overlay's bounds from
 * the parent's current position and size. Close requests are cancelled, so the overlay stays open
 * until its native window is destroyed. OnTransparentWindowClose removes the parent subscriptions;
 * without it the parent's events keep referencing the overlay.
 */
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Views.Utils;
using WinRT;
using CommonServiceLocator;
using Microsoft.UI;
using MelneDor.Common.Wrappers;
using Windows.Graphics;
using WinUIEx;

namespace Tortenex.CrmDesktop.Views.Windows
{
    [global::WinRT.WinRTExposedType(typeof(global::WinRT.Tortenex_CrmDesktop_ViewsVtableClasses.Tortenex_CrmDesktop_Views_Windows_DialogWindowWinRTTypeDetails))]
    [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.Markup.IComponentConnector")]
    public partial class TransparentWindow : WindowBase
    {
        /// <summary>
        /// At most one of _parentWindow and _parentControl is set, depending on the constructor.
        /// UpdateWindowSettings picks its branch by which one is non-null.
        /// </summary>
        WindowBase _parentWindow;
        FrameworkElement _parentControl;

        /// <summary>
        /// The AppWindow that hosts _parentControl is watched so that moving or resizing that outer
        /// window moves the overlay too.
        /// </summary>
        AppWindow _parentAppWindow;

        public TransparentWindow(WindowBase parentWindow)
        {
            InitializeComponent();
            
            MinHeight = 0;  // if window state set to something smaller than the minimum height, even if programmatically, it causes problems later when trying to show the window
            MinWidth = 0;   // if window state set to something smaller than the minimum width, even if programmatically, it causes problems later when trying to show the window

            // Click-through lets pointer input reach the parent underneath; SetAllowClickThrough
            // can switch it later.
            AllowClickThrough = true;

            SetWindowBackgroundTransparent();

            this.WindowStyle = Windows.WindowStyle.None;

            ShowInTaskBar = false;
            _parentWindow = parentWindow;
            // These subscriptions let the parent reference the overlay; OnTransparentWindowClose
            // removes them.
            _parentWindow.PositionChanged += _parentWindow_PositionChanged;
            _parentWindow.SizeChanged += _parentWindow_SizeChanged;
            _parentWindow.StateChanged += _parentWindow_StateChanged;
            Activated += TransparentWindow_Activated;

            SetupClosingHandler();

            // Owning the overlay by the parent's handle keeps it above the parent.
            Owner = parentWindow.WindowHandle;
            Show();
            BringToFront();
        }

        public TransparentWindow(FrameworkElement parentControl)
        {
            InitializeComponent();
            
            MinHeight = 0; // if window state set to something smaller than the minimum height, even if programmatically, it causes problems later when trying to show the window
            MinWidth = 0;  // if window state set to something smaller than the minimum width, even if programmatically, it causes problems later when trying to show the window

            AllowClickThrough = true;

            SetWindowBackgroundTransparent();

            this.WindowStyle = Windows.WindowStyle.None;

            ShowInTaskBar = false;
            _parentControl = parentControl;
            _parentControl.LayoutUpdated += _parentControl_LayoutUpdated;
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'FrameworkElement.SizeChanged' is unsupported on: 'tvOS'
            _parentControl.SizeChanged += _parentControl_SizeChanged;
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'FrameworkElement.SizeChanged' is unsupported on: 'tvOS'

            // The owner is the native window hosting the control's XAML root, found through its
            // AppWindowId.
            var xamlRoot = _parentControl.GetXamlRoot();

            var windowHndl = Microsoft.UI.Win32Interop.GetWindowFromWindowId(xamlRoot.ContentIslandEnvironment.AppWindowId);

            _parentAppWindow = Microsoft.UI.Windowing.AppWindow.GetFromWindowId(xamlRoot.ContentIslandEnvironment.AppWindowId);
            _parentAppWindow.Changed += _parentAppWindow_Changed;
            Activated += TransparentWindow_Activated;

            SetupClosingHandler();

            
            Owner = windowHndl;
            Show();
            BringToFront();
        }

        /// <summary>
        /// Detaches every subscription made by either constructor and nulls the parent references.
        /// After this, UpdateWindowSettings no longer moves the overlay. Calling it again does
        /// nothing further.
        /// </summary>
        public void OnTransparentWindowClose()
        {
            if (_parentControl != null)
            {
                _parentControl.LayoutUpdated -= _parentControl_LayoutUpdated;
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'FrameworkElement.SizeChanged' is unsupported on: 'tvOS'
                _parentControl.SizeChanged -= _parentControl_SizeChanged;
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'FrameworkElement.SizeChanged' is unsupported on: 'tvOS'
                _parentControl = null;
            }

            if (_parentAppWindow != null)
            {
                _parentAppWindow.Changed -= _parentAppWindow_Changed;
                _parentAppWindow = null;
            }

            if (_parentWindow != null)
            {
                _parentWindow.PositionChanged -= _parentWindow_PositionChanged;
                _parentWindow.SizeChanged -= _parentWindow_SizeChanged;
                _parentWindow.StateChanged -= _parentWindow_StateChanged;
                _parentWindow = null;
            }
           
            Activated -= TransparentWindow_Activated;
        }

        private void _parentAppWindow_Changed(AppWindow sender, AppWindowChangedEventArgs args)
        {
            UpdateWindowSettings();
        }
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'FrameworkElement.SizeChanged' is unsupported on: 'tvOS'
        private void _parentControl_SizeChanged(object sender, SizeChangedEventArgs e)
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'FrameworkElement.SizeChanged' is unsupported on: 'tvOS'
        {
            UpdateWindowSettings();
        }

        private void _parentControl_LayoutUpdated(object sender, object e)
        {
            UpdateWindowSettings();
        }

        public void SetAllowClickThrough(bool clickThroughtAllowed)
        {
            AllowClickThrough = clickThroughtAllowed;
        }

        /// <summary>
        /// When set, these override the parent's width or height; the position still follows the
        /// parent.
        /// </summary>
        public int? FixedWidth { get; set; }
        public int? FixedHeight { get; set; }

        private void _parentWindow_StateChanged(object sender, WindowStateChangedEventArgs args)
        {
            UpdateWindowSettings();
        }

        private void _parentWindow_SizeChanged(object sender, WindowSizeChangedEventArgs args)
        {
            UpdateWindowSettings();
        }

        private void _parentWindow_PositionChanged(object sender, PointInt32 e)
        {
            UpdateWindowSettings();
        }

        /// <summary>
        /// Each activation raises the overlay and re-syncs its bounds.
        /// </summary>
        private void TransparentWindow_Activated(object sender, WindowActivatedEventArgs args)
        {
            BringToFront();
            UpdateWindowSettings();
        }

        private void TransparentWindowLoaded(object sender, RoutedEventArgs e)
        {
            UpdateWindowSettings();
        }

        /// <summary>
        /// Returns at once until the overlay has an AppWindow and a native handle. A maximized
        /// parent is covered by the DPI-adjusted screen area, excluding the taskbar. Otherwise the
        /// parent's AppWindow position and size are used. For example, a restored parent at (100,
        /// 50) sized 800 by 600 with FixedHeight 40 gives an overlay at (100, 50) sized 800 by 40.
        /// Any exception is swallowed, leaving the previous bounds.
        /// </summary>
        public void UpdateWindowSettings()
        {
            try
            {
                if (AppWindow == null || WindowHandle == 0)
                    {
                        return;
                    }

                if (_parentWindow != null)
                {
                    using (var screenUtils = new ScreenUtils(_parentWindow))
                    {
                        var screenRect = screenUtils.GetCurrentScreenBounds(adjustForDpiScaling: true, excludeTaskbar: true);

                        this.MoveAndResize(
                            _parentWindow.WindowState == WindowState.Maximized ? screenRect.Left : _parentWindow.AppWindow.Position.X,
                            _parentWindow.WindowState == WindowState.Maximized ? screenRect.Top : _parentWindow.AppWindow.Position.Y,
                            this.FixedWidth ?? (_parentWindow.WindowState == WindowState.Maximized ? screenRect.Width : _parentWindow.AppWindow.Size.Width),
                            this.FixedHeight ?? (_parentWindow.WindowState == WindowState.Maximized ? screenRect.Height : _parentWindow.AppWindow.Size.Height)
                        );
                    }

                }
                else if (_parentControl != null)
                {
                    // A zero-width or zero-height rectangle is skipped, so the overlay keeps its
                    // last bounds. The int casts truncate fractions, so a left edge of 10.7
                    // becomes 10.
                    var position = _parentControl.GetScreenRect();

                    if (position.Width > 0 && position.Height > 0)
                    {
                        this.AppWindow
                        .MoveAndResize(new RectInt32((int)position.Left, (int)position.Top, this.FixedWidth ?? (int)position.Width, this.FixedHeight ?? (int)position.Height));
                    }
                }
            }
            catch
            {
                // eat
            }
        }

        /// <summary>
        /// Cancelling Closing keeps normal close requests from closing the overlay; Destroying
        /// removes both handlers.
        /// </summary>
        private void SetupClosingHandler()
        {
            AppWindow.Closing += AppWindow_Closing;
            AppWindow.Destroying += AppWindow_Destroying;
        }

        private void AppWindow_Closing(Microsoft.UI.Windowing.AppWindow sender, Microsoft.UI.Windowing.AppWindowClosingEventArgs args)
        {
            args.Cancel = true;
        }
        private void AppWindow_Destroying(Microsoft.UI.Windowing.AppWindow sender, object args)
        {
            AppWindow.Closing -= AppWindow_Closing;
            AppWindow.Destroying -= AppWindow_Destroying;
        }
    }
}
