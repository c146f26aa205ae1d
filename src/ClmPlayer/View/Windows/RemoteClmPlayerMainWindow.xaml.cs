/*
 * Hosts the remote CLM player control in its own window and keeps the window in step with that
 * player's view model. Assigning ViewModel binds the control and title, then subscribes to player
 * properties through ReactiveUI. Each change is marshalled to the main thread and copied into
 * window size limits, resize mode, backdrop, maximize button and window state. A close request is
 * cancelled and handed to the view model, and activation toggles a low-level keyboard hook and the
 * view model's activation commands. AfterClosed detaches handlers, drops references and disposes
 * the stored subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using ReactiveUI;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Views.Windows;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI;
using WinUIEx;

namespace ClmPlayer.View.Windows
{
    /// <summary>
    /// The window that contains the remote clm player. 
    /// This window is needed for the Presenter module because it exists solely to show the user the ClmPlayerPage
    /// </summary>
    public partial class RemoteClmPlayerMainWindow : WindowBase
    {
        /// <summary>
        /// Backing field for ViewModel, set to null again in AfterClosed.
        /// </summary>
        private ViewModel.VMRemoteClmPlayerMainWindow _viewmodel;

        /// <summary>
        /// Hides the base ViewModel with the remote player type. Both the value and its VMClmPlayer
        /// must be non-null when assigned, because they are read before any null check. Each
        /// assignment adds four more subscriptions to _rxDisposables, which are only disposed in
        /// AfterClosed.
        /// </summary>
        public new ViewModel.VMRemoteClmPlayerMainWindow ViewModel
        {
            get { return _viewmodel; }
            set
            {
                _viewmodel = value;
                RemoteClmPlayer.DataContext = _viewmodel.VMClmPlayer;
                Title = _viewmodel.VMClmPlayer.Title;

                if (ViewModel != null)
                {
                    // WhenAnyValue also emits the current values on subscribe, so UpdateWindow
                    // runs once at once. A change to any of the four properties then reapplies all
                    // four.
                    AddRxDisposable(ViewModel.WhenAnyValue(vm => vm.VMClmPlayer.MinWidth, vm => vm.VMClmPlayer.MinHeight, vm => vm.VMClmPlayer.MaxHeight, vm => vm.VMClmPlayer.ResizeMode)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(x => UpdateWindow()));

                    AddRxDisposable(ViewModel.WhenAnyValue(x => x.VMClmPlayer.BorderStyle)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(x => OnWindowAppearanceChange()));

                    AddRxDisposable(ViewModel.WhenAnyValue(x => x.VMClmPlayer.IsMaximizeButtonEnabled)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(x => OnMaximizeButtonChange()));

                    AddRxDisposable(ViewModel.WhenAnyValue(x => x.VMClmPlayer.CurrentViewState)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(x => OnViewStateChanged()));
                }
            }
        }

        /// <summary>
        /// Collects every subscription made in the ViewModel setter until CleanupRxDisposables
        /// disposes them.
        /// </summary>
        private List<IDisposable> _rxDisposables = new List<IDisposable>();

        /// <summary>
        /// The 1019x643 size and 500x470 minimum apply until the view model's limits replace them
        /// through UpdateWindow.
        /// </summary>
        public RemoteClmPlayerMainWindow()
        {
            this.InitializeComponent();
            // This handler is detached again in AfterClosed.
            AppWindow.Closing += Window_Closing;
            IsMinimizable = true;
            IsMaximizable = true;
            IsResizable = true;
            Width = 1019;
            Height = 643;
            MinWidth = 500;
            MinHeight = 470;
            this.SetIcon("VaultLogo.ico");
        }

        /// <summary>
        /// The BorderStyle value itself is never read, so any change just reapplies the same
        /// backdrop.
        /// </summary>
        private void OnWindowAppearanceChange()
        {
            // The window always has an acrylic backdrop.
            if (ViewModel != null)
            {
                SetMicaOrAcrylicBackdrop(true);
            }
        }

        private void OnMaximizeButtonChange()
        {
            if (ViewModel != null)
            {
                this.IsMaximizable = ViewModel.VMClmPlayer.IsMaximizeButtonEnabled;
            }
        }

        private void OnViewStateChanged()
        {
            if (ViewModel != null)
            {
                // A view state other than these three leaves WindowState as it is.
                switch (ViewModel.VMClmPlayer.CurrentViewState)
                {
                    case ClmPlayer.ViewModel.VMRemoteClmPlayer.ViewState.Maximized:
                        this.WindowState = Tortenex.CrmDesktop.Views.Windows.WindowState.Maximized;
                        break;
                    case ClmPlayer.ViewModel.VMRemoteClmPlayer.ViewState.Normal:
                        this.WindowState = Tortenex.CrmDesktop.Views.Windows.WindowState.Restored;
                        break;
                    case ClmPlayer.ViewModel.VMRemoteClmPlayer.ViewState.FullScreen:
                        this.WindowState = Tortenex.CrmDesktop.Views.Windows.WindowState.FullScreen;
                        break;
                }
            }
        }

        private void UpdateWindow()
        {
            if (ViewModel != null)
            {
                MinWidth = ViewModel.VMClmPlayer.MinWidth;
                MinHeight = ViewModel.VMClmPlayer.MinHeight;
                MaxHeight = ViewModel.VMClmPlayer.MaxHeight;
                ResizeMode = ViewModel.VMClmPlayer.ResizeMode;
            }
        }

        /// <summary>
        /// Only keys that ProcessNaviKey accepts are marked handled, so every other key keeps
        /// routing normally.
        /// </summary>
        private void Window_KeyDown(object sender, KeyRoutedEventArgs e)
        {
            global::Windows.System.VirtualKeyModifiers keyModifier = Tortenex.CrmDesktop.DisplayFunctions.Keyboard.GetModifierKeys();

            if (ViewModel.VMClmPlayer.NaviControls.ProcessNaviKey(e.Key, keyModifier))
            {
                e.Handled = true;
            }
        }

        private void Window_Closing(Microsoft.UI.Windowing.AppWindow appWindow, Microsoft.UI.Windowing.AppWindowClosingEventArgs args)
        {
            // Cancelling keeps the window open; shutting down is left entirely to CloseClmPlayer.
            args.Cancel = true;
            ViewModel.VMClmPlayer.CloseClmPlayer(true, true);
        }

        private bool _firstActivation = false;
        private void Window_Activated(object sender, WindowActivatedEventArgs args)
        {
            if (_firstActivation)
            {
                _firstActivation = true;
                this.WindowStyle = Tortenex.CrmDesktop.Views.Windows.WindowStyle.None;
            }
            // Any state other than Deactivated, for example pointer or code activation, starts the
            // key hook and runs ActivatedCommand.
            if (args.WindowActivationState != WindowActivationState.Deactivated)
            {
                ClmPlayer.Utils.LowLevelKeyboardHookHelper.StartHandlingWindowKey();
                ViewModel.ActivatedCommand.Execute(null);
            }
            else
            {
                // The hook is stopped before the null check, so it is released even after the view
                // model has been cleared.
                ClmPlayer.Utils.LowLevelKeyboardHookHelper.StopHandlingWindowKey();

                if (ViewModel == null)
                {
                    return;
                }

                ViewModel.DeactivatedCommand.Execute(null);
                if (ViewModel.VMClmPlayer != null)
                {
                    ViewModel.VMClmPlayer.CheckActionToolbarState();
                }
            }
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (ViewModel?.VMClmPlayer == null)
                return;

            ViewModel.VMClmPlayer.ScrollToSelection();
        }

        private void Window_LocationChanged(object? sender, global::Windows.Graphics.PointInt32 pointInt32)
        {
            if (ViewModel != null && ViewModel.VMClmPlayer != null)
            {
                // Setting true and then false at once lets any observer of the property see a
                // change, while the flag itself is left false.
                ViewModel.VMClmPlayer.IsLocationChanged = true;
                ViewModel.VMClmPlayer.IsLocationChanged = false;
            }
        }

        /// <summary>
        /// Teardown order: base close handling first, then the keyboard hook, the hosted content
        /// and transparent windows. Event handlers are detached after that, then the control and
        /// view model references are dropped. Subscriptions are disposed last.
        /// </summary>
        protected override void AfterClosed()
        {
            base.AfterClosed();
            ClmPlayer.Utils.LowLevelKeyboardHookHelper.StopHandlingWindowKey();

            RemoteClmPlayer.Content = null;

            RemoteClmPlayer?.CleanUpTransparentWindows();

            if (AppWindow != null)
            {
                AppWindow.Closing -= Window_Closing;
            }

            Activated -= Window_Activated;
            StateChanged -= Window_StateChanged;

            PositionChanged -= Window_LocationChanged;

            if (RemoteClmPlayer != null)
            {
                RemoteClmPlayer.KeyDown -= Window_KeyDown;
                RemoteClmPlayer = null!;
            }

            _viewmodel = null!;

            // Every handler these subscriptions call checks ViewModel for null, so a notification
            // arriving after _viewmodel was cleared does nothing.
            CleanupRxDisposables();
        }

        protected void AddRxDisposable(IDisposable disposable)
        {
            _rxDisposables.Add(disposable);
        }
        protected void CleanupRxDisposables()
        {
            // Each subscription is disposed and then the list is emptied, so a second call has
            // nothing left to dispose.
            _rxDisposables.ForEach(x =>
            {
                x.Dispose();
                x = null!;
            });
            _rxDisposables.Clear();
        }
    }
}
