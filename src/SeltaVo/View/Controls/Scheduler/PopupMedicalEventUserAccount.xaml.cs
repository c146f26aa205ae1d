/*
 * Shows popup content for a calendar item and, before building its XAML, marks the item as an
 * account calendar when the hosting view, or the view behind a month-day popup, is bound to a
 * multi-channel calendar. Both actions close any enclosing month-day popup, then let the item open
 * the account or the multi-channel calendar.
 */
using CommunityToolkit.Mvvm.Input;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MySchedule;


namespace SeltaVo.View.Controls.Scheduler;

public sealed partial class PopupMedicalEventUserAccount : UserControl
{
    private VMCalendarItem _data;
    private UserControl _parentControl;
    private ISchedulerView _parentView;
    private FrameworkElement _placementTarget;

    public PopupMedicalEventUserAccount(VMCalendarItem data, UserControl parentControl, ISchedulerView parentView, FrameworkElement placementTarget)
    {
        _data = data;
        _parentControl = parentControl;
        _parentView = parentView;
        _placementTarget = placementTarget;

        // The check looks one level through a MonthDayPopup, so an item opened from a month-day
        // popup gets the same flag as one in the calendar itself.
        if (_parentView is UserControl { DataContext: VMMultiChannelCalendar } ||
            (_parentView is MonthDayPopup monthPopup && monthPopup.ParentView is UserControl { DataContext: VMMultiChannelCalendar }))
        {
            _data.IsAccountCalendar = true;
        }
        else
        {
            _data.IsAccountCalendar = false;
        }
        
        InitializeComponent();
    }

    private void ViewAccount()
    {
        // When hosted in a MonthDayPopup, that popup is closed before the item opens the account.
        if (_parentView is MonthDayPopup popup)
        {
            popup.ClosePopup();
        }

        _data.OpenMedicalEventUserAccount();
    }

    private void ViewAccountCalendar()
    {
        if (_parentView is MonthDayPopup popup)
        {
            popup.ClosePopup();
        }

        _data.ViewMultiChannelCalendar();
    }
}
