/*
 * Page whose view model arrives as the navigation parameter. If that parameter is an
 * AppSettingsVM, its messages are initialized when navigation arrives and again when the page
 * loads, so InitializeMessages can run twice per visit. Any other DataContext type makes both
 * calls no-ops.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Tortenex.CrmDesktop.ViewModels.Controls;
using ReactiveUI;
using Microsoft.UI.Xaml.Input;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using ServiceLocator = CommonServiceLocator.ServiceLocator;

namespace Tortenex.CrmDesktop.Views.Controls
{
    [WinRT.GeneratedBindableCustomProperty]
    public partial class AppSettingsControl : Page
    {
        public AppSettingsControl()
        {
            InitializeComponent();
        }

        private void AppSettingsControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is AppSettingsVM viewModel)
            {
                viewModel.InitializeMessages();
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The parameter replaces any DataContext set earlier, including one set in XAML.
            DataContext = e.Parameter;
            base.OnNavigatedTo(e);

            if (DataContext is AppSettingsVM viewModel)
            {
                viewModel.InitializeMessages();
            }
        }
    }
}
