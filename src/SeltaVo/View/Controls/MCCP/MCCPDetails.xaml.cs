/*
 * Code-behind for a user control that only loads its XAML markup.
 */
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls.MCCP
{
    public sealed partial class MCCPDetails : UserControl
    {

        public MCCPDetails()
        {
            InitializeComponent();
        }

    }
}
