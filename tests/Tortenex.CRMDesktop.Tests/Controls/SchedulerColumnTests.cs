/*
 * Tests the list scheduler's day columns. ListSchedulerValidColumns decides which column indexes a
 * mode accepts and maps an index to a date counted from the start. SchedulerDayVisibilityConverter
 * shows a day column only while its index is below the mode's day count.
 */
using System;
using Microsoft.UI.Xaml;
using SeltaVo.View.Controls.Scheduler;
using SeltaVo.View.Controls.Scheduler.Converters;
using SeltaVo.ViewModel.MySchedule;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.Controls;

public class SchedulerColumnTests
{
    [Fact]
    public void FiveDayModeUsesTheFirstFiveColumnsAndDatesThemFromTheStart()
    {
        var start = new DateTime(2026, 3, 2);
        // Seven days are passed, but Days5 accepts string indexes only up to 4; a number or
        // non-numeric text is rejected.
        var columns = new ListSchedulerValidColumns(start, 7, ListSchedulerMode.Days5);

        Assert.True(columns.IsValid("4"));
        Assert.False(columns.IsValid("5"));
        Assert.False(columns.IsValid("x"));
        Assert.False(columns.IsValid(4));
        // A date is the start plus the index in days, so index 3 gives start + 3. Index 6 lies
        // beyond five days and -1 is negative, so both give null.
        Assert.Equal(start.AddDays(3), columns.GetAssociatedDate(3));
        Assert.Null(columns.GetAssociatedDate(6));
        Assert.Null(columns.GetAssociatedDate(-1));
    }

    [Fact]
    public void DayColumnShowsOnlyBelowTheModesDayCount()
    {
        var converter = new SchedulerDayVisibilityConverter();

        Assert.Equal(Visibility.Visible, converter.Convert(ListSchedulerMode.Days7, typeof(Visibility), "6", null));
        Assert.Equal(Visibility.Collapsed, converter.Convert(ListSchedulerMode.Days5, typeof(Visibility), "6", null));
        // LastActivityDates shows index 4, while a null parameter or a mode given as a string
        // stays collapsed.
        Assert.Equal(Visibility.Visible, converter.Convert(ListSchedulerMode.LastActivityDates, typeof(Visibility), "4", null));
        Assert.Equal(Visibility.Collapsed, converter.Convert(ListSchedulerMode.Days14, typeof(Visibility), null, null));
        Assert.Equal(Visibility.Collapsed, converter.Convert("Days5", typeof(Visibility), "1", null));
    }
}
