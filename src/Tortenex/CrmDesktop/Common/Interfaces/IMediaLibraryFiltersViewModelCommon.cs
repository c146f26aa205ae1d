/*
 * Contract for the media library filters: set up the filters, optionally forcing the custom fields
 * to be fetched again, and cancel label editing.
 */
using CommunityToolkit.Mvvm.Input;

namespace Tortenex.CrmDesktop.Common.Interfaces
{
    public interface IMediaLibraryFiltersViewModelCommon
    {
        bool IsEditLabelsPopupOpen { get; }
        RelayCommand CancelEditCommand { get; }
        void InitFilters(bool forceFetchCustomFields = false);
    }
}
