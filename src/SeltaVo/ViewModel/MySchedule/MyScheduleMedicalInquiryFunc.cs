/*
 * Adds medical inquiries for an account to a schedule list as point-in-time calendar items.
 * GetItems widens the requested range to whole local days. It then queries non-deleted inquiries
 * created within that range, with their record type joined as a parent. ToVMCalendarItem places
 * each inquiry at its creation timestamp, titled by record type or object name.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utils;

namespace SeltaVo.ViewModel.MySchedule
{
    class MyScheduleMedicalInquiryFunc
    {
        /// <summary>
        /// Does nothing when the account id is empty or the list is null. Otherwise it appends
        /// exactly one item per returned inquiry, with no further filtering.
        /// </summary>
        public static void AddScheduleItemsToList(DateTime startDate, DateTime endDate, string acctId, List<VMCalendarItem> listData)
        {
            if (string.IsNullOrEmpty(acctId))
                return;
            if (listData == null)
                return;
            List<MMedicalInquiry> medInquiry = GetItems(startDate, endDate, acctId);
            foreach (MMedicalInquiry mi in medInquiry)
            {
                VMCalendarItem item = ToVMCalendarItem(mi);
                listData.Add(item);
            }
        }

        /// <summary>
        /// Start, end and current date are all the creation timestamp, giving a zero-length timed
        /// item. PreferredOrPrimaryParentAccount is copied from the shared
        /// SchedulerInfo.vmMultiChannel, which must already be set.
        /// </summary>
        private static VMCalendarItem ToVMCalendarItem(MMedicalInquiry data)
        {
            var vmCalendarItem = new VMCalendarItem
            {
                Id = data.id,
                AllDay = false,
                PreferredOrPrimaryParentAccount = SchedulerInfo.vmMultiChannel.PreferredOrPrimaryParentAccount,
                StartTime = data.created_date__v,
                EndTime = data.created_date__v,
                CurrentDate = data.created_date__v,
                ItemData = data,
                ItemType = EnumCalendarDataType.medical_inquiry__v
            };
            // Title is assigned after construction because it is read from the item's own
            // RecordTypeNameOrObjectName.
            vmCalendarItem.Title = vmCalendarItem.RecordTypeNameOrObjectName;

            return vmCalendarItem;
        }


        //Returns Medical Inquiry List.
        private static List<MMedicalInquiry> GetItems(DateTime startDate, DateTime endDate, string acctId)
        {
            string start = LocalizationUtils.DateToString(startDate);
            string end = LocalizationUtils.DateToString(endDate);

            // Widens the range to whole days. Example: 3 June 10:00 to 5 June 08:00 becomes 3 June
            // 00:00:00.000 to 5 June 23:59:59.999.
            DateTime localStartDate = ParseUtilities.VParseDateTime(start).Value.Date;
            DateTime localEndDate = ParseUtilities.VParseDateTime(end).Value.Date.AddDays(1).AddMilliseconds(-1);
            //Convert the date back to String to ensure it does not contain timezone information
            start = LocalizationUtils.convertDatetimeToDB(localStartDate.ToString(LocalizationUtils.TODBDATETIMEFORMAT, CultureInfo.InvariantCulture));
            end = LocalizationUtils.convertDatetimeToDB(localEndDate.ToString(LocalizationUtils.TODBDATETIMEFORMAT, CultureInfo.InvariantCulture));

            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = MMedicalInquiry.OBJECTNAME;
            dataService.SelectFields = new HashSet<string>()
            {
                "IsChanged_vod", "IsNew_vod", "name__v", "object_type__v", "created_date__v", "created_by__v", "MayEdit", "IsLocked", "account__v",
                "address_line_1__v", "address_line_2__v", "city__v", "delivery_method__v", "email__v", "fax_number__v", "Inquiry_Text__c",
                "lock__v", "mobile_id__v", "phone_number__v", "Product__c", "Rush_Delivery__c", "signature_date__v", "signature__v",
                "state_province__v", "medical_inquiry_status__v", "zip__v", "zvod_Delivery_Method_vod__c", "zvod_Disclaimer_vod__c", "preferred_contact_time__v",
                "submitted_by_mobile__v", "disclaimer__v"
            };
            StringBuilder whereClause = new StringBuilder("");
            string whereClauseForAccount = RTSQueryHelper.GetWhereClauseForRTSId(acctId, "account__v", "account__v", "mobile_id__v");
            whereClause.Append(whereClauseForAccount);
            // Both bounds are inclusive, so inquiries created at the very start or last
            // millisecond of the range are kept.
            whereClause.Append(string.Format(" AND (created_date__v >= '{0}' AND created_date__v <= '{1}')", start, end));
            whereClause.Append(" AND IsDeleted = 'false'");

            dataService.WhereClause = whereClause.ToString();            

            IDataService dataServiceRecordType = DataServiceFactory.GetInstance();
            dataServiceRecordType.ObjectName = HardCodeStrings.OBJECTTYPE__V;
            dataServiceRecordType.SelectFields = new HashSet<string>()
            {
                HardCodeStrings.ID, "name__v"
            };
            // Joins each inquiry's object type, fetching its id and name__v along with the
            // inquiry.
            dataService.AddParent(MMedicalInquiry.OBJECTTYPE, dataServiceRecordType);

            dataService.Execute(true);
            List<MMedicalInquiry> attachments = new List<MMedicalInquiry>();
            // Each returned record is cast to MMedicalInquiry and added in query order.
            foreach (SObject data in dataService.GetSObjects())
            {
                attachments.Add(data as MMedicalInquiry);
            }
            return attachments;
        }
    }
}
