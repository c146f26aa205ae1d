/*
 * Sort direction for a data loader, with a third, unsorted state.
 */
namespace Tortenex.CrmDesktop.ViewModels.Controls.Enums
{
    public enum DataLoaderSortDirection
    {
        Ascending,

        Descending,

        Unsorted
    }
}
