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
        Unauthorized,
        // Set by nothing yet: the media library's download-all promotes it to a download (MediaLibraryViewModel).
        NotApplicable,
        // The names the media library reads the states above under (the content-error thumbnail and label show
        // the incorrect file structure, a queued download is pending).
        ContentDownloadError = BadFileStructure,
        RequiresDownload = DownloadRequired,
        UpdatePending = UpdateNeeded,
        UpdateAvailable = UpdateNeeded,
        PresentationError = Error,
        ErrorDownloadingMedia = Error,
        Queued = Pending,
        NotUpdated = NotDownloaded
    }
}
