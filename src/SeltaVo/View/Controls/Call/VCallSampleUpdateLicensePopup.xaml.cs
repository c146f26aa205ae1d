/*
 * Drives a popup that fetches licence information through a VMCallSampleUpdateLicense data
 * context. Setting IsOpen to true resets the popup to its loading layout. The Opened handler then
 * awaits GetLicenseInfoAsync and branches on the result. A null result closes the popup, and a
 * cancelled result is ignored. An invalid result closes it and opens the edit-licence popup with a
 * message chosen by connectivity. A valid result switches to the result layout and sets
 * _changePosition, so the next size change recentres the popup once. Cancel and Skip both cancel
 * through the view model, and Skip also raises SkipButtonClicked.
 */
using System;
using SeltaVo.Localization;
using SeltaVo.ViewModel.Call;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VCallSampleUpdateLicensePopup
    {

        public event EventHandler<EventArgs> SkipButtonClicked;
        /// <summary>
        /// Set only after a valid licence result and cleared after one repositioning, so later size
        /// changes leave the popup where it is.
        /// </summary>
        private bool _changePosition;

        public VCallSampleUpdateLicensePopup()
        {
            this.InitializeComponent();
            // The popup must share the application's XamlRoot to be shown in the app window.
            this.popupUpdateLicense.XamlRoot = App.XamlRoot;
        }

        public bool IsOpen
        {
            get
            {
                return popupUpdateLicense.IsOpen;
            }

            set
            {
                popupUpdateLicense.IsOpen = value;
                // Only opening resets the layout to the loading state. Closing leaves the controls
                // as they are, so every reopen starts from the spinner view.
                if (value)
                {
                    progressRing.IsActive = true;
                    progressRing.Visibility = Visibility.Visible;
                    txtRetrieve.Visibility = Visibility.Visible;
                    gridValid.Visibility = Visibility.Collapsed;
                    btnContinue.Visibility = Visibility.Collapsed;
                    btnCancel.Visibility = Visibility.Visible;
                    btnSkip.Visibility = Visibility.Visible;
                }
            }
        }

        public double HorizontalOffset
        {
            get
            {
                return popupUpdateLicense.HorizontalOffset;
            }

            set
            {
                popupUpdateLicense.HorizontalOffset = value;
            }
        }

        public double VerticalOffset
        {
            get
            {
                return popupUpdateLicense.VerticalOffset;
            }

            set
            {
                popupUpdateLicense.VerticalOffset = value;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CancelUpdateLicense();
        }

        private void btnSkip_Click(object sender, RoutedEventArgs e)
        {
            CancelUpdateLicense();

            // Invoke SkipButtonClicked
            if(this.SkipButtonClicked != null)
            {
                this.SkipButtonClicked(this, new EventArgs());
            }
        }

        private void CancelUpdateLicense()
        {
            // When the data context is not the expected view model, nothing is cancelled and the
            // popup stays open.
            if (this.DataContext != null && this.DataContext is VMCallSampleUpdateLicense)
            {
                (this.DataContext as VMCallSampleUpdateLicense).CancelUpdateLicense();
                IsOpen = false;
            }
        }

        private async void popupUpdateLicense_Opened(object sender, object e)
        {
            // Without the view model there is nothing to fetch, and the popup stays in its loading
            // layout.
            if (this.DataContext == null || !(this.DataContext is VMCallSampleUpdateLicense))
            {
                return;
            }

            VMCallSampleUpdateLicense vm = this.DataContext as VMCallSampleUpdateLicense;
            NetworkUpdateLicenseState state = await vm.GetLicenseInfoAsync();

            // A null state closes the popup without showing any message.
            if (state == null)
            {
                IsOpen = false;
                return;
            }

            // The user already tapped cancel button, do not response.
            if (state.IsCancelled)
            {
                // The user's cancel has already closed the popup, so the late result is dropped.
                return;
            }
            else if (state.IsValid == false)
            {
                //Get error message and display to the user.
                this.IsOpen = false;
                // Chooses which message parameter the edit-licence popup receives. A connected
                // device reports no updates available, and an offline one reports no network
                // connection.
                if (Sync.CommFunc.IsInternet())
                {
                    vm.LabelSLNUpdateHelpParam = vm.NO_UPDATES_AVAILABLE;
                }
                else
                {
                    vm.LabelSLNUpdateHelpParam = vm.NO_NETWORK_CONNECTION;
                }
                // Hands control to the edit-licence popup through the view model after this popup
                // has closed.
                vm.IsEditLicensePopupOpen = true;
            }
            else
            {
                progressRing.IsActive = false;
                progressRing.Visibility = Visibility.Collapsed;
                txtRetrieve.Visibility = Visibility.Collapsed;
                gridValid.Visibility = Visibility.Visible;
                btnCancel.Visibility = Visibility.Collapsed;
                btnSkip.Visibility = Visibility.Collapsed;
                btnContinue.Visibility = Visibility.Visible;
                // reset position when data is returned
                _changePosition = true;
            }
        }
        
        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            IsOpen = false;
        }

        private void mainGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The offset is computed only when the parent is a Grid. Other parents leave the popup
            // at its current offsets.
            if (_changePosition && this.Parent is Grid)
            {
                // Adding offset to centre the popup
                var p = ((Parent as Microsoft.UI.Xaml.Controls.Grid).TransformToVisual(null).TransformPoint(new Windows.Foundation.Point(0,0)));
                // For example, with a window width of 1200, the parent's left edge at x 300 and a
                // parent width of 400, the horizontal offset is 600 - 300 - 200 = 100.
                // VerticalOffset is computed the same way from the window height.
                HorizontalOffset = (App.Window.Bounds.Width / 2) - p.X - ((Parent as Grid).ActualWidth / 2);
                VerticalOffset = (App.Window.Bounds.Height / 2 )- p.Y - ((Parent as Grid).ActualHeight / 2);
                _changePosition = false;
            }
        }
    }
}
