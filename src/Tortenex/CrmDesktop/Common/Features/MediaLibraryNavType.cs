namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// None is the zero value, meaning no navigation target.
/// </summary>
public enum MediaLibraryNavType
{
    None,
    MediaLibrary,
    Settings,
    // The navigation entry the media library shows while a modal page is open (MediaLibraryRootVM).
    ModalContext
}
