/*
 * Hosts an account custom-report page that gets its view model as the navigation parameter. On
 * arrival it sets the view model as data context, adds the cached account-detail titlebar to row 0
 * and sunrisebar to row 1 of mainGrid, then starts XPageHost. On leaving it logs the report
 * summary, cleans up the view model and detaches both bars. _vm must be assigned first, because
 * both bars are looked up with keys read from _vm.Account.
 */
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.Account;
using SeltaVo.Metadata;
using SeltaVo.Model;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.ValroNor;

namespace SeltaVo.View.AccountDetail
{
    public sealed partial class AccountCustomReports : Page, IModalPage
    {
        private VMAccountXPage _vm;
        private MAccount _Account;

        public AccountCustomReports()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            // The `as` cast leaves _vm null when the parameter is not a VMAccountXPage.
            _vm = e.Parameter as VMAccountXPage;
            DataContext = _vm;
            AddTitlebar();
            AddSunrisebar();
            XPageHost.Init(_vm);
        }
        private void AddSunrisebar()
        {
            // The cache is keyed by object type, id and kol_cda__v. RemoveSunrisebar passes the
            // same keys so that it finds the same instance.
            var sunrisebar = SeltaVo.View.Utility.SunrisebarUtils.GetSunrisebar(SeltaVo.View.Utility.CachedSunrisebarType.AccountDetail, _vm.Account?.object_type__v, _vm.Account?.id, _vm.Account?.kol_cda__v);
            sunrisebar?.AddSunrisebar(_vm, mainGrid, 1);
            var report = _vm?.Report?.HTMLReport;

            // With no HTML report the first header is selected; otherwise the header whose name
            // equals the report's name__v.
            if (report is null)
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
            SeltaVo.View.Utility.SunrisebarUtils.GetSunrisebar(SeltaVo.View.Utility.CachedSunrisebarType.AccountDetail, _vm.Account?.object_type__v, _vm.Account?.id, _vm.Account?.kol_cda__v)?.RemoveSunrisebar(mainGrid);
        }

        private void AddTitlebar()
        {
            SeltaVo.View.Controls.TortenexTitlebar titlebar = SeltaVo.View.Utility.TitlebarUtils.GetTitlebar(SeltaVo.View.Utility.CachedTitlebarType.AccountDetail, _vm.Account?.id );
            // A null lookup result means no titlebar is added and no margin is set.
            if (titlebar == null) { return; }
            titlebar.Margin = new Microsoft.UI.Xaml.Thickness(16, 16, 16, 0);
            titlebar.AddTitlebar(_vm, mainGrid, 0);
        }

        private void RemoveTitlebar()
        {
            SeltaVo.View.Utility.TitlebarUtils.GetTitlebar(SeltaVo.View.Utility.CachedTitlebarType.AccountDetail, _vm.Account?.id )?.RemoveTitlebar(mainGrid); 
        }

        protected override void OnNavigatedFrom(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            // The summary is logged before Cleanup runs on the same view model.
            if (_vm.Report != null) SeltaVo.Utils.HTMLReportsUtils.LogMyInsightsReportSummary(_vm.Report.HTMLReport);
            if (_vm != null) _vm?.Cleanup();
            // The bars are detached from mainGrid by looking them up again with the same account
            // keys used when they were added.
            this.RemoveTitlebar();
            this.RemoveSunrisebar();
            base.OnNavigatedFrom(e);
        }
    }
    
}
