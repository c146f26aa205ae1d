namespace MelneDor.HostApp.Presentation.Views
{
    using ReactiveUI;
    using MelneDor.HostApp.Applications.ViewModels;

    /// <summary>
    /// Base class for media library top bar supporting generic view model casting
    /// </summary>
    public abstract class MediaLibraryTopBarBase : ReactiveUserControl<MediaLibraryTopBarViewModel>
    {
    }
}
