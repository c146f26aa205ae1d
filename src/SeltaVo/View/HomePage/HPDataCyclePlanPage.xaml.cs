/*
 * Shows the data cycle plan as a modal page whose view model comes from a new HPSectionCyclePlan.
 * It supplies a title from that view model and returns to the previous page when tapped.
 */
using CommonServiceLocator;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI.Content;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Tortenex.CrmDesktop.ValroNor;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.ViewModel.HomePage;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace SeltaVo.View.HomePage
{
    public sealed partial class HPDataCyclePlanPage : Page, IModalPage
    {
        /// <summary>
        /// The modal host calls this for the page title, and the parameter is ignored.
        /// </summary>
        public string GetTitle(object parameter)
        {
            IHomePageVM vM = this.DataContext as IHomePageVM;
            if (vM != null)
            {
                return vM.LabelTitle;
            }

            // Used when the DataContext does not implement IHomePageVM.
            return string.Empty;
        }

        /// <summary>
        /// Resolved during field initialization, before the constructor body runs, so the service
        /// locator must already be set up when the page is created.
        /// </summary>
        INavigationService _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();

        public HPDataCyclePlanPage()
        {
            this.InitializeComponent();
            // Each new page builds its own section and binds to that section's view model.
            this.DataContext = new HPSectionCyclePlan().RelatedVM;
        }

        private void Button_Tapped(object sender, TappedRoutedEventArgs e)
        {
            _navigationService.GoBack();
        }
    }
}
