/*
 * Login page whose view model comes from the service locator and is used as its DataContext. The
 * page mirrors the view model's ShowUserMetricsForm flag by hosting at most one metrics control.
 * It exposes two widths derived from the window width and raises PropertyChanged for both whenever
 * the window resizes. The resize handler is attached on forward navigation and detached on
 * navigating away. Tapping the popup shows any login failure message in an error modal.
 */
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Windows.Foundation;
using Windows.Foundation.Collections;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.ValroNor;
using Windows.Graphics;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces;
using CommunityToolkit.WinUI.Extensions;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Input;

namespace SeltaVo.View
{
    public sealed partial class PageLogin : Microsoft.UI.Xaml.Controls.Page, INotifyPropertyChanged, IModalPage
    {
        bool _hasSignedInSuccess = false;
        public PageLogin()
        {
            this.InitializeComponent();
            var vm = ServiceLocator.Current.GetInstance<VMPageLogin>();
            this.DataContext = vm;
            // This subscription keeps the metrics grid in step with the flag for as long as the
            // page exists.
            vm.PropertyChanged += OnVMPageLogin_PropertyChanged;
            // A WinUI popup needs a XamlRoot before it can open, so the app's root is assigned
            // here.
            this.popup.XamlRoot = App.XamlRoot;
        }

        async void PageLogin_Loaded(object sender, RoutedEventArgs e)
        {
            // Replays a change notification for the flag so the grid matches its current value on
            // load, even if no change has been raised yet.
            OnVMPageLogin_PropertyChanged(this, new PropertyChangedEventArgs(nameof(VMPageLogin.ShowUserMetricsForm)));
        }

        protected override void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            // Back navigation returns to the existing state: the view model is not reset and the
            // resize handler is not re-attached.
            if (e.NavigationMode == Microsoft.UI.Xaml.Navigation.NavigationMode.Back)
                return;

            (DataContext as VMPageLogin)?.ResetState();

            // Removing before adding keeps exactly one subscription when the page is navigated to
            // more than once.
            App.Window.SizeChanged -= Current_SizeChanged;
            App.Window.SizeChanged += Current_SizeChanged;
        }

        private void OnVMPageLogin_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(VMPageLogin.ShowUserMetricsForm))
            {
                var _vm = DataContext as VMPageLogin;
                // At most one metrics control is hosted. When the flag is set and the grid is
                // empty, one is added. When the flag is cleared, the existing one is removed; a
                // repeat true keeps it.
                if (UserMetricsGrid.Children.Count == 0 && _vm.ShowUserMetricsForm)
                {
                    UserMetricsGrid.Children.Add(new UserMetricsCtrl());
                }
                else if (UserMetricsGrid.Children.Count > 0 && !_vm.ShowUserMetricsForm)
                {
                    UserMetricsGrid.Children.RemoveAt(0);
                }
            }
        }

        protected override void OnNavigatedFrom(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            App.Window.SizeChanged -= Current_SizeChanged;
        }

        private void ListboxTapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            popup.IsOpen = false;
        }

        public double MainInputCtrlSize
        {
            // Recomputed on each read from the live window width, so a 1000-wide window gives
            // about 305.4.
            get => App.Window.Bounds.Width * 0.30538922155688625;
        }
        public double WelcomeMessageBoxSize
        {
            // For example, a 1000-wide window gives 750.
            get => App.Window.Bounds.Width * 0.75;
        }
        private void popup_Tapped(Object sender, TappedRoutedEventArgs e)
        {
            // The modal opens only when there is a failure message; the single message is wrapped
            // in a list for the error view model.
            if (DataContext is VMPageLogin vm && !string.IsNullOrEmpty(vm.LoginFailedMessage))
            {
                var _vm = ServiceLocator.Current.GetInstance<VMViewRecordErrors>();
                _vm.UpdateRecordErrors(new VMList<string>(vm.LoginFailedMessage));

                var _modalHost = ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>();
                _modalHost.ShowModal(_vm);
            }
        }
        private void Current_SizeChanged(object sender, WindowSizeChangedEventArgs args)
        {
            // Both sizes depend on the window width, so both are re-announced on every resize.
            OnPropertyChanged(nameof(MainInputCtrlSize));
            OnPropertyChanged(nameof(WelcomeMessageBoxSize));
        }

        #region inotifyproperty
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        #endregion
    }
}
