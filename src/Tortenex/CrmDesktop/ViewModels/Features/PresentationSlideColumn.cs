/*
 * Columns of the slide list, from the thumbnail to last opened.
 */
namespace Tortenex.CrmDesktop.ViewModels.Features
{
    public enum PresentationSlideColumn
    {
        Thumb,
        SlideName,
        MediaName,
        SlideType,
        Product,
        DownloadStatus,
        LastOpened
    }
}
