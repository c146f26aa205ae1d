/*
 * Turns medical event records into calendar items for a schedule view, and supplies display
 * strings for a single event. AddScheduleItemsToList is the entry point. GetItems checks a
 * settings flag and builds a where clause either by owner user or by account. Each builder first
 * queries event attendee records, so that events the user or account attends are matched too. The
 * query runs with an optional record-type parent, and FilterItems keeps the events that touch the
 * date range. ToVMCalendarItem then expands each event into one item per day it covers. The other
 * public helpers read event fields or fetch the linked account, address, user or record type, and
 * return an empty string when data is absent.
 */
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Utils;
using SeltaVo.Localization;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using System;
using CommonServiceLocator;
using SeltaVo.Metadata;

namespace SeltaVo.ViewModel.MySchedule
{
    class MyScheduleMedicalEventFunc
    {
        /// <summary>
        /// Settings key read by GetItems with a default of true, so the module counts as enabled
        /// when the setting gives no value.
        /// </summary>
        private const string MedicalEventModuleEnabledFlag = "enable_schedule_medical_event__v";
        /// <summary>
        /// Field name checked in metadata and used in the where clauses as a second column to match
        /// attendee-linked event ids that are longer than 20 characters.
        /// </summary>
        private const string CustomFieldsForMobileIdRecord = "mobile_id__v";

        /// <summary>
        /// Resolved through the service locator on every read; the instance is not cached in this
        /// class.
        /// </summary>
        private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Appends to the caller's list rather than returning one. It does nothing when Id is empty
        /// or the list is null. isUserId picks the owner/attendee query over the account query. One
        /// event can add several items, one per day it spans.
        /// </summary>
        public static void AddScheduleItemsToList(DateTime startDate, DateTime endDate, string Id, bool isUserId, List<VMCalendarItem> listData)
        {
            if (string.IsNullOrEmpty(Id))
                return;
            if (listData == null)
                return;
            List<SObject> objs = GetItems(startDate, endDate, Id, isUserId);
            // GetItems only returns objects that passed FilterItems, which keeps MMedicalEvent
            // instances only, so the type test here is a second guard.
            foreach (SObject sObject in objs)
                if (sObject is MMedicalEvent)
                {
                    foreach (VMCalendarItem calendarItem in ToVMCalendarItem(sObject as MMedicalEvent))
                    {
                        listData.Add(calendarItem);
                    }
                }
        }

        /// <summary>
        /// Times take precedence over dates. When either time is set, a missing end point is
        /// derived one hour away from the other, reversed times are swapped, and a zero-length span
        /// is stretched to one hour. The normalised times are written back onto the event itself.
        /// Only when both times are absent is the date-only branch used.
        /// </summary>
        private static List<VMCalendarItem> ToVMCalendarItem(MMedicalEvent data)
        {
            var calendarItemList = new List<VMCalendarItem>();
            // An event with no date and no time produces no calendar items.
            if (data == null || (data.start_date__v == null && data.end_date__v == null && data.start_time__v == null && data.end_time__v == null))
            {
                return calendarItemList;
            }

            if (data.start_time__v != null || data.end_time__v != null)
            {
                // Example: only end_time__v = 14:00 gives start 13:00; only start_time__v = 09:00
                // gives end 10:00 on the next line.
                DateTime start = data.start_time__v ?? data.end_time__v.Value.AddHours(-1);
                DateTime end = data.end_time__v ?? data.start_time__v.Value.AddHours(1);
                // Swapping keeps the interval ordered, so the day loop below always runs at least
                // once.
                if (start > end)
                {
                    DateTime swap = start;
                    start = end;
                    end = swap;
                }
                else if (start == end)
                {
                    end = start.AddHours(1);
                }
                // Stored back on the event, so anything reading ItemData later sees the same
                // normalised start and end as the calendar items.
                data.start_time__v = start;
                data.end_time__v = end;

                DateTime realStart;
                // A span whose end falls on a different day-of-month than its start is shown as
                // all-day items, one per day. Otherwise it stays a single timed item.
                if (end > start && end.Day != start.Day)
                {
                    realStart = start;

                    // Trace for 10 Mar 22:00 to 11 Mar 01:00. The first item has CurrentDate 10
                    // Mar 22:00. Start then becomes 11 Mar 00:00, which is <= 01:00, so a second
                    // item is added. Next it becomes 12 Mar 00:00, which is > end, and the loop
                    // stops. Every item carries the full StartTime/EndTime.
                    while (start <= end)
                    {
                        VMCalendarItem item = new VMCalendarItem();
                        item.ItemType = EnumCalendarDataType.medical_event__v;
                        item.ItemData = data;
                        item.Id = data.id;
                        item.StartTime = realStart;
                        item.EndTime = end;
                        item.CurrentDate = start;
                        item.Title = item.MedicalEventName;
                        item.AllDay = true;
                        calendarItemList.Add(item);

                        // Snapping to midnight matters. Adding a day to 10 Mar 22:00 gives 11 Mar
                        // 22:00, which is past the 01:00 end and would drop the last day.
                        var nextStart = start.AddDays(1);
                        start = new DateTime(nextStart.Year, nextStart.Month, nextStart.Day);
                    }
                }
                else
                {
                    // Same-day span: a single item with AllDay false and the normalised start and
                    // end.
                    VMCalendarItem item = new VMCalendarItem();
                    item.ItemType = EnumCalendarDataType.medical_event__v;
                    item.ItemData = data;
                    item.Id = data.id;
                    item.StartTime = start;
                    item.EndTime = end;
                    item.CurrentDate = start;
                    item.Title = item.MedicalEventName;
                    item.AllDay = false;
                    calendarItemList.Add(item);
                }
            }
            else
            {
                // Date-only branch: one all-day item per date from start to end inclusive, or a
                // single item when there is no end date. Example: 1 to 3 June gives three items
                // with CurrentDate 1, 2 and 3 June, each with StartTime 1 June and EndTime 3 June.
                DateTime start = data.start_date__v.Value;
                DateTime end = data.end_date__v == null ? start : data.end_date__v.Value;
                DateTime originalstart = start;
                while (start <= end)
                {
                    VMCalendarItem item = new VMCalendarItem();
                    item.ItemType = EnumCalendarDataType.medical_event__v;
                    item.ItemData = data;
                    item.Id = data.id;
                    item.StartTime = originalstart;
                    item.EndTime = end;
                    item.CurrentDate = start;
                    item.Title = item.MedicalEventName;
                    item.AllDay = true;
                    calendarItemList.Add(item);

                    start = start.AddDays(1);
                }
            }
            return calendarItemList;
        }


        /// <summary>
        /// Fetches the linked account by id, asking only for formatted_name__v. Returns empty when
        /// the event has no account id or the lookup yields no account.
        /// </summary>
        public static string MedicalEventAccountName(MMedicalEvent mdEvt)
        {
            string accountName = string.Empty;
            MAccount accountData = GetAccountData(mdEvt, "formatted_name__v");
            if (accountData != null)
            {
                accountName = accountData.formatted_name__v;
            }
            return accountName;
        }

        /// <summary>
        /// Null-safe and never returns null: a null event or a null account__v both give an empty
        /// string.
        /// </summary>
        public static string MedicalEventAccountId(MMedicalEvent mdEvt)
        {
            string accountId = string.Empty;
            if (mdEvt != null)
            {
                accountId = mdEvt.account__v;
            }
            return accountId ?? string.Empty;
        }

        /// <summary>
        /// Same lookup pattern as MedicalEventAccountName, but reads the account's object_type__v.
        /// </summary>
        public static string MedicalEventUserAccountRecordTypeId(MMedicalEvent mdEvt)
        {
            string accountRecordTypeId = string.Empty;
            MAccount accountData = GetAccountData(mdEvt, "object_type__v");
            if (accountData != null)
            {
                accountRecordTypeId = accountData.object_type__v;
            }
            return accountRecordTypeId;
        }

        /// <summary>
        /// Same lookup pattern, reading account_identifier__v from the account record.
        /// </summary>
        public static string MedicalEventAccountIdentifier(MMedicalEvent mdEvt)
        {
            string accountRecordTypeId = string.Empty;
            MAccount accountData = GetAccountData(mdEvt, "account_identifier__v");
            if (accountData != null)
            {
                accountRecordTypeId = accountData.account_identifier__v;
            }
            return accountRecordTypeId;
        }

        /// <summary>
        /// Returns name__v as stored; only a null event is turned into an empty string here.
        /// </summary>
        public static string MedicalEventName(MMedicalEvent mdEvt)
        {
            string eventName = string.Empty;
            if (mdEvt != null)
            {
                eventName = mdEvt.name__v;
            }
            return eventName;
        }

        /// <summary>
        /// Title for the weekly fly-out. It returns empty for a null event or when CustomFields has
        /// no event-type entry. A stored type name is replaced by the label of the matching active
        /// picklist value from the object's metadata. If no active value matches, the raw stored
        /// name is returned. An empty type falls back to the record type name.
        /// </summary>
        public static string MedicalEventWeeklyFlyOutTitle(MMedicalEvent mdEvt)
        {
            if (mdEvt != null)
            {
                if (mdEvt.CustomFields.ContainsKey(MMedicalEvent.EVENTTYPE))
                {
                    string eventType = mdEvt.CustomFields[MMedicalEvent.EVENTTYPE] as string;
                    if (!string.IsNullOrEmpty(eventType))
                    {
                        global::Metadata.SeltaVo.Metadata.VaultObject.Field[] fieldsArray = MetadataProvider.GetDescribeObjectResult(MMedicalEvent.OBJECTNAME).Fields;
                        foreach (global::Metadata.SeltaVo.Metadata.VaultObject.Field field in fieldsArray)
                        {
                            if (field.Name == MMedicalEvent.EVENTTYPE)
                            {
                                global::Metadata.SeltaVo.Metadata.VaultObject.PicklistEntry pickValue = field.ActivePicklistValues.FirstOrDefault(x => x.Name == eventType);
                                if (pickValue != null)
                                {
                                    eventType = pickValue.Label;
                                    // Stops scanning fields once a label is found. If none
                                    // matches, eventType keeps the stored picklist name.
                                    break;
                                }
                            }
                        }
                    }
                    // Also reached when the matched picklist label itself is empty, so the record
                    // type name is used in that case too.
                    if (string.IsNullOrEmpty(eventType))
                        return MedicalEventRecordTypeName(mdEvt);
                    return eventType;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The event is dereferenced without a null check, so callers must pass a non-null event.
        /// Resolves the event's object type id through metadata and returns its name__v, or empty
        /// when the id is blank or no type is found.
        /// </summary>
        public static string MedicalEventRecordTypeName(MMedicalEvent mdEvt)
        {
            if (mdEvt.object_type__v.IsSomething())
            {
                var recordType = MetadataProvider.GetObjectTypeById(mdEvt.object_type__v, MMedicalEvent.OBJECTNAME);
                return recordType?.name__v ?? string.Empty;
            }
            return string.Empty;
        }

        public static string MedicalEventFullAddress(MMedicalEvent mdEvt)
        {
            if (mdEvt != null)
            {
                List<string> retrieveFields = new List<string>() { "street_address_2_cda__v", "state_province__v", "city_cda__v", "name__v" };
                MAddress addressData = GetAddressData(mdEvt, MMedicalEvent.ADDRESS, MAddress.objectName, retrieveFields) as MAddress;

                if (addressData != null)
                {
                    string address = addressData.AddrLine;
                    if (!string.IsNullOrWhiteSpace(addressData.street_address_2_cda__v))
                    {
                        address += ", " + addressData.street_address_2_cda__v;
                    }
                    if (!string.IsNullOrWhiteSpace(addressData.AddrStateCity))
                    {
                        address += ", " + addressData.AddrStateCity;
                    }
                    return address;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns empty when the current user owns the event. Otherwise it returns the owner's
        /// user name, fetched by id. If that fetch gives no name and a current user id is known, it
        /// falls back to the current user's full name.
        /// </summary>
        public static string MedicalEventOwnerName(MMedicalEvent mdEvt)
        {
            string ownerName = string.Empty;

            if (mdEvt != null)
            {
                string ActualOwnerId = mdEvt.ownerid__v ?? string.Empty;
                string currUserId = MetadataProvider.GetUserInfo()?.userId ?? string.Empty;

                // Compares against the raw ownerid__v. A null owner never equals currUserId,
                // because currUserId is coalesced to empty.
                if (currUserId == mdEvt.ownerid__v)
                {
                    return ownerName;
                }

                if (!string.IsNullOrEmpty(ActualOwnerId))
                {
                    // Fetches the owner's user__sys record, requesting only the name field.
                    MUser actualOwner = DataServiceUtils.GetObjectFromId("user__sys", ActualOwnerId, new List<string>() { MUser.NAME }) as MUser;
                    if (actualOwner != null && !string.IsNullOrEmpty(actualOwner.name__v))
                    {
                        return actualOwner.name__v;
                    }
                }

                if (!string.IsNullOrEmpty(currUserId))
                {
                    return MetadataProvider.GetUserInfo()?.userFullName;
                }
            }
            return ownerName;
        }

        public static string MedicalEventLocation(MMedicalEvent mdEvt)
        {
            string location = string.Empty;

            // This is for supporting legacy app. 
            // For some old customers they used to hide the address2, city,state fields 
            // and use the location field to show the location of the event. 
            if (mdEvt != null && MetadataProvider.GetFieldDefn(MMedicalEvent.OBJECTNAME, MMedicalEvent.LOCATION, true) != null)
            {
                location = mdEvt.location__v;
            }

            return location ?? string.Empty;
        }

        /* Returns Account Name of the Medical Event
         * along with the string 'Preferred' or 'Primary' if it's and HCP */
        public static string MedicalEventAccountNameWithPreferredOrPrimary(MMedicalEvent mdEvt)
        {
            if (mdEvt != null)
            {
                string accountName = MedicalEventAccountName(mdEvt);
                if (!string.IsNullOrEmpty(accountName))
                {
                    string mdEvtAccountId = MedicalEventAccountId(mdEvt);
                    if (!string.IsNullOrEmpty(mdEvtAccountId))
                    {
                        // Example: account name "Clinic" with helper value "Preferred" gives
                        // "Clinic (Preferred)". With no account id or an empty helper value, the
                        // bare name is returned.
                        string preferredOrPrimaryValue = AccountUtils.GetPreferredOrPrimaryAccountName(mdEvtAccountId);
                        if (!string.IsNullOrEmpty(preferredOrPrimaryValue))
                        {
                            accountName = string.Format("{0} ({1})", accountName, preferredOrPrimaryValue);
                        }
                    }
                    return accountName;
                }
            }
            return string.Empty;
        }

        //Returns Medical Event list by querying Database.
        private static List<SObject> GetItems(DateTime startDate, DateTime endDate, string Id, bool isUserId)
        {
            List<SObject> values = new List<SObject>();
            // A disabled module returns an empty list before any query is built or run.
            bool isMedicalEventModuleEnabled = TortenexSettings.GetBooleanWithDefault(MedicalEventModuleEnabledFlag, true, TortenexSettingsConstants.VEEVASETTINGS_OBJ, null);
            if (!isMedicalEventModuleEnabled)
                return values;
            string start = LocalizationUtils.DateToString(startDate);
            string end = LocalizationUtils.DateToString(endDate);
            // Whether the record type field exists in metadata decides whether object_type__v is
            // selected and its object type record joined as a parent.
            bool isRecordTypeFPEnabled = MetadataProvider.GetFieldDefn(MMedicalEvent.OBJECTNAME, MMedicalEvent.OBJECTTYPE, true) != null;
            string whereClause = string.Empty;
            // The account clause and the user clause each run their own attendee query while being
            // built, so building the clause already costs one database round trip.
            if (!isUserId)
            {
                whereClause = GetWhereClauseForAccountId(start, end, Id);
            }
            else
            {
                whereClause = GetWhereClauseForUserId(start, end, Id);
            }

            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = MMedicalEvent.OBJECTNAME;
            dataService.SelectFields = new HashSet<string>()
            {
                HardCodeStrings.ID, MMedicalEvent.NAME, MMedicalEvent.DESCRIPTION, MMedicalEvent.STARTDATE, MMedicalEvent.ENDDATE, MMedicalEvent.STARTTIME, MMedicalEvent.ENDTIME, MMedicalEvent.LOCATION, MMedicalEvent.EVENTTYPE, MMedicalEvent.ACCOUNT,
                MMedicalEvent.ADDRESS, MMedicalEvent.EVENTTYPE, MMedicalEvent.OWNERID
            };
            dataService.WhereClause = whereClause;

            if (isRecordTypeFPEnabled)
            {
                dataService.SelectFields.Add(MMedicalEvent.OBJECTTYPE);
                IDataService dataServiceRecordType = DataServiceFactory.GetInstance();
                dataServiceRecordType.ObjectName = "object_type__v";
                dataServiceRecordType.SelectFields = new HashSet<string>()
                {
                    HardCodeStrings.ID, MMedicalEvent.NAME
                };
                // Links each event's object_type__v to the object type query, so the type's id and
                // name__v come back with the event.
                dataService.AddParent(MMedicalEvent.OBJECTTYPE, dataServiceRecordType);
            }

            dataService.Execute(true);
            IList<SObject> dataList = dataService.GetSObjects();
            // The where clause carries no date condition, so all matching events are loaded and
            // the range filter is applied in memory here.
            values = FilterItems(dataList, startDate, endDate);
            return values;
        }

        /// <summary>
        /// Keeps only MMedicalEvent records that touch the range; a null input gives an empty list.
        /// Times take precedence over dates. An event with neither a time nor a start date is
        /// dropped.
        /// </summary>
        public static List<SObject> FilterItems(IList<SObject> items, DateTime startDate, DateTime endDate)
        {
            List<SObject> objs = new List<SObject>();
            if (items != null)
            {
                foreach (var obj in items)
                {
                    if (obj is MMedicalEvent)
                    {

                        var sObject = obj as MMedicalEvent;
                        if (sObject.start_time__v != null)
                        {
                            if (sObject.end_time__v != null)
                            {
                                // With both times present, the event is kept when either endpoint
                                // lies in the range. An event that starts before the range and
                                // ends after it is also kept.
                                if ((sObject.start_time__v.Value >= startDate && sObject.start_time__v.Value <= endDate) || (sObject.end_time__v.Value >= startDate && sObject.end_time__v.Value <= endDate)
                                    || (sObject.start_time__v.Value < startDate && sObject.end_time__v.Value > endDate))
                                {
                                    objs.Add(sObject);
                                }
                            }
                            else if (sObject.start_time__v.Value >= startDate)
                            {
                                if (sObject.end_date__v == null || (sObject.end_date__v != null && sObject.end_date__v.Value <= endDate))
                                {
                                    objs.Add(sObject);
                                }
                            }
                        }
                        else if (sObject.end_time__v != null)
                        {
                            if (sObject.end_time__v.Value <= endDate)
                            {
                                if (sObject.start_date__v == null || (sObject.start_date__v != null && sObject.start_date__v.Value >= startDate))
                                {
                                    objs.Add(sObject);
                                }
                            }
                        }
                        else if (sObject.start_date__v != null)
                        {
                            if (sObject.start_date__v.Value >= startDate && sObject.start_date__v.Value <= endDate)
                            {
                                if (sObject.end_date__v == null || (sObject.end_date__v != null && sObject.end_date__v.Value <= endDate))
                                {
                                    objs.Add(sObject);
                                }
                            }
                        }
                    }
                }

            }
            return objs;
        }

        //Returns Address of the Medical Event
        private static SObject GetAddressData(MMedicalEvent mdEvt, string customKey, string table, List<string> retrieveFields)
        {
            if (mdEvt == null)
            {
                return null;
            }
            string addressId = string.Empty;
            if (!string.IsNullOrEmpty(mdEvt.address__v))
            {
                addressId = mdEvt.address__v;
            }
            else if (mdEvt.CustomFields.ContainsKey(MMedicalEvent.ADDRESS))
            {
                addressId = mdEvt.CustomFields[MMedicalEvent.ADDRESS] as string;
            }
            if (!string.IsNullOrEmpty(addressId))
            {
                List<string> fields = retrieveFields == null ? new List<string>() : retrieveFields;
                return DataServiceUtils.GetObjectFromId(MAddress.objectName, addressId, fields) as MAddress;
            }
            return null;
        }

        //Returns Account of the Medical Event
        private static MAccount GetAccountData(MMedicalEvent mdEvt, string retrieveField)
        {
            MAccount accountData = null;
            string acctId = MedicalEventAccountId(mdEvt);
            if (!string.IsNullOrEmpty(acctId))
            {
                accountData = DataServiceUtils.GetObjectFromId(MAccount.OBJECTNAME, acctId, new List<string>() { retrieveField }) as MAccount;
            }
            return accountData;
        }

        // Prepare where clause for logged in users if By User is enabled.
        private static string GetWhereClauseForUserId(string start, string end, string userId)
        {
            string whereClause = string.Format("ownerid__v = '{0}'", userId);
            string extendedWhereClause = string.Empty;

            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = MEventAttendee.OBJECTNAME;
            dataService.SelectFields = new HashSet<string>()
            {
                HardCodeStrings.ID, MEventAttendee.MEDICAL_EVENT__V
            };
            dataService.WhereClause = string.Format("user__v='{0}' and IsDeleted='false'", userId);
            dataService.Execute(true);
            // One entry per attendee record, which can be null or repeated; the count below
            // includes such entries.
            List<string> medicallEventId = dataService.GetSObjects().Select(x => (x as MEventAttendee).medical_event__v).ToList();
            if (medicallEventId.Count > 0)
            {
                if (MetadataProvider.GetFieldDefn(MMedicalEvent.OBJECTNAME, CustomFieldsForMobileIdRecord, true) != null)
                {
                    // When the mobile id field exists and any id is longer than 20 characters, all
                    // ids are still matched on id, and the long ones are matched on that field as
                    // well.
                    bool isMobileIds = medicallEventId.Any(x => x != null && x.Length > 20);
                    if (isMobileIds)
                    {
                        string comma_sep_values_for_id = StringUtils.ToCommaSeperated(medicallEventId);
                        string comma_sep_values_for_custom_id = StringUtils.ToCommaSeperated(medicallEventId.Where(x => x != null && x.Length > 20));
                        extendedWhereClause = $"(id in {comma_sep_values_for_id} OR {CustomFieldsForMobileIdRecord} IN {comma_sep_values_for_custom_id})";
                    }
                    else
                    {
                        extendedWhereClause = string.Format("id in {0}", StringUtils.ToCommaSeperated(medicallEventId));
                    }
                }
                else
                {
                    extendedWhereClause = string.Format("id in {0}", StringUtils.ToCommaSeperated(medicallEventId));
                }

            }
            if (string.IsNullOrEmpty(extendedWhereClause))
            {
                return string.Format("{0} AND IsDeleted='false'", whereClause);
            }
            else
            {
                return string.Format("(({0}) or ({1})) AND IsDeleted='false'", whereClause, extendedWhereClause);
            }
        }

        // Prepare where clause for account if By User is disabled.
        private static string GetWhereClauseForAccountId(string start, string end, string acctId)
        {
            // The account clause from RTSQueryHelper is reused unchanged against the attendee
            // object, so it filters attendees on the field named by MMedicalEvent.ACCOUNT.
            string whereClause = RTSQueryHelper.GetWhereClauseForRTSId(acctId, MMedicalEvent.ACCOUNT, MMedicalEvent.ACCOUNT, CustomFieldsForMobileIdRecord);
            string extendedWhereClause = string.Empty;
            String joinWhere = whereClause;

            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = MEventAttendee.OBJECTNAME;
            dataService.SelectFields = new HashSet<string>()
            {
                HardCodeStrings.ID, MEventAttendee.MEDICAL_EVENT__V
            };
            dataService.WhereClause = string.Format("{0} and IsDeleted='false'", whereClause);
            dataService.Execute(true);
            List<string> medicallEventId = dataService.GetSObjects().Select(x => (x as MEventAttendee).medical_event__v).ToList();
            // Same id-list rules as the user variant: the mobile id column is added only when the
            // field exists and a long id is present.
            if (medicallEventId.Count > 0)
            {
                if (MetadataProvider.GetFieldDefn(MMedicalEvent.OBJECTNAME, CustomFieldsForMobileIdRecord, true) != null)
                {
                    bool isMobileIds = medicallEventId.Any(x => x != null && x.Length > 20);
                    if (isMobileIds)
                    {
                        string comma_sep_values_for_id = StringUtils.ToCommaSeperated(medicallEventId);
                        string comma_sep_values_for_custom_id = StringUtils.ToCommaSeperated(medicallEventId.Where(x => x != null && x.Length > 20));
                        extendedWhereClause = $"(id in {comma_sep_values_for_id} OR {CustomFieldsForMobileIdRecord} IN {comma_sep_values_for_custom_id})";
                    }
                    else
                    {
                        extendedWhereClause = string.Format("id in {0}", StringUtils.ToCommaSeperated(medicallEventId));
                    }
                }
                else
                {
                    extendedWhereClause = string.Format("id in {0}", StringUtils.ToCommaSeperated(medicallEventId));
                }

            }
            // Without attendee matches, only the account clause limits the events; otherwise
            // account matches are OR-ed with the attended event ids.
            if (string.IsNullOrEmpty(extendedWhereClause))
            {
                return string.Format("{0} AND IsDeleted='false'", joinWhere);
            }
            else
            {
                return string.Format("(({0}) or ({1})) AND IsDeleted='false'", joinWhere, extendedWhereClause);
            }
        }
    }
}
