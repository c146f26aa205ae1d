/*
 * Date filter item that extends the generic filter item with selectable date options, the chosen
 * option, optional start and end dates, and an applied flag.
 */
using System;
using System.Collections.ObjectModel;
using Tortenex.CrmDesktop.Common.Models.Features;

namespace MelneDor.HostApp.Applications.ViewModels
{
    public interface IMediaLibraryDateFilterItem : IMediaLibraryFilterItem
    {
        ObservableCollection<DateFilterOption> DateFilterOptions { get; }
        DateFilterOption SelectedDateFilterOption { get; set; }
        DateTimeOffset? StartDate { get; set; }
        DateTimeOffset? EndDate { get; set; }
        bool IsDateFilterApplied { get; set; }
    }
}
