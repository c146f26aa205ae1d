/*
 * Code-behind for a picklist control that writes the list's selection into its ExtField when the
 * list is tapped. The Tapped handler is attached on Loaded and removed on Unloaded, so each load
 * pairs with one unload.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls
{
    public sealed partial class ExtCtrPicklist : UserControl
    {
        public ExtField ProxyExtField { get; set; }

        public ExtCtrPicklist()
        {
            this.InitializeComponent();
        }

        public ExtCtrPicklist(ExtField extControl)
        {
            ProxyExtField = extControl;
            InitializeComponent();
        }

        private void rootControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribing here instead of in the constructor keeps a reloaded control from
            // stacking a second handler.
            myListBox.Tapped += myListBox_Tapped;
        }

        private void rootControl_Unloaded(object sender, RoutedEventArgs e)
        {
            myListBox.Tapped -= myListBox_Tapped;
        }

        private void myListBox_Tapped(object sender, TappedRoutedEventArgs e)
        {
            if (e.OriginalSource != null)
            {
                // The selection is read at tap time, so a tap that leaves nothing selected passes
                // null.
                ProxyExtField.SetValue(myListBox.SelectedValue, true, true, true);
            }
        }
    }
}
