using CommunityToolkit.WinUI.UI.Controls;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Repository;
using SeltaVo.Utils;
using SeltaVo.View.Controls;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MyInsights;
using SeltaVo.ViewModel.OrderManagement;
using static SeltaVo.View.Utility.SunrisebarUtils;
using static SeltaVo.View.Utility.TitlebarUtils;

namespace SeltaVo.View.MyInsights
{
    public sealed partial class MyInsightsCustomReports
    {
        private VMTerritoryInsightsXPage? _vm;

        public MyInsightsCustomReports()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model is created again on every navigation. It must be set as DataContext
        /// before the title and tab bars are added, because both bind to it.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            _vm = new VMTerritoryInsightsXPage();
            _vm.Init(e.Parameter as OrderReport);
            DataContext = _vm;
            AddTitlebar();
            AddSunrisebar();
            XPageHost.Init(_vm);
        }

        /// <summary>
        /// Logs a summary of the viewed report when leaving, only if a report was loaded. _vm is
        /// set in OnNavigatedTo, so this assumes that ran first.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            if (_vm.Report?.HTMLReport != null)
            {
                HTMLReportsUtils.LogMyInsightsReportSummary(_vm.Report.HTMLReport);
            }
        }

        /// <summary>
        /// Bars are removed from mainGrid before navigating away, so the next page's cached bars
        /// can be added to a fresh grid.
        /// </summary>
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);
            RemoveTitlebar();
            RemoveSunrisebar();
        }

        private void AddSunrisebar()
        {
            // Counterintuitively, we will create a new VSunrisebar each time the user navigates
            // to the VMyInsighstCustomReports XPage, but cache the relevant data specific to each
            // Sunrisebar. That Data will be then be used when VSunrisebar is created.
            var sunrisebar = SunrisebarUtils.GetSunrisebar(GetSunrisebarType());
            // Row 1 of mainGrid is reserved for the tab bar; row 0 holds the titlebar and row 2
            // the report host.
            sunrisebar?.AddSunrisebar(_vm, mainGrid, 1);

            // The Sunrisebar may not contain any actions.
            if (sunrisebar?.IsHeaderSelected() != true)
            {
                // A separate view model backed by the reports repository is used only to read the
                // saved home-page default report.
                var vm = new VMTerritoryInsightsXPage(new RepoHTMLReportsService());
                var defaultSelectedHTMLReport = vm.GetHomePageSelectedReport();

                if (defaultSelectedHTMLReport == null)
                {
                    // If there is no default header selected in the settings table, select the leftmost header.
                    sunrisebar?.SelectHeaderByIndex(0);
                }
                else
                {
                    sunrisebar?.SelectHeaderByName(defaultSelectedHTMLReport.name__v);
                }
            }
        }

        private void RemoveSunrisebar()
        {
            SunrisebarUtils.GetSunrisebar(GetSunrisebarType())?.RemoveSunrisebar(mainGrid);
        }

        private CachedSunrisebarType GetSunrisebarType()
        {
            var type = CachedSunrisebarType.None;

            // With custom reports disabled, type None is passed, and GetSunrisebar may return
            // null; every call on the tab bar is therefore null-conditional.
            if (VMTerritoryInsightsXPage.IsMyInsightsCustomReportsEnabled())
            {
                type = CachedSunrisebarType.HomePageMyInsights;
            }

            return type;
        }
        
        private void AddTitlebar()
        {
            // Counterintuitively, we will create a new TortenexTitlebar each time the user navigates
            // to the MyInsightsCustomReports XPage, but cache the relevant data specific to each
            // Titlebar. That Data will be then be used when TortenexTitlebar is created.
            var titlebar = TitlebarUtils.GetTitlebar(GetTitlebarType());
            titlebar?.AddTitlebar(_vm, mainGrid, 0);
            TitlebarUtils.SetTitlebarParentDataContext(titlebar, _vm);
        }

        private void RemoveTitlebar()
        {
            TitlebarUtils.GetTitlebar(GetTitlebarType())?.RemoveTitlebar(mainGrid);
        }

        private CachedTitlebarType GetTitlebarType()
        {
            return CachedTitlebarType.HomePageMyInsights;
        }
    }
}
