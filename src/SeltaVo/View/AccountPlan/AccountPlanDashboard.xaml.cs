/*
 * Shows an account plan dashboard page. It builds its view model from a navigation parameter
 * dictionary and mounts a titlebar and a sunrisebar into mainGrid. GetTitle and OnNavigatedTo both
 * pass the dictionary to GenerateVmFromParameter, which keeps the existing view model unless the
 * plan or a requested report differs, so both calls can share one instance. OnNavigatedTo then
 * adds both bars and initializes XPageHost with the view model. OnNavigatedFrom writes the plan id
 * and name into the current navigation entry and removes both bars.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.View.Controls;
using SeltaVo.View.Utility;
using SeltaVo.View.MyInsights;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.ViewModel.AccountPlan;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Base;
using Microsoft.UI.Xaml.Media;
using CommonServiceLocator;
using SeltaVo.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.View.AccountPlan;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.ValroNor;
using SeltaVo.Service;
using DynamicData.Kernel;
using Newtonsoft.Json;

namespace SeltaVo.View.AccountPlan
{
    public sealed partial class AccountPlanDashboard : Page, IModalPage
    {
        /// <summary>
        /// Set only by GenerateVmFromParameter, which also assigns it to DataContext; it stays null
        /// until a dictionary with a non-empty "AccountPlanId" arrives.
        /// </summary>
        private VMAccountPlanXPage _vm;

        public AccountPlanDashboard()
        {
            this.InitializeComponent();
        }

        public string GetTitle(object parameter)
        {
            if (parameter is Dictionary<string, object> navParams)
            {
                GenerateVmFromParameter(navParams);
            }

            // Prefers the plan name and falls back to the report title; returns null when no view
            // model has been built yet.
            return _vm?.AccountPlan?.Name ?? _vm?.Report?.Title;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            if (e != null && e.Parameter != null && e.Parameter is Dictionary<string, object> navHash)
            {
                GenerateVmFromParameter(navHash);

                AddTitlebar();
                AddSunrisebar();

                XPageHost.Init(_vm);
            }
        }

        private void GenerateVmFromParameter(Dictionary<string, object> parameter)
        {
            if (parameter.ContainsKey("AccountPlanId"))
            {
                var accountPlanId = Convert.ToString(parameter["AccountPlanId"]);
                var reportId = parameter.ContainsKey("ReportId") ? Convert.ToString(parameter["ReportId"]) : null;

                // A new view model is built when none holds a plan, the plan id changes, or a
                // non-empty report id differs from the current report's id. For example, with plan
                // "A1" showing report "R1", ("A1", null) keeps the instance while ("A1", "R2")
                // replaces it.
                if (!string.IsNullOrEmpty(accountPlanId) && (_vm?.AccountPlan == null || _vm.AccountPlan.id != accountPlanId || (!string.IsNullOrEmpty(reportId) && _vm.Report?.HTMLReport.id != reportId)))
                    this.DataContext = _vm = new VMAccountPlanXPage(accountPlanId, reportId);
            }
        }

        private void AddTitlebar()
        {
            var titlebar = TitlebarUtils.GetTitlebar(CachedTitlebarType.AccountPlanDetail, _vm.AccountPlan.id);
            if (titlebar != null) titlebar.Margin = new(16, 16, 16, 0);
            // Row 0 of mainGrid holds the titlebar; AddSunrisebar puts its bar in row 1 below it.
            titlebar?.AddTitlebar(_vm, mainGrid, 0);
            
            TitlebarUtils.SetTitlebarParentDataContext(titlebar, _vm);
        }

        private void AddSunrisebar()
        {
            var sunrisebar = SunrisebarUtils.GetSunrisebar(getSunrisebarType(), _vm.AccountPlan.object_type__v, _vm.AccountPlan.id);
            sunrisebar?.AddSunrisebar(_vm, mainGrid, 1);

            var reportId = _vm.Report?.HTMLReport.id;
            // Picks the tab for the current report: "Report" when there is no report id, otherwise
            // "Report_" plus the id, such as "Report_42".
            sunrisebar?.SelectHeaderByName(string.IsNullOrEmpty(reportId) ? "Report" : $"Report_{reportId}");
        }

        private void RemoveSunrisebar()
        {
            // Uses the same type, object type and id as AddSunrisebar, so the lookup returns the
            // bar that was added.
            var sunrisebar = SunrisebarUtils.GetSunrisebar(getSunrisebarType(), _vm.AccountPlan.object_type__v, _vm.AccountPlan.id);
            sunrisebar?.RemoveSunrisebar(mainGrid);
        }

        private void RemoveTitlebar()
        {
            var titlebar = TitlebarUtils.GetTitlebar(CachedTitlebarType.AccountPlanDetail, _vm.AccountPlan?.id);
            titlebar?.RemoveTitlebar(mainGrid);
        }

        /// <summary>
        /// The sunrisebar type depends only on whether an account plan report is configured;
        /// otherwise it is None.
        /// </summary>
        private CachedSunrisebarType getSunrisebarType()
        {
            if (RepoHTMLReports.IsAccountPlanReportConfigured)
            {
                return CachedSunrisebarType.AccountPlanDetail;
            }
            return CachedSunrisebarType.None;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            var currentNavParams = ServiceLocator.Current.GetInstance<INavigationService>().Peek();

            if (currentNavParams != null && _vm != null && _vm.AccountPlan != null)
            {
                // Stores the plan id under the same "AccountPlanId" key that
                // GenerateVmFromParameter reads, plus a filter label holding the plan name.
                currentNavParams.AddParameter("AccountPlanId", _vm.AccountPlan.id);
                currentNavParams.ApplyFilter("Account Plan Dashboard", _vm.AccountPlan.name__v);
            }

            // Runs on every navigation away, even when no parameters were recorded, undoing what
            // OnNavigatedTo added.
            RemoveTitlebar();
            RemoveSunrisebar();
        }
    }
}
