/*
 * Hosts a pre-call page. On each navigation it makes a fresh view model and binds it. It then
 * initializes the model from an OrderReport parameter, or marks the page misconfigured, before
 * handing the model to the page host.
 */
using CommunityToolkit.WinUI.UI.Controls;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Localization;
using SeltaVo.Utils;
using SeltaVo.ViewModel.MyInsights;
using SeltaVo.ViewModel.OrderManagement;

namespace SeltaVo.View.MyInsights
{
    public sealed partial class PreCallXPageView
    {
        public VMPreCallXPage ViewModel { get; private set; }
        public PreCallXPageView()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            ViewModel = new VMPreCallXPage();
            DataContext = ViewModel;

            if (e.Parameter is OrderReport orderReport)
            {
                ViewModel.Init(orderReport);
            }
            else
            {
                // Any other parameter, including null, leaves the model uninitialized with only
                // this error message set.
                ViewModel.ErrorMessage = XPagesMessageManager.PageMisconfiguredMessage;
            }
            XPageHost.Init(ViewModel);
        }
    }
}
