/*
 * Sort keys matching the slide columns except the thumbnail, plus None.
 */
namespace Tortenex.CrmDesktop.ViewModels.Features
{
    public enum SortParameter
    {
        None,
        SlideName,
        MediaName,
        SlideType,
        Product,
        DownloadStatus,
        LastOpened
    }
}
