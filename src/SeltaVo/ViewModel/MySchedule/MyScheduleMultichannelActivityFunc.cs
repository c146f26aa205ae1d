/*
 * Loads the activities a user saved for later whose start falls in a date range and appends each
 * to the caller's calendar list as one timed entry. AddScheduleItemsToList drives the flow:
 * getSavedForLaterMCAItems builds and runs the query, then ToVMCalendarItem turns each record into
 * an item. Each item gets a localized title and its activity lines, which come from a view model
 * built for that record. Records that cannot be placed are skipped rather than added as empty
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository;
using CommonServiceLocator;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.Metadata;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.MySchedule
{
    /// <summary>
    /// Adds presentation activities that the user saved for later as calendar entries. These
    /// entries cannot be dragged.
    /// </summary>
    class MyScheduleMultichannelActivityFunc
    {
        /// <summary>
        /// The query selects exactly these fields, so any field that ToVMCalendarItem or later
        /// readers of ItemData need must be listed here. The set is internal, so other code in the
        /// assembly can reach it.
        /// </summary>
        internal static readonly HashSet<string> SavedForLaterMCASelectFields = new HashSet<string>()
        {
            HardCodeStrings.ID, MMultiChannelActivity.NAME, MMultiChannelActivity.OWNERID, MMultiChannelActivity.OBJECTTYPE, MMultiChannelActivity.START_DATETIME, MMultiChannelActivity.TOTAL_DURATION, MMultiChannelActivity.MOBILEID,
            MMultiChannelActivity.MEDIA_PREVIEW, MMultiChannelActivity.SAVED_FOR_LATER, MMultiChannelActivity.CLMLOCATIONLONGITUDE__V, MMultiChannelActivity.CLMLOCATIONLATITUDE__V, MMultiChannelActivity.CLMLOCATIONSERVICESSTATUS__V, MMultiChannelActivity.CLIENTNAME__V,
        };

        /// <summary>
        /// Appends to listData rather than replacing it, and an empty Id or a null list adds
        /// nothing. No date filtering happens here beyond the query, and each activity yields at
        /// most one entry.
        /// </summary>
        public static void AddScheduleItemsToList(DateTime startDate, DateTime endDate, string Id, List<VMCalendarItem> listData)
        {
            if (string.IsNullOrEmpty(Id))
                return;
            if (listData == null)
                return;
            List<SObject> objs = getSavedForLaterMCAItems(startDate, endDate, Id);
            foreach (SObject sObject in objs)
                if (sObject is MMultiChannelActivity)
                {
                    VMCalendarItem item = ToVMCalendarItem(sObject as MMultiChannelActivity);
                    // A null item means the activity had no start datetime, so it is left out
                    // instead of being added.
                    if (item != null)
                    {
                        listData.Add(item);
                    }
                }
        }

        private static VMCalendarItem ToVMCalendarItem(MMultiChannelActivity data)
        {
            // An activity with no start datetime cannot be placed on the calendar and is skipped.
            if (data == null || data.start_datetime__v == null)
            {
                return null;
            }

            DateTime start = data.start_datetime__v.Value;
            // total_duration__v is in seconds; for example, 1800 gives a 30-minute entry.
            DateTime end = start.AddSeconds(data.total_duration__v);

            VMCalendarItem calendarItem = new VMCalendarItem();
            calendarItem.ItemType = EnumCalendarDataType.multichannel_activity__v;
            calendarItem.ItemData = data;
            calendarItem.Id = data.id;
            calendarItem.StartTime = start;
            calendarItem.EndTime = end;
            // Even when the duration runs past midnight, only this single entry is made, and it is
            // dated to the start.
            calendarItem.CurrentDate = start;
            calendarItem.CanDrag = false;
            // Every entry gets the same catalog message rather than the activity's own name, with
            // the English text used when the catalog has no entry.
            calendarItem.Title = MessageManager.getMessageCatalogWithDefault("UNASSIGNED_PRESENTATION",
                                    MessageCatalogConstants.MSG_CAT_CLM, "Unassigned Presentation");
            calendarItem.AllDay = false;

            // Builds the full view model only to copy its activity lines, sorted by view_order__v,
            // into the calendar item.
            VMMultichannelActivity vmMultiChannel = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(data.id, MMultiChannelActivity.OBJECTNAME, data.object_type__v, eObjectState.Persist) as VMMultichannelActivity;
            // If the builder does not return a VMMultichannelActivity, the item is still returned
            // but carries no activity lines.
            if (vmMultiChannel != null)
            {
                var multiChannelActivityLines = vmMultiChannel.MultiChannelActivityLines.OrderBy(x => x.GetValue("view_order__v"));
                foreach (var mcaLine in multiChannelActivityLines)
                {
                    calendarItem.MultiChannelActivityLines.Add(mcaLine);
                }
            }

            return calendarItem;
        }

        private static List<SObject> getSavedForLaterMCAItems(DateTime startDate, DateTime endDate, string Id)
        {
            string start = LocalizationUtils.DateToString(startDate);            
            // The upper bound is midnight after endDate's day and is compared with a strict "<",
            // so the whole last day counts. For example, endDate 5 March 14:00 gives a bound of 6
            // March 00:00, and an activity starting 5 March 23:30 still matches.
            string end = LocalizationUtils.DateToString(endDate.Date.AddDays(1));

            // Filters by owner, saved-for-later, not deleted, and a start datetime within the
            // inclusive range.
            StringBuilder whereClause = new StringBuilder("isDeleted='false' and ")
                .Append(MMultiChannelActivity.SAVED_FOR_LATER + "='true' and ")
                .Append(MMultiChannelActivity.OWNERID + "=")
                .Append("'").Append(Id).Append("'");
            whereClause.Append(" and ").Append(MMultiChannelActivity.START_DATETIME).Append(" >=").Append("'").Append(start).Append("'")
                .Append(" and ").Append(MMultiChannelActivity.START_DATETIME).Append(" < ").Append("'").Append(end).Append("'");

            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = MMultiChannelActivity.OBJECTNAME;
            dataService.SelectFields = SavedForLaterMCASelectFields;
            dataService.WhereClause = whereClause.ToString();
            dataService.Execute(true);
            // The records are returned as the query produced them, with no further filtering or
            // sorting here.
            return dataService.GetSObjects().ToList();
        }

    }
}
