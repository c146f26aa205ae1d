/*
 * Code-behind for a home-page alert row whose DataContext is an HPDataAlertItem. Its labels come
 * from the message catalog. Link availability and dismissal go through the home-page view model's
 * DataAlert object rather than through the item. The link button routes by the alert's _Cargo1
 * value to a web page, a relative target or an in-app record page.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using System.Web;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Common;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.HomePage;
using SeltaVo.ViewModel.Interfaces;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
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
using CommunityToolkit.WinUI;
using Microsoft.UI.Xaml.Shapes;
using WinRT;
using CommunityToolkit.WinUI;

// The User Control item template is documented at https://go.microsoft.com/fwlink/?LinkId=234236

namespace SeltaVo.View.HomePage
{
    public sealed partial class HPAlertItem : UserControl
    {
        /// <summary>
        /// Looked up in the tablet message catalog on every read; the third argument is the
        /// fallback text.
        /// </summary>
        public string LabelDismiss { get=> MessageManager.getMessageCatalogWithDefault("HOME_ALERTS_DISMISS_LINK", MessageCatalogConstants.MSG_CAT_TABLET, "Dismiss...");}
        public string LabelPosted { get => MessageManager.getMessageCatalogWithDefault("HOME_ALERTS_POSTED", MessageCatalogConstants.MSG_CAT_TABLET, "Posted...");}
        /// <summary>
        /// Every alert row returns the same value, because it is read from the home-page data
        /// shared by all rows.
        /// </summary>
        public bool DefinedLinkReference
        {
            get
            {
                return ViewModel.HomePage.VMHomePage.MainData.DataAlert.DefinedLinkReference;
            }
        }
        public HPAlertItem()
        {
            this.InitializeComponent();
        }

        private void btnDismiss_Click(object sender, RoutedEventArgs e)
        {
            var data = this.DataContext as HPDataAlertItem;
            // Only alert kinds other than DCR, email content and content are passed to
            // ProcessDismiss; for those three, the button does nothing.
            if (!(data.IsDCRAlert || data.IsEmailContentAlert || data.IsContentAlert))
            {
                ViewModel.HomePage.VMHomePage.MainData.DataAlert.ProcessDismiss(data);
            }
        }

        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            var alert = (this.DataContext as HPDataAlertItem).Alert;
            if (alert == null)
                return;

            var navService = ServiceLocator.Current.GetInstance<INavigationService>();

            // _Cargo1 selects the kind of target and _Cargo3 holds the target. For example, an
            // "Absolute" alert opens _Cargo3 through GoToWeb, and an unlisted value does nothing.
            switch (alert._Cargo1)
            {
                case "Absolute":
                    View.Utility.ViewUtils.GoToWeb(alert._Cargo3);
                    break;
                case "Relative":
                    View.Utility.ViewUtils.GoToSFDC(alert._Cargo3,sender as UIElement);
                    break;
                case "SFDC":
                    // _Cargo4 is used twice: first to build the record view model from _Cargo3,
                    // then as the navigation target.
                    ViewModel.VMBase RecordVM = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(alert._Cargo3, alert._Cargo4);
                    navService.Navigate(alert._Cargo4, RecordVM);
                    break;
                default:
                    break;
            }
        }
    }
}
