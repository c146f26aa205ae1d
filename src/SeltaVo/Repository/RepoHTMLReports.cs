/*
 * Loads the active HTML report records of one report type from the local data service and keeps
 * those with no application profile or with the current user's profile. It then narrows the list
 * to reports that have a URL or an attachment, and to a record type when the helper says that
 * filter applies. A static repository does the work, and a small instance class forwards to it for
 * callers that use IRepoHTMLReportsService. The account plan check runs the same query for two
 * report types. It also requires the html_report__v describe and a KAM setting equal to 1.
 */
using SQLite;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Utils;

namespace SeltaVo.Repository
{
    internal class RepoHTMLReports
    {
        /// <summary>
        /// Resolved from the service locator on every access rather than stored.
        /// </summary>
        static Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider MetadataProvider => CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
        public static List<MHTMLReport> GetReportsForType(HTMLReportTypes HTMLReportType, string recordTypeId = null)
        {
            List<MHTMLReport> reports = [];

            // The enum member's name is used as the object type API name, so each enum name must
            // match an html_report__v type name.
            string typeApiName = HTMLReportType.ToString();
            string typeId = MetadataProvider.GetObjectTypeIdByApi(typeApiName, "html_report__v", Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.Active);

            // Only the two territory insights types return an empty list when the type is not
            // active; other types go on to query with whatever id the lookup returned.
            if (HTMLReportTypes.territory_insights_default__v == HTMLReportType ||
                HTMLReportTypes.territory_insights__v == HTMLReportType)
            {
                // For TI always check for an active type
                if (MetadataProvider.GetObjectTypeById(typeId, "html_report__v", Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.Active) == null) 
                {
                    return reports;
                }
            }

            // When user info is null, the `?.` gives null, which interpolates as an empty string,
            // so both profile conditions become `= ''` and only reports without a profile match.
            string whereClause = $"object_type__v = '{typeId}' " +
                                 "AND status__v = 'active__v' " +
                                 "AND (application_profile__v = '' OR " +
                                 $"application_profile__v = '{MetadataProvider.GetUserInfo()?.applicationProfile}')";

            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "html_report__v";

            global::Metadata.SeltaVo.Metadata.VaultObject.DescribeObjectResult describe = MetadataProvider.GetDescribeObjectResult("html_report__v");
            // Without the describe no field list can be built, so the method returns the empty
            // list instead of querying.
            if (describe == null) 
            {
                return reports;
            }

            // Every described field is selected, so the loaded records carry all columns the
            // metadata knows about.
            List<string> queryFields = new List<string>();
            foreach (global::Metadata.SeltaVo.Metadata.VaultObject.Field field in describe.Fields)
            {
                queryFields.Add(field.Name);
            }
            dataService.SelectFields = new HashSet<string>(queryFields);
            dataService.WhereClause = whereClause;
           
            dataService.Execute();
            // LINQ Cast throws InvalidCastException if the data service yields anything that is
            // not an MHTMLReport.
            reports.AddRange(dataService.GetSObjects().Cast<MHTMLReport>());

            var reportsWithUrlOrAttachment = HTMLReportsUtils.GetReportsWithUrlOrAttachment(reports);

            // When record type filtering does not apply, all reports with a URL or attachment are
            // returned unfiltered.
            if (HTMLReportsUtils.IsFilterByObjectRecordTypeEnabled(reportsWithUrlOrAttachment, recordTypeId))
            {
                return HTMLReportsUtils.FilterByObjectRecordType(reportsWithUrlOrAttachment, recordTypeId).ToList();
            }

            return reportsWithUrlOrAttachment.ToList();
        }

        public static bool IsAccountPlanReportConfigured
        {
            get
            {
                // `&&` short-circuits, so the report query runs only when the object type exists
                // and is active.
                bool defaultAccountPlanObjTypeExist = MetadataProvider.GetObjectTypeByApiName("account_plan_default__v", "html_report__v", Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.Active) != null
                    && GetReportsForType(HTMLReportTypes.account_plan_default__v).Any();

                bool accountPlanObjTypeExist = MetadataProvider.GetObjectTypeByApiName("account_plan__v", "html_report__v", Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.Active) != null
                    && GetReportsForType(HTMLReportTypes.account_plan__v).Any();

                // Both type checks, including their queries, have already run before the describe
                // and KAM checks here, so every read of this property can cost up to two report
                // queries.
                return MetadataProvider.GetDescribeObjectResult("html_report__v") != null
                    && Settings.TortenexSettings.KAMEnable == 1
                    && (accountPlanObjTypeExist || defaultAccountPlanObjTypeExist);
            }
        }
    }

    /// <summary>
    /// Instance wrapper over the static repository so callers can depend on the interface.
    /// </summary>
    public class RepoHTMLReportsService : IRepoHTMLReportsService
    {
        public List<MHTMLReport> GetReportsForType(HTMLReportTypes HTMLReportType, string recordTypeId = null)
        {
            return RepoHTMLReports.GetReportsForType(HTMLReportType, recordTypeId);
        }
    }
}
