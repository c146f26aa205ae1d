/*
 * Popup content for a calendar item that offers going back, editing the item, opening its account
 * and opening the account's calendar. The constructor stores the item, the control to show again,
 * the hosting scheduler view and the anchor element. It marks the item as an account calendar when
 * the host, or a MonthDayPopup host's parent view, has a VMMultiChannelCalendar as its
 * DataContext. Each action closes the surrounding popups before opening the item. Inside a
 * CycleView, the view is closed instead, call cycles are made visible, and
 * SchedulerInfo.ActiveDate is passed on.
 */
#nullable disable
namespace SeltaVo.View.Controls.Scheduler
{
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Controls.Primitives;
    using SeltaVo.ViewModel;
    using SeltaVo.ViewModel.MySchedule;
    
    public sealed partial class PopupCallAccountInfo : UserControl
    {
        private VMCalendarItem _data;
        private UserControl _parentControl;
        private ISchedulerView _parentView;
        private FrameworkElement _placementTarget;
        
        public PopupCallAccountInfo(VMCalendarItem data, UserControl parentControl, ISchedulerView parentView, FrameworkElement placementTarget)
        {
            this._data = data;
            this._parentControl = parentControl;
            this._parentView = parentView;
            this._placementTarget = placementTarget;
            // The flag is set before InitializeComponent, so the bindings created there read the
            // final value the first time they evaluate.
            if ((((this._parentView as UserControl) != null) 
                        && ((((this._parentView as UserControl)).DataContext != null) 
                        && (((this._parentView as UserControl)).DataContext is VMMultiChannelCalendar))))
            {
                this._data.IsAccountCalendar = true;
            }
            else if ((((this._parentView as MonthDayPopup) != null) 
                        && ((((this._parentView as MonthDayPopup)).ParentView as UserControl) != null)
                        && ((((this._parentView as MonthDayPopup)).DataContext != null) 
                        && ((((this._parentView as MonthDayPopup)).ParentView as UserControl).DataContext is VMMultiChannelCalendar))))
            {
                // Reached when the host is a MonthDayPopup whose own DataContext is non-null and
                // whose parent view's DataContext is a VMMultiChannelCalendar.
                this._data.IsAccountCalendar = true;
            }
            else
            {
                this._data.IsAccountCalendar = false;
            }
            this.InitializeComponent();
        }
        
        private void GoBack()
        {
            // Reopens the host popup at the same anchor with the stored parent control, replacing
            // this content with the previous one.
            this._parentView.ShowPopup(this._placementTarget, this._parentControl, Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Right);
        }
        
        private void Edit()
        {
            // The MonthDayPopup is closed before the host hides its popup, and both happen before
            // the item is opened, so the new view is not covered by a popup.
            var monthDay = _parentView as MonthDayPopup;
            if (monthDay != null)
            {
                monthDay.ClosePopup();
            }
            
            if (_parentView != null)
            {
                _parentView.HidePopup();
            }
            
            this._data.OpenCalendarItem(true);
        }
        
        private void ViewAccount()
        {
            var cycleView = _parentView as CycleView;
            if (cycleView != null)
            {
                cycleView.OnClose();
                SchedulerInfo.IsCallCyclesVisible = true;
                this._data.OpenAccountByDate(SchedulerInfo.ActiveDate);
            }
            else
            {
                var monthDay = _parentView as MonthDayPopup;
                if (monthDay != null)
                {
                    monthDay.ClosePopup();
                }
                
                if (_parentView != null)
                {
                    _parentView.HidePopup();
                }
                
                this._data.OpenAccount();
            }
        }
        
        private void ViewAccountCalendar()
        {
            var cycleView = _parentView as CycleView;
            if (cycleView != null)
            {
                cycleView.OnClose();
                SchedulerInfo.IsCallCyclesVisible = true;
                this._data.ViewMultiChannelCalendarByDate(SchedulerInfo.ActiveDate);
            }
            else
            {
                var monthDay = _parentView as MonthDayPopup;
                if (monthDay != null)
                {
                    monthDay.ClosePopup();
                }
                
                if (_parentView != null)
                {
                    _parentView.HidePopup();
                }
                
                // Same closing order as Edit, then the account calendar opens without a date.
                this._data.ViewMultiChannelCalendar();
            }
        }
    }
}
