/*
 * Code-behind whose constructor only loads this user control's XAML layout.
 */
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation.Collections;

namespace SeltaVo.View.Controls.MCCP
{
    public sealed partial class MCCPStatusProduct : UserControl
    {

        public MCCPStatusProduct()
        {
            this.InitializeComponent();
        }

    }
}
