/*
 * Performs bottom-bar navigation, replacing the home page with a report page when one applies. For
 * the home page type, a report already selected for the home page wins. Otherwise the home page
 * itself opens when the option equals "Overview" or there is no default territory report. Failing
 * both, the first default report opens. Any other page type navigates directly.
 */
using CommonServiceLocator;
using System.Linq;
using Tortenex.CrmDesktop.ValroNor;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.View;
using SeltaVo.View.MyInsights;
using SeltaVo.ViewModel.MyInsights;
using SeltaVo.ViewModel.OrderManagement;

namespace SeltaVo.Navigation
{
    public class HomePageNavigationHelpers : IHomePageNavigationHelpers
    {
        public void BottomBarHomePageNavigationCheck(System.Type pageType, object navigationParameter)
        {
            INavigationServiceBase navigationService = ServiceLocator.Current.GetInstance<INavigationServiceBase>();

            if (typeof(VHomePage) == pageType)
            {
                var viewModel = new VMTerritoryInsightsXPage();
                MHTMLReport report =  viewModel.GetHomePageSelectedReport();
                if (report != null)
                {
                    navigationService.Navigate(typeof(MyInsightsCustomReports), new OrderReport(report));
                }
                else
                {
                    // Only an exact match with "Overview" shows the home page while a default
                    // report exists.
                    bool showOverview = TortenexOptions.getVodOption(TortenexOptions.HOMEPAGESELECTEDITEM) == "Overview";
                    MHTMLReport defaultReport = viewModel.GetTerritoryInsightsDefaultReports().FirstOrDefault();
                    if (showOverview || defaultReport is null)
                    { 
                        navigationService.Navigate(pageType); 
                    }
                    else
                    {
                        navigationService.Navigate(typeof(MyInsightsCustomReports), new OrderReport(defaultReport));
                    }
                    
                }
        
            }
            else
            {
                // The parameter is forwarded only for non-home pages and only when it is non-null.
                if (navigationParameter != null)
                {
                    navigationService.Navigate(pageType, navigationParameter);
                }
                else
                {
                    navigationService.Navigate(pageType);
                }
            }
        }
    }
}
