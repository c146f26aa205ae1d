/*
 * Lists account plans through one VMAccountPlanList created per page instance and set as the data
 * context on each navigation. Selecting an item passes it to the view model's view-link command.
 * The page title is the plural label of the "account_plan__v" object description. The bottom app
 * bar is opened and made sticky on non-back navigation, and it is reopened whenever it closes or
 * begins closing.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Base;
using SeltaVo.Service;
using SeltaVo.ViewModel.AccountPlan;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.View.AccountPlan
{
    public sealed partial class AccountPlanListPage : Page
    {
        private readonly VMAccountPlanList _myData;
        private readonly INavigationService _navigationService;
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public AccountPlanListPage()
        {
            _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
            _myData = new VMAccountPlanList();
            this.InitializeComponent();
            var res = _metadataProvider.GetDescribeObjectResult("account_plan__v");
            // Falls back to an empty title when no description exists for the object.
            pageTitle.Text = res != null ? res.LabelPlural : string.Empty;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            this.DataContext = _myData;

            if (accountPlanListView != null)
            {
                // Removing the handler before adding it keeps repeated navigations to this page
                // from attaching it twice.
                accountPlanListView.SelectionChanged -= AccountPlanListView_SelectionChanged;
                accountPlanListView.SelectionChanged += AccountPlanListView_SelectionChanged;
            }

            // On back navigation the bottom bar state is kept as it was.
            if (e.NavigationMode == NavigationMode.Back)
                return;

            BottomAppBar.IsOpen = true;
            // A sticky app bar stays open when the user interacts elsewhere on the page.
            BottomAppBar.IsSticky = true;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            if (accountPlanListView != null)
            {
                accountPlanListView.SelectionChanged -= AccountPlanListView_SelectionChanged;
            }

            // OnNavigatedTo sets the same _myData again, so the list state survives a return to
            // the page.
            this.DataContext = null;
        }

        private void Search_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void AccountPlanListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty selection, or an item that is not an MAccountPlan, passes null to the
            // command.
            _myData.OnViewAccountPlanLinkCommand(accountPlanListView.SelectedItem as SeltaVo.Model.MAccountPlan);
        }

        private void BottomAppBar_Closed(object sender, object e)
        {
            // Ideally we would not allow the user to close this
            this.BottomAppBar.IsOpen = true;
        }

        private void GoBack(object sender, TappedRoutedEventArgs e)
        {
            _navigationService.GoBack();
        }

        private void pageRoot_Loaded(object sender, RoutedEventArgs e)
        {
            // For issues with the popup dissapearing
            if (BottomAppBar != null)
            {
                // Closing is hooked on load and unhooked on unload, so the reopen handler is
                // active only while the page is loaded.
                this.BottomAppBar.Closing += BottomAppBar_Closing;
            }
        }

        private void pageRoot_Unloaded(object sender, RoutedEventArgs e)
        {
            if (BottomAppBar != null)
            {
                this.BottomAppBar.Closing -= BottomAppBar_Closing;
            }
        }

        private void BottomAppBar_Closing(object sender, object e)
        {
            if (BottomAppBar != null)
            {
                this.BottomAppBar.IsOpen = true;
            }
        }
    }
}
