using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using SeltaVo.Model;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Controls.Call
{
    /// <summary>
    ///		A user control that represents the UI for adding Sample to a Call
    /// </summary>
    public sealed partial class VAddSampleWizard : UserControl
    {
        #region private fields

        private VMSampleWizardHostBase _vmAddSampleWizardHost;

        #endregion

        #region public functions

        public VAddSampleWizard(VMSampleWizardHostBase vm)
        {
            InitializeComponent();
            _vmAddSampleWizardHost = vm;
            DataContext = vm;
            // Pressing Enter on the keypad raises this event, which is what finishes the wizard.
            sampleQtyCtrl.NumberPad.EventValueChanged += NumberPad_EventValueChanged;
        }

        #endregion

        #region callback functions

        //When the user presses enter on the numpad, finish the wizard
        private void NumberPad_EventValueChanged(object sender, EventArgsExtField e)
        {
            // The host view model is finalized before listeners of Complete are told.
            _vmAddSampleWizardHost.WizardDone();
            Complete?.Invoke(sender, new EventArgsGeneric());
        }

        //when the user taps done, submit the value on the number pad
        private void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            // Done goes through the keypad's Enter handler so the typed value is submitted the
            // same way as pressing Enter.
            sampleQtyCtrl.NumberPad.Button_Enter_Click(null, null);
        }

        // After user confirms the quantity for a sample, it finishes this sample and opens the wizard again for another one
        private void DoneAndNewButton_Click(object sender, RoutedEventArgs e)
        {
            // The current sample is finished first; a new wizard is then opened for the same
            // button and call report.
            sampleQtyCtrl.NumberPad.Button_Enter_Click(null, null);
            ViewModel.Call.VMCallUtils.ShowAddSampleWizard(_vmAddSampleWizardHost.SampleButton, _vmAddSampleWizardHost.CallReport);
        }

        #endregion

        public event EventHandler<EventArgsGeneric> Complete;
    }
}
