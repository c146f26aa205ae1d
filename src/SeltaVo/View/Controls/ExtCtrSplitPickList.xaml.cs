/*
 * Code-behind for a split picklist control that pushes the tapped selection into its ExtField. Its
 * Tapped handler is attached on Loaded and detached on Unloaded.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls
{
    public sealed partial class ExtCtrSplitPickList : UserControl
    {
        public ExtField ProxyExtField { get; set; }

        public ExtCtrSplitPickList()
        {
            this.InitializeComponent();
        }

        public ExtCtrSplitPickList(ExtField extControl)
        {
            this.ProxyExtField = extControl;
            // ProxyExtField is assigned before InitializeComponent, so the field is already set
            // when the XAML content is created.
            InitializeComponent();
        }

        private void rootControl_Loaded(object sender, RoutedEventArgs e)
        {
            myListBox.Tapped += myListBox_Tapped;
        }

        private void rootControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing the handler here balances the Loaded subscription, so a later reload adds
            // exactly one handler again.
            myListBox.Tapped -= myListBox_Tapped;
        }

        private void myListBox_Tapped(object sender, TappedRoutedEventArgs e)
        {
            if (e.OriginalSource != null)
            {
                // SelectedValue is read when the tap arrives and may be null if the list has no
                // selection.
                ProxyExtField.SetValue(myListBox.SelectedValue, true, true, true);
            }
        }
    }
}
