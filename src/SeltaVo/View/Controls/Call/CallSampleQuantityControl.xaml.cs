/*
 * Code-behind for the sample quantity step. It sets up the embedded number pad to take positive
 * whole numbers, with a digit limit read from field metadata. When the list selection changes, it
 * scrolls the selected quantity into view.
 */
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class CallSampleQuantityControl : UserControl
    {
        public ExtCtrNumber NumberPad => ctrlNumberPad;

        /// <summary>
        /// The field initializer runs before the constructor body, so the provider is already
        /// resolved when the constructor reads the digit limit.
        /// </summary>
        private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();

        public CallSampleQuantityControl()
        {
            InitializeComponent();
            ctrlNumberPad.KeypadType = ExtCtrNumber.ExtCtrNumberType.Integer;
            // Six digits is the fallback when the metadata lookup returns no field. Otherwise the
            // field's precision is used, so a precision of 4 caps entry at 4 digits.
            int maxDigits = 6;
            var sampleQuantityField = _metadataProvider.GetObjectField("quantity__v", "call2_sample__v", true);

            if (sampleQuantityField != null)
            {
                maxDigits = sampleQuantityField.Precision;
            }

            ctrlNumberPad.MaxDigits = maxDigits;
            ctrlNumberPad.AllowNegativeNumber = false;
            ctrlNumberPad.IsUsedByCallSample = true;
            ctrlNumberPad.UpdateValueNumberImmediately = true;
        }

        /// <summary>
        /// Scrolls the selected sample quantity into view when the list selection changes.
        /// </summary>
        /// <param name="sender">The ListView in the control</param>
        /// <param name="e">The Event Arguments</param>
        private void qtyListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = (ListView) sender;
            if (list == null)
            {
                return;
            }
            var vm = DataContext as VMWizardStepQuantity;

            if(vm == null)
            {
                return;
            }

            list.ScrollIntoView(vm.SampleQuantity);
        }
    }
}
