/*
 * Code-behind that only loads this header-and-list user control's XAML layout, with no added
 * logic.
 */
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation.Collections;

namespace SeltaVo.View.Controls.MCCP
{
    public sealed partial class MCCPStatusListViewWithHeader : UserControl
    {
        public MCCPStatusListViewWithHeader()
        {
            this.InitializeComponent();
        }
    }
}
