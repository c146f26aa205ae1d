/*
 * Scheduler view operations: an awaited delete that returns a bool, a display refresh whose
 * forceRefresh is false when omitted, and a popup shown against a placement target and later
 * hidden.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System.Threading.Tasks;
using SeltaVo.Model;
using SeltaVo.ViewModel.MySchedule;

namespace SeltaVo.View.Controls.Scheduler
{
    public interface ISchedulerView
    {
        Task<bool> DeleteCalendarItemAsync(VMCalendarItem calendarItem);
        void RefreshDisplay(bool forceRefresh = false);

        /// <summary>
        /// Placement is FlyoutPlacementMode.Right when omitted.
        /// </summary>
        void ShowPopup(FrameworkElement placementTarget, UserControl popup, FlyoutPlacementMode flyoutPlacementMode = FlyoutPlacementMode.Right);
        void HidePopup();
    }
}
