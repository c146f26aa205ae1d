/*
 * Shows the walk-in thank-you message, with both texts read from the EM message catalog or their
 * built-in English defaults. When constructed with a popup, it centres that popup in the app
 * window once the control has been laid out.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Settings;

namespace SeltaVo.View.EM.WalkIn;

public sealed partial class WalkInSignatureThankYou : UserControl
{
    private Popup _popup;
    public WalkInSignatureThankYou(Popup popup) : this() {
        _popup = popup;
    }
    public WalkInSignatureThankYou() {
        this.DataContext = this;
        this.InitializeComponent();
    }

    public string RegistrationSuccessful { 
        get { 
            return MessageManager.getMessageCatalogWithDefault( "THANK_YOU_2", MessageCatalogConstants.MSG_CAT_EM, "Your registration was successful"); 
        } 
    }
    public string ThankYouLabel { 
        get { 
            return MessageManager.getMessageCatalogWithDefault( "THANK_YOU_1", MessageCatalogConstants.MSG_CAT_EM, "Thank you!"); 
        } 
    }

    private void Ctrl_Loaded(object sender, RoutedEventArgs e) {
        if (_popup == null) {
            return;
        }
        double pageHeight = (sender as FrameworkElement).ActualHeight;
        double pageWidth = (sender as FrameworkElement).ActualWidth;
        // Each offset is half the leftover space: a 1080-high window and a 400-high control give a
        // vertical offset of 340.
        _popup.VerticalOffset = ((App.Window.Bounds.Height) - pageHeight) / 2;
        _popup.HorizontalOffset = ((App.Window.Bounds.Width) - pageWidth) / 2;
    }
}
