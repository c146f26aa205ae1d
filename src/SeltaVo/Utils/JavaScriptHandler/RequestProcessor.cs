/*
 * Receives requests from web content hosted in a WebView2 and dispatches each one to a helper that
 * answers it. A request is either JSON, named by its "command" field and handled through
 * MyInsightsJavaScriptHelpersFactory, or a string carrying a tortenex: or vaultcrm: prefix. For
 * the prefixed form, the command name and values are parsed from the last prefix match and
 * compared against a fixed list of names in RunApiRequest. The translator is chosen per instance
 * from the optional HTML report and is initialized before any dispatch. Query commands report
 * their counts through the static OnDatabaseQueryExecuted hook and can be routed to
 * MemoryConnection through MemorySObjects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CommonServiceLocator;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json;
using SQLite;
using MelneDor.Common.Applications.Interfaces;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using MelneDor.Common.Wrappers;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;

using SeltaVo.Sync;
using SeltaVo.ViewModel.OrderManagement;
using CommunityToolkit.Mvvm.Input;

namespace SeltaVo.Utils.JavaScriptHandler
{
    public class RequestProcessor
    {
        /// <summary>
        /// Shared by all instances and set to a no-op, so it can be invoked without a null check.
        /// Listeners receive the database kind and the count returned by each query.
        /// </summary>
        public static Action<InsightsDBType, int> OnDatabaseQueryExecuted = (_, _) => { };
        /// <summary>
        /// Matches anywhere in the string, not only at the start; for example "x tortenex:y" is
        /// valid.
        /// </summary>
        const string ValidRequestRegex = @"(tortenex|vaultcrm):";

        /// <summary>
        /// Passed to queries only for objects listed in MemorySObjects; for every other object,
        /// null is passed in its place.
        /// </summary>
        public SQLiteConnectionWithLock MemoryConnection { get; set; }
        public SObject CurrentObject { get; set; }
        public RelayCommand<OrderReport> OpenMyInsightTabCommand { get; set; }
        private ICcmTranslator CcmTranslator => ShouldTranslate ? _ccmTranslator : _identityCcmTranslator;
        /// <summary>
        /// True only when a report is present and its target platform is set to something other
        /// than "vault__v". With no report, or with a null platform, the identity translator is
        /// used.
        /// </summary>
        private bool ShouldTranslate => _htmlReport?.target_platform__v is not (null or "vault__v");
        public List<string> MemorySObjects { get; } = new();
        /// <summary>
        /// Extra clauses keyed by object name. queryObject looks them up by the translated vault
        /// name, while getDataForObject looks them up by the name exactly as the page sent it.
        /// </summary>
        public Dictionary<string, string> DatabaseExcludeClauses { get; } = new();
        readonly EntryPoints _entryPoint;
        readonly MHTMLReport _htmlReport;
        readonly ICcmTranslator _ccmTranslator;
        readonly ICcmTranslator _identityCcmTranslator = new global::IdentityCcmTranslator();

        /// <summary>
        /// The report is optional. Without it, the identity translator is used and the report id
        /// and name handed to helpers are null.
        /// </summary>
        public RequestProcessor(EntryPoints entryPoint, ICcmTranslator ccmTranslator,  MHTMLReport htmlReport = null)
        {
            _entryPoint = entryPoint;
            _ccmTranslator = ccmTranslator;
            _htmlReport = htmlReport;
        }

        /// <summary>
        /// The regex is not anchored, so a prefix anywhere in the string counts. Requests that
        /// IsNothing treats as empty are rejected before either check.
        /// </summary>
        public static bool IsValidRequest(string request)
        {
            if (request.IsNothing())
                return false;

            if (Regex.IsMatch(request, ValidRequestRegex))
                return true;

            if (MyInsightsJavaScriptHelpers2.IsJsonRequest(request))
                return true;

            return false;
        }

        /// <summary>
        /// A non-JSON request uses the last prefix match. For "a tortenex:b vaultcrm:c", the name
        /// is read from the position of vaultcrm:. Returns null when neither form yields a name.
        /// </summary>
        private string GetCmdName(string request)
        {
            if (MyInsightsJavaScriptHelpers2.IsJsonRequest(request))
            {
                var requestPayload = MyInsightsJavaScriptHelpers2.ParseJsonRequest(request);
                if (requestPayload?.TryGetValue("command", out var commandName) == true)
                {
                    return commandName?.ToString();
                }
            }

            var validRequestRegex = new Regex(ValidRequestRegex);
            var matches = validRequestRegex.Matches(request);
            if (matches.Any())
            {
                var lastIndex = matches.Last().Index;
                return JavaScriptHelpers.GetApiCmdName(request, lastIndex);
            }
            return null;
        }

        /// <summary>
        /// Locates the request the same way GetCmdName does, so both read the same part of it. A
        /// JSON request returns its whole parsed payload and ignores cmdName.
        /// </summary>
        private Dictionary<string, object> ParseRequestValues(string request, string cmdName)
        {
            if (MyInsightsJavaScriptHelpers2.IsJsonRequest(request))
                return MyInsightsJavaScriptHelpers2.ParseJsonRequest(request);

            var validRequestRegex = new Regex(ValidRequestRegex);
            var matches = validRequestRegex.Matches(request);
            if (matches.Any())
            {
                var lastIndex = matches.Last().Index;
                return JavaScriptHelpers.ParseApiCmd(request, lastIndex, cmdName);
            }
            return null;
        }

        public async Task RunApiRequest(string request, WebView2 webView)
        {
            try
            {
                // Awaited first because every branch below uses the translator.
                await CcmTranslator.EnsureInitialized();

                var cmdName = GetCmdName(request);
                var requestValues = ParseRequestValues(request, cmdName);

                // JSON requests are handled entirely inside this block and return. The named
                // checks below apply only to prefixed requests, and a name that matches none of
                // them is ignored without a reply.
                if (MyInsightsJavaScriptHelpers2.IsJsonRequest(request))
                {
                    var instance = MyInsightsJavaScriptHelpersFactory.GetInstance(
                        ParseRequestValues(request, cmdName),
                        GetCmdName(request),
                        new JavaScriptHelpersManager(webView),
                        CcmTranslator,
                        DataServiceFactory.GetInstance(),
                        null);

                    if (instance != null)
                    {
                        if (instance is MyInsightsCreateUpdateJavaScriptHelpers myInsightsCreateUpdateJavaScriptHelpers)
                        {
                            myInsightsCreateUpdateJavaScriptHelpers.StampHTMLReportId(_htmlReport?.id, CcmTranslator);
                        }
                        else if (instance is MyInsightsAuthenticationJavaScriptHelpers myInsightsAuthenticationJavaScriptHelpers)
                        {
                            myInsightsAuthenticationJavaScriptHelpers.StampHTMLReportIdAndName(_htmlReport?.id, _htmlReport?.name__v);
                        }
                        else if (instance is XpagesViewSectionHelper xpagesViewSectionHelper)
                        {
                            // The report's object type id is resolved to an API name and parsed
                            // case-insensitively into HTMLReportTypes. A name that does not parse
                            // also leaves the helper unconfigured.
                            var objectDefinition = ServiceLocator.Current.GetInstance<IMetadataProvider>();
                            // When there is no report the helper is left unconfigured and the
                            // request still runs.
                            if (_htmlReport != null && Enum.TryParse(objectDefinition.GetObjectTypeApiNameById(_htmlReport.object_type__v, "html_report__v", ObjectTypeFilter.None), true,
                                    out HTMLReportTypes htmlReportType))
                            {
                                xpagesViewSectionHelper.HtmlReportType = htmlReportType;
                                // Null when the current object is not an MAccount.
                                xpagesViewSectionHelper.Account = CurrentObject as MAccount;
                                xpagesViewSectionHelper.OpenMyInsightTabCommand = OpenMyInsightTabCommand;
                            }
                        }
                    }

                    // Skipped when the factory returned no helper. The returned task is not
                    // awaited here, so this method returns without waiting for it.
                    instance?.RunRequest();
                    return;
                }

                if ("queryObject".IsSameAs(cmdName))
                {
                    // The requested name is translated to its vault name before the exclude-clause
                    // and memory-object lookups. For this command, both collections are therefore
                    // matched on vault names.
                    if (requestValues.TryGetValue("objectName", out var objectName) && objectName != null)
                    {
                        string voltObjectName = CcmTranslator.ObjectToVault(objectName.ToString());

                        DatabaseExcludeClauses.TryGetValue(voltObjectName, out var excludeClause);

                        int count = JavaScriptHelpers.QueryRecord(requestValues, cmdName, webView, CurrentObject,
                            request, excludeClause, CcmTranslator,
                            MemorySObjects.Contains(voltObjectName) ? MemoryConnection : null);
                        OnDatabaseQueryExecuted(InsightsDBType.CRM, count);
                    }
                    return;
                }

                // Runs only when the objectName key is present with a non-null value. The count is
                // reported as a Nitro query.
                if ("queryVDSRecord".IsSameAs(cmdName))
                {
                    if(requestValues.ContainsKey("objectName") == false)
                        return;
                    if (requestValues["objectName"] != null)
                    {
                        var count = NitroJavaScriptHelpers.Instance.QueryRecord(requestValues, CcmTranslator, webView);
                        OnDatabaseQueryExecuted(InsightsDBType.Nitro, count);
                    }
                    return;
                }

                // Matched by prefix, so any command name beginning with getDataForObject lands
                // here. If both objid and objectName are present, the record is queried by id; if
                // either key is missing, the current object's data is sent instead. If both keys
                // exist but one value is null, nothing is sent.
                if (cmdName.StartsWith("getDataForObject", StringComparison.OrdinalIgnoreCase))
                {
                    if (requestValues.TryGetValue("objid", out var objid) && requestValues.TryGetValue("objectName", out var objectName))
                    {
                        string objIdString = objid?.ToString();
                        string objectNameString = objectName?.ToString();
                        if (objectNameString != null && objIdString != null)
                        {
                            // Overwrites any where value sent by the page and doubles single
                            // quotes so the id stays inside the literal. For example, an id of
                            // ab'c becomes id ='ab''c'.
                            requestValues["where"] = $"id ='{objIdString.Replace("'", "''")}'";
                            DatabaseExcludeClauses.TryGetValue(objectNameString, out var excludeClause);
                            var count = JavaScriptHelpers.QueryRecord(requestValues, cmdName, webView, CurrentObject,
                                request, excludeClause, CcmTranslator,
                                MemorySObjects.Contains(objectNameString) ? MemoryConnection : null);
                            OnDatabaseQueryExecuted(InsightsDBType.CRM, count);
                        }
                    }
                    else
                        JavaScriptHelpers.GetDataForCurrentObject(request, requestValues, CcmTranslator,
                            webView, CurrentObject);
                    return;
                }

                if ("getFieldLabel".IsSameAs(cmdName))
                {
                    JavaScriptHelpers.GetFieldLabel(request, requestValues, CcmTranslator, webView);
                    return;
                }
                if ("getObjectLabels".IsSameAs(cmdName))
                {
                    JavaScriptHelpers.GetObjectLabels(request, requestValues, CcmTranslator, webView);
                    return;
                }
                if ("getRecordTypeLabels".IsSameAs(cmdName))
                {
                    // Both this lookup and getObjectTypes need a non-null objectName; without one,
                    // they return with no reply.
                    if (requestValues.TryGetValue("objectName", out var objectName) && objectName != null)
                    {
                        JavaScriptHelpers.GetRecordTypeLabels(request, requestValues, cmdName, CcmTranslator, webView);
                    }

                    return;
                }
                if ("getObjectTypes".IsSameAs(cmdName))
                {
                    if (requestValues.TryGetValue("objectName", out var objectName) && objectName != null)
                    {
                        JavaScriptHelpers.GetObjectTypes(request, requestValues, cmdName, CcmTranslator, webView);
                    }

                    return;
                }
                if ("getPicklistValueLabels".IsSameAs(cmdName))
                {
                    JavaScriptHelpers.GetPicklistValueLabels(request, requestValues, CcmTranslator, webView);
                    return;
                }
                if ("request".IsSameAs(cmdName))
                {
                    // Unlike the JSON path, this passes null for the data service.
                    MyInsightsJavaScriptHelpers2 instance =
                        MyInsightsJavaScriptHelpersFactory.GetInstance(
                            requestValues,
                            cmdName,
                            new JavaScriptHelpersManager(webView),
                            CcmTranslator, null, null);

                    if (instance == null)
                        return;

                    instance.RunRequest();
                    return;
                }
                if ("smartLinking".IsSameAs(cmdName))
                {
                    // Each linking command creates a fresh helper from the entry point and report
                    // given to the constructor.
                    MyInsightsLinkingJavaScriptHelpers smartLinkingJavaScriptHelpers = new MyInsightsLinkingJavaScriptHelpers(_entryPoint, _htmlReport);
                    smartLinkingJavaScriptHelpers.SmartLinking(request, webView);
                    return;
                }
                if ("newRecord".IsSameAs(cmdName))
                {
                    MyInsightsLinkingJavaScriptHelpers newRecordJavaScriptHelpers = new MyInsightsLinkingJavaScriptHelpers(_entryPoint, _htmlReport);
                    newRecordJavaScriptHelpers.NewRecord(request, webView, CcmTranslator);
                    return;
                }
                if ("viewRecord".IsSameAs(cmdName))
                {
                    MyInsightsLinkingJavaScriptHelpers viewRecordJavaScriptHelpers = new MyInsightsLinkingJavaScriptHelpers(_entryPoint, _htmlReport);
                    viewRecordJavaScriptHelpers.ViewRecord(request, webView, CcmTranslator);
                    return;
                }
                if ("getAvailableObjects".IsSameAs(cmdName))
                {
                    MyInsightsMetadataJavaScriptHelpers myInsightsMetadataJavaScriptHelpers = new MyInsightsMetadataJavaScriptHelpers();
                    myInsightsMetadataJavaScriptHelpers.GetAvailableObjects(request, webView, CcmTranslator);
                    return;
                }
                if ("getObjectMetadata".IsSameAs(cmdName))
                {
                    MyInsightsMetadataJavaScriptHelpers myInsightsMetadataJavaScriptHelpers = new MyInsightsMetadataJavaScriptHelpers();
                    myInsightsMetadataJavaScriptHelpers.GetObjectMetadata(request, webView, CcmTranslator);
                    return;
                }
                if ("getCurrentPosition".IsSameAs(cmdName))
                {
                    // Builds a new geolocation manager and page manager for every request.
                    var myInsightsMetadataJavaScriptHelpers = new MyInsightsGeoLocationJavaScriptHelpers(new GeolocatorUtilsManager(), new JavaScriptHelpersManager(webView));
                    myInsightsMetadataJavaScriptHelpers.GetGeoLocation(request);
                    return;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the caller sees the call complete
                // normally.
                Logger.WriteException(nameof(RunApiRequest), ex);
            }
        }
    }
}
