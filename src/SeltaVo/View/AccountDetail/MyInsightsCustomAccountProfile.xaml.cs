/*
 * Page opened in a modal frame that hosts a MyInsights custom account profile for a
 * VMAccountXPage. On navigation, it takes the view model from the parameter as DataContext, adds a
 * title bar in row 0 and a sunrise bar in row 1 of mainGrid, then initializes XPageHost. On
 * leaving, it removes both bars and, if a report is set, logs that report's summary. Adding and
 * removing look up each bar with the same account keys.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.View.Controls;
using SeltaVo.View.MyInsights;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.Account;
using SeltaVo.Model;
using SeltaVo.Utils;
using Tortenex.CrmDesktop.ValroNor;

namespace SeltaVo.View.AccountDetail
{
    public sealed partial class MyInsightsCustomAccountProfile : Page, IModalPage
    {
        private VMAccountXPage _vm;

        public MyInsightsCustomAccountProfile()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The `as` cast gives null if the parameter is not a VMAccountXPage.
            _vm = e.Parameter as VMAccountXPage;
            DataContext = _vm;

            // The title bar is added before the sunrise bar, in grid rows 0 and 1.
            AddTitlebar();
            AddSunrisebar();

            XPageHost.Init(_vm);
        }
        
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            RemoveTitlebar();
            RemoveSunrisebar();

            // A summary is logged only when a report is set.
            if (_vm.Report != null)
            {
                HTMLReportsUtils.LogMyInsightsReportSummary(_vm.Report.HTMLReport);
            }
        }

        private void AddSunrisebar()
        {
            // The lookup key combines the account detail type with the account's object type, id
            // and kol_cda__v; a null account passes nulls.
            var sunrisebar =
                SunrisebarUtils.GetSunrisebar(CachedSunrisebarType.AccountDetail, _vm.Account?.object_type__v,
                    _vm.Account?.id, _vm.Account?.kol_cda__v);

            sunrisebar?.AddSunrisebar(_vm, mainGrid, 1);

            var report = _vm?.Report?.HTMLReport;

            // With no HTML report, the first header (index 0) is selected. Otherwise, the header
            // matching the report's name__v is selected.
            if (report == null)
            {
                sunrisebar?.SelectHeaderByIndex(0);
            }
            else
            {
                sunrisebar?.SelectHeaderByName(report.name__v);
            }
        }

        private void RemoveSunrisebar()
        {
            // Uses the same keys as AddSunrisebar, so the lookup targets the bar that was added.
            var sunrisebar =
                SunrisebarUtils.GetSunrisebar(CachedSunrisebarType.AccountDetail,
                    _vm.Account?.object_type__v, _vm.Account?.id, _vm.Account?.kol_cda__v);

            sunrisebar?.RemoveSunrisebar(mainGrid);
        }

        private void AddTitlebar()
        {
            var titlebar =
                TitlebarUtils.GetTitlebar(CachedTitlebarType.AccountDetail, _vm.Account?.id);

            // Margin is set before the null-conditional call, only when a titlebar was found.
            if (titlebar != null) titlebar.Margin = new Thickness(16, 16, 16, 0);

            titlebar?.AddTitlebar(_vm, mainGrid, 0);
        }

        private void RemoveTitlebar()
        {
            var titlebar =
                TitlebarUtils.GetTitlebar(CachedTitlebarType.AccountDetail, _vm.Account?.id);

            // Uses the same key as AddTitlebar.
            titlebar?.RemoveTitlebar(mainGrid);
        }
    }
}
