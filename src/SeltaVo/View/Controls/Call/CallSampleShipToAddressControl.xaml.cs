/*
 * Code-behind for the ship-to-address step. Clicks on MAddress items go to the step view model's
 * command. As each list container is prepared, it is enabled or disabled to match its address.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Controls.Call
{
    /// <summary>
    ///     A control to represent the UI for adding a Sample to a call
    /// </summary>
    public sealed partial class CallSampleShipToAddressControl : UserControl
    {
        #region public functions

        public CallSampleShipToAddressControl()
        {
            InitializeComponent();
        }

        #endregion

        private void ShipToAddressStepListView_OnItemClick(object sender, ItemClickEventArgs e)
        {
            // A click reaches the command only when the DataContext is a VMWizardStepShipToAddress
            // and the clicked item is an MAddress.
            var vm = DataContext as VMWizardStepShipToAddress;

            if (vm != null)
            {
                var item = e.ClickedItem as SeltaVo.Model.MAddress;
                if (item != null)
                {
                    vm.OnShipToAddressTappedCommand.Execute(item);
                }
            }
        }

        private void ShipToAddressStepListView_OnContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
        {
            if (args != null)
            {
                var item = args.Item as SeltaVo.Model.MAddress;
                if (item is not null)
                {
                    var listViewItem = args.ItemContainer as ListViewItem;
                    if (listViewItem is not null)
                    {
                        // This is applied each time a container is prepared, because ListView
                        // reuses containers. A container reused for an enabled address must not
                        // keep the disabled state of a previous one.
                        listViewItem.IsEnabled = item.IsEnabled;
                    }
                }
            }
        }
    }
}
