/*
 * Code-behind for one delivery date in a split order, bound to a VMSplitItem. Deleting takes two
 * steps: the delete button opens a warning that removing the delivery means re-allocating its
 * quantities to the other deliveries. Only the warning's confirm callback then asks the view model
 * to delete the date. The size-changed handler does nothing.
 */
using Windows.Foundation;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Tortenex.CrmDesktop.Views;
using Microsoft.UI.Xaml.Input;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Service;
using CommunityToolkit.WinUI.UI.Animations;
using Metadata.SeltaVo.Metadata;
using SeltaVo.Settings;
using System.Runtime.CompilerServices;
using SeltaVo.Localization;
using SeltaVo.ViewModel.OrderManagement.NewSplitHeader;

namespace SeltaVo.View.Controls.OrderManagement
{
    public sealed partial class NewSplitDateView : UserControl
    {
        public NewSplitDateView()
        {
            InitializeComponent();
        }

        private void NewSplitFields_SizeChanged(object sender, Microsoft.UI.Xaml.SizeChangedEventArgs e)
        {
           

        }

        private void DeletButton_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Each text comes from the message catalog, with the English literal used when the
            // catalog has no entry.
            var message = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_DELETE_SPLIT_WARNING, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Deletion of this delivery will require the re-allocation of quantities to the other deliveries");
            var deleteMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Delete");
            var cancelMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
            TortenexWarning warning = new TortenexWarning(message, deleteMessage, cancelMessage, AfterDeleteConfirm, null);
            warning.Show(DeletButton);
        }

        /// <summary>
        /// Passed to the warning as its confirming callback; the cancel slot is null, so cancelling
        /// leaves the date in place.
        /// </summary>
        private void AfterDeleteConfirm(object sender, RoutedEventArgs e)
        {
            (DataContext as VMSplitItem).DeleteDate();
        }
    }
}
