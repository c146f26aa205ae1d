/*
 * Runs the screen-sharing window, which is at least 942 by 695 and centers itself on screen. Once
 * it loads, it creates a transparent companion window, which is shown, hidden and raised along
 * with it. A close request is cancelled, and both windows are hidden instead. A hidden flag is set
 * by HideWindow and cleared by Show and BringToFront; activations and showDesktopWindows obey it.
 * The main grid's data context holds the view model whose commands run on double-click and on
 * close. Clicks and presses on the window list notify the controller from the service locator.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using MelneDor.HostApp.Applications.ViewModels;
using Tortenex.CrmDesktop.Views.Windows;
using MelneDor.HostApp.Applications.Controllers;
using MelneDor.HostApp.Applications.Views;
using CommonServiceLocator;
using global::Microsoft.UI.Xaml.Markup;

namespace MelneDor.HostApp.Presentation.Views
{
    public partial class AppScreenSharingWindow : WindowBase, IAppScreenSharingView
    {
        /// <summary>
        /// True until the transparent window first activates, so the size bump and centering in
        /// that handler happen once per instance.
        /// </summary>
        private bool _isFirstTime = true;
        /// <summary>
        /// While set, showDesktopWindows leaves the companion hidden and any activation hides the
        /// window again.
        /// </summary>
        private bool _isWindowHidden = false;
        /// <summary>
        /// Null until Loaded runs, which is why every member checks it or uses ?. first.
        /// </summary>
        private TransparentWindow _transparentWindow;
        /// <summary>
        /// Cleared by each Show so that the next activation centers the window one time.
        /// </summary>
        private bool _isCentered = false;

        public AppScreenSharingWindow() : base(Microsoft.UI.Xaml.ElementTheme.Default)
        {
            InitializeComponent();

            // This handler cancels the close, so the same window object can be shown again later.
            AppWindow.Closing += AppScreenSharingWindow_Closing;
            WindowState = WindowState.Restored;
            Width = 942;
            Height = 695;
            // The minimum matches the initial size, so the user can enlarge the window but never
            // shrink it below 942 by 695.
            MinWidth = 942;
            MinHeight = 695;
            WinUIEx.WindowExtensions.SetIcon(this, "VaultLogo.ico");
        }

        /// <summary>
        /// Before Loaded this gives the main window's own handle; afterwards it gives the
        /// transparent companion's handle.
        /// </summary>
        public nint WindowId
        {
            get
            {
                if (_transparentWindow == null) { return WindowHandle; }
                return _transparentWindow.WindowHandle;
            }
        }

        public void SetDataContext(IAppScreenSharingViewModel vm)
        {
            MainGridView.DataContext = vm;
        }

        public bool GetVisible => true;

        private void AppScreenSharingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            //Since firefox seems to have an issue drawing the highlightborder, creating the border as a seperate window as a child of the screen sharing window
            _transparentWindow = new TransparentWindow(this);
            // The handler needs the companion to exist, so it is attached right after creation.
            _transparentWindow.Activated += _transparentWindow_Activated;
        }

        private void _transparentWindow_Activated(object sender, WindowActivatedEventArgs args)
        {
            if (_isFirstTime)
            {
                _isFirstTime = false;

                //need to bump up the size of the child window to get the transparent border to show up (dont know why)
                AppWindow.Resize(new Windows.Graphics.SizeInt32(AppWindow.Size.Width + 1, AppWindow.Size.Height + 1));
                // Centering comes after the resize so that it uses the enlarged size.
                WinUIEx.WindowExtensions.CenterOnScreen(this);
            }
        }

        public void BringToFront()
        {
            _isWindowHidden = false;
            base.BringToFront();

            // The companion is raised after the main window so it ends up above it.
            if (_transparentWindow != null)
            {
                _transparentWindow.BringToFront();
            }
        }

        public void showDesktopWindows()
        {
            // A HideWindow call since the last Show or BringToFront keeps the border hidden here.
            if (!_isWindowHidden)
            {
                _transparentWindow?.Show();
                _transparentWindow?.BringToFront();
            }
        }

        public void hideDesktopWindows()
        {
            _transparentWindow?.Hide();
        }

        public void HideWindow()
        {
            // The flag is set first so an activation that follows the hide hides the window again
            // instead of leaving it visible.
            _isWindowHidden = true;
            Hide();
            _transparentWindow?.Hide();
        }

        private void AppScreenSharingWindow_Closing(Microsoft.UI.Windowing.AppWindow appWindow, Microsoft.UI.Windowing.AppWindowClosingEventArgs e)
        {
            // Cancelling keeps the window alive, so a close only hides it.
            e.Cancel = true;
            HideWindow();
        }

        public new void Show()
        {
            _isWindowHidden = false;
            // Each showing is centered once; later activations keep where the user moved it.
            _isCentered = false;
            base.Show();
            // The flag was just cleared, so the companion is shown whenever it exists.
            showDesktopWindows();
        }

        public new void Close()
        {
            HideWindow();
        }

        private void HandleDoubleClick(object sender, global::Microsoft.UI.Xaml.Input.DoubleTappedRoutedEventArgs e)
        {
            // Depends on SetDataContext having put the view model on the grid.
            var vm = MainGridView.DataContext as IAppScreenSharingViewModel;
            vm.StartSharingCommand.Execute(null);
        }

        private void AppScreenSharingWindow_OnActivated(object sender, WindowActivatedEventArgs args)
        {
            if (!_isCentered)
            {
                _isCentered = true;
                WinUIEx.WindowExtensions.CenterOnScreen(this);
            }

            // An activation while flagged hidden sends the window and its companion back out of
            // sight.
            if (_isWindowHidden)
            {
                HideWindow();
            }
        }

        private void AppScreenSharingWindow_OnClosed(object sender, WindowEventArgs args)
        {
            var vm = MainGridView.DataContext as IAppScreenSharingViewModel;
            // ?. makes this do nothing when no view model was set.
            vm?.ClosedCommand.Execute(null);
        }

        private void WindowListView_OnItemClick(object sender, ItemClickEventArgs e)
        {
            //tell the ScreenMessageHandler that the host is active
            ServiceLocator.Current.GetInstance<IAppScreenSharingController>()?.OnActivated();
        }

        private void WindowListView_OnPointerPressed(object sender, PointerRoutedEventArgs e)
        {
            //tell the ScreenMessageHandler that the host is active
            ServiceLocator.Current.GetInstance<IAppScreenSharingController>()?.OnActivated();
        }
    }
}
