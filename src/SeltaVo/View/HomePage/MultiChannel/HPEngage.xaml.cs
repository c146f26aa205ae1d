/*
 * Code-behind for an engagement card whose handlers all cast DataContext to HPMCDataHolder and
 * work through its DataForEngage object. Checking or unchecking the toggle shows or hides the
 * bottom detail panel, swaps the arrow icons and switches the detail message. Taps open either the
 * account or the multichannel activity record through HomePageUtils.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using SeltaVo.Model;
using SeltaVo.ViewModel.HomePage;

namespace SeltaVo.View.HomePage.MultiChannel {
    public sealed partial class HPEngage : UserControl {

        public HPEngage() {
            InitializeComponent();
        }

        /// <summary>
        /// Expanded state: the panel becomes visible and DataForEngage switches to its hide-detail
        /// message. The unchecked handler reverses all four steps.
        /// </summary>
        private void toggleButton_Checked(object sender, RoutedEventArgs e) {
            (DataContext as HPMCDataHolder).DataForEngage.DisplayHideDetailMessage();
            RightArrow.Visibility = Visibility.Collapsed;
            DownArrow.Visibility = Visibility.Visible;
            BottomPanel.Visibility = Visibility.Visible;
        }

        private void toggleButton_Unchecked(object sender, RoutedEventArgs e) {
            (DataContext as HPMCDataHolder).DataForEngage.DisplayShowDetailMessage();
            RightArrow.Visibility = Visibility.Visible;
            DownArrow.Visibility = Visibility.Collapsed;
            BottomPanel.Visibility = Visibility.Collapsed;
        }

        private void MCEngageTitleTapped(object sender, TappedRoutedEventArgs e) {
            // Marking the tap handled stops it routing further up the tree, so an enclosing tap
            // handler does not navigate as well.
            e.Handled = true;
            GotoAccountDtails();
        }

        private void EngagePanelTapped(object sender, TappedRoutedEventArgs e) {
            // Only taps that land directly on a Grid navigate. Taps on text or other child
            // elements fall through unhandled.
            if (!(e.OriginalSource is Grid)) return;
            e.Handled = true;
            GotoActivityDetails();
        }

        private void ChevronRight_Tapped(object sender, TappedRoutedEventArgs e) {
            e.Handled = true;
            GotoActivityDetails();
        }


        private void GotoAccountDtails() {
            // A DataContext that is not an HPMCDataHolder yields null here and throws on the next
            // line.
            HPMCDataHolder MultichannelABV = DataContext as HPMCDataHolder;
            MAccount account = MultichannelABV.DataForEngage.GetAccount();
            HomePageUtils.NavagiteToSObject(MultichannelABV.HomePageVM.HomePageWidget, account);
        }

        private void GotoActivityDetails() {
            HPMCDataHolder MultichannelABV = DataContext as HPMCDataHolder;
            MMultiChannelActivity mca = MultichannelABV.DataForEngage.GetMultiChannelActivity();
            HomePageUtils.NavagiteToSObject(MultichannelABV.HomePageVM.HomePageWidget, mca);
        }
    }
}
