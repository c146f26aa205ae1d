/*
 * Forwards the two calendar pickers' date changes to the filter view model's from-date and
 * end-date commands.
 */
using System;
using System.Reactive;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.ViewModels.Features;
using SeltaVo.ViewModel.EM;

namespace SeltaVo.View.EM;

public sealed partial class EMTimelineFilterView
{
    public EMTimelineFilterView()
    {
        InitializeComponent();
    }
    
    /// <summary>
    /// Null when DataContext is missing or of another type, and the handlers then drop the change.
    /// </summary>
    public EMTimelineFilterViewModel? ViewModel => DataContext as EMTimelineFilterViewModel;

    private void FromDate_Changed(CalendarDatePicker sender, CalendarDatePickerDateChangedEventArgs args)
    {
        // NewDate is null when the picker's date is cleared, and it is passed on as it is.
        ViewModel?.SetFromDateCommand.ExecuteSafe<DateTimeOffset?, Unit>(args.NewDate);
    }
    
    private void EndDate_Changed(CalendarDatePicker sender, CalendarDatePickerDateChangedEventArgs args)
    {
        ViewModel?.SetEndDateCommand.ExecuteSafe<DateTimeOffset?, Unit>(args.NewDate);
    }
}
