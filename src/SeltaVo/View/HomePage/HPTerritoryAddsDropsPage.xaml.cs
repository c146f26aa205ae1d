/*
 * Shows the territory adds-and-drops data as a modal page. Its DataContext is the RelatedVM of a
 * new HPSectionAccountDelta, and its title is taken from that context. Tapping the button returns
 * to the previous page.
 */
namespace SeltaVo.View.HomePage
{
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Controls.Primitives;
    using Microsoft.UI.Xaml.Input;
    using CommonServiceLocator;
    using SeltaVo.Service;
    using SeltaVo.ViewModel.HomePage;
    using Tortenex.CrmDesktop.ValroNor;
    using Microsoft.UI.Xaml.Navigation;

    public sealed partial class HPTerritoryAddsDropsPage : Page, IModalPage
    {
        /// <summary>
        /// Resolved from the service locator while the field is set up, which is before the
        /// constructor body runs.
        /// </summary>
        INavigationService _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();

        public HPTerritoryAddsDropsPage()
        {
            this.InitializeComponent();

            // Each page creates its own HPSectionAccountDelta, and only that object's RelatedVM is
            // bound.
            var vm = new HPSectionAccountDelta();
            DataContext = vm.RelatedVM;
        }

        private void Button_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            _navigationService.GoBack();
        }

        public string GetTitle(object parameter)
        {
            // The parameter is ignored. The result is empty whenever the DataContext does not
            // implement IHomePageVM.
            return (DataContext is IHomePageVM vm) ? vm.LabelTitle : string.Empty;
        }
    }
}
