/*
 * Hosts a top-level page. Each navigation creates a new view model and sets it as the DataContext,
 * then fills it from an OrderReport parameter or sets the misconfigured-page message.
 */
using CommunityToolkit.WinUI.UI.Controls;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Localization;
using SeltaVo.Utils;
using SeltaVo.ViewModel.MyInsights;
using SeltaVo.ViewModel.OrderManagement;

namespace SeltaVo.View.MyInsights
{
    public sealed partial class TopLevelXPageView
    {
        public VMTopLevelXPage ViewModel { get; private set; }
        public TopLevelXPageView()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            ViewModel = new VMTopLevelXPage();
            DataContext = ViewModel;

            if (e.Parameter is OrderReport orderReport)
            {
                ViewModel.Init(orderReport);
            }
            else
            {
                ViewModel.ErrorMessage = XPagesMessageManager.PageMisconfiguredMessage;
            }
            // The host gets the view model in both branches, after either Init has run or the
            // error message has been set.
            XPageHost.Init(ViewModel);
        }
    }
}
