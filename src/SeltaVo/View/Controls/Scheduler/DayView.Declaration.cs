using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.MySchedule;
namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class DayView : UserControl
    {
    }
}
