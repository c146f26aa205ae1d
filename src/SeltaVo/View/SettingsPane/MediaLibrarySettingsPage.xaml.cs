/*
 * Hosts an app-settings control. Once it has loaded, its DataContext is switched from the
 * inherited options-page view model to that model's AppSettingsVM, and then that view model's
 * messages are initialized.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.ViewModels.Controls;
using SeltaVo.ViewModel.SettingsPane;

namespace SeltaVo.View.SettingsPane;

public sealed partial class MediaLibrarySettingsPage : UserControl
{
    public MediaLibrarySettingsPage()
    {
        this.InitializeComponent();
    }

    private void AppSettingsControl_OnLoaded(object sender, RoutedEventArgs e)
    {
        // Set DataContext for the AppSettingsControl
        if (DataContext is VMOptionsPage vm)
        {
            // After this assignment the next type check sees the AppSettingsVM rather than the
            // page view model.
            this.DataContext = vm.AppSettingsVM;
        }

        // Load messages after DataContext is set
        if (DataContext is AppSettingsVM appSettingsVM)
        {
            appSettingsVM.InitializeMessages();
        }
    }
}
