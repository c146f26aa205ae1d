/*
 * Hosts the media library shell: a navigation view whose selection shows either the media library
 * grid or a page in SunshineRootFrame, plus hosting for modals, a busy overlay and tooltips for
 * disabled items. The constructor subscribes to the root view model on the main thread scheduler,
 * and ParentGrid_Loaded connects the navigation service to the frame and attaches the app window's
 * Closing handler. When a nav item is selected, MainNavigationView_OnSelectionChanged navigates.
 * Frame_Navigated then stores the nav item that matches the new page in _currentlySelectedNavItem,
 * and RefreshSelectedNavItem and SelectInitialNavItem push that item back into the view. A close
 * goes through only after CloseAppAsync has set _closeSignaled and CanQuitApp passes; only then
 * are subscriptions disposed and the service handler detached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CommonServiceLocator;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using ClmPlayer.Interfaces;
using Tortenex.CrmDesktop.Common.Features;
using Prism.Events;
using ReactiveUI;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Interfaces.Services.MediaLibrary;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Universal.Interfaces;
using Tortenex.CrmDesktop.ValroNor;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.Views.Controls;
using Tortenex.CrmDesktop.Views.Features;
using Tortenex.CrmDesktop.Views.Windows;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.Controllers;
using MelneDor.HostApp.Applications.Services;
using MelneDor.HostApp.Applications.ViewModels;
using MelneDor.HostApp.Applications.ViewModels.Interfaces;
using MelneDor.HostApp.Presentation.ViewModels;
using SeltaVo.Navigation;
using SeltaVo.Sync.AutoSyncMerge;
using SeltaVo.View.SettingsPane;
using SeltaVo.ViewModel;
using Windows.Foundation;
using WinUIEx;

namespace MelneDor.HostApp.Presentation.Views
{
    public partial class MediaLibraryWindow : WindowBase, IMediaLibraryWindow
    {
        /// <summary>
        /// Its Frame is set to SunshineRootFrame on the first Loaded, and all later navigation goes
        /// through it.
        /// </summary>
        private readonly INavigationServiceBase _navigationService;
        /// <summary>
        /// Loaded can fire more than once, so this guards the one-time frame hookup; the Closing
        /// handler is reattached on every load.
        /// </summary>
        private bool _isInitialized;

        private IMediaLibraryRootVM _viewModel;
        
        /// <summary>
        /// Set on every z-order change, so when the window returns to the top, the time since it
        /// last changed order is logged as background time.
        /// </summary>
        private DateTime? _ActivationStatusChangeTime;
        /// <summary>
        /// Set by Window_Closed; after that AppWindowOnClosing no longer cancels anything and
        /// CloseAppAsync reports exiting.
        /// </summary>
        private bool _closingApplication;
        /// <summary>
        /// Set only by CloseAppAsync once exit is approved; while false, AppWindowOnClosing cancels
        /// every close.
        /// </summary>
        private bool _closeSignaled;

        /// <summary>
        /// Last nav item chosen by the user or matched to the frame's page; the modal context item
        /// is never stored here, so it can be restored after a modal.
        /// </summary>
        private object _currentlySelectedNavItem;

        /// <summary>
        /// At most one dialog is tracked; ShowDialog hides this one before showing another.
        /// </summary>
        private ContentDialog _currentDialog; // Track current dialog reference
        private readonly IEventAggregator _eventAggregator;
        private ToolTip _naviToolTip;
        /// <summary>
        /// Incremented on each busy-state event so that only the newest event may change the
        /// overlay.
        /// </summary>
        private int _busyStateVersion;

        /// <summary>
        /// While false, a close request minimizes the window and hides it from the taskbar instead
        /// of closing it.
        /// </summary>
        public bool AllowClose { get; set; } = false;

        /// <summary>
        /// Holds the constructor's subscriptions; CleanupRxDisposables disposes them and sets the
        /// list to null.
        /// </summary>
        private List<IDisposable> _rxDisposables = new List<IDisposable>();

        /// <summary>
        /// The window starts at its minimum width and height.
        /// </summary>
        private double AppWindowMinWidth => 1500;

        private double AppWindowMinHeight => 695;

        public MediaLibraryWindow(IMediaLibraryRootVM viewModel, INavigationServiceBase navigationService, IEventAggregator eventAggregator)
            : base(ElementTheme.Default)
        {
            InitializeComponent();

            IsMinimizable = true;
            IsMaximizable = true;
            IsResizable = true;

            SetMicaOrAcrylicBackdrop(true);

            this.MinWidth = AppWindowMinWidth;
            this.Width = AppWindowMinWidth;

            this.MinHeight = AppWindowMinHeight;
            this.Height = AppWindowMinHeight;

            _navigationService = navigationService;
            _eventAggregator = eventAggregator;

            _viewModel = viewModel;

            // ParentGrid gets the view model as well, so bindings inside the grid resolve against
            // it.
            this.DataContext = _viewModel;
            ParentGrid.DataContext = _viewModel;

            UpdateTitleBarButtonTheme();

            this.SetIcon("VaultLogo.ico");

            // Each subscription runs on the main thread scheduler because it touches UI elements,
            // and is kept so it can be disposed when the window really closes.
            if (_viewModel != null)
            {
                // A change to RefreshSelectCount asks for the selected item to be recomputed, for
                // example when the modal context item appears or hides.
                AddRxDisposable(
                    _viewModel.ModalContextNavVm.WhenAnyValue(x => x.RefreshSelectCount)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe((_) =>
                        {
                            RefreshSelectedNavItem();
                        }));

                AddRxDisposable(
                    _viewModel.WhenAnyValue(x => x.AllNavItems)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe((_) =>
                        {
                            RefreshSelectedNavItem();
                        }));

                // The initial selection happens once InitializationComplete passes WhenTrue;
                // SelectInitialNavItem then acts only if nothing has been selected yet.
                AddRxDisposable(
                    _viewModel.WhenAnyValue(x => x.InitializationComplete)
                        .WhenTrue()
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe((_) =>
                        {
                            SelectInitialNavItem();
                        }));

                AddRxDisposable(
                    _viewModel.WhenAnyValue(x => x.IsMainNavigationPaneVisible)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe((_) =>
                        {
                            OnMainNavigationPaneVisibleChanged();
                        }));

                AddRxDisposable(
                    _viewModel.WhenAnyValue(x=>x.WindowTitle)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_=>
                    {
                        this.Title = _viewModel.WindowTitle;
                    }));

                // The handler is async, so a new ModalVM can arrive while a dialog is still
                // awaited; ShowDialog then hides the older dialog before showing the new one.
                AddRxDisposable(
                    _viewModel.WhenAnyValue(x => x.ModalVM)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(async vm =>
                            {
                                // The two Microsoft modals become dialogs; every other modal view model
                                // (null clears it) is shown by the view registered for it.
                                switch (vm)
                                {
                                    case MSResponseModalVM:
                                        await ShowDialog<MSAuthResult>(vm);
                                        break;
                                    case MSSignInModalVM:
                                        await this.ShowDialog<MSSignInModal>(vm, ContentDialogButton.Primary);
                                        break;
                                    default:
                                        ModalViewHost.ViewModel = vm;
                                        break;
                                }
                            }));
            }


            // State changes are forwarded to an open CLM player; this handler is detached again
            // when a close goes through.
            this.StateChanged += MediaLibraryWindow_StateChanged;

            // The busy service is resolved through the service locator, which outlives the window,
            // so this handler is removed in AppWindowOnClosing.
            ServiceLocator.Current.GetInstance<IApplicationTapHandlingService>().BusyStateChanged += OnBusyStateChanged;
        }

        /// <summary>
        /// Shows a ContentDialog of type T bound to vm, with the app's default dialog style, and
        /// completes when the dialog closes.
        /// </summary>
        private async Task ShowDialog<T>(object vm, ContentDialogButton defaultBtn = ContentDialogButton.None)
            where T : ContentDialog, new()
        {
            if (_currentDialog != null)
            {
                // Only one ContentDialog can be open at a time, so the current one is hidden, and
                // the 50 ms wait gives it time to close before the next ShowAsync.
                _currentDialog.Hide();
                _currentDialog = null;
                await Task.Delay(50);
            }

            var modal = new T
            {
                XamlRoot = this.XamlRoot,
                DataContext = vm,
                DefaultButton = defaultBtn,
                Style = Application.Current.Resources["DefaultContentDialogStyle"] as Style
            };

            _currentDialog = modal;

            try
            {
                await modal.ShowAsync();
            }
            finally
            {
                // A newer dialog may have replaced this one while it was awaited; clearing only on
                // a match keeps the newer reference.
                if (_currentDialog == modal)
                {
                    _currentDialog = null;
                }
            }
        }

        private void OnMainNavigationPaneVisibleChanged()
        {
            if (_viewModel == null)
            {
                return;
            }

            // While the main pane is hidden, the content border is hidden too.
            MainNavigationView.HideContentBorder(!_viewModel.IsMainNavigationPaneVisible);
        }

        private void MediaLibraryWindow_StateChanged(object sender, WindowStateChangedEventArgs args)
        {
            // Acts only on this window's own state events and passes the new state to the CLM
            // player open in single-window layout, if there is one.
            if (this == sender as WindowBase)
            {
                IVMClmPlayer currentClmPlayer = ServiceLocator.Current.GetInstance<IClmPlayerService>()?.SingleWindowCurrentlyOpenClmPlayerInfo?.ClmPlayer;
                currentClmPlayer?.UpdateWindowState(args.NewState);
            }
        }

        /// <summary>
        /// Runs after every frame navigation; it swaps the visible grid, prepares the single-window
        /// player, and syncs the stored nav item.
        /// </summary>
        private void Frame_Navigated(object sender, NavigationEventArgs e)
        {
            bool isMediaLibrary = e.SourcePageType == typeof(MediaLibraryPlaceholderPage);
            SunshineNavPaneGrid.Visibility = isMediaLibrary ? Visibility.Collapsed : Visibility.Visible;
            MediaLibraryGrid.Visibility = isMediaLibrary ? Visibility.Visible : Visibility.Collapsed;

            if (isMediaLibrary && IClmWindowingLayout.IsSingleWindow)
            {
                // In single-window layout, returning to the media library clears the player info
                // before any presentation is selected.
                ServiceLocator.Current.GetInstance<IClmPlayerService>().CleanupPlayerInfo();

                IMediaLibraryClmPresentationViewModel selectPres = e.Parameter as IMediaLibraryClmPresentationViewModel;
                if (selectPres != null)
                {
                    // Delayed Action since media library page may not have navigated to page yet
                    ForceOnUILow(() =>
                    {
                        MediaLibraryControl.SelectAndScrollIntoView(selectPres);
                    });
                }

            }

            // Workaround, we have to manually select the Nav Item sometimes due to NavigationView shortcomings instead of binding it normally.
            if (isMediaLibrary)
            {
                // The media library page is a placeholder, so the stored item is looked up by nav
                // type rather than by page type.
                _currentlySelectedNavItem = (MainNavigationView.MenuItemsSource as IList<INavVM>)?.FirstOrDefault(x => x is MediaLibraryNavVM navVm && navVm.NavType == MediaLibraryNavType.MediaLibrary);
            }
            else if (e.SourcePageType != null)
            {
                // Menu and footer items are searched together; when there are no footer items,
                // only the menu list is used.
                var (x, y) = (MainNavigationView.MenuItemsSource as IList<INavVM>, MainNavigationView.FooterMenuItemsSource as IList<INavVM>);
                var collection = y != null ? x?.Concat(y)?.ToList() : x; // Handle null case

                // An item whose page and parameter both match wins; otherwise the first item for
                // that page is taken. For example, if two items target OptionsPage and neither
                // holds the navigation's parameter object, the first OptionsPage item is chosen.
                _currentlySelectedNavItem = collection?.FirstOrDefault(x => x is VmTortenexSunriseBottomBarItem vmNavigationItem
                                                                              && vmNavigationItem.DestinationPage?.FullName == e.SourcePageType.FullName
                                                                              && vmNavigationItem.NavigationParameter == e.Parameter) ??
                                           collection?.FirstOrDefault(x => x is VmTortenexSunriseBottomBarItem vmNavigationItem
                                                                            && vmNavigationItem.DestinationPage?.FullName == e.SourcePageType.FullName);
            }
            else
            {
                // With no source page, no nav item is stored.
                _currentlySelectedNavItem = null;
            }
        }

        private void RefreshSelectedNavItem()
        {
            // The modal context item wins only while a modal page is shown and that item is
            // visible; otherwise the stored item is used.
            object item = _viewModel.IsNavigatedToModalPage && (_viewModel.ModalContextNavVm?.IsVisible ?? false) ? _viewModel.ModalContextNavVm : _currentlySelectedNavItem;

            if (item is INavVM navItem && !navItem.IsEnabled)
            {
                // A disabled target falls back to the first item that is enabled and visible; if
                // none exists, the selection becomes null.
                item = _viewModel.AllNavItems.FirstOrDefault(x => x.IsEnabled && x.IsVisible);
            }
            MainNavigationView.SelectedItem = item;
        }

        private void SelectInitialNavItem()
        {
            if (_currentlySelectedNavItem == null)
            {
                // Falls back to the first menu item; footer items are never chosen here.
                _currentlySelectedNavItem = (MainNavigationView.MenuItemsSource as IList<INavVM>)?.FirstOrDefault();
                MainNavigationView.SelectedItem = _currentlySelectedNavItem;
            }
        }


        /// <summary>
        /// Decides on the UI thread whether the app may exit. It may when Window_Closed has already
        /// run or CanQuitApp passes; otherwise the app is brought to the front. A true result sets
        /// _closeSignaled so that the next Closing event goes through.
        /// </summary>
        public async Task<bool> CloseAppAsync()
        {
            bool exiting = false;
            try
            {
                await DispatcherHelper.CheckBeginInvokeOnUiAsync(() =>
                {
                    // Work inside the dispatcher callback sets the captured flag, which is read
                    // only after the awaited invoke returns.
                    if (_closingApplication)
                        exiting = true;
                    else if (CanQuitApp())
                        exiting = true;
                    else
                        SeltaVo.App.BringToFront();
                });
            }
            catch
            {
                // In the event that the UI thread is not available, then just exit in a non graceful way.
                exiting = true;
            }

            if (exiting)
            {
                _closeSignaled = true;
            }

            return exiting;
        }

        /// <summary>
        /// Detaching on unload keeps the app window from calling into an unloaded grid.
        /// </summary>
        private void ParentGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            // Remove app window Closing event handling on window base
            if (SeltaVo.App.AppWindow != null)
                SeltaVo.App.AppWindow.Closing -= AppWindowOnClosing;
        }

        private void ParentGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_isInitialized)
            {
                _isInitialized = true;

                _navigationService.Frame = SunshineRootFrame;
                _navigationService.Frame.Navigated += Frame_Navigated;
            }

            // Removing before adding means repeated Loaded events never attach the handler twice.
            SeltaVo.App.AppWindow.Closing -= AppWindowOnClosing;
            SeltaVo.App.AppWindow.Closing += AppWindowOnClosing;
        }

        /// <summary>
        /// Cancels any close that has not been approved. When AllowClose is false, the window is
        /// always minimized and hidden from the taskbar. Even with AllowClose true, the close still
        /// needs both CanQuitApp and _closeSignaled. Only an uncancelled close releases the
        /// subscriptions and the handlers.
        /// </summary>
        private void AppWindowOnClosing(AppWindow sender, AppWindowClosingEventArgs e)
        {
            if (_closingApplication) return;

            if (!AllowClose)
            {
                e.Cancel = true;

                this.WindowState = WindowState.Minimized;
                this.ShowInTaskBar = false;
            }

            // For example, with AllowClose true but CloseAppAsync never called, _closeSignaled is
            // false, so the close is cancelled and the window stays open.
            if (!CanQuitApp() || !_closeSignaled)
            {
                e.Cancel = true;
            }

            
            if(!e.Cancel)
            {
                CleanupRxDisposables();

                // Cleanup references from ServiceLocator since defunct this class will not get garbage collected
                ServiceLocator.Current.GetInstance<IApplicationTapHandlingService>().BusyStateChanged -= OnBusyStateChanged;
                this.StateChanged -= MediaLibraryWindow_StateChanged;
            }
        }

        /// <summary>
        /// Returns false only when the current page asks for a close warning or a signature popup
        /// is open. A missing page, or any exception during the checks, allows the exit.
        /// </summary>
        private bool CanQuitApp()
        {
            try
            {
                // window main frame page could be null if closed while early in the initialization phase
                var currentPageType = SunshineRootFrame.CurrentSourcePageType;
                if (currentPageType == null)
                {
                    return true;
                }

                if (ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().ShowCloseWarningForPage(currentPageType))
                {
                    return false;
                }

                var popups = VisualTreeHelper.GetOpenPopups(this);
                if (ServiceLocator.Current.GetInstance<IPopupNavigationChecker>().IsSignaturePopupOpen(popups))
                {
                    return false;
                }
            }
            catch (Exception)
            {
                // in case we are in a bad state just ignore this check
            }

            return true;
        }

        /// <summary>
        /// Marks that the app is closing, so later Closing events and CloseAppAsync calls let the
        /// exit go through.
        /// </summary>
        private async void Window_Closed(object sender, WindowEventArgs args)
        {
            _closingApplication = true;
        }

        /// <inheritdoc/>
        protected override void AfterWindowChanged(AppWindowChangedEventArgs appWindowChangedEventArgs)
        {
            base.AfterWindowChanged(appWindowChangedEventArgs);

            if (appWindowChangedEventArgs.DidZOrderChange)
            {
                if (appWindowChangedEventArgs.IsZOrderAtTop)
                {
                    if (_ActivationStatusChangeTime.HasValue)
                    {
                        TimeSpan? totalAppActivationForeServicelocatorgroundTime = DateTime.Now - _ActivationStatusChangeTime;
                        ServiceLocator.Current.GetInstance<ILogWrapper>().Info(string.Format(CultureInfo.InvariantCulture, "Engage Host App Metrics: {0:0.000} seconds in background", totalAppActivationForeServicelocatorgroundTime?.TotalSeconds));
                    }
                    _ActivationStatusChangeTime = DateTime.Now;

                    ServiceLocator.Current.GetInstance<IAppScreenSharingController>()?.OnActivated(); // Only do this once we can see the window
                }
                else
                {
                    _ActivationStatusChangeTime = DateTime.Now;
                }
            }

            // Undoes the taskbar hiding that AppWindowOnClosing applies, once the window is no
            // longer minimized.
            if (base.WindowState != WindowState.Minimized && base.ShowInTaskBar == false)
            {
                // Show ShowInTaskbar only if not minimizing (Tray icon allows to bring to front)
                base.ShowInTaskBar = true;
            }
        }

        /// <summary>
        /// Turns a nav selection into navigation. Bottom-bar items go through VmBottomBar, and
        /// media library items go through the navigation map. Every other media library item has
        /// IsSelected cleared.
        /// </summary>
        private void MainNavigationView_OnSelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs args)
        {
            VmTortenexSunriseBottomBarItem selectedItem = args.SelectedItem as VmTortenexSunriseBottomBarItem;
            MediaLibraryNavVM navSelectedItem = args.SelectedItem as MediaLibraryNavVM;

            _viewModel.VmBottomBar?.UpdateSelectedItem(selectedItem);

            foreach (var navItem in _viewModel.AllNavItems.OfType<MediaLibraryNavVM>())
            {
                navItem.IsSelected = navItem.Equals(navSelectedItem);
            }

            if (args.SelectedItem != null)
            {
                // The modal context item is not stored, so RefreshSelectedNavItem can go back to
                // the earlier item when the modal ends.
                if (args.SelectedItem != _viewModel.ModalContextNavVm)
                {
                    _currentlySelectedNavItem = args.SelectedItem;
                }

                if (selectedItem != null)
                {
                    // The options page is given the app settings view model as its parameter
                    // before navigating.
                    if (selectedItem.DestinationPage?.Name == nameof(OptionsPage))
                    {
                        selectedItem.NavigationParameter = _viewModel.MediaLibraryViewModel.AppSettingsVM;
                    }
                    _viewModel.VmBottomBar?.GoToPage(selectedItem);
                }

                // The media library entry navigates to the placeholder page, which Frame_Navigated
                // then answers by showing MediaLibraryGrid; nav types missing from this map do not
                // navigate.
                Dictionary<MediaLibraryNavType, (Type pageType, object parameter)> navigationMap = new()
                {
                    { MediaLibraryNavType.MediaLibrary, (typeof(MediaLibraryPlaceholderPage), null) },
                    { MediaLibraryNavType.Settings, (typeof(AppSettingsControl), _viewModel.MediaLibraryViewModel.AppSettingsVM) }
                };

                if (navSelectedItem != null && navigationMap.ContainsKey(navSelectedItem.NavType))
                {
                    var (pageType, parameter) = navigationMap[navSelectedItem.NavType];
                    _navigationService.Navigate(pageType, parameter);
                }
            }
        }

        protected void AddRxDisposable(IDisposable disposable)
        {
            _rxDisposables.Add(disposable);
        }

        /// <summary>
        /// After cleanup the list is null, so this is meant to run once, as the final step of a
        /// close that goes through.
        /// </summary>
        protected void CleanupRxDisposables()
        {
            _rxDisposables.ForEach(x =>
            {
                x.Dispose();
                x = null;
            });
            _rxDisposables.Clear();
            _rxDisposables = null;
        }

        /// <summary>
        /// Opening and closing the pane keeps IsContentVisible on the modal context item in step
        /// with the pane.
        /// </summary>
        private void MainNavigationView_OnPaneOpening(NavigationView sender, object args)
        {
            if (_viewModel?.ModalContextNavVm != null)
            {
                _viewModel.ModalContextNavVm.IsContentVisible = true;
            }
        }

        private void MainNavigationView_OnPaneClosing(NavigationView sender, NavigationViewPaneClosingEventArgs args)
        {
            if (_viewModel?.ModalContextNavVm != null)
            {
                _viewModel.ModalContextNavVm.IsContentVisible = false;
            }
        }

        /// <summary>
        /// After a resize, open popups whose content is a ModalBackgroundGrid are sized to the
        /// window bounds, so the modal background still covers the whole window.
        /// </summary>
        private void MediaLibraryWindow_OnSizeChanged(object sender, WindowSizeChangedEventArgs args)
        {
            if (XamlRoot == null)
            {
                return;
            }

            IReadOnlyList<Popup> popups = VisualTreeHelper.GetOpenPopupsForXamlRoot(XamlRoot);
            foreach (Popup popup in popups)
            {
                if (popup?.Child is UserControl userControl && userControl.Content is ModalBackgroundGrid modalBackgroundGridControl)
                {
                    userControl.Width = Bounds.Width;
                    userControl.Height = Bounds.Height;
                }
                else if (popup?.Child is ModalBackgroundGrid modalBackgroundGridUserControl) // required in one case where the user control is not something that inherits from UIElement things like ReminderSetUserControl
                {
                    modalBackgroundGridUserControl.Width = Bounds.Width;
                    modalBackgroundGridUserControl.Height = Bounds.Height;
                }
            }
        }

        private void Window_Activated(object sender, WindowActivatedEventArgs args)
        {
            // Any activation state other than Deactivated, including code and pointer activation,
            // counts as active.
            _viewModel?.OnWindowActivated(args.WindowActivationState != WindowActivationState.Deactivated);
        }

        /// <summary>
        /// The hit test uses the element's own coordinates, with the right and bottom edges
        /// excluded; with a width of 200, X = 200 returns false.
        /// </summary>
        private bool IsCursorOverElement(FrameworkElement element, PointerRoutedEventArgs e)
        {
            var position = e.GetCurrentPoint(element).Position;
            var bounds = element.ActualWidth;
            var height = element.ActualHeight;

            if (position.X >= 0 && position.X < bounds && position.Y >= 0 && position.Y < height)
            {
                return true;
            }

            return false;
        }

        private ToolTip NaviToolTip => _naviToolTip ??= new ToolTip();

        /// <summary>
        /// While no modal or prompt is shown, a disabled nav item under the pointer that has a
        /// non-blank ToolTip gets that text shown above it. The tooltip is attached to ParentGrid.
        /// In every other case the tooltip is closed and its content cleared.
        /// </summary>
        private void ParentGrid_PointerMoved(object sender, PointerRoutedEventArgs e)
        {
            if (_viewModel is { IsShowingModalOrPrompt: false })
            {
                var navi = MainNavigationView.GetDescendantsOfType<NavigationViewItem>()
                    .FirstOrDefault(x => !x.IsEnabled && IsCursorOverElement(x, e));
                
                if (navi != null && navi.DataContext is INavVM vm && !string.IsNullOrWhiteSpace(vm.ToolTip))
                {
                    // Transforming to null gives the item's position in window coordinates, which
                    // PlacementRect uses to place the tooltip above the item.
                    var transform = navi.TransformToVisual(null);
                    var rect = new Windows.Foundation.Rect(
                        transform.TransformPoint(new Point(0, 0))
                               .X,
                        transform.TransformPoint(new Point(0, 0))
                               .Y,
                        navi.ActualWidth,
                        navi.ActualHeight);

                    ToolTipService.SetToolTip(ParentGrid,
                        NaviToolTip);
                    NaviToolTip.Content = vm.ToolTip;
                    NaviToolTip.PlacementRect = rect;
                    NaviToolTip.Placement = PlacementMode.Top;
                    NaviToolTip.Visibility = Visibility.Visible;
                    NaviToolTip.IsOpen = true;
                    return;
                }
            }

            NaviToolTip.IsOpen = false;
            NaviToolTip.Visibility = Visibility.Collapsed;
            if (NaviToolTip.Content != null)
            {
                NaviToolTip.Content = null;
            }

            return;
        }

        /// <summary>
        /// Each event takes a new version number and applies only if it is still the newest on the
        /// UI thread. For example, a not-busy event (version 5) waits 100 ms; if a busy event
        /// (version 6) arrives in that time, version 5 is dropped and the overlay stays visible.
        /// </summary>
        private async void OnBusyStateChanged(object sender, bool isBusy)
        {
            int version = System.Threading.Interlocked.Increment(ref _busyStateVersion);

            if (!isBusy)
            {
                await Task.Delay(100); // slight delay so the busy indicator doesn't flash up on long running process that reset
            }

            await DispatcherHelper.CheckBeginInvokeOnUiAsync(() =>
            {
                // A newer busy state has arrived since this one, so this one is dropped.
                if (version != System.Threading.Volatile.Read(ref _busyStateVersion))
                {
                    return;
                }

                BusyOverlay.Visibility = isBusy ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        private void BusyOverlay_OnTapped(object sender, TappedRoutedEventArgs e)
        {
            e.Handled = true; // swallow tap events while the busy overlay is up
        }

        /// <summary>
        /// The full text appears as a tooltip only while the text is trimmed; otherwise the tooltip
        /// is removed.
        /// </summary>
        private void TabText_IsTextTrimmedChanged(TextBlock sender, IsTextTrimmedChangedEventArgs args)
        {
            if (sender.IsTextTrimmed)
            {
                ToolTipService.SetToolTip(sender, sender.Text);
            }
            else
            {
                ToolTipService.SetToolTip(sender, null);
            }
        }
    }
}
