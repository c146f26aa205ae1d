namespace MelneDor.HostApp.Applications.Views
{
    /// <summary>
    /// The media library view (MediaLibraryView), registered as a single instance.
    /// </summary>
    public interface IMediaLibraryView
    {
    }
}
