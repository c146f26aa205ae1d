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
    WebsitePresentation
}
