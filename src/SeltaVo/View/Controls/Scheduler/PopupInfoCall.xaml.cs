namespace SeltaVo.View.Controls.Scheduler;
#if !B_PLUGIN
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using System;
using SeltaVo.View.Controls.ColorPicker;
using SeltaVo.ViewModel.MySchedule;

public sealed partial class PopupInfoCall
{
    public PopupInfoCall(VMCalendarItem data, ISchedulerView parentView, Microsoft.UI.Xaml.FrameworkElement placementTarget, Flyout parentFlyout)
    {
        DataContext = data;
        _data = data;
        _parentView = parentView;
        _placementTarget = placementTarget;
        _parentFlyout = parentFlyout;

        data.UpdatePreferredOrPrimaryParentAccount();
        InitializeComponent();
    }

    private VMCalendarItem _data;
    private ISchedulerView _parentView;
    private Microsoft.UI.Xaml.FrameworkElement _placementTarget;
    private Flyout _parentFlyout;

    private void Edit()
    {
        if (_parentView is MonthDayPopup monthDayPopup)
            monthDayPopup.ClosePopup();
        _parentFlyout?.Hide();
        _data.OpenCalendarItem(true);
    }

    private void ViewCall()
    {
        if (_parentView is MonthDayPopup monthDayPopup)
            monthDayPopup.ClosePopup();
        _parentFlyout?.Hide();
        _data.ViewCall();
    }

    private async void Delete()
    {
        if (await _parentView.DeleteCalendarItemAsync(_data))
        {
            _parentFlyout?.Hide();
        }
    }

    PopupInfoCall Clone()
    {
        return new PopupInfoCall(_data, _parentView, _placementTarget, _parentFlyout);
    }
    
    private void ShowCallAccountInfoPopup()
    {
        if (!_data.IsCalendarItemAccountInTerritory)
        {
            return;
        }
        PopupCallAccountInfo popup = new PopupCallAccountInfo(_data, Clone(), _parentView, AccountInfoGrid);
        _parentView.ShowPopup(AccountInfoGrid, popup, FlyoutPlacementMode.Right);
    }
    
    private void ShowColorPickerPopup()
    {
        if (_data.CanExecuteShowColorPickerCommand())
        {
            PopupCallColorPicker popup = new PopupCallColorPicker(_data, Clone(), _parentView, _placementTarget);
            _parentView.ShowPopup(_placementTarget, popup, FlyoutPlacementMode.Right);
        }
    }

    public CallAttendeeCount CallAttendeeCount
    {
        get { return new CallAttendeeCount(_data); }
    }

    private void CloseButton_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        _parentFlyout?.Hide();
    }

    private void UserControl_Loaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        if (_placementTarget is Button b)
        {
            b.Background = _data.CategoryColorBrushSelectedState;
        }
        else if (_placementTarget is MonthViewDayItem mvdi)
        {
            if (VisualTreeHelper.GetChild(mvdi, 0) is Button bi)
            {
                bi.Background = _data.CategoryColorBrushSelectedState;
            }
        }
    }

    private void StartMeeting()
    {
        if (_parentView is MonthDayPopup monthDayPopup)
            monthDayPopup.ClosePopup();
        _parentFlyout?.Hide();
        _data.StartMeeting();
    }

    private void JoinMeeting()
    {
        if (_parentView is MonthDayPopup monthDayPopup)
            monthDayPopup.ClosePopup();
        _parentFlyout?.Hide();
        _data.JoinMeeting();
    }

    private void UserControl_Unloaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        if (_placementTarget is Button b)
        {
            b.Background = _data.CategoryColorBrush;
        }
        else if (_placementTarget is MonthViewDayItem mvdi)
        {
            if (VisualTreeHelper.GetChild(mvdi, 0) is Button bi)
            {
                bi.Background = _data.CategoryColorBrush;
            }
        }
    }
}
#endif
