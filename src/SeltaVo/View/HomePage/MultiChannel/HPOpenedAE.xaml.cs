/*
 * Code-behind for an item template in the multi-channel home page list, with a toggle that expands
 * or collapses a detail area and two tap targets that navigate away. Every handler reads the
 * HPMCDataHolder from DataContext and works through its DataForOpened data, so that holder and
 * slot must be set before any event fires. Toggling also tells that data which detail prompt to
 * show, keeping the message, the arrows and the panel in step.
 */
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.ViewModel.HomePage;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace SeltaVo.View.HomePage.MultiChannel
{
    public sealed partial class HPOpenedAE : UserControl
    {
        public HPOpenedAE()
        {
            this.InitializeComponent();
        }

        private void toggleButton_Checked(object sender, RoutedEventArgs e)
        {
            HPMCDataHolder dataHolder = this.DataContext as HPMCDataHolder;
            // Checked means the details are being opened, so the hide-detail prompt is shown; the
            // Unchecked handler reverses this call.
            dataHolder.DataForOpened.DisplayHideDetailMessage();

            //When detail section shows, change the arrow's direction
            this.RightArrow.Visibility = Visibility.Collapsed;
            this.DownArrow.Visibility = Visibility.Visible;
            // The Unchecked handler must set these three visibilities to the exact opposite, or
            // the arrow and panel drift out of step.
            this.BottomPanel.Visibility = Visibility.Visible;
        }

        private void toggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            HPMCDataHolder dataHolder = this.DataContext as HPMCDataHolder;
            dataHolder.DataForOpened.DisplayShowDetailMessage();

            this.RightArrow.Visibility = Visibility.Visible;
            this.DownArrow.Visibility = Visibility.Collapsed;
            this.BottomPanel.Visibility = Visibility.Collapsed;
        }

        private void MCOpenedTitleTapped(object sender, TappedRoutedEventArgs e)
        {
            HPMCDataHolder dataHolder = this.DataContext as HPMCDataHolder;

            //Navigate to the account in emailOpened MC
            MAccount account = dataHolder.DataForOpened.GetAccount();
            // The title leads to the account, while a tap on the rest of the panel leads to the
            // sent-email object.
            HomePageUtils.NavagiteToSObject(dataHolder.HomePageVM.HomePageWidget, account);
        }

        private void OpenedPanelTapped(object sender, TappedRoutedEventArgs e)
        {
            HPMCDataHolder dataHolder = this.DataContext as HPMCDataHolder;

            //Navigate to the emailOpened MC
            MSentEmail sentEmailObj = dataHolder.DataForOpened.GetSentEmailObj();
            HomePageUtils.NavagiteToSObject(dataHolder.HomePageVM.HomePageWidget, sentEmailObj);
        }
    }
}
