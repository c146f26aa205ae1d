/*
 * A popup control for editing a license on a call sample. Each time the popup opens with a
 * VMCallSampleUpdateLicense as its DataContext, it builds a fresh flyout listing that view model's
 * RecordErrors. The record-error button then shows this flyout beneath itself. The click handler
 * depends on an earlier open having built the flyout. The two offset properties pass straight
 * through to the inner popup so callers can position it.
 */
using CommunityToolkit.WinUI.Helpers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

using SeltaVo.Settings;
using SeltaVo.ViewModel.Call;
namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VCallSampleEditLicensePopup : UserControl
    {
        private ValidationErrorPill _validationErrorPopup;
        // Required errors flyout show
        private TortenexFlyout _recordErrorsFlyout = null;

        public VCallSampleEditLicensePopup()
        {
            this.InitializeComponent();
            // A WinUI popup needs a XamlRoot to know which window to render into, so it is bound
            // to the app-wide root here.
            this.popupEditLicense.XamlRoot = App.XamlRoot;
        }

        private void popupEditLicense_Opened(object sender, object e)
        {
            if (this.DataContext == null || ! (this.DataContext is VMCallSampleUpdateLicense)) return;
            //Build validation errors popup
            BuildValidationErrorsPopup();
        }

        public double HorizontalOffset
        {
            get { return popupEditLicense.HorizontalOffset; }
            set { popupEditLicense.HorizontalOffset = value; }
        }

        public double VerticalOffset
        {
            get { return popupEditLicense.VerticalOffset; }
            set { popupEditLicense.VerticalOffset = value; }
        }

        internal void BuildValidationErrorsPopup()
        {

            if (this.DataContext == null) return;

            _validationErrorPopup = new ValidationErrorPill();
            _validationErrorPopup.DataContext = this.DataContext;

            var successView = new TortenexListBox
            {
                ItemsSource = (this.DataContext as VMCallSampleUpdateLicense).RecordErrors,
                ItemTemplate = Microsoft.UI.Xaml.Application.Current.Resources["RecordErrorTemplate"] as DataTemplate,
                ItemContainerStyle = Application.Current.Resources["ListBoxItemStyleError"] as Style,
                Background = Application.Current.Resources["White"] as Brush,
                BorderThickness = new Thickness(0)
            };

            // The flyout starts closed and is replaced on every build, so its list always reflects
            // the current DataContext.
            _recordErrorsFlyout = new TortenexFlyout() { IsOpen = false };
            _recordErrorsFlyout.Content = successView;

        }

        // show recordErrors in flyout
        private void recordErrorBtn_Click(object sender, RoutedEventArgs e)
        {
            // The flyout is anchored to whichever element raised the click.
            _recordErrorsFlyout.PlacementTarget = sender as FrameworkElement;
            _recordErrorsFlyout.Placement = Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Bottom;
            _recordErrorsFlyout.IsOpen = true;
        }
    }
}
