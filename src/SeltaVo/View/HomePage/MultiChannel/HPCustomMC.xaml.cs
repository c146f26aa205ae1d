/*
 * Code-behind for a custom multi-channel card. Both tap handlers take an object from the bound
 * HPMCDataHolder's DataForCustom and pass it to HomePageUtils.NavagiteToSObject with the view
 * model's HomePageWidget.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using SeltaVo.ViewModel.HomePage;

namespace SeltaVo.View.HomePage.MultiChannel
{
    public sealed partial class HPCustomMC : UserControl
    {
        public HPCustomMC()
        {
            InitializeComponent();
        }

        private void CustomPanelTapped(object sender, TappedRoutedEventArgs e)
        {
            HPMCDataHolder mcDataHolder = DataContext as HPMCDataHolder;
            var obj = mcDataHolder.DataForCustom.GetMultiChannelActivity();
            HomePageUtils.NavagiteToSObject(mcDataHolder.HomePageVM.HomePageWidget, obj);
        }

        /// <summary>
        /// Tapping the title goes to the related account, not to the activity that the panel tap
        /// opens.
        /// </summary>
        private void CustomAlertTitleTapped(object sender, TappedRoutedEventArgs e)
        {
            HPMCDataHolder mcDataHolder = DataContext as HPMCDataHolder;
            // DataForCustom is dereferenced directly, so it must already be set when the title is
            // tapped.
            var obj = mcDataHolder.DataForCustom.GetAccount();
            HomePageUtils.NavagiteToSObject(mcDataHolder.HomePageVM.HomePageWidget, obj);
        }
    }
}
