namespace Tortenex.CrmDesktop.ViewModels.Features
{
    /// <summary>
    /// Download state of a presentation in the slide list.
    /// </summary>
    public enum PresentationStatus
    {
        NotDownloaded,
        Pending,
        Downloaded,
        Downloading,
        UpdateNeeded,
        BadFileStructure,
        Error,
        // The status converters show this besides the others (with the same text as any unlisted status).
        DownloadRequired,
        // A presentation the user may not download (StatusToDownloadDisabledImgVisibilityConverter shows the
        // disabled-download image for it).
        Unauthorized
    }
}
