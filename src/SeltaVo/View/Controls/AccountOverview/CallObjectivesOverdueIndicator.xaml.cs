/*
 * Code-behind for an indicator control that only loads its XAML and adds no behaviour.
 */
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls.AccountOverview
{
    public sealed partial class CallObjectivesOverdueIndicator : UserControl
    {
        public CallObjectivesOverdueIndicator()
        {
            this.InitializeComponent();
        }
    }
}
