/*
 * A modal page for capturing consent. Arrival runs the consent capture initializer and keeps its
 * result, sets the navigation parameter as the data context, and realises consentCaptureControl.
 * Departure passes the stored result back to a new initializer's NavigateFromPage. GetTitle reads
 * the title from a VMConsentCapture parameter.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Service.InitializationHelpers;
using SeltaVo.ViewModel.ConsentCapture;

namespace SeltaVo.View.ConsentCapture
{
    public sealed partial class VConsentCapture : Page, Tortenex.CrmDesktop.ValroNor.IModalPage
    {
        public VConsentCapture()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Kept between arrival and departure; null if the initializer's result is not a
        /// ConsentCaptureResult.
        /// </summary>
        ConsentCaptureInitializationHelper.ConsentCaptureResult _ConsentCapturePageResult = null;

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            ConsentCaptureInitializationHelper.ConsentCaptureInitializer consentCaptureInitializer = new ConsentCaptureInitializationHelper.ConsentCaptureInitializer();
            BaseInitializationResult initializationResult = await consentCaptureInitializer.NavigateToPage(e.SourcePageType, e.Parameter);
            _ConsentCapturePageResult = initializationResult as ConsentCaptureInitializationHelper.ConsentCaptureResult;
            // The data context is the raw navigation parameter, not anything from the initializer
            // result.
            this.DataContext = e.Parameter;
            // FindName with the control's name realises it if it is declared for deferred loading,
            // after the data context is in place.
            FindName(nameof(consentCaptureControl));
        }

        protected override async void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            var consentCaptureInitializer = new ConsentCaptureInitializationHelper.ConsentCaptureInitializer();
            await consentCaptureInitializer.NavigateFromPage(_ConsentCapturePageResult);

        }

        public string GetTitle(object parameter)
        {
            VMConsentCapture vmConsentCapture = parameter as VMConsentCapture;
            // Returns null when the parameter is not a VMConsentCapture.
            return vmConsentCapture?.Title;
        }
    }
}
