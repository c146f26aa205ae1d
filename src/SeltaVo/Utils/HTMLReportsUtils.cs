/*
 * Helpers for HTML reports: they filter report lists by object record type, keep only reports with
 * a page URL or an attachment, sort them, open reports or bundled local pages in a WebView2, and
 * write activity-log entries. Metadata lookups use a provider fetched from the service locator
 * each time it is read. When GetReportUri opens a report with logging on, it resets static
 * counters, subscribes to database-query events and records an open time.
 * LogMyInsightsReportSummary later writes those counters into one summary entry and resets them,
 * so the two calls are meant to be paired. All of this state is static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Utilities;
using MelneDor.Common.Applications.Infrastructure.Helpers;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Utils.JavaScriptHandler;
using SeltaVo.ViewModel.OrderManagement;
using MetadataField = global::Metadata.SeltaVo.Metadata.VaultObject.Field;

namespace SeltaVo.Utils
{
    public class HTMLReportsUtils
    {
        /// <summary>
        /// Resolved through the service locator on every read; nothing is cached in this class.
        /// </summary>
        private static Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider MetadataProvider
        {
            get { return CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>(); }
        }

        private const string NATIVE_XPAGES_VIRTUAL_HOST = "native-xpages.tortenex.local";
        private const string NATIVE_XPAGES_FOLDER = "Resources\\NativeXPages\\xpages-native";
        /// <summary>
        /// Built from the directory of the executing assembly plus the relative
        /// Resources\NativeXPages\xpages-native folder, then normalised to an absolute path.
        /// </summary>
        private static string NativeXPagesPath => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), NATIVE_XPAGES_FOLDER));

        /// <summary>
        /// True only when html_report__v metadata defines an object_recordtype__v field.
        /// </summary>
        public static bool HasFilterByObjectRecordTypeFLS()
        {
            return MetadataProvider.GetFieldDefn(
                "html_report__v",
                "object_recordtype__v") != null;
        }

        public static bool IsFilterByObjectRecordTypeEnabled(List<MHTMLReport> reports, string objRecordType)
        {
            return IsFilterByObjectRecordTypeEnabled(reports, objRecordType, MetadataProvider.GetFieldDefn("html_report__v", "object_recordtype__v"));
        }

        /// <summary>
        /// Filtering applies only when three things hold: a record type is given, the field exists
        /// in metadata, and at least one report carries a record type. A null report list yields
        /// false, because a null result compared with true is false.
        /// </summary>
        public static bool IsFilterByObjectRecordTypeEnabled(List<MHTMLReport> reports, string objRecordType, MetadataField objectRecordTypeFld)
        {
            return !string.IsNullOrEmpty(objRecordType) &&
                   objectRecordTypeFld != null &&
                   reports?.Any(x => !string.IsNullOrEmpty(x.object_recordtype__v)) == true;
        }

        /// <summary>
        /// Returns the input unchanged when either argument is null or empty. Otherwise it keeps
        /// reports that have no record type, plus reports whose record type equals objRecordType
        /// exactly, using case-sensitive ordinal Equals.
        /// </summary>
        public static IEnumerable<MHTMLReport> FilterByObjectRecordType(List<MHTMLReport> reportsWithAttachment, string objRecordType)
        {
            if (reportsWithAttachment == null || string.IsNullOrEmpty(objRecordType))
            {
                return reportsWithAttachment;
            }

            return reportsWithAttachment.Where(x => string.IsNullOrEmpty(x.object_recordtype__v) || x.object_recordtype__v.Equals(objRecordType));
        }
        
        /// <summary>
        /// Only reports without page_url__v are looked up for attachments. A report is kept if it
        /// has a URL or if its id appears as some attachment's ParentId. A null list throws here,
        /// before any lookup.
        /// </summary>
        public static List<MHTMLReport> GetReportsWithUrlOrAttachment(List<MHTMLReport> reports)
        {
            // The parent ids go into a HashSet, so each membership test in the filter below is a
            // single lookup.
            var reportsIdsWithAttachments = GetAttachmentsForReports(reports.Where(x => x.page_url__v.IsNothing()).ToList()).Select(x => x.ParentId).ToHashSet();

            return reports.Where(x => x.page_url__v.IsSomething() || reportsIdsWithAttachments.Contains(x.id)).ToList();
        }

        public static List<MAttachment> GetAttachmentsForReports(List<MHTMLReport> reports)
        {
            try
            {
                // An empty list skips the query and falls through to the empty result at the end.
                if (reports.Count > 0)
                {
                    var attachs = new List<MAttachment>();

                    // The report ids are joined by ToCommaSeperated to form the operand of the IN
                    // clause in the query below.
                    var ids = reports.Select(x => x.id).ToCommaSeperated();
                    var res = DataServiceUtils.GetObjectsByQuery("attachment__sys", $"object_record_id__sys IN {ids}");
                    if (res != null)
                    {
                        attachs.AddRange(res.Cast<MAttachment>());
                    }
                    return attachs;
                }
            }
            catch (Exception e)
            {
                // Any failure, including a result element that is not an MAttachment, is logged
                // and an empty list is returned. Callers then treat every URL-less report as
                // having no attachment.
                Logger.WriteException("GetAttachmentsForReports", e);
            }
            return new List<MAttachment>();
        }

        public static IEnumerable<MHTMLReport> SortByXPageOrder(IEnumerable<MHTMLReport> reports)
        {
            return SortByXPageOrder(reports, MetadataProvider.GetFieldDefn("html_report__v", "sort_order__v"));
        }

        /// <summary>
        /// When sortOrderField is null, reports are ordered by TranslatedTabName only. Otherwise,
        /// reports that have a sort_order__v come first, ordered by the natural-sort comparer and
        /// then by tab name. Reports without a sort order follow, ordered by tab name. The source
        /// is enumerated twice and lazily.
        /// </summary>
        public static IEnumerable<MHTMLReport> SortByXPageOrder(IEnumerable<MHTMLReport> reports, MetadataField sortOrderField)
        {
            if (sortOrderField == null) return reports.OrderBy(x => x.TranslatedTabName);
            
            var stringComparer = StringComparer.CurrentCulture.WithCharLevelNaturalSort();
            
            var orderedReports = reports.Where(x => !string.IsNullOrEmpty(x.sort_order__v)).OrderBy(x => x.sort_order__v, stringComparer).ThenBy(x => x.TranslatedTabName);
            
            var reportsWithoutSortOrder = reports.Where(x => string.IsNullOrEmpty(x.sort_order__v)).OrderBy(x => x.TranslatedTabName);
            
            return orderedReports.Concat(reportsWithoutSortOrder);
        }

        /// <summary>
        /// Reports are fetched for the account's object type only when none are passed, so an empty
        /// list that is passed in is used as is. When acct is null, the &amp;&amp; short-circuits
        /// before reports.Count() is reached.
        /// </summary>
        public static bool IsMyInsightsCustomAccountProfileEnabled(MAccount acct, IEnumerable<MHTMLReport> reports = null)
        {
            // Why: acct could be null when user navigates back in the BackStack; this prevents a crash when that happens.
            if (reports == null && acct != null)
            {
                reports = RepoHTMLReports.GetReportsForType(HTMLReportTypes.account_profile_override__v, acct.object_type__v);
            }
            return acct != null && !acct.kol_cda__v && reports.Count() > 0;
        }
        
        /// <summary>
        /// Any exception from building the URI or setting Source is logged and swallowed, and the
        /// WebView keeps its previous content.
        /// </summary>
        public static void OpenReport(WebView2 webview, OrderReport report, bool logViewingReport = true)
        {
            try
            {
                var reportUri = GetReportUri(report, logViewingReport);
                webview.Source = reportUri;
            }
            catch (Exception ex)
            {
                Logger.WriteException("OpenReport", ex);
            }
        }

        /// <summary>
        /// These counters are filled by OnDatabaseQueryExecuted between GetReportUri and
        /// LogMyInsightsReportSummary, and are shared by all reports.
        /// </summary>
        private static int _nitroDBRecordCount;
        private static int _nitroDBQueryCount;
        private static int _crmDBRecordCount;
        private static int _crmDBQueryCount;
        private static DateTime? _reportOpenTime;

        public static Uri GetReportUri(OrderReport report, bool logViewingReport = true)
        {
            if (logViewingReport && report != null)
            {
                // Resetting first removes any earlier subscription, so opening reports one after
                // another does not attach the handler twice and double the counts.
                ResetReportSummary();
                
                RequestProcessor.OnDatabaseQueryExecuted += OnDatabaseQueryExecuted;
                _reportOpenTime = DateTime.Now;
                
                // Why: Log event below to signify that report was viewed
                LogViewMyInsightsReport(report.HTMLReport);
            }

            // Fixed URL Path Code
            var baseFolder = CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.ICommonFolderPathProvider>().BaseFolder;
            // Combines the common base folder with the report's SourceData path and turns the
            // result into a local file URI.
            return new Uri(Path.Combine(baseFolder, report.SourceData));
        }
        
        public enum NativeXPageFolder
        {
            suggestions
        }

        /// <summary>
        /// Returns false when the folder is missing or when any step throws. A WebView2 whose
        /// CoreWebView2 is not yet initialised throws at the mapping call, so that case is caught
        /// and also returns false.
        /// </summary>
        public static bool OpenNativeXPage(WebView2 webView, NativeXPageFolder nativeXPage)
        {
            try
            {
                var nativeXPagesFolderPath = NativeXPagesPath;
                if (!Directory.Exists(nativeXPagesFolderPath))
                {
                    return false;
                }
                
                webView.CoreWebView2.SetVirtualHostNameToFolderMapping(
                    NATIVE_XPAGES_VIRTUAL_HOST, 
                    nativeXPagesFolderPath, 
                    Microsoft.Web.WebView2.Core.CoreWebView2HostResourceAccessKind.Allow);
                
                var uri = new Uri($"https://{NATIVE_XPAGES_VIRTUAL_HOST}/{nativeXPage}/index.html");
                
                webView.Source = uri;
                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteException("OpenReport", ex);
            }
            return false;
        }

        /// <summary>
        /// Nitro queries go into their own counters, and every other database type is counted as
        /// CRM.
        /// </summary>
        private static void OnDatabaseQueryExecuted(InsightsDBType dbType, int recordCount)
        {
            if (dbType == InsightsDBType.Nitro)
            {
                _nitroDBRecordCount += recordCount;
                _nitroDBQueryCount++;
            }
            else
            {
                _crmDBRecordCount += recordCount;
                _crmDBQueryCount++;
            }
        }

        /// <summary>
        /// Writes one activity-log entry. objectName is the object type's ApiName, or empty when
        /// the type lookup returns null. Nothing is logged for a null report.
        /// </summary>
        public static void LogViewMyInsightsReport(MHTMLReport htmlReport)
        {
            if (htmlReport != null)
            {
                var objectType = MetadataProvider.GetObjectTypeById(htmlReport.object_type__v, "html_report__v");
                ActivityLog.updateActionLog(
                        category: "MyInsights View Report",
                        type: "html_report__v",
                        details: "View MyInsights",
                        objectId: htmlReport.id,
                        objectName: objectType != null ? objectType.ApiName : string.Empty,
                        title: htmlReport.name__v,
                        viewObjId: string.Empty,
                        parentId: string.Empty);
            }
        }

        /// <summary>
        /// View time is the number of seconds since _reportOpenTime, rounded; for example, 12.6 s
        /// becomes 13. It is 0 when no open time was recorded. viewObjId then reads like "CRM (3
        /// qry 40 rec) : Nitro (1 qry 5 rec) : View 13s".
        /// </summary>
        public static void LogMyInsightsReportSummary(MHTMLReport htmlReport)
        {
            if (htmlReport != null)
            {
                var objectType = MetadataProvider.GetObjectTypeById(htmlReport.object_type__v, "html_report__v");

                long viewTimeInSeconds = 0;
                if (_reportOpenTime != null)
                {
                    viewTimeInSeconds = (long)Math.Round((DateTime.Now - _reportOpenTime.GetValueOrDefault()).TotalSeconds);
                }
                
                ActivityLog.updateActionLog(
                    category: "MyInsights Report Summary",
                    type: "html_report__v",
                    details: "MyInsights Summary",
                    objectId: htmlReport.id,
                    objectName: objectType != null ? objectType.ApiName : string.Empty,
                    title: htmlReport.name__v,
                    viewObjId: $"CRM ({_crmDBQueryCount} qry {_crmDBRecordCount} rec) : Nitro ({_nitroDBQueryCount} qry {_nitroDBRecordCount} rec) : View {viewTimeInSeconds}s",
                    parentId: string.Empty);
                
                // Resetting after the entry is written unsubscribes the handler, so later queries
                // are not added to the next summary. A null report skips this reset.
                ResetReportSummary();
            }
        }

        /// <summary>
        /// Clears every counter and the open time, so the next report's summary starts from zero.
        /// </summary>
        private static void ResetReportSummary()
        {
            // Unregister OnDatabaseQueryExecuted event 
            RequestProcessor.OnDatabaseQueryExecuted -= OnDatabaseQueryExecuted;
            
            _crmDBQueryCount = 0;
            _crmDBRecordCount = 0;
            _nitroDBQueryCount = 0;
            _nitroDBRecordCount = 0;
            _reportOpenTime = null;
        }

        /// <summary>
        /// details embeds the object name and the report name, for example "New {objName} Record
        /// from MyInsights {name__v}".
        /// </summary>
        public static void LogMyInsightsLinkingNewRecord(string objName, MHTMLReport htmlReport)
        {
            if (htmlReport != null)
            {
                var objectType = MetadataProvider.GetObjectTypeById(htmlReport.object_type__v, "html_report__v");
                ActivityLog.updateActionLog(
                    category: "MyInsights newRecord",
                    type: "html_report__v",
                    details: $"New {objName} Record from MyInsights {htmlReport.name__v}",
                    objectId: htmlReport.id,
                    objectName: objectType != null ? objectType.ApiName : string.Empty,
                    title: htmlReport.name__v,
                    viewObjId: string.Empty,
                    parentId: string.Empty);
            }
        }

        /// <summary>
        /// Same entry shape as the new-record log, except that the viewed record's id is passed
        /// through as viewObjId.
        /// </summary>
        public static void LogMyInsightsLinkingViewRecord(string objName, MHTMLReport htmlReport, string viewObjId)
        {
            if (htmlReport != null)
            {
                var objectType = MetadataProvider.GetObjectTypeById(htmlReport.object_type__v, "html_report__v");
                ActivityLog.updateActionLog(
                    category: "MyInsights viewRecord",
                    type: "html_report__v",
                    details: $"View {objName} Record from MyInsights {htmlReport.name__v}",
                    objectId: htmlReport.id,
                    objectName: objectType != null ? objectType.ApiName : string.Empty,
                    title: htmlReport.name__v,
                    viewObjId: viewObjId,
                    parentId: string.Empty);
            }
        }
    }
}
