/*
 * Code-behind for the ship-to-location step. A click on an MAccount in the list is handed to the
 * step view model's tap command.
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
    public sealed partial class CallSampleShipToLocationControl : UserControl
    {
        #region public functions

        public CallSampleShipToLocationControl()
        {
            InitializeComponent();
        }

        #endregion

        private void ShipToLocationStepListView_OnItemClick(object sender, ItemClickEventArgs e)
        {
            // Nothing happens unless the DataContext is a VMWizardStepShipToLocation and the
            // clicked item is an MAccount, so other item types in the list are ignored.
            var vm = DataContext as VMWizardStepShipToLocation;

            if (vm != null)
            {
                var item = e.ClickedItem as SeltaVo.Model.MAccount;
                if (item != null)
                {
                    vm.OnShipToLocationTappedCommand.Execute(item);
                }
            }
        }
    }
}
