/*
 * Handles the button that adds another delivery date to a split order header. If the DataContext
 * is a VMSplitHeader, a tap asks the header to add a date, first warning on the first date that
 * earlier products will all go to that delivery. Any other context is ignored.
 */
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using SeltaVo.Model.OrderManagement;
using SeltaVo.ViewModel.OrderManagement.NewSplitHeader;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using Tortenex.CrmDesktop.Views;

namespace SeltaVo.View.Controls.OrderManagement
{
    public sealed partial class NewSplitAddDelivery : UserControl
    {
        public NewSplitAddDelivery()
        {
            InitializeComponent();
        }

        private void AddNewDateBtn_Tapped(object sender, TappedRoutedEventArgs e)
        {
            if (DataContext is VMSplitHeader header)
            {
                if (header.IsFirstDate)
                {
                    TortenexMessageOK message = new TortenexMessageOK(Settings.MessageManager.getMessageCatalogWithDefault(Settings.MessageCatalogConstants.MSG_OM_FIRST_SPLIT_WARNING, Settings.MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Warning: all previously entered products will be allocated to this delivery", new string[0]));
                    // No callback is given to this message, so AddNewDate below runs whether or
                    // not this branch is taken.
                    message.Show(AddNewDateBtn);
                }
                // update viewmodel
                header.AddNewDate();
            }
        }
    }
}
