namespace Tortenex.CrmDesktop.Views.Interfaces
{
    /// <summary>
    /// The page that stands in the main frame while the media library is open (MediaLibraryPlaceholderPage);
    /// navigation tells it from other pages by this interface.
    /// </summary>
    public interface IMediaLibraryPlaceholderPage
    {
    }

    /// <summary>
    /// The page that holds the CLM player (ClmPlayerContainerPage); navigation tells it from other pages by this
    /// interface.
    /// </summary>
    public interface IClmPlayerContainerPage
    {
    }
}
