/*
 * Whether data is shown as a list or as tiles.
 */
namespace Tortenex.CrmDesktop.ViewModels.Features
{
    public enum DataViewMode
    {
        ListView,
        TileView
    }
}
