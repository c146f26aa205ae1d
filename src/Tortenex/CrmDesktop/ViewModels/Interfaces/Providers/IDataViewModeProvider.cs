/*
 * Holds the selected data view mode, with read-only flags for list and tile selection and labels
 * for list and table.
 */
using Tortenex.CrmDesktop.ViewModels.Features;

namespace Tortenex.CrmDesktop.ViewModels.Interfaces.Providers
{
    public interface IDataViewModeProvider
    {
        DataViewMode SelectedDataViewMode { get; set; }
        bool IsListViewSelected { get; }
        bool IsTileViewSelected { get; }

        string ListLabel { get; }
        string TableLabel { get; }
    }
}
