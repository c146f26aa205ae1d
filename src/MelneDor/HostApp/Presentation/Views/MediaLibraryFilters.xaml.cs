/*
 * Shows the media library filter controls and, when no data context is set yet, resolves a filters
 * view model from the service locator and assigns it to both the control and its root grid.
 */
namespace MelneDor.HostApp.Presentation.Views
{
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Data;
    using Microsoft.UI.Xaml.Input;
    using ReactiveUI;
    using MelneDor.HostApp.Applications.ViewModels;
    using Tortenex.CrmDesktop.Services;

    /// <summary>
    /// Filter controls for the media library
    /// </summary>
    public partial class MediaLibraryFilters : UserControl
    {
        public MediaLibraryFilters()
        {
            this.InitializeComponent();
            if (DataContext == null)
            {
                // The cast requires the registered IMediaLibraryFiltersViewModel to be a
                // MediaLibraryFiltersViewModel; any other implementation throws here.
                var viewModel = (MediaLibraryFiltersViewModel)CommonServiceLocator.ServiceLocator.Current.GetInstance<IMediaLibraryFiltersViewModel>();
                DataContext = viewModel;
                RootGrid.DataContext = viewModel;
            }
        }
    }
}
