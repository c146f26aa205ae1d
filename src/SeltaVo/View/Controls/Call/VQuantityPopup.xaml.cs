/*
 * Wraps a quantity control and raises Complete whenever its number pad reports a value change,
 * passing on the pad's sender. The constructor subscribes to that pad event. The Done button calls
 * the pad's Button_Enter_Click directly, so Done follows the same route as the pad's own Enter
 * button.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using Windows.Foundation.Collections;
using SeltaVo.ViewModel;
using SeltaVo.Settings;
using SeltaVo.Metadata;
using SeltaVo.ViewModel.Call;


namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VQuantityPopup : UserControl
    {
        public event EventHandler<EventArgsGeneric> Complete;

        public VQuantityPopup()
        {
            this.InitializeComponent();
            sampleQtyCtrl.NumberPad.EventValueChanged += NumberPad_EventValueChanged;

        }

        private void NumberPad_EventValueChanged(object sender, EventArgsExtField e)
        {
            Complete?.Invoke(sender, new EventArgsGeneric());
        }

        private void DoneButton_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            this.sampleQtyCtrl.NumberPad.Button_Enter_Click(null, null);
        }
    }
}
