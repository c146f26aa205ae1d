/*
 * Creates the media library's user controls. The edit-label control gets its data context from the
 * global service locator when it is created, and the media library control is created with none
 * set.
 */
using Microsoft.UI.Xaml.Controls;
using MelneDor.HostApp.Presentation.Views;
using Tortenex.CrmDesktop.Views.Interfaces;
using MelneDor.HostApp.Applications.ViewModels;
using CommonServiceLocator;

namespace MelneDor.HostApp.Applications.Controllers {
    public class MediaLibraryControlFactory : IUserControlFactory {
        public UserControl CreateEditLabelControlInstance() {
            // The filters view model is resolved from the locator on every call, so whether two
            // edit-label controls share one instance depends on how it is registered.
            return new EditLabelControl {
                DataContext = ServiceLocator.Current.GetInstance<IMediaLibraryFiltersViewModel>()
            };
        }

        public UserControl CreateMediaLibraryControlInstance() {
            return new MediaLibraryControl();
        }
    }
}
