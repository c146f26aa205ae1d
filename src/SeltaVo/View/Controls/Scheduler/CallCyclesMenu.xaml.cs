/*
 * Code-behind that only loads the menu's XAML. Its DataContext comes from
 * CallCycleFlyoutManager.ShowCallCyclesMenu, which assigns a VMCallCyclesMenu before showing it in
 * a flyout.
 */
using SeltaVo.ViewModel.MySchedule;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class CallCyclesMenu : UserControl
    {
        public CallCyclesMenu()
        {
            this.InitializeComponent();
        }
    }
}
