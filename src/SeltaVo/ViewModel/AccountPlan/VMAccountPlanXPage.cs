/*
 * Backs a report-based account plan page. The constructor loads the plan by id, points the
 * insights bar at it and picks a report. It lists the default-type reports first, then the
 * plan-type reports, each group sorted by its page order. It takes the requested report if
 * present, or else the first one. With no reports, it sets the misconfiguration error instead of
 * calling Init. GetXPageCurrentObject supplies the plan with user, report and account references,
 * and InitPageUrlTokenDictionary fills the account and plan id tokens.
 */
using System.Linq;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Utils;
using SeltaVo.ViewModel.MyInsights;

namespace SeltaVo.ViewModel.AccountPlan
{
    public class VMAccountPlanXPage : VMXPageBasicPage
    {

        VMMyInsightsSunrisebar _accountPlanSunrisebar = null;
        public VMMyInsightsSunrisebar AccountPlanSunrisebar
        {
            // Created on first access; the constructor sets its AccountPlanId.
            get => _accountPlanSunrisebar ?? (_accountPlanSunrisebar = new VMMyInsightsSunrisebar());
        }

        MAccountPlan _accountPlan;
        /// <summary>
        /// Leaves AccountPlan null and calls neither Init nor the report lookup.
        /// </summary>
        public VMAccountPlanXPage()
        {
        }

        public VMAccountPlanXPage(string accountPlanId, string reportId)
        {
            AccountPlan = RepoAccountPlans.GetAccountPlanById(accountPlanId);
            AccountPlanSunrisebar.AccountPlanId = accountPlanId;
            this.XPageEntryPoint = Utils.JavaScriptHandler.EntryPoints.Account_Plan;

            // If no plan is found, a null object type is passed to both report lookups.
            var defaultObjectReports = RepoHTMLReports.GetReportsForType(HTMLReportTypes.account_plan_default__v, AccountPlan?.object_type__v);
            var objectReports = RepoHTMLReports.GetReportsForType(HTMLReportTypes.account_plan__v, AccountPlan?.object_type__v);
            var allReports = HTMLReportsUtils.SortByXPageOrder(defaultObjectReports).Concat(HTMLReportsUtils.SortByXPageOrder(objectReports)).ToList();

            // Example: a reportId that matches no listed report falls back to the first report in
            // the combined list, as an empty reportId does.
            var selectedReport = !string.IsNullOrEmpty(reportId) ? allReports.FirstOrDefault(x => x.id == reportId) : null;
            selectedReport = selectedReport ?? allReports.FirstOrDefault();

            if (selectedReport != null)
            {
                Init(new OrderManagement.OrderReport(selectedReport));
            }
            else
            {
                this.ErrorMessage = XPagesMessageManager.PageMisconfiguredMessage;
            }
        }

        /// <summary>
        /// Each reference is added only when absent, so values already present are kept. The
        /// account is looked up only when account__v is set.
        /// </summary>
        protected override SObject GetXPageCurrentObject()
        {
            if (this.AccountPlan != null)
            {
                if (!this.AccountPlan.References.ContainsKey("user__vr"))
                {
                    this.AccountPlan.References["user__vr"] = MUser.LoginUser;
                }
                if (this.Report?.HTMLReport != null && !this.AccountPlan.References.ContainsKey("html_report__vr"))
                {
                    this.AccountPlan.References["html_report__vr"] = this.Report.HTMLReport;
                }
                if (!string.IsNullOrEmpty(this.AccountPlan.account__v) && !this.AccountPlan.References.ContainsKey("account__vr"))
                {
                    this.AccountPlan.References["account__vr"] = DataServiceUtils.GetObjectFromId("account__v", this.AccountPlan.account__v, null);
                }
            }
            return this.AccountPlan;
        }

        protected override void InitPageUrlTokenDictionary()
        {
            base.InitPageUrlTokenDictionary();

            // With no plan, both tokens become empty strings rather than null.
            PageUrlTokenDictionary[AccountIdToken] = this.AccountPlan?.account__v ?? string.Empty;
            PageUrlTokenDictionary[AccountPlanIdToken] = this.AccountPlan?.id ?? string.Empty;
        }

        public MAccountPlan AccountPlan
        {
            get
            {
                return _accountPlan;
            }

            set
            {
                SetProperty<MAccountPlan>(ref _accountPlan, value);
            }
        }
    }
}
