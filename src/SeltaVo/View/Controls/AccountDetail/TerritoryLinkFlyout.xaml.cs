/*
 * Code-behind for a control that fills the app window and is meant to sit inside a Popup. The
 * constructor localizes the Done button and sizes the control, and clicking Done closes the
 * hosting popup.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.Settings;

namespace SeltaVo.View.Controls.AccountDetail
{
    public sealed partial class TerritoryLinkFlyout : UserControl
    {
        public TerritoryLinkFlyout()
        {
            this.InitializeComponent();

            // Set Done button text
            string doneText = MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_COMMON_DONE, MessageCatalogConstants.MSG_CAT_COMMON, "Done");
            btnDone.Content = doneText;
            AutomationProperties.SetName(btnDone, doneText);
            // The size is read from the window only once, here, so later window resizes do not
            // change the control's size.
            Height = App.Window.Bounds.Height;
            Width = App.Window.Bounds.Width;
        }

        private void BtnDone_OnClick(object sender, RoutedEventArgs e)
        {
            // The popup closes only when the direct parent is a Popup; in any other host the click
            // does nothing.
            if (Parent is Popup popUp) popUp.IsOpen = false;
        }
    }
}
