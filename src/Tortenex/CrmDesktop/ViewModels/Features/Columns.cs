/*
 * Column identifiers for the data views, numbered from zero in declaration order.
 */
namespace Tortenex.CrmDesktop.ViewModels.Features
{
    public enum Columns
    {
        Thumb,
        Name,
        Product,
        DownloadStatus,
        Status,
        LastOpened,
        Favorites,
        More,
        Score,
        MediaType,
        DateUpdated
    }
}
