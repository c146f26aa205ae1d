/*
 * Code-behind for the WeekTime user control, which only loads its XAML markup through
 * InitializeComponent.
 */
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class WeekTime : UserControl
    {
        public WeekTime()
        {
            this.InitializeComponent();
        }
    }
}
