/*
 * Code-behind for the rejected-email item template, where both tap handlers read the
 * HPMCDataHolder from DataContext. Each passes the page widget from HomePageVM and one object from
 * DataForRejectedEmail to HomePageUtils.NavagiteToSObject. The title leads to the Account, and the
 * panel leads to the SentEmail.
 */
using SeltaVo.ViewModel.HomePage;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace SeltaVo.View.HomePage.MultiChannel
{
    public sealed partial class HPRejectedAE : UserControl
    {
        public HPRejectedAE()
        {
            this.InitializeComponent();
        }

        private void TitleTapped(object sender, TappedRoutedEventArgs e)
        {
            HPMCDataHolder dataHolder = this.DataContext as HPMCDataHolder;

            //Navigate to the account in "Bounce" MC
            HomePageUtils.NavagiteToSObject(dataHolder.HomePageVM.HomePageWidget, dataHolder.DataForRejectedEmail.Account);
        }

        private void PanelTapped(object sender, TappedRoutedEventArgs e)
        {
            HPMCDataHolder dataHolder = this.DataContext as HPMCDataHolder;

            //Navigate to the "Bounce" MC
            HomePageUtils.NavagiteToSObject(dataHolder.HomePageVM.HomePageWidget, dataHolder.DataForRejectedEmail.SentEmail);
        }
    }
}
