namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// Invalid is the zero value, so an unset media type is invalid.
/// </summary>
public enum MediaType
{
    Invalid,
    Img,
    Html,
    Pdf,
    Video,
    pptx,
    WebsitePresentation,
    // The kinds PresentationMediaTypeDisplayConverter labels besides these.
    CPresentation,
    Document,
    // The names MediaUtils.GetMediaType gives the kinds it finds on disk.
    PackageZip = Html,
    PdfFile = Pdf,
    ImageFile = Img,
    VideoFile = Video,
    Pptx = pptx,
    Web = WebsitePresentation,
    UnSupported = Invalid,
    // The names PresentationMediaTypeDisplayConverter reads these under.
    PDF = Pdf,
    PPT = pptx,
    AV = Video,
    // The HTML presentation (a package zip) is the presentation kind it labels "Presentation".
    EPresentation = Html
}
