/*
 * Lets the user add a delivery date to a split header. A tap on the add button first shows a
 * warning next to that button when the header is on its first date, and then asks the header view
 * model to add the date.
 */
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Settings;
using SeltaVo.ViewModel.OrderManagement.NewSplitHeader;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using Tortenex.CrmDesktop.Views;

namespace SeltaVo.View.Controls.OrderManagement
{
    public sealed partial class NewSplitSectionView : UserControl
    {
        public NewSplitSectionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Same flow as in NewSplitAddDelivery: warn on the first date, then add the date without
        /// waiting for the warning to close.
        /// </summary>
        private void AddNewDateBtn_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // If the DataContext is anything else, or null, the tap does nothing.
            if (DataContext is VMSplitHeader header)
            {
                // IsFirstDate only decides whether the warning is shown; AddNewDate runs in both
                // cases.
                if (header.IsFirstDate)
                {
                    TortenexMessageOK message = new TortenexMessageOK(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_FIRST_SPLIT_WARNING, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Warning: all previously entered products will be allocated to this delivery"));
                    message.Show(AddNewDateBtn);
                }
                // update viewmodel
                header.AddNewDate();
            }
        }
    }
}
