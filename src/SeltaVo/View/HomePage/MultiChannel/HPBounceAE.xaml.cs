/*
 * Code-behind for a home page card with two tap targets. Each handler reads the bound
 * HPMCDataHolder, takes an object from its DataForBounce (the account or the sent email), and
 * passes it to HomePageUtils.NavagiteToSObject with the view model's HomePageWidget.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using SeltaVo.Model;
using SeltaVo.ViewModel.HomePage;

namespace SeltaVo.View.HomePage.MultiChannel
{
    public sealed partial class HPBounceAE : UserControl
    {
        public HPBounceAE()
        {
            InitializeComponent();
        }

        private void TitleTapped(object sender, TappedRoutedEventArgs e)
        {
            // The as-cast gives null for any other DataContext, so the control must be bound to an
            // HPMCDataHolder before a tap.
            HPMCDataHolder mcDataHolder = DataContext as HPMCDataHolder;
            MAccount account = mcDataHolder.DataForBounce.GetAccount();
            HomePageUtils.NavagiteToSObject(mcDataHolder.HomePageVM.HomePageWidget, account);
        }

        private void BouncedPanelTapped(object sender, TappedRoutedEventArgs e)
        {
            HPMCDataHolder mcDataHolder = DataContext as HPMCDataHolder;
            MSentEmail sentEmail = mcDataHolder.DataForBounce.GetSentEmailObj();
            HomePageUtils.NavagiteToSObject(mcDataHolder.HomePageVM.HomePageWidget, sentEmail);
        }
    }
}
