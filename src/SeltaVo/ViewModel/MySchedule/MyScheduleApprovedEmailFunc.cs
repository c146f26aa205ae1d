/*
 * Loads sent emails for one account within a date range and turns each into a calendar item for
 * the schedule. GetItems builds a sent_email__v query with parent lookups for the object type and
 * the email template, and runs it. ToVMCalendarItem maps each result to a zero-length item at its
 * send time, and AddScheduleItemsToList appends the items to the caller's list.
 */
using System; 
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using SQLite; 
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository; 
using SeltaVo.Utils;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;

namespace SeltaVo.ViewModel.MySchedule
{
    class MyScheduleApprovedEmailFunc
    {
        /// <summary>
        /// Resolved through the service locator on every access rather than stored.
        /// </summary>
        private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();
        
        public static void AddScheduleItemsToList(DateTime startDate, DateTime endDate, String acctId, List<VMCalendarItem> listData)
        {  
            // Both guards return without changing the list. Results are appended, so existing
            // items stay in it.
            if (String.IsNullOrEmpty(acctId)) { return; }
            if (listData == null) { return; }
                         
            var items = GetItems(startDate, endDate, acctId);
            foreach (var item in items)
            {
                var vmData = ToVMCalendarItem(item);
                listData.Add(vmData);
            }
        }

        /// <summary>
        /// Create a Scheduler View Model Data from our data object
        /// </summary> 
        private static VMCalendarItem ToVMCalendarItem(MSentEmail data)
        {
            // Start and end are the same send time, so the item has no duration. A missing send
            // date makes .Value throw.
            var vmData = new VMCalendarItem
            {
                Id = data.id,
                AllDay = false,
                PreferredOrPrimaryParentAccount = SchedulerInfo.vmMultiChannel.PreferredOrPrimaryParentAccount,
                Title = SchedulerInfo.ObjName_SentEmail,
                StartTime = data.email_sent_date__v.Value,  
                EndTime = data.email_sent_date__v.Value,
                CurrentDate = data.email_sent_date__v.Value,
                ItemData = data,
                ItemType = EnumCalendarDataType.sent_email__v,
            };

            return vmData;
        }

        private static string EscapeSqlLiteral(string value)
        {
            // Doubling single quotes keeps an id inside its quoted SQL literal. Null passes
            // through as null.
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Query activities that overlap a date range.
        /// </summary>
        private static List<MSentEmail> GetItems(DateTime startDate, DateTime endDate, String acctId)
        { 
            var strStartDate = LocalizationUtils.DateToString(startDate);
            var strEndDate = LocalizationUtils.DateToString(endDate);

            // Formatting and parsing again drops the time of day. The end is pushed to the last
            // millisecond of its day, so the whole end day falls in the range.
            DateTime sDate = ParseUtilities.VParseDateTime(strStartDate)!.Value.Date;
            DateTime eDate = (ParseUtilities.VParseDateTime(strEndDate)!.Value.Date).AddDays(1).AddMilliseconds(-1);

            // Both bounds are written in the database date-time format so they can be compared
            // with email_sent_date__v values.
            strStartDate = LocalizationUtils.convertDatetimeToDB(sDate.ToString(LocalizationUtils.TODBDATETIMEFORMAT, CultureInfo.InvariantCulture));
            strEndDate = LocalizationUtils.convertDatetimeToDB(eDate.ToString(LocalizationUtils.TODBDATETIMEFORMAT, CultureInfo.InvariantCulture));

            // object_type__v is selected and joined only when the metadata defines that field on
            // sent_email__v.
            bool hasObjectTypeField = (MetadataProvider.GetFieldDefn("sent_email__v", "object_type__v", true) != null); 

            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "sent_email__v";
            ds.SelectFields = new HashSet<string> {
                "id", 
                "ownerid__v",  
                "email_sent_date__v",
                "account__v",
                "approved_email_template__v",
                "product_display__v", "account_email__v", "sent_email_status__v"
            };

			if (hasObjectTypeField) {
				ds.SelectFields.Add("object_type__v");
			}

            StringBuilder whereClause = new StringBuilder("");
            SObject acct = DataServiceUtils.GetObjectFromId("account__v", acctId, new List <string> { "id", "mobile_id__v" });
            // An account that is found with a mobile id matches emails stored under either its
            // server id or its mobile id. Otherwise only the given id is matched.
            if (acct == null || String.IsNullOrEmpty(acct.mobile_id__v))
            {
                whereClause.Append(String.Format("{0} = '{1}'", "account__v", EscapeSqlLiteral(acctId)));
            }
            else
            {
                whereClause.Append(String.Format("({0} = '{1}' OR {0} = '{2}')", "account__v", EscapeSqlLiteral(acct.id), EscapeSqlLiteral(acct.mobile_id__v))); 
            }
             
            // Both range bounds are inclusive, and deleted rows are left out.
            whereClause.Append(String.Format(" AND ({0} >= '{1}' AND {0} <= '{2}')", "email_sent_date__v", strStartDate, strEndDate));
            whereClause.Append(String.Format(" AND {0} = 'false'", "IsDeleted"));
            ds.WhereClause = whereClause.ToString();

			if (hasObjectTypeField) {
				var objectTypeService= DataServiceFactory.GetInstance();
	            objectTypeService.ObjectName = "object_type__v";
	            objectTypeService.SelectFields = new HashSet<string> { "id", "name__v" }; 
	            ds.AddParent("object_type__v", objectTypeService);
            } 
            
            // add parent object query for eTemplate Name 
            IDataService eTemplateService = DataServiceFactory.GetInstance();
            eTemplateService.ObjectName = "approved_document__v";
            eTemplateService.SelectFields = new HashSet<string> { "id", "name__v" };
            // Joins the template record through the relationship name so its name__v comes back
            // with each email.
            ds.AddParent("approved_email_template__vr", eTemplateService);

            ds.Execute(true);

            List<MSentEmail> list = new List<MSentEmail>();
            foreach(var obj in ds.GetSObjects())
            {
                // Each result is cast with as, so objects of another type are added as null.
                list.Add(obj as MSentEmail);
            }
            return list;
        }
    }
}
