/*
 * A button control that edits one call sample's quantity in a flyout. Each tap throws away the
 * previous flyout and builds a separate CallSample, plus a VMWizardStepQuantity around it seeded
 * with the current quantity. It then shows a VQuantityPopup bound to that view model. The bound
 * sample's SelectedQty changes only when the popup raises Complete.
 */
using SeltaVo.ViewModel.Call;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Model;

namespace SeltaVo.View.Controls.Call
{
    /// <summary>
    ///     A control to represent the UI for setting a Sample Quantity
    /// </summary>
    public sealed partial class SampleQuantityPicker : UserControl
    {
        #region private fields

        private Flyout flySampleQuantityPicker;

        #endregion

        #region public functions

        public SampleQuantityPicker()
        {
            InitializeComponent();
        }

        #endregion

        #region callback functions

        // Display sample quantity pop-up window after user clicks the button
        private void Control_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // An earlier flyout is detached first, so a stale popup and its Complete handler are
            // not reused for this tap.
            if (flySampleQuantityPicker != null)
            {
                flySampleQuantityPicker = null;
                ControlButton.BindableFlyoutIsOpen = false;
                ControlButton.Flyout = null;
            }
            var control = new VQuantityPopup();

            var callSample = DataContext as ViewModel.Call.CallSample;
            var mtSample = new Model.MCallSample();

            // The copy takes only the product id, lot, limit and negative-inventory flag from the
            // bound sample. The quantity being edited lives on the step view model until Complete
            // writes it back.
            mtSample.product__v = callSample.Product.Product.id;
            CallSample vmSample = new ViewModel.Call.CallSample(mtSample, callSample.Product, callSample.IsPreventNegSampleEnabled)
            {
                SelectedLot = callSample.SelectedLot,
                SampleLimit = callSample.SampleLimit,
                ShowNegativeInventoryError = callSample.ShowNegativeInventoryError
            };

            var addSampleWizardVm = new VMSampleWizardHostBase {SelectedSampleItem = vmSample};
            var vm = new VMWizardStepQuantity(addSampleWizardVm, callSample.SelectedQty);

            control.DataContext = vm;

            flySampleQuantityPicker = View.Utility.ViewUtils.GetTortenexFlyout();
            flySampleQuantityPicker.Placement = FlyoutPlacementMode.Right;
            flySampleQuantityPicker.Content = control;
            control.Complete += (m, arg) =>
            {
                callSample.SelectedQty = (int?)vm.SampleQuantity;
                ControlButton.BindableFlyoutIsOpen = false;
            };

            ControlButton.Flyout = flySampleQuantityPicker;
            ControlButton.BindableFlyoutIsOpen = true;

            // The tap is marked handled so it does not bubble up to parent elements.
            e.Handled = true;
        }

        #endregion
    }
}
