/*
 * Turns time-off-territory records into calendar items for a schedule view. GetItems queries
 * time_off_territory__v for one owner and date range, and AddScheduleItemsToList appends the items
 * that ToVMCalendarItem builds for each record, one per covered day. The TOT_ helpers map the
 * time__v picklist code to a start offset in minutes, a duration in hours and a span of work days.
 * Full-day codes (all day and 2 to 5 days) become all-day items that end on the computed end date.
 * AM off, PM off and hourly become timed items that end at the start plus the code's hours. The
 * metadata provider is looked up from the service locator on each access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Utils;
using SeltaVo.Localization;
using Tortenex.CrmDesktop.Common.Features;



namespace SeltaVo.ViewModel.MySchedule
{
    internal class MyScheduleTotFunc
    {
        /// <summary>
        /// Picklist codes stored in a record's time__v; every helper below switches on these
        /// values.
        /// </summary>
        public const string tot_time_All_Day = "all_day__v";
        public const string tot_time_AM_Off = "am_off__v";
        public const string tot_time_PM_Off = "pm_off__v";
        public const string tot_time_2_Days = "2_days__v";
        public const string tot_time_3_Days = "3_days__v";
        public const string tot_time_4_Days = "4_days__v";
        public const string tot_time_5_Days = "5_days__v";
        public const string tot_time_Hourly = "hourly__v";

        /// <summary>
        /// Duration in hours for each fixed code; multi-day codes are 24 hours per day.
        /// </summary>
        public const int tot_time_All_Day_Hours = 24;
        public const int tot_time_AM_Off_Hours = 4;
        public const int tot_time_PM_Off_Hours = 4;
        public const int tot_time_2_Days_Hours = 48;
        public const int tot_time_3_Days_Hours = 72;
        public const int tot_time_4_Days_Hours = 96;
        public const int tot_time_5_Days_Hours = 120;

        /// <summary>
        /// Start offsets in minutes after midnight: 480 is 08:00 for AM off and 780 is 13:00 for PM
        /// off.
        /// </summary>
        public const int tot_start_time_minutes_AM_Off = 480;
        public const int tot_start_time_minutes_PM_Off = 780;

        private static Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider MetadataProvider => CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();




        /// <summary>
        /// True only for the all-day and 2 to 5 day codes; null or unrecognized codes give false.
        /// </summary>
        public static bool TOT_IsTypeFullDay(MToT rec)
        {
            var isFull = false;

            if (  rec.time__v == tot_time_All_Day
                || rec.time__v == tot_time_2_Days
                || rec.time__v == tot_time_3_Days
                || rec.time__v == tot_time_4_Days
                || rec.time__v == tot_time_5_Days
                )
            {
                isFull = true;
            }
            return isFull;
        }

        /// <summary>
        /// Anything not full-day counts as hourly, which includes AM off, PM off and null or
        /// unrecognized codes.
        /// </summary>
        public static bool TOT_IsTypeHourly(MToT rec)
        {
            return !TOT_IsTypeFullDay(rec);
        }

        /// <summary>
        /// Converts a picklist time entry to minutes since midnight, so an entry that converts to
        /// 09:30 gives 570. Empty input falls back to 480 and input that fails to convert gives 0.
        /// </summary>
        public static int TOT_Start_Time_Minutes(string StartTime)
        {
            if (string.IsNullOrEmpty(StartTime))
            {
                return tot_start_time_minutes_AM_Off;
            }

            if (global::Metadata.SeltaVo.Metadata.Utilities.DateTimeMetadataTranslator.TryConvertPicklistEntryToTime(StartTime, out var result))
            {
                return (int)result.TimeOfDay.TotalMinutes;
            }

            return 0;
        }

        /// <summary>
        /// Minutes added to date__v to get the start. Full-day and unknown codes get 0, so they
        /// start at the time held in date__v.
        /// </summary>
        public static int TOT_StartTime_Add_Minutes(string time__v, string start_time__v)
        {
            int minutes = 0;

            switch (time__v) {
                case tot_time_AM_Off:
                    
                    minutes = tot_start_time_minutes_AM_Off;
                    break;
                case tot_time_PM_Off:

                    minutes = tot_start_time_minutes_PM_Off;
                    break;
                case tot_time_Hourly:

                    minutes = TOT_Start_Time_Minutes(start_time__v);
                    break;
            
            default:
                    break;
            }

            return minutes;
        }

        /// <summary>
        /// Hourly takes the caller's hoursOff; unknown codes give 0, so the item ends at its start.
        /// </summary>
        public static int TOT_Time_Add_Hours(string time__v, int hoursOff)
        {
            int hours = 0;

            switch (time__v)
            {
                case tot_time_AM_Off:
                    hours = tot_time_AM_Off_Hours;
                    break;
                case tot_time_PM_Off:
                    hours = tot_time_PM_Off_Hours;
                    break;
                case tot_time_Hourly:
                    hours = hoursOff;
                    break;
                case tot_time_All_Day:
                    hours = tot_time_All_Day_Hours;
                    break;
                case tot_time_2_Days:
                    hours = tot_time_2_Days_Hours;
                    break;
                case tot_time_3_Days:
                    hours = tot_time_3_Days_Hours;
                    break;
                case tot_time_4_Days:
                    hours = tot_time_4_Days_Hours;
                    break;

                case tot_time_5_Days:
                    hours = tot_time_5_Days_Hours;
                    break;

                default:
                    break;
            }

            return hours;
        }

        /// <summary>
        /// Codes other than the 2 to 5 day ones, including partial-day codes, span 1 day.
        /// </summary>
        public static int TOT_Time_Add_Days(string time__v)
        {
            int add_days = 1;

            switch (time__v)
            {
                case tot_time_2_Days:
                    add_days = 2;
                    break;
                case tot_time_3_Days:
                    add_days = 3;
                    break;

                case tot_time_4_Days:
                    add_days = 4;
                    break;

                case tot_time_5_Days:
                    add_days = 5;
                    break;
                default:
                    break;
            }

            return add_days;
        }

        /// <summary>
        /// date__v must have a value, or .Value throws. For example, PM off on a midnight date
        /// starts at 13:00 that day.
        /// </summary>
        public static DateTime TOT_Start_DateTime(MToT rec)
        {
            return rec.date__v.Value.AddMinutes(TOT_StartTime_Add_Minutes(rec.time__v, rec.start_time__v));

        }

        /// <summary>
        /// The day count from TOT_Time_Add_Days goes to CalendarFunc.AddWorkDays, so the end date
        /// follows that helper's rules for work days.
        /// </summary>
        public static DateTime TOT_End_Date(DateTime date__v, string time__v)
        {
            return CalendarFunc.AddWorkDays(date__v, TOT_Time_Add_Days(time__v));

        }


        /// <summary>
        /// Does nothing when viewerId is empty or listData is null. Otherwise it only appends and
        /// leaves existing entries in place.
        /// </summary>
        public static void AddScheduleItemsToList(DateTime startDate, DateTime endDate, string viewerId, List<VMCalendarItem> listData)
        {
            if (string.IsNullOrEmpty(viewerId) || listData == null)
            {
                return;
            }

            var items = GetItems(startDate, endDate, viewerId);

            foreach (var item in items)
            {
                var vlist = ToVMCalendarItem(item);
                foreach (var data in vlist)
                {
                    listData.Add(data);
                }
            }
        }

        /// <summary>
        /// Emits one item for each day from date__v through the end date, inclusive. Every item
        /// gets the same StartTime, the record's own start, and only CurrentDate moves forward a
        /// day at a time.
        /// </summary>
        private static List<VMCalendarItem> ToVMCalendarItem(MToT data)
        {
            List<VMCalendarItem> result = new List<VMCalendarItem>();
            
            var previousDate = data.date__v.Value;

            // .Date drops the time part so the loop bound is a whole day; previousDate keeps
            // whatever time date__v carries.
            var endDate = TOT_End_Date(previousDate, data.time__v).Date;
            var isAllDay = TOT_IsTypeFullDay(data);


            while (previousDate <= endDate)
            {
                VMCalendarItem vdata = new();
                vdata.AllDay = isAllDay;
                // A null reason is looked up as an empty string instead.
                vdata.Title = SchedulerInfo.GetLookupValue_Reason_vod__c(data.reason__v ?? string.Empty);
                vdata.StartTime = TOT_Start_DateTime(data);
                if (isAllDay)
                {
                    vdata.EndTime = endDate;
                }
                else
                {
                    int iHoursOff = 0;
                    // hours_off__v holds a picklist code, so the "__v" suffix is stripped before
                    // parsing: "2__v" parses to 2. Hourly at 09:00 with that value then ends at
                    // 11:00.
                    if (data.hours_off__v?.IsSomething() == true)
                    {
                        iHoursOff = data.hours_off__v.Replace("__v", "").VParseInt();
                    }
                    vdata.EndTime = vdata.StartTime.AddHours(TOT_Time_Add_Hours(data.time__v, iHoursOff));
                }
                vdata.CurrentDate = previousDate;

                vdata.ItemData = data;
                vdata.ItemType = EnumCalendarDataType.time_off_territory__v;
                vdata.Id = data.id;

                result.Add(vdata);

                previousDate = previousDate.AddDays(1);
            }
            return result;
        }

        /// <summary>
        /// Formats both bounds with the date field's metadata and the invariant culture, so the
        /// strings match the form compared in the where clause.
        /// </summary>
        private static List<MToT> GetItems(DateTime startDate, DateTime endDate, string userId)
        {
            var metaDataProvider = MetadataProvider;

            var startDateStr = ValueFormatterAPI.ValueToString(startDate, metaDataProvider.GetObjectField(ConstantsAPI.FLD_TOT_DATE, "time_off_territory__v", true), System.Globalization.CultureInfo.InvariantCulture, false);
            var endDateStr = ValueFormatterAPI.ValueToString(endDate, metaDataProvider.GetObjectField(ConstantsAPI.FLD_TOT_DATE, "time_off_territory__v", true), System.Globalization.CultureInfo.InvariantCulture, false);



            // object_type__v is selected and joined only when the metadata defines that field on
            // time_off_territory__v.
            var isMulti = metaDataProvider.GetObjectField("object_type__v", "time_off_territory__v", true) != null;



            //query table

            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "time_off_territory__v";
            dataService.SelectFields = new HashSet<string> { "id", "ownerid__v", "IsDeleted", "name__v", "MayEdit", "IsLocked", "reason__v", "territory__v", "date__v", "time_off_territory_status__v", "time__v", "hours__v", "hours_off__v", "start_time__v" };

            if (isMulti)
            {
                dataService.SelectFields.Add("object_type__v");
            }

            // Filters to rows that are not deleted and whose owner is userId, with single quotes
            // doubled inside the literal. A row also matches when either date__v or the
            // Date(date__v,time__v) expression falls within the inclusive range.
            var sb = new StringBuilder("isDeleted = 'false' ");
            sb.Append(" and ownerid__v ='").Append(userId?.Replace("'", "''")).Append("'");
            sb.Append(" and ((date__v >='").Append(startDateStr).Append("'");
            sb.Append(" and date__v <= '").Append(endDateStr).Append("')");
            sb.Append(" or (Date(date__v,time__v) >='").Append(startDateStr).Append("'");
            sb.Append(" and Date(date__v,time__v) <= '").Append(endDateStr).Append("'))");


            dataService.WhereClause = sb.ToString();

            if (isMulti)
            {
                var objTypeService = DataServiceFactory.GetInstance();
                objTypeService.ObjectName = "object_type__v";
                objTypeService.SelectFields = new HashSet<string> { "id", "name__v" };

                // Attaches the object type query as a parent so each row's type id and name are
                // read with it.
                dataService.AddParent("object_type__v", objTypeService);

            }

            // 執行 service
            dataService.Execute(true);

            var result = new List<MToT>();

            foreach (var item in dataService.GetSObjects())
            {
                result.Add(item as MToT);
            }

            return result;


        }

        /// <summary>
        /// Returns an empty string when the record or its object_type__v is missing, or when the
        /// type lookup or its name__v gives null.
        /// </summary>
        public static string GetTotRecordTypeName(MToT totData)
        {

            if (totData?.object_type__v?.IsSomething() == true)
            {
              return  MetadataProvider.GetObjectTypeById(totData.object_type__v, "time_off_territory__v")?.name__v ?? string.Empty;
            }

            return string.Empty;
        }


    }
}
