/*
 * Code-behind for an email content alert row that only loads its markup.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.HomePage
{
    public sealed partial class HPEmailContentAlertItem : UserControl
    {
        public HPEmailContentAlertItem()
        {
            this.InitializeComponent();
        }
    }
}
