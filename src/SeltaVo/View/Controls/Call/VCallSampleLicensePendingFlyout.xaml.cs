/*
 * A yes/no confirmation body hosted in a flyout. No simply hides the parent flyout. Yes first runs
 * the caller-supplied handler, with this control as the sender, and then hides the flyout.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;



namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VCallSampleLicensePendingFlyout : UserControl
    {
        FlyoutBase _parentFlyout;
        RoutedEventHandler _yesAction;

        public VCallSampleLicensePendingFlyout(Flyout parentFlyout, RoutedEventHandler yesAction)
        {
            this.InitializeComponent();

           _parentFlyout = parentFlyout;
            _yesAction = yesAction;

        }

       
        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            
            if (_parentFlyout != null)
            {
                _parentFlyout.Hide();
            }
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            // If either the flyout or the handler is null, Yes does nothing, not even hide the
            // flyout.
            if (_parentFlyout != null && _yesAction != null)
            {

                _yesAction(this, e);
                _parentFlyout.Hide();
            }
            
        }

    }

}
