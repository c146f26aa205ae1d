/*
 * Hosts one scheduler grid cell and maps its bound SchedulerCellData and pointer activity onto
 * three visual states: Normal, Active and NullDataActive. When the data context arrives, the cell
 * subscribes to the model's PropertyChanged and colours its border from the calendar item. Pointer
 * and tap handlers, and IsSelected changes on the model, all go through UpdateStates, which lets
 * selection or busy status keep the cell active. Unloading removes the subscription, so the model
 * no longer calls back into a detached control.
 */
using System;
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using SeltaVo.View.Controls.Scheduler.Converters;
using SeltaVo.ViewModel.MySchedule;

namespace SeltaVo.View.Controls.Scheduler;

public sealed partial class SchedulerCell : UserControl
{
    public SchedulerCell()
    {
        InitializeComponent();              
    }

    private void SchedulerCell_DataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args)
    {
        var model = (base.DataContext as SchedulerCellData);
        if (model != null)
        {
            // Removing before adding keeps one subscription even when the same model is assigned
            // again, so UpdateStates is not run twice for each IsSelected change.
            model.PropertyChanged -= SchedulerCell_PropertyChanged;
            model.PropertyChanged += SchedulerCell_PropertyChanged;
            // Cells without a calendar item keep their XAML border brush.
            if (model is { CalendarItem: not null })
            {
                var converter = Application.Current.Resources["CalendarItemToBorderBrushConverter"] as AgendaItemToBrushConverter;
                grd.BorderBrush = converter.GetBrushByCalendarItem(model.CalendarItem);
            }
        }
    }

    private void SchedulerCell_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only IsSelected changes trigger a state update; other properties raised by the model are
        // ignored.
        if (e.PropertyName == "IsSelected")
        {
            var context = (DataContext as SchedulerCellData);
            if (context is not null)
            {
                UpdateStates(context.IsSelected);
            }
        }
    }

    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
        try
        {
            if (this.DataContext is not null)
            {
                var model = (DataContext as SchedulerCellData);
                if (model != null)
                {
                    model.PropertyChanged -= SchedulerCell_PropertyChanged;
                }
            }
        }
        catch (Exception exc)
        {
            // Errors during unload are logged rather than rethrown.
            Service.Logger.WriteException("UnloadSchedulerCell", exc);
        }
    }
    private void SchedulerCellTemplate_PointerEntered(object sender, PointerRoutedEventArgs e)
    {
        UpdateStates(true);
    }

    private void SchedulerCellTemplate_PointerExited(object sender, PointerRoutedEventArgs e)
    {
        // Calls with no argument still end up active when the model is selected or busy, so
        // leaving a selected cell does not clear its highlight.
        UpdateStates();
    }

    private void SchedulerItemGrid_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        UpdateStates(true);
    }

    private void SchedulerItemGrid_PointerReleased(object sender, PointerRoutedEventArgs e)
    {
        UpdateStates();
    }

    private void SchedulerItemGrid_Tapped(object sender, TappedRoutedEventArgs e)
    {
        UpdateStates(true);
    }

    private void SchedulerItemGrid_PointerCanceled(object sender, PointerRoutedEventArgs e)
    {
        UpdateStates();
    }

    private void SchedulerItemGrid_PointerCaptureLost(object sender, PointerRoutedEventArgs e)
    {
        UpdateStates();
    }

    private void UpdateStates(bool isActive = false)
    {
        var model = DataContext as SchedulerCellData;
        if (model != null)
        {
            // For example, a selected cell with no calendar item whose pointer exits calls
            // UpdateStates(false), is forced active here, and lands in NullDataActive.
            if (model.IsSelected || model.IsBusy)
            {
                isActive = true;
            }
        }
                                            
        // An empty cell gets its own active look. Without a model, the cell can only be Active or
        // Normal.
        if (model != null && model.CalendarItem is null && isActive)
        {
            // Transitions are applied without animation.
            VisualStateManager.GoToState(this, "NullDataActive", false);
            return;
        }
                
        if (isActive)
        {
            VisualStateManager.GoToState(this, "Active", false);
        }
        else
        {
            VisualStateManager.GoToState(this, "Normal", false);
        }
    }
}
