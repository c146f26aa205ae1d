/*
 * Keeps btnProduct placed beside the product combo box whenever the combo box resizes.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls.MCCP
{
    public sealed partial class MCCPFilterPopup : UserControl
    {
        public MCCPFilterPopup()
        {
            this.InitializeComponent();
        }

        private void cmbProduct_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The right margin is the grid width left after the combo box and a 16-pixel gap, e.g.
            // 300 - 200 - 16 = 84; when nothing is left the old margin stays.
            if (gridProduct.ActualWidth - cmbProduct.ActualWidth - 16 > 0)
            {
                btnProduct.Margin = new Thickness(0, 0, gridProduct.ActualWidth - cmbProduct.ActualWidth - 16, 0);
            }
        }
    }
}
