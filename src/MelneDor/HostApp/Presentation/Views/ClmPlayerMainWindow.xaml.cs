/*
 * Hosts the player view model in a window and keeps the window's size limits, resize mode,
 * backdrop, maximize button, title and focus in step with it. When a view model arrives through
 * the data context, the ViewModel setter binds the grid and page and subscribes to the player's
 * properties. Each change is marshalled onto the main thread before it touches the window. Key
 * presses go first to the navigation controls and then to two shortcuts. Activation starts or
 * stops a low-level keyboard hook and forwards activation commands to the view model. Closing asks
 * the view model for permission, and teardown then disposes the subscriptions and detaches the
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using ClmPlayer.Interfaces;
using ClmPlayer.Utils;
using ClmPlayer.View.Controls;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Prism.Events;
using ReactiveUI;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.DisplayFunctions.Perf;
using Tortenex.CrmDesktop.Views.Windows;
using MelneDor.HostApp.Applications.ViewModels;
using WinUIEx;

namespace MelneDor.HostApp.Presentation.Views
{
    public sealed partial class ClmPlayerMainWindow : WindowBase
    {
        /// <summary>
        /// Backing field for ViewModel; AfterClosed sets it to null directly.
        /// </summary>
        VMClmPlayerMainWindow _viewmodel;
        bool _firstActivation;
        IEventAggregator _eventAggregator;

        public VMClmPlayerMainWindow ViewModel
        {
            get { return _viewmodel; }
            set
            {
                _viewmodel = value;
                // The grid and page bindings run before the null check, so assigning null clears
                // them.
                ParentGrid.DataContext = _viewmodel;
                ClmPlayerContainerPage.DataContext = _viewmodel?.ClmPlayerContainerPageVM;

                if (ViewModel != null)
                {
                    // Each subscription goes into _rxDisposables so CleanupRxDisposables can end
                    // it on close. Because WhenAnyValue follows the whole property chain, these
                    // first three keep working if ClmPlayerContainerPageVM or ClmPlayerVM is
                    // replaced.
                    AddRxDisposable(ViewModel
                        .WhenAnyValue(vm => vm.ClmPlayerContainerPageVM.ClmPlayerVM.MinWidth,
                            vm => vm.ClmPlayerContainerPageVM.ClmPlayerVM.MinHeight,
                            vm => vm.ClmPlayerContainerPageVM.ClmPlayerVM.MaxHeight,
                            vm => vm.ClmPlayerContainerPageVM.ClmPlayerVM.ResizeMode)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(_ => { UpdateWindow(); }));

                    AddRxDisposable(ViewModel
                        .WhenAnyValue(x => x.ClmPlayerContainerPageVM.ClmPlayerVM.BorderStyle,
                            x => x.ClmPlayerContainerPageVM.ClmPlayerVM.PresentMode)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(_ => { OnWindowAppearanceChange(); }));

                    AddRxDisposable(ViewModel
                        .WhenAnyValue(x => x.ClmPlayerContainerPageVM.ClmPlayerVM.IsMaximizeButtonEnabled)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(_ => { OnMaximizeButtonChange(); }));

                    // This subscription starts at the current ClmPlayerVM instance, so a later
                    // replacement of ClmPlayerVM is not tracked, unlike the chained paths above.
                    AddRxDisposable(ViewModel.ClmPlayerContainerPageVM.ClmPlayerVM
                        .WhenAnyValue(x => x.SharingThisPresStatus)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(_ => { OnSharingStatusChange(); }));

                    AddRxDisposable(ViewModel.ClmPlayerContainerPageVM.ClmPlayerVM.WhenAnyValue(x => x.Title)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(presTitle => { Title = presTitle; }));

                    StateChanged += Window_StateChanged;
                }
            }
        }

        /// <summary>
        /// Subscriptions created in the ViewModel setter, disposed and emptied by
        /// CleanupRxDisposables.
        /// </summary>
        List<IDisposable> _rxDisposables = new List<IDisposable>();

        public ClmPlayerMainWindow() : base(ElementTheme.Default)
        {
            InitializeComponent();

            _eventAggregator = CommonServiceLocator.ServiceLocator.Current.GetInstance<IEventAggregator>();

            AppWindow.Closing += Window_Closing;

            IsMinimizable = true;
            IsMaximizable = true;
            IsResizable = true;

            // Initial size and limits only; UpdateWindow overwrites MinWidth and MinHeight from
            // the player as soon as a view model is subscribed.
            Width = 1019;
            Height = 643;

            MinWidth = 500;
            MinHeight = 470;

            this.SetIcon("VaultLogo.ico");
        }

        public override void ProcessDataContextChanged(object newDataContext)
        {
            base.ProcessDataContextChanged(newDataContext);

            ViewModel = newDataContext as VMClmPlayerMainWindow;
        }

        void OnWindowAppearanceChange()
        {
            if (ViewModel != null)
            {
                // Passes true only when PresentMode is Present; every other mode passes false.
                SetMicaOrAcrylicBackdrop(ViewModel.ClmPlayerContainerPageVM.ClmPlayerVM.PresentMode ==
                                         ClmPresentState.Present);
            }
        }

        void OnMaximizeButtonChange()
        {
            if (ViewModel != null)
            {
                IsMaximizable = ViewModel.ClmPlayerContainerPageVM.ClmPlayerVM.IsMaximizeButtonEnabled;
            }
        }

        void OnSharingStatusChange()
        {
            // Brings the window forward only when this presentation is being shared and the player
            // is presenting; any other combination leaves the window as it is.
            if (ViewModel.ClmPlayerContainerPageVM.ClmPlayerVM.SharingThisPresStatus ==
                SharingInEngageStatus.Sharing &&
                ViewModel.ClmPlayerContainerPageVM.ClmPlayerVM.IsPresenting)
            {
                Activate();
            }
        }

        void UpdateWindow()
        {
            if (ViewModel != null)
            {
                // WhenAnyValue emits the current values on subscription, so this also runs once
                // right after a view model is assigned.
                MinWidth = ViewModel.ClmPlayerContainerPageVM.ClmPlayerVM.MinWidth;
                MinHeight = ViewModel.ClmPlayerContainerPageVM.ClmPlayerVM.MinHeight;
                MaxHeight = ViewModel.ClmPlayerContainerPageVM.ClmPlayerVM.MaxHeight;
                ResizeMode = ViewModel.ClmPlayerContainerPageVM.ClmPlayerVM.ResizeMode;
            }
        }

        private void Window_KeyDown(object sender, KeyRoutedEventArgs e)
        {
            // Modifier state is read once and shared by the navigation check and both shortcut
            // tests.
            var keyModifiers = Tortenex.CrmDesktop.DisplayFunctions.Keyboard.GetModifierKeys();

            // Check if the key event was processed by the Navbar
            var isNavbarKeyProcessed =
                this.ViewModel.ClmPlayerContainerPageVM.ClmPlayerVM.NaviControls.ProcessNaviKey(e.Key,
                    keyModifiers, null);

            // The navigation controls get the key first; the shortcuts below are only tested when
            // they decline it.
            if (isNavbarKeyProcessed)
            {
                // Set Handled to true to prevent further processing of the event
                e.Handled = true;
            }
            else if (e.Key == Windows.System.VirtualKey.Enter &&
                     (keyModifiers & Windows.System.VirtualKeyModifiers.Control) != 0 &&
                     (keyModifiers & Windows.System.VirtualKeyModifiers.Shift) != 0)
            {
                // Handle "Ctrl+Shift+Enter" to presentMode
                ViewModel.ClmPlayerContainerPageVM.ClmPlayerVM.VMBottomNavBar.PresentModeCmd.Execute(null);
                e.Handled = true;
            }
            else if (e.Key == Windows.System.VirtualKey.F5 &&
                     (keyModifiers & Windows.System.VirtualKeyModifiers.Menu) != 0 &&
                     ViewModel.ClmPlayerContainerPageVM.ClmPlayerVM.VMBottomNavBar.CanPresenterView)
            {
                // Handle "Alt + F5" to presenterView
                ViewModel.ClmPlayerContainerPageVM.ClmPlayerVM.VMBottomNavBar.PresenterViewCmd.Execute(null);
                e.Handled = true;
            }
        }

        private void Window_Closing(Microsoft.UI.Windowing.AppWindow appWindow,
            Microsoft.UI.Windowing.AppWindowClosingEventArgs args)
        {
            // The hook is stopped before the view model decides; if the close is cancelled, it
            // stays off until Window_Activated sees a non-deactivated state.
            LowLevelKeyboardHookHelper.StopHandlingWindowKey();

            // BeforeWindowClosing returning false cancels the close and keeps the window open.
            args.Cancel = !ViewModel.BeforeWindowClosing(this);

            if (!args.Cancel)
            {
                // Teardown runs only when the close goes ahead; a cancelled close keeps the page
                // content and the subscriptions.
                this.ClmPlayerContainerPage.Content = null;
                this.CleanupRxDisposables();
            }
        }

        private void Window_Activated(object sender, WindowActivatedEventArgs args)
        {
            if (_firstActivation)
            {
                _firstActivation = true;
                WindowStyle = WindowStyle.ToolWindow;
            }

            // Any state other than Deactivated, whether pointer or code activation, counts as
            // active.
            if (args.WindowActivationState != WindowActivationState.Deactivated)
            {
                LowLevelKeyboardHookHelper.StartHandlingWindowKey();
                ViewModel?.ActivatedCommand.Execute(null);
            }
            else
            {
                LowLevelKeyboardHookHelper.StopHandlingWindowKey();

                if (ViewModel != null)
                {
                    ViewModel.DeactivatedCommand.Execute(null);

                    // Guards only the container page VM; ClmPlayerVM is dereferenced without a
                    // check.
                    if (ViewModel.ClmPlayerContainerPageVM != null)
                    {
                        ViewModel.ClmPlayerContainerPageVM.ClmPlayerVM.CheckActionToolbarState();
                    }
                }
            }
        }

        private void Window_StateChanged(object sender, WindowStateChangedEventArgs args)
        {
            // Acts only when this window raised the event, not another WindowBase.
            if (this == sender as WindowBase)
            {
                // The selection is scrolled into view before the player is told the new state.
                ViewModel?.ClmPlayerContainerPageVM?.ClmPlayerVM?.ScrollToSelection();
                ViewModel?.ClmPlayerContainerPageVM?.ClmPlayerVM?.UpdateWindowState(args.NewState);
            }
        }

        private void Window_LocationChanged(object sender, Windows.Graphics.PointInt32 pointInt32)
        {
        }

        /// <summary>
        /// Runs after the window has closed; stopping the hook again covers closes that bypassed
        /// Window_Closing.
        /// </summary>
        protected override void AfterClosed()
        {
            base.AfterClosed();
            LowLevelKeyboardHookHelper.StopHandlingWindowKey();
            ClmPlayerContainerPage?.CleanUpTransparentWindows();

            if (AppWindow != null)
            {
                AppWindow.Closing -= Window_Closing;
            }

            Activated -= Window_Activated;
            StateChanged -= Window_StateChanged;
            PositionChanged -= Window_LocationChanged;

            if (this.ClmPlayerContainerPage != null)
            {
                this.ClmPlayerContainerPage.KeyDown -= Window_KeyDown;
                // The page reference becomes null here, which is why the earlier access uses a
                // null-conditional call.
                this.ClmPlayerContainerPage = null;
            }

            // The field is assigned directly, bypassing the setter, so no DataContext is
            // reassigned and no subscription is added.
            _viewmodel = null;

            // If Window_Closing already cleaned up, the list is empty and this call does nothing.
            this.CleanupRxDisposables();
        }

        protected void AddRxDisposable(IDisposable disposable)
        {
            _rxDisposables.Add(disposable);
        }

        protected void CleanupRxDisposables()
        {
            // Every subscription is disposed and the list is then emptied, so later calls have
            // nothing to dispose.
            _rxDisposables.ForEach(x =>
            {
                x.Dispose();
                x = null;
            });
            _rxDisposables.Clear();
        }
    }
}
