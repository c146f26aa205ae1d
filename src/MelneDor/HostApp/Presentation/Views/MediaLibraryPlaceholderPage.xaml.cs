namespace MelneDor.HostApp.Presentation.Views
{
    using Microsoft.UI.Xaml.Controls;
    using Tortenex.CrmDesktop.Views.Interfaces;

    /// <summary>
    /// Dedicated page for media library that shows placeholder content.
    /// </summary>
    public sealed partial class MediaLibraryPlaceholderPage : Page, IMediaLibraryPlaceholderPage
    {
        /// <summary>
        /// Implements IMediaLibraryPlaceholderPage so the page can be referenced through that
        /// interface; it holds no logic of its own.
        /// </summary>
        public MediaLibraryPlaceholderPage()
        {
            this.InitializeComponent();
        }
    }
}
