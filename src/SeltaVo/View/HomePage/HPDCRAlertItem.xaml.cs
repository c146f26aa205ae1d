/*
 * Drives the expand and collapse of one alert row: when its toggle button is checked or unchecked,
 * it swaps the arrow icons, shows or hides the detail panel and updates the toggle label on the
 * bound alert item. The two handlers mirror each other, so each visual state is set in full by one
 * handler.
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
using SeltaVo.Settings;

namespace SeltaVo.View.HomePage
{
    public sealed partial class HPDCRAlertItem : UserControl
    {
        public HPDCRAlertItem()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Expanded state: the label on the bound HPDataAlertItem switches to the "hide" text, and
        /// the down arrow and detail panel appear. The DataContext must be an HPDataAlertItem here.
        /// </summary>
        private void toggleButton_Checked(object sender, RoutedEventArgs e)
        {
            (this.DataContext as ViewModel.HomePage.HPDataAlertItem).ToggleText = MessageManager.getMessageCatalogWithDefault("DCR_SHOW_LESS", "Network", "Hide Details");
            RightArrow.Visibility = Visibility.Collapsed;
            DownArrow.Visibility = Visibility.Visible;
            BottomPanel.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Collapsed state, the exact reverse of the checked handler, so the two arrows are never
        /// visible together.
        /// </summary>
        private void toggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            (this.DataContext as ViewModel.HomePage.HPDataAlertItem).ToggleText = MessageManager.getMessageCatalogWithDefault("DCR_SHOW_MORE", "Network", "Show Details");
            RightArrow.Visibility = Visibility.Visible;
            DownArrow.Visibility = Visibility.Collapsed;
            BottomPanel.Visibility = Visibility.Collapsed;
        }
    }
}
