/*
 * Shows the task home-page section as a full page: it binds to the view model of a new task
 * section and goes back through the navigation service when its button is tapped.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using SeltaVo.Service;
using SeltaVo.View.Controls;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace SeltaVo.View.HomePage
{
    public sealed partial class HPMyTasksPage : Page
    {
        private INavigationService _navigationService = CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>();

        public HPMyTasksPage()
        {
            this.InitializeComponent();
            // The section control is created only to get its view model, which becomes this page's
            // binding source.
            HPSectionTask hpSectionTask = new HPSectionTask();

            this.DataContext = hpSectionTask.RelatedVM;
        }

        private void Button_Tapped(object sender, TappedRoutedEventArgs e)
        {
            _navigationService.GoBack();
        }
    }
}
