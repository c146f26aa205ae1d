/*
 * Attaches the control's popup to the app-wide XAML root and gives the text input keyboard focus
 * as soon as the main grid has loaded.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace SeltaVo.View.Controls.MCCP
{
    public sealed partial class MCCPAddToListPopup : UserControl
    {
        public MCCPAddToListPopup()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates popupAddToList.
            popupAddToList.XamlRoot = App.XamlRoot;
        }

        private void mainGrid_Loaded(object sender, RoutedEventArgs e)
        {
            txtInput.Focus(FocusState.Keyboard);
        }
    }
}
