using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.ViewModel.HomePage;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;

// The User Control item template is documented at https://go.microsoft.com/fwlink/?LinkId=234236
namespace SeltaVo.View.HomePage
{
    /// <summary>
    /// User control used to show a content alert message on the Home Page
    /// </summary>
    public sealed partial class HPContentAlertItem : UserControl
    {
        public HPContentAlertItem()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Marking the tap handled stops it reaching CardTapped on the parent grid, so toggling
        /// never opens the presentation.
        /// </summary>
        private void toggleButton_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            //handle tap event here so that click and swipe don't conflict. For example,
            //previously clicking on the show more/less button while the child cards are
            //scrolled away from the start caused a swipe back
            e.Handled = true;
        }

        /// <summary>
        /// The header text, the arrows and the slide list must change together so the arrow
        /// direction always matches whether the list is shown.
        /// </summary>
        private void toggleButton_Checked(object sender, RoutedEventArgs e)
        {
            (this.DataContext as HPDataAlertItem).ToggleText = MessageManager.getMessageCatalogWithDefault("CONTENT_UPDATE_SHOW_LESS", "CLM", "Hide new and updated slides");
            RightArrow.Visibility = Visibility.Collapsed;
            DownArrow.Visibility = Visibility.Visible;
            BottomPanel.Visibility = Visibility.Visible;
        }

        private void toggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            (this.DataContext as HPDataAlertItem).ToggleText = MessageManager.getMessageCatalogWithDefault("CONTENT_UPDATE_SHOW_MORE", "CLM", "Show new and updated slides");
            RightArrow.Visibility = Visibility.Visible;
            DownArrow.Visibility = Visibility.Collapsed;
            BottomPanel.Visibility = Visibility.Collapsed;
        }

        private void CardTapped(object sender, TappedRoutedEventArgs e)
        {
            HPDataAlertItem dataContext = this.DataContext as HPDataAlertItem;
            // Hidden presentations and those without an Id are not opened; tapping such a card
            // does nothing.
            if (dataContext?.PresentationContent == null ||
                string.IsNullOrEmpty(dataContext.PresentationContent.Id) ||
                dataContext.PresentationContent.IsHidden)
            {
                return;
            }
            
            var mediaLibraryRootVmCommon = ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>();
            // The media library is navigated to first so the presentation opens inside it.
            mediaLibraryRootVmCommon.NavigateToMediaLibrary(true);
            mediaLibraryRootVmCommon.OpenPresentationInNormalMode(dataContext.PresentationContent.Id, string.Empty);
        }
    }
}
