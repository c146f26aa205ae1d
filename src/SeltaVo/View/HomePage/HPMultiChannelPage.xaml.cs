/*
 * Shows the multi-channel home page section as a full modal page. The constructor builds an
 * HPSectionMultiChannel and adopts its RelatedVM as the DataContext, GetTitle reads the title back
 * from that view model, and tapping the button steps back through the shared navigation service.
 */
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;

using SeltaVo;

using SeltaVo.Service;
using CommonServiceLocator;
using SeltaVo.View.HomePage.MultiChannel;
using Tortenex.CrmDesktop.ValroNor;

namespace SeltaVo.View.HomePage
{
    public sealed partial class HPMultiChannelPage : Page, IModalPage
    {
        public string GetTitle(object parameter)
        {
            // If the DataContext is not an IHomePageVM, for example when RelatedVM is null, the
            // title is empty rather than an error.
            var viewModel = this.DataContext as SeltaVo.ViewModel.HomePage.IHomePageVM;
            if (viewModel != null)
                return viewModel.LabelTitle;
            else
                return string.Empty;
        }

        /// <summary>
        /// Resolved from the service locator while the page is being constructed, so the locator
        /// must be configured before any instance is created.
        /// </summary>
        private SeltaVo.Service.INavigationService _navigationService = ServiceLocator.Current.GetInstance<SeltaVo.Service.INavigationService>();

        public HPMultiChannelPage()
        {
            this.InitializeComponent();

            // The section object is used only to supply its view model and is not kept.
            var section = new HPSectionMultiChannel();
            this.DataContext = section.RelatedVM;
        }

        private void Button_Tapped(object sender, TappedRoutedEventArgs e)
        {
            _navigationService.GoBack();
        }
    }
}
