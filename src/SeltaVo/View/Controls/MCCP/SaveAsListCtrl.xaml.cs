/*
 * Code-behind for the MCCP save-as-list control. A TextBox whose Loaded event uses this handler
 * takes keyboard focus programmatically, so the user can type into it without clicking it first.
 */
using SeltaVo.Localization;
using SeltaVo.Settings;
using SeltaVo.ViewModel.EM;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace SeltaVo.View.Controls.MCCP
{
    public sealed partial class SaveAsListCtrl : UserControl
    {
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                textBox.Focus(FocusState.Programmatic);
            }
        }
        public SaveAsListCtrl()
        {
            this.InitializeComponent();
        }
    }
}
