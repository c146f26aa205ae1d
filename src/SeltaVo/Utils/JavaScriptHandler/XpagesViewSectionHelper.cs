/*
 * Handles the viewSection call from a page's JavaScript. It reads target identifiers from the
 * request's configObject and searches account, profile override, kol profile or territory report
 * lists chosen by HtmlReportType. A matching report is opened through OpenMyInsightTabCommand and
 * selected by name in the matching sunrisebar. The outcome always goes back as a JSON callback,
 * carrying an error command and message when nothing matched, and an auto send is triggered
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Sync;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.OrderManagement;
using CommunityToolkit.Mvvm.Input;

namespace SeltaVo.Utils.JavaScriptHandler
{
    public class XpagesViewSectionHelper : MyInsightsJavaScriptHelpers2
    {
        public const string VIEW_SECTION_FUNCTION_NAME = "viewSection";
        private const string CONFIG_OBJECT_JSON_KEY = "configObject";
        private const string ID_KEY_LOWER = "id";
        private const string ID_KEY_UPPER = "ID";
        private const string EXTERNAL_ID_KEY = "external_id__v";
        private const string EXTERNAL_ID_LEGACY_KEY = "External_Id_vod__c";
        private const string STUDIO_ID_KEY = "studio_id__v";
        private const string STUDIO_ID_LEGACY_KEY = "Studio_Id_vod__c";
        private const string COMMAND_KEY = "command";
        private const string MESSAGE_KEY = "message";
        private const string COMMAND_ERROR_VALUE = "error";
        private const string NOT_FOUND_ERROR_MSG = "The navigation targets provided to viewSection were not found or were not valid for this target record.";

        /// <summary>
        /// Set by the caller before RunRequest: the report type decides which lists are searched,
        /// and Account supplies the keys for the account detail sunrisebar.
        /// </summary>
        public HTMLReportTypes HtmlReportType { get; set; }
        public MAccount Account { get; set; }
        public RelayCommand<OrderReport> OpenMyInsightTabCommand { get; set; }

        public XpagesViewSectionHelper(Dictionary<string, object> requestPayload, IJavaScriptHelpersManager javaScriptHelpersManager, IDataService dataSrc)
        {
            // Stored in fields that getPayloadValue and RunCallBack read.
            _requestPayload = requestPayload;
            _javaScriptHelpersManager = javaScriptHelpersManager;
            _dataSrc = dataSrc;
        }

        public override Task RunRequest()
        {
            var success = false;

            try
            {
                // A missing configObject or target throws here; the exception is caught below and
                // reported as a failed navigation.
                var target = (getPayloadValue(CONFIG_OBJECT_JSON_KEY) as JObject)["target"];
                string id = null;
                string externalId = null;
                string studioId = null;

                // For each key, the value comes from the last object that has it. The uppercase
                // and legacy keys are read after the newer ones, so they win: for target
                // [{"id":"a"},{"ID":"b"}], id ends as "b".
                foreach (var jObject in target.OfType<JObject>().Where(jobj => jobj.ContainsKey(ID_KEY_LOWER)))
                {
                    id = jObject[ID_KEY_LOWER].ToString();
                }
                foreach (var jObject in target.OfType<JObject>().Where(jobj => jobj.ContainsKey(ID_KEY_UPPER)))
                {
                    id = jObject[ID_KEY_UPPER].ToString();
                }
                foreach (var jObject in target.OfType<JObject>().Where(jobj => jobj.ContainsKey(EXTERNAL_ID_KEY)))
                {
                    externalId = jObject[EXTERNAL_ID_KEY].ToString();
                }
                foreach (var jObject in target.OfType<JObject>().Where(jobj => jobj.ContainsKey(EXTERNAL_ID_LEGACY_KEY)))
                {
                    externalId = jObject[EXTERNAL_ID_LEGACY_KEY].ToString();
                }
                foreach (var jObject in target.OfType<JObject>().Where(jobj => jobj.ContainsKey(STUDIO_ID_KEY)))
                {
                    studioId = jObject[STUDIO_ID_KEY].ToString();
                }
                foreach (var jObject in target.OfType<JObject>().Where(jobj => jobj.ContainsKey(STUDIO_ID_LEGACY_KEY)))
                {
                    studioId = jObject[STUDIO_ID_LEGACY_KEY].ToString();
                }

                // Because && binds tighter than ||, kol_profile__v enters this branch even when
                // Account is null, and the Account?. accesses below allow for that.
                if (Account != null && (HtmlReportType == HTMLReportTypes.account_profile_override__v 
                    || HtmlReportType == HTMLReportTypes.account_reports__v) 
                    || HtmlReportType == HTMLReportTypes.kol_profile__v)
                {
                    var reports = RepoHTMLReports.GetReportsForType(HTMLReportTypes.account_profile_override__v);
                    var accountReports = RepoHTMLReports.GetReportsForType(HTMLReportTypes.account_reports__v);
                    var kolReports = RepoHTMLReports.GetReportsForType(HTMLReportTypes.kol_profile__v);
                    // Searches account reports first, then profile overrides, then kol profiles;
                    // the first report matching any non-null identifier wins, and with no
                    // identifiers nothing matches.
                    var report = accountReports.Concat(reports)
                        .Concat(kolReports)
                        .FirstOrDefault(htmlReport => (id != null && htmlReport.id == id) || (externalId != null && htmlReport.external_id__v == externalId) || (studioId != null && htmlReport.studio_id__v == studioId));

                    if (report != null)
                    {
                        OpenMyInsightTabCommand?.Execute(new OrderReport(report));
                        SunrisebarUtils.GetSunrisebar(CachedSunrisebarType.AccountDetail, Account?.object_type__v, Account?.id, Account?.kol_cda__v)
                            .SelectHeaderByName(report?.Name);
                        success = true;
                    }
                }

                // Checked independently of the branch above; since HtmlReportType holds one value,
                // at most one branch can open a report.
                if (HtmlReportType == HTMLReportTypes.territory_insights__v || HtmlReportType == HTMLReportTypes.territory_insights_default__v)
                {
                    var territoryInsights = RepoHTMLReports.GetReportsForType(HTMLReportTypes.territory_insights__v);
                    var territoryInsightsDefault = RepoHTMLReports.GetReportsForType(HTMLReportTypes.territory_insights_default__v);

                    var report = territoryInsights.Concat(territoryInsightsDefault)
                        .FirstOrDefault(htmlReport => (id != null && htmlReport.id == id) || (externalId != null && htmlReport.external_id__v == externalId) || (studioId != null && htmlReport.studio_id__v == studioId));

                    if (report != null)
                    {
                        OpenMyInsightTabCommand?.Execute(new OrderReport(report));
                        // Territory reports select their header in the home page sunrisebar, which
                        // needs no account keys.
                        SunrisebarUtils.GetSunrisebar(CachedSunrisebarType.HomePageMyInsights, null).SelectHeaderByName(report?.Name);
                        success = true;
                    }
                } 
            }
            catch (Exception ex)
            {
                success = false;
                Logger.WriteException(nameof(XpagesViewSectionHelper), ex);
            }

            var res = new Dictionary<string, object>
            {
                { "success", success },
                { "messageId", MessageId }
            };

            // A failure and an exception both add the error command and the not-found message to
            // the reply.
            if (!success)
            {
                res[COMMAND_KEY] = COMMAND_ERROR_VALUE;
                res[MESSAGE_KEY] = NOT_FOUND_ERROR_MSG;
            }

            var result = JsonConvert.SerializeObject(res);

            // The callback is sent on every path, including failures and caught exceptions.
            RunCallBack(result, _javaScriptHelpersManager);

            RealTimeSyncUtils.TriggerAutoSend();

            // All work above runs synchronously, so an already completed task is returned.
            return Task.CompletedTask;
        }
    }
}
