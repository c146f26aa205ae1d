/*
 * Full-window saving overlay: its popup is bound to the app's XamlRoot at construction, and the
 * overlay layer is sized to the window bounds once, when it loads.
 */
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.EM
{
    public sealed partial class EMSavingOverlay : UserControl
    {
        public EMSavingOverlay()
        {
            InitializeComponent();
            popup.XamlRoot = App.XamlRoot;
        }

        private void OverlayLayer_Loaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            OverlayLayer.Width = App.Window.Bounds.Width;
            OverlayLayer.Height = App.Window.Bounds.Height;
        }
    }
}
