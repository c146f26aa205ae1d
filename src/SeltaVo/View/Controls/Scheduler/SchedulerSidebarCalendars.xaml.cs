using System;
using System.ComponentModel;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.ViewModel;


namespace SeltaVo.View.Controls.Scheduler;

public sealed partial class SchedulerSidebarCalendars : UserControl
{

    public VMSchedulerSidebarCalendars? ViewModel => DataContext as VMSchedulerSidebarCalendars;
    public SeltaVo.ViewModel.MySchedule.VMScheduler? VMScheduler => ViewModel.VmScheduler;

    public IWeekView? CalendarView { get; set; }


    public SchedulerSidebarCalendars()
    {
        InitializeComponent();
    }


    private void OnVMSchedulerPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if(e.PropertyName == nameof(ViewModel.VmScheduler.ActiveDate))
            SyncCalendarUI();
    }

    private void SyncCalendarUI()
    {
        // DO NOT use SelectedDate for CalendarDatePicker always use forthcoming SelectedDates
        SidebarCalendarView.SelectedDates.Clear();// clear the existing selected date then add
        SidebarCalendarView.SelectedDates.Add(VMScheduler.ActiveDate);

        //Move calendar to display the SelectedDate
        SidebarCalendarView.SetDisplayDate(VMScheduler.ActiveDate);
    }

    /// <summary>
    /// For adjusting layout space: first adjust mainGrid size, then the itemscontrol will auto adjust with mainGrid
    /// </summary>
    private void UpdateWidth()
    {
        // The items list below sizes itself from this grid, so only the grid width is set here.
        SideBarCalendarsMainGrid.Width = SchedulerSidebar.SideBarWidth;
    }



    private void SchedulerSidebarCalendarsCtrl_DataContextChanged(Microsoft.UI.Xaml.FrameworkElement sender, Microsoft.UI.Xaml.DataContextChangedEventArgs args)
    {
        UpdateWidth();
        if(args.NewValue is VMSchedulerSidebarCalendars vm)
        {
            // Removing before adding keeps one subscription when the same view model is assigned
            // again, so SyncCalendarUI is not run twice per change.
            vm.VmScheduler.PropertyChanged -= OnVMSchedulerPropertyChanged;
            VMScheduler.PropertyChanged += OnVMSchedulerPropertyChanged;
            SyncCalendarUI();
        }
    }

    private void SideBarCalendarsMainGrid_Loaded(object sender, RoutedEventArgs e)
    {
        // LayoutUpdated fires after every layout pass, so the template's ScrollViewer gets
        // disabled again whenever the calendar rebuilds its parts; Unloaded removes the handler.
        SidebarCalendarView.LayoutUpdated += Calendar_LayoutUpdated;
        UpdateWidth();
    }
    private void SchedulerSidebarCalendarsCtrl_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        UpdateWidth();
    }

    private void SideBarCalendarsMainGrid_Unloaded(object sender, RoutedEventArgs e)
    {
        ViewModel.Dispose();
        SidebarCalendarView.LayoutUpdated -= Calendar_LayoutUpdated;
    }

    private void CalendarView_OnSelectedDatesChanged(CalendarView sender, CalendarViewSelectedDatesChangedEventArgs args)
    {

        // AddedDates is empty when a date is only deselected; guarding on FirstOrDefault and
        // MinValue keeps a cleared selection from pushing a bogus date into ActiveDate.
        if (args.AddedDates?.FirstOrDefault() is { } newVal && newVal.Date != DateTime.MinValue)
        {
            // Setting ActiveDate calls SyncCalendarUI back through PropertyChanged, reselecting
            // the same date.
            VMScheduler.ActiveDate = newVal.Date;
        }

    }

    private void Calendar_LayoutUpdated(object? sender, object e)
    {
        
        FindAndDisableScrollViewer(SidebarCalendarView);
    }

    private void FindAndDisableScrollViewer(DependencyObject parent)
    {
        // Depth-first walk; it stops at the first ScrollViewer on a branch, so any nested inside
        // it are left as they are.
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is ScrollViewer scrollViewer)
            {
                scrollViewer.HorizontalScrollMode = ScrollMode.Disabled;
                scrollViewer.VerticalScrollMode = ScrollMode.Disabled;
                scrollViewer.IsHorizontalScrollChainingEnabled = false;
                scrollViewer.IsVerticalScrollChainingEnabled = false;
                return;
            }
            FindAndDisableScrollViewer(child);
        }
    }

    //set handled to avoid propagating the PointerWheel event to other controls
    //the PointerWheelChanged does not immediately throw a ScrollEvent, but eventually stalls
    //which in MWT forces a new MWT window to open
    private void Block_PointerWheel(object sender, PointerRoutedEventArgs e)
    {
        e.Handled = true;
    }
}
