/*
 * Shows the alerts home page section as a modal page. The constructor takes the view model from a
 * fresh HPSectionAlert, GetTitle reports that view model's LabelTitle, and a button tap returns to
 * the previous page.
 */
using Windows.Foundation;
using Windows.Foundation.Collections;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo;
using SeltaVo.View.Controls;
using SeltaVo.Service;
using Tortenex.CrmDesktop.ValroNor;

namespace SeltaVo.View.HomePage
{
    public sealed partial class HPMyAlertsPage : Page, IModalPage
    {
        public string GetTitle(object parameter)
        {
            // An empty string is returned whenever the DataContext is missing or is not an
            // IHomePageVM.
            var viewModel = this.DataContext as SeltaVo.ViewModel.HomePage.IHomePageVM;
            if (viewModel != null)
                return viewModel.LabelTitle;
            else
                return string.Empty;
        }

        /// <summary>
        /// Fetched from the service locator during construction, so the locator must be set up
        /// before this page is created.
        /// </summary>
        private SeltaVo.Service.INavigationService _navigationService = ServiceLocator.Current.GetInstance<SeltaVo.Service.INavigationService>();

        public HPMyAlertsPage()
        {
            this.InitializeComponent();

            // Only RelatedVM from the section is kept, as the DataContext.
            var section = new HPSectionAlert();
            this.DataContext = section.RelatedVM;
        }

        private void Button_Tapped(object sender, TappedRoutedEventArgs e)
        {
            _navigationService.GoBack();
        }
    }
}
