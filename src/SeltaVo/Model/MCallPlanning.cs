/*
 * Plans calls onto a calendar of half-hour slots and writes them as planned call2__v rows in the
 * local SQLite store. scheduleCalls loads account rows through returnAccountForId and addresses
 * through returnAccountAddresses. For each account it walks the calendar days, turns the address's
 * best times into minute ranges with getBestTimes, and claims a free half-hour slot with pickTime.
 * If that finds nothing, it tries an 8:00–17:00 window and then 08:00 on the start date. The
 * CalenderSlot arrays are shared by every account in one run, so each slot claimed counts against
 * the accounts after it. Rows are inserted either directly or, for call-location layouts, as
 * parent and child calls through InsertCallForCallLocation and InsertCall; scheduleCallsFromCycle
 * replays a call cycle by calling scheduleCalls once per item.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.Sync.AutoSyncMerge;
using static SeltaVo.Database.DBUtils;
using SeltaVo.View.Controls;
using SeltaVo.Model;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.MySchedule;
using IMetadataProvider = Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider;

namespace SeltaVo.Model {
    public class MCallPlanning {
        DateTime date = DateTime.Today;

        public MCallPlanning() {

        }

        /// <summary>
        /// These are field API names of call2__v columns for use by other code; the methods in this
        /// class write the same columns with literal strings instead.
        /// </summary>
        public static string CALLDATE = "call_date__v";
        public static string CALLDATETIME = "call_datetime__v";
        public static string PRECALLNOTES = "pre_call_notes__v";
        public static string ADDRESS = "parent_address__v";

        /// <summary>
        /// Both providers are looked up from the service locator again on every access, not cached
        /// in a field.
        /// </summary>
        static IMetadataProvider MetadataProvider {
            get { return CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>(); }
        }

        static IDbConnectionProvider DbConnectionProvider {
            get { return CommonServiceLocator.ServiceLocator.Current.GetInstance<IDbConnectionProvider>(); }
        }

        /// <summary>
        /// Claims the first free half-hour slot inside the given minute ranges and returns the date
        /// with that slot's time. Each timeList entry is "start,end" in minutes after midnight, and
        /// slot index i starts at minute 30*i. Example: for "480,1020" the segments are 16 to 33;
        /// if slot 16 has a call and slot 17 is empty, slot 17 is incremented and 08:30 is
        /// returned. The slot is changed in place, which is how scheduleCalls stops two accounts
        /// from getting the same time. When nothing is claimed, the parsed date at midnight comes
        /// back.
        /// </summary>
        public static DateTime pickTime(CalenderSlot[] slots, String[] timeList, String date) {
            DateTime actOnDate = new DateTime();
            // If the string does not parse, TryParseExact leaves actOnDate as default(DateTime),
            // and that is the value returned on every early exit.
            DateTime.TryParseExact(date, LocalizationUtils.DBDATEFORMAT, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out actOnDate);
            bool partFull = false;

            if (timeList == null || timeList.Length == 0)
                return actOnDate;

            foreach (String time in timeList) {
                // An entry with fewer than two comma-separated parts, or with a blank start or
                // end, ends the whole search without claiming a slot, even when later entries are
                // valid. For example, the single empty string from getBestTimes splits into one
                // part and stops here.
                String[] times = time.Split(',');
                if (times.Length < 2)
                    return actOnDate;

                if (times.Length > 0 && string.IsNullOrEmpty(times[0].Trim())) {
                    return actOnDate;
                }
                else if (times.Length > 1 && string.IsNullOrEmpty(times[1].Trim())) {
                    return actOnDate;
                }
                else {
                    int start = 0, end = 0;
                    int.TryParse(times[0], out start);
                    int.TryParse(times[1], out end);
                    // Integer division truncates before the decimal cast, so Math.Round has
                    // nothing to round. A start of 495 maps to slot 16 (08:00). The end is
                    // exclusive: an end of 1020 gives segment 34, so the last slot tried is 33
                    // (16:30).
                    int startSegment = (int)Math.Round((decimal)(start / 30));
                    int endSegment = (int)Math.Round((decimal)(end / 30));
                    
                    // Only a slot with zero calls counts as free, and slots up to index endSegment
                    // - 1 are read from the array. The index gives the time directly: slot 33
                    // becomes hour 16, minute 30.
                    for (int i = startSegment; i < endSegment; i++) {
                        if (slots[i].NumberOfCalls == 0) {
                            slots[i].incrementCalls();
                            partFull = true;
                            int hour = i / 2;
                            int minute = (i % 2) * 30;

                            // Adding the difference keeps the date part and changes only the hour
                            // and minute; seconds stay as parsed.
                            actOnDate = actOnDate.AddHours(hour - actOnDate.Hour);
                            actOnDate = actOnDate.AddMinutes(minute - actOnDate.Minute);
                            break;
                        }
                    }
                }
                // The search stops at the first range that yielded a slot, so one call claims at
                // most one slot.
                if (partFull) break;
            }


            return actOnDate;
        }

        /// <summary>
        /// Returns true when another top-level call for the same account falls within the
        /// configured number of days around str_callDate. The window reaches threshold - 1 days on
        /// each side. Example: a threshold of 3 with call date D searches D-2 through D+2
        /// inclusive, and a threshold of 1 searches only D. A threshold of 0 or less, an empty
        /// account id, or a query error all give false.
        /// </summary>
        public static bool getConflictedCallsForAccount(string account_id, string str_callDate, string call_id) {
            bool retVal = false;

            // The setting defaults to 0, so the check is off unless a positive threshold is
            // configured.
            int scheduleConflictDaysThreshold = TortenexSettings.GetIntegerWithDefault("call_scheduleconflict_threshold__v", string.Empty, string.Empty, 0, "tortenex_settings__v");
            if (scheduleConflictDaysThreshold <= 0)
                return false;

            var start = LocalizationUtils.addDaysToDate(str_callDate, ((scheduleConflictDaysThreshold - 1) * -1));
            var end = LocalizationUtils.addDaysToDate(str_callDate, (scheduleConflictDaysThreshold - 1));

            if (string.IsNullOrEmpty(account_id))
                return false;

            //Build SQL statement
            var sql = new StringBuilder("SELECT a.id from call2__v a, user__sys u ");
            // The bounds are quoted literals, so the range test only matches when addDaysToDate
            // returns the same date format stored in call_date__v.
            sql.Append(string.Format("\r\nWHERE\r\n(a.call_date__v >= '{0}' AND a.call_date__v <= '{1}')\r\n", start, end));
            string accountClause = "AND a.account__v = '" + MetadataProvider.EscapeSingleQuotes(account_id) + "'";
            // When account__v has a mobile_id__v field, the account is matched by its server id or
            // its mobile id, so calls that reference it by either id count.
            if (MetadataProvider.GetFieldDefn("account__v", "mobile_id__v", true) != null) {
                MAccount currAccount = DataServiceUtils.GetObjectFromId("account__v", account_id, new List<string>() { "mobile_id__v", "id" }) as MAccount;
                if (currAccount != null && !string.IsNullOrEmpty(currAccount.mobile_id__v)) {
                    accountClause = $"AND (a.account__v = '{currAccount.id}' OR a.account__v = '{currAccount.mobile_id__v}')";
                }
            }

            // Requiring an empty parent_call__v keeps only parent or standalone calls, so the
            // child calls made for a call location add no extra hits.
            sql.Append(accountClause).Append(" AND a.parent_call__v = '' ");

            // The call being checked is excluded by both its ids, so it never conflicts with
            // itself.
            if (!string.IsNullOrEmpty(call_id)) {
                string whereCallIdClause = " AND a.id != '" + MetadataProvider.EscapeSingleQuotes(call_id) + "'";
                if (MetadataProvider.GetFieldDefn("call2__v", "mobile_id__v", true) != null) {
                    MCall call = DataServiceUtils.GetObjectFromId("call2__v", call_id, new List<string>() { "mobile_id__v", "id" }) as MCall;
                    if (call != null && !string.IsNullOrEmpty(call.mobile_id__v)) {
                        whereCallIdClause = $" AND a.id != '{call.id}' AND a.id != '{call.mobile_id__v}'";
                    }
                }
                sql.Append(whereCallIdClause);
            }

            // The join to user__sys keeps only calls whose owner has a user__sys row.
            sql.Append(" AND a.ownerid__v = u.id ");
            sql.Append(" ORDER BY a.call_date__v");

            SQLite.SQLiteCommand cmd = DbConnectionProvider.SqliteConn.CreateCommand();
            cmd.CommandText = sql.ToString();
            Logger.Debug("SQL", cmd.CommandText);
            SQLite.SQLiteDataReader reader = null;

            try {
                reader = cmd.ExecuteReader();

                // One row is enough for a conflict; the ORDER BY does not affect the boolean
                // result.
                if (reader.Read()) {
                    retVal = true;
                }
            }
            catch (Exception e) {
                Logger.Error("getConflictedCallsForAccount", e.Message);
                Logger.Debug("getConflictedCallsForAccount", e.StackTrace);
            }
            finally {
                // The command and the reader are handed to VDispose in the finally block, so this
                // runs after errors as well.
                cmd.VDispose(reader);
            }

            return retVal;
        }

        /// <summary>
        /// Returns the minute ranges for one weekday from best-times entries shaped
        /// "day=start,end;start,end". p_day uses getDayOfWeek's numbering, 1 for Sunday through 7
        /// for Saturday, mapped to su, m, tu, w, th, f and sa. Example: p_day 3 with
        /// {"tu=540,720;780,900"} returns {"540,720", "780,900"}. With a null list the default
        /// "480,1020" (08:00–17:00) is returned. With entries but none for this day, a single empty
        /// string is returned, and pickTime then claims nothing.
        /// </summary>
        public static string[] getBestTimes(int p_day, string[] p_OfficeHours) {

            string day = null;
            // A new array is made on each call, so blanking its element below affects no other
            // caller.
            string[] officeHour = new string[] { "480,1020" };

            // A p_day outside 1–7 leaves day null; no entry matches then, and the result follows
            // the no-match rules.
            switch (p_day) {
                case 1:
                    day = "su";
                    break;
                case 2:
                    day = "m";
                    break;
                case 3:
                    day = "tu";
                    break;
                case 4:
                    day = "w";
                    break;
                case 5:
                    day = "th";
                    break;
                case 6:
                    day = "f";
                    break;
                case 7:
                    day = "sa";
                    break;
            }

            if (p_OfficeHours != null) {
                foreach (string officehour in p_OfficeHours) {

                    string[] oh = officehour.Split('=');

                    // The comparison is exact and case-sensitive, and only the first matching
                    // entry is used.
                    if (oh[0].Equals(day)) {
                        officeHour = oh[1].Split(';');
                        return officeHour;
                    }
                }
            }

            // Entries were given but none names this day, so the default is blanked and the day
            // counts as unavailable instead of falling back to office hours.
            if (p_OfficeHours != null)
                officeHour[0] = "";

            return officeHour;
        }

        /// <summary>
        /// Converts a DB-format date string to 1 (Sunday) through 7 (Saturday) for getBestTimes.
        /// TryParseExact overwrites actOnDate even on failure, so an unparsable string gives the
        /// weekday of DateTime.MinValue, not today's weekday.
        /// </summary>
        public static int getDayOfWeek(string date) {
            DateTime actOnDate = DateTime.Now;
            DateTime.TryParseExact(date, LocalizationUtils.DBDATEFORMAT, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out actOnDate);
            return ((int)actOnDate.DayOfWeek + 1);
        }

        /// <summary>
        /// Overload for one account. A non-empty parentAcctId becomes that account's only parent,
        /// so the call-location path creates one call set under it.
        /// </summary>
        public static DateTime scheduleCalls(string accId, DateTime startDate, int callsPerDay, CallScheduleCallerType callerType, int callDuration = 30, string parentAcctId = "", bool disregardBestTimes = false, bool allowAutoSend = true) {
            var accIds = new List<string>();
            accIds.Add(accId);
            var parentChildMappings = new Dictionary<string, List<string>>();
            if (!string.IsNullOrEmpty(parentAcctId)) {
                parentChildMappings[accId] = new List<string>() { parentAcctId };
            }
            return scheduleCalls(accIds, startDate, callsPerDay, callerType, parentChildMappings, callDuration, "", string.Empty, disregardBestTimes, allowAutoSend);
        }

        /// <summary>
        /// Overload for several accounts that uses the CallNotesWeb caller type, so the picked date
        /// and time are kept as they are; it passes no suggestion and no channel override.
        /// </summary>
        public static DateTime scheduleCalls(List<string> accIds, DateTime startDate, int callsPerDay, Dictionary<string, List<string>> parentChildMappings = null, int callDuration = 30, bool disregardBestTimes = false, bool allowAutoSend = true) {
            return scheduleCalls(accIds, startDate, callsPerDay, CallScheduleCallerType.CallNotesWeb, parentChildMappings, callDuration, "", "", disregardBestTimes, allowAutoSend);
        }

        /// <summary>
        /// Schedules one planned call per account, or one per parent account on the call-location
        /// path. Returns the time picked for the first account processed, or startDate when no
        /// account row is found. callerType sets the final time: Native keeps the picked time on
        /// startDate's day, CallCycle uses startDate exactly, and other types keep the picked date
        /// and time. With disregardBestTimes both slot searches are skipped, so the call lands at
        /// 08:00 on the first non-weekend day from startDate unless the caller type overrides it.
        /// </summary>
        public static DateTime scheduleCalls(List<string> accIds, DateTime startDate, int callsPerDay, CallScheduleCallerType callerType, Dictionary<string, List<string>> parentChildMappings, int callDuration = 30, string suggestionID = "", string callChannelOverride = "", bool disregardBestTimes = false, bool allowAutoSend = true) {
            // Durations under 30 minutes are raised to 30. Larger values are stored as given,
            // although each call claims only one half-hour slot.
            if (callDuration < 30)
                callDuration = 30; // minimum call duration

            DateTime now = startDate;
            bool calledTimeSet = false;
            try {
                // Auto-sync merging is switched off while rows are inserted. The finally block
                // restores it from the current navigation state, even if scheduling throws.
                CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);

                // The account rows drive the loop, so a null or empty result inserts nothing and
                // returns startDate.
                var accounts = returnAccountForId(accIds);
                var tsAccountsAddresses = returnAccountAddresses(accIds);
                string logInfo = "";

                int numberOfDaysToPlan = 0;

                if (accounts != null && accounts.Count > 0) {
                    DateTime startSearchDate = startDate;
                    DateTime planDayOffset = startDate;
                    // startSearchDate is startDate moved by LocaleSkipWeekends. It is day 0 for
                    // every calendar index below and the date used for the last-resort 08:00 time.
                    planDayOffset = LocalizationUtils.LocaleSkipWeekends(planDayOffset);
                    startSearchDate = planDayOffset;
                    
                    int totalCallsRequired = accounts.Count;

                    // callsPerDay must be non-zero because it is a divisor here. Example: 40
                    // accounts at 8 per day give 5 days, which is raised to the 15-day minimum;
                    // 200 accounts give 25 days.
                    numberOfDaysToPlan = (totalCallsRequired / callsPerDay);

                    if (numberOfDaysToPlan < 15)
                        numberOfDaysToPlan = 15;

                    // Days[n] is read as the day n days after startSearchDate, weekend days
                    // included. For that reason the loops below add skipped weekend days to their
                    // offsets.
                    var startingCycleDays = new MCallCalendar(planDayOffset, numberOfDaysToPlan).Days;

                    var endOffset = 0;
                    // This capacity pass subtracts each weekday's remaining room (callsPerDay
                    // minus the calls already in its slots) from totalCallsRequired. Because
                    // numberOfDaysToPlan is at least 15 here, the outer loop makes at most one
                    // pass.
                    while (totalCallsRequired > 0 && endOffset < 14) {
                        var increasedOffset = startSearchDate;
                        increasedOffset = increasedOffset.AddDays(endOffset);

                        for (int i = endOffset; i < numberOfDaysToPlan && i < startingCycleDays.Length; i++) {
                            // Weekend dates are skipped while i still advances, which keeps i
                            // aligned with the calendar index.
                            if (!LocalizationUtils.LocaleIsWeekend(increasedOffset)) {

                                int numberOfCalls = 0;
                                for (int k = 0; k < startingCycleDays[i].Slots.Length; k++) {
                                    numberOfCalls = numberOfCalls + startingCycleDays[i].Slots[k].NumberOfCalls;
                                }

                                var callsPlanned = callsPerDay - numberOfCalls;

                                if (callsPlanned > 0)
                                    totalCallsRequired = totalCallsRequired - callsPlanned;

                                if (totalCallsRequired <= 0) {
                                    break;
                                }
                            }

                            increasedOffset = increasedOffset.AddDays(1);
                        }

                        if (totalCallsRequired <= 0)
                            break;

                        endOffset = numberOfDaysToPlan;

                        if (numberOfDaysToPlan >= 14)
                            break;
                        numberOfDaysToPlan++;
                    }

                    // When this setting is on, every call gets the "no address" placeholder
                    // instead of the account's own address.
                    var useAddressNone = TortenexSettings.GetBooleanWithDefault("default_call_address_none__v", false, "tortenex_settings__v");
                    foreach (var account in accounts) {
                        var accountId = account["a.id"];
                        var recordType = account["a.object_type__v"];
                        // The call record type is the default for the account's record type. It
                        // drives the layout checks, the default values and the choice of the
                        // call-location path below.
                        var callObjectType = MetadataProvider.GetDefaultCallObjectTypeId(account["a.object_type__v"]);
                        var callType = MCall.CallType_CallOnly;
                        var attendeeType = (string)null;
                        string[] bestTimes = null;
                        // The territory name stored on the call; it is empty when the user has no
                        // territory for the account.
                        var present_location_id = GetTerritoryInfo(accountId, callObjectType);

                        MAccount recAcct = null;
                        MAddress recAddress = null;
                        // Address choice: the placeholder when the setting is on; otherwise the
                        // one address SetProperAddress left on the account; otherwise an empty
                        // MAddress. A null address id is stored as an empty string below.
                        if (useAddressNone)
                            recAddress = MAddress.AddressNone;
                        else if (tsAccountsAddresses.TryGetValue(accountId, out recAcct)) {
                            var addresses = recAcct.GetChild("address__vr");
                            if (addresses.Count > 0)
                                recAddress = addresses[0] as MAddress;
                        }
                        if (recAddress == null)
                            recAddress = new MAddress();

                        // Only the exact string "true" makes the attendee a person account; any
                        // other value is treated as a group account.
                        if (account["d.person_type__v"].Equals("true"))
                            attendeeType = "person_account__v";
                        else
                            attendeeType = "group_account__v";

                        string bestTimesString = recAddress.best_times__v;

                        // best_times__v holds entries separated by '&', each in the "day=ranges"
                        // form that getBestTimes expects.
                        if (!string.IsNullOrEmpty(bestTimesString))
                            bestTimes = bestTimesString.Split('&');
                        else
                            bestTimes = null;

                        // actOnDate walks forward through the calendar, while backupActOnDate
                        // keeps day 0 for the last-resort 08:00 time.
                        DateTime actOnDate = startSearchDate;
                        DateTime backupActOnDate = startSearchDate;
                        bool isScheduled = false;
                        // dayOffset starts at -1 so the first pass of either loop lands on day 0
                        // without adding a day.
                        int dayOffset = -1;

                        if (bestTimes != null && bestTimes.Length > 0) {
                            // Best-times phase: tries each weekday up to numberOfDaysToPlan, using
                            // only the address's ranges for that weekday. Example: with
                            // "m=540,600" the call can only go at 09:00 or 09:30 on a Monday, and
                            // a Monday with both slots taken is passed over.
                            while (dayOffset < numberOfDaysToPlan) {
                                dayOffset++;

                                if (dayOffset > numberOfDaysToPlan)
                                    break;

                                if (dayOffset > 0) {
                                    actOnDate = actOnDate.AddDays(1);
                                    // Weekend days are skipped but still counted in dayOffset, so
                                    // startingCycleDays[dayOffset] stays the day actually being
                                    // tried.
                                    while (LocalizationUtils.LocaleIsWeekend(actOnDate)) {
                                        actOnDate = actOnDate.AddDays(1);
                                        dayOffset++;
                                    }
                                    if (dayOffset > numberOfDaysToPlan)
                                        break;
                                }
                                String[] officehour = null;
                                // With disregardBestTimes, officehour stays null and the check
                                // below never passes, so this loop only walks the days.
                                if (!disregardBestTimes) {
                                    officehour = getBestTimes(getDayOfWeek(actOnDate.ToString(LocalizationUtils.DBDATEFORMAT)), bestTimes);
                                }

                                // Days past the end of the calendar are walked but never used for
                                // scheduling.
                                if (dayOffset < startingCycleDays.Length) {
                                    CalenderSlot[] slots = startingCycleDays[dayOffset].Slots;

                                    int numberOfCalls = 0;
                                    for (int k = 0; k < slots.Length; k++) {
                                        numberOfCalls = numberOfCalls + slots[k].NumberOfCalls;
                                    }

                                    // A day is tried only while it holds fewer calls than
                                    // callsPerDay. The time is cleared to midnight before pickTime
                                    // runs.
                                    if (numberOfCalls < callsPerDay && officehour != null) {
                                        actOnDate = actOnDate.AddHours(0 - actOnDate.Hour);
                                        actOnDate = actOnDate.AddMinutes(0 - actOnDate.Minute);
                                        actOnDate = actOnDate.AddSeconds(0 - actOnDate.Second);
                                        actOnDate = actOnDate.AddMilliseconds(0 - actOnDate.Millisecond);
                                        actOnDate = pickTime(slots, officehour, actOnDate.ToString(LocalizationUtils.DBDATEFORMAT));

                                        // A 00:00 result means pickTime claimed no slot that day,
                                        // so the search moves on to the next day.
                                        if (!(actOnDate.Hour == 0 && actOnDate.Minute == 0)) {
                                            isScheduled = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // Second phase: when best times gave no slot, or there were none, the
                        // search continues from the current dayOffset using the 8:00–17:00 window.
                        // It is skipped under disregardBestTimes. If the best-times phase already
                        // walked up to numberOfDaysToPlan, this loop does not run.
                        if (!isScheduled && !disregardBestTimes) {
                            while (dayOffset < numberOfDaysToPlan && dayOffset < startingCycleDays.Length) {
                                dayOffset++;

                                if (dayOffset > numberOfDaysToPlan)
                                    break;

                                if (dayOffset > 0) {
                                    actOnDate = actOnDate.AddDays(1);
                                    while (LocalizationUtils.LocaleIsWeekend(actOnDate)) {
                                        actOnDate = actOnDate.AddDays(1);
                                        dayOffset++;
                                    }
                                    if (dayOffset > numberOfDaysToPlan)
                                        break;
                                }                              

                                if (dayOffset >= startingCycleDays.Length)
                                    break;

                                CalenderSlot[] slots = startingCycleDays[dayOffset].Slots;

                                int numberOfCalls = 0;
                                for (int k = 0; k < slots.Length; k++) {
                                    numberOfCalls = numberOfCalls + slots[k].NumberOfCalls;
                                }

                                // The first day under callsPerDay is taken even if pickTime finds
                                // no free slot in the window, so once this branch is entered the
                                // account always counts as scheduled.
                                if (numberOfCalls < callsPerDay) {

                                    String[] officehour = {
                                        "480,1020"
                                    };

                                    actOnDate = pickTime(slots, officehour, actOnDate.ToString(LocalizationUtils.DBDATEFORMAT));

                                    // Example: every slot from 16 to 33 already has a call, so
                                    // pickTime returns midnight and the call goes to 08:00, a slot
                                    // that already holds calls.
                                    if (actOnDate.Hour == 0 && actOnDate.Minute == 0 && actOnDate.Second == 0) {
                                        actOnDate = actOnDate.AddHours(8);
                                    }

                                    isScheduled = true;
                                    break;
                                }
                            }
                        }

                        // Last resort when no day qualified: 08:00:00.000 on startSearchDate,
                        // however full that day is.
                        if (!isScheduled) {
                            actOnDate = backupActOnDate;
                            actOnDate = actOnDate.AddHours(8 - actOnDate.Hour);
                            actOnDate = actOnDate.AddMinutes(0 - actOnDate.Minute);
                            actOnDate = actOnDate.AddSeconds(0 - actOnDate.Second);
                            actOnDate = actOnDate.AddMilliseconds(0 - actOnDate.Millisecond);
                        }

                        // Native keeps the time picked above but moves it onto startDate's day and
                        // drops the seconds. Example: a 10:30 slot found two days later becomes
                        // 10:30 on startDate.
                        if (callerType == CallScheduleCallerType.Native) {
                            // Use date of the "Save A Planned Call" native button (first date provided)
                            DateTime planDate = startDate.Date;
                            planDate = planDate.AddHours(actOnDate.Hour);
                            actOnDate = planDate.AddMinutes(actOnDate.Minute);
                        }
                        else if (callerType == CallScheduleCallerType.CallCycle)
                        {
                            // CallCycle uses startDate's date and time exactly as given. Slots may
                            // still have been claimed above, but the call is not placed in them.
                            actOnDate = startDate;
                        }

                        // Only the first account's final time is kept, and that value is returned
                        // to the caller.
                        if (!calledTimeSet) {
                            now = actOnDate;
                            calledTimeSet = true;
                        }

                        List<string> parentAccountIds = null;
                        // The parent ids are looked up under the a.id value returned by the
                        // account query.
                        if (parentChildMappings != null && parentChildMappings.ContainsKey(accountId)) {
                            parentAccountIds = parentChildMappings[accountId];
                        }

                        // Call-location path: taken when the record type's layout has
                        // business_account__v and the account is a person account. It inserts one
                        // call set per parent id, or one without a parent when no mapping exists.
                        // Each set is a parent call, plus a child call when a location is
                        // resolved.
                        if (HasCallLocation(callObjectType) && IsAcctPersonAccount(accountId)) {

                            var nextCallNote = account["NextCallNotes"];

                            if (parentAccountIds != null) {
                                foreach (var parentAccountId in parentAccountIds) {
                                    InsertCallForCallLocation(accountId, recordType, callObjectType, actOnDate, nextCallNote, present_location_id, callDuration, parentAccountId, suggestionID, callChannelOverride);
                                }
                            } else {
                                InsertCallForCallLocation(accountId, recordType, callObjectType, actOnDate, nextCallNote, present_location_id, callDuration, null, suggestionID, callChannelOverride);
                            }
                        }
                        else {
                            // Direct path: builds one planned call row by hand. id and
                            // mobile_id__v both get the same new mobile id, and
                            // entity_reference_id__v repeats the account id.
                            var metadata = MetadataProvider;

                            var NextCallNotes = account["NextCallNotes"];
                            var addrId = recAddress.id;
                            var Parmprsent = present_location_id;
                            var owner = metadata.GetUserInfo()?.userId;
                            var newId = SObject.GetNewMobileID();

                            var table = new SqlTable("call2__v");
                            table.AddFieldValueForce("IsNew_vod", "true");
                            table.AddFieldValueDatetimeCurrent("modified_date__v");
                            table.AddFieldValue("modified_by__v", owner);
                            table.AddFieldValueDatetimeCurrent("created_date__v");
                            table.AddFieldValue("id", newId);
                            table.AddFieldValue("created_by__v", owner);
                            table.AddFieldValue("ownerid__v", owner);
                            table.AddFieldValue("account__v", accountId);
                            table.AddFieldValue("entity_reference_id__v", accountId);
                            table.AddFieldValue("name__v", VMCallUtils.getNewName());
                            table.AddFieldValue("call2_status__v", "planned__v");
                            table.AddFieldValue("parent_call__v", "");
                            table.AddFieldValue("call_date__v", actOnDate.ToString(LocalizationUtils.DBDATEFORMAT));
                            table.AddFieldValue("territory__v", metadata.EscapeSingleQuotes(Parmprsent));
                            table.AddFieldValue("call_datetime__v", LocalizationUtils.convertDatetimeToDB(actOnDate.ToString(LocalizationUtils.TODBDATETIMEFORMAT, CultureInfo.InvariantCulture)));
                            table.AddFieldValueDatetimeCurrent("mobile_created_datetime__v");
                            table.AddFieldValueDatetimeCurrent("mobile_last_modified_datetime__v");
                            table.AddFieldValue("last_device__v", "winmodern__v");
                            table.AddFieldValue("pre_call_notes__v", metadata.EscapeSingleQuotes(NextCallNotes));
                            table.AddFieldValue("call_type__v", callType);
                            table.AddFieldValue("parent_address__v", addrId == null ? "" : addrId);
                            table.AddFieldValue("parent_address_id__v", addrId == null ? "" : addrId);
                            table.AddFieldValue("mobile_id__v", newId);
                            table.AddFieldValue("attendee_type__v", attendeeType);
                            table.AddFieldValue("object_type__v", callObjectType);
                            table.AddFieldValue("duration__v", "" + callDuration);
                            // UploadTimeStamp is set to one year after the current time.
                            table.AddFieldValue("UploadTimeStamp", LocalizationUtils.convertSourceDatetimeToDBString(DateTime.Now.AddYears(1)));
                            if (AgenticCallStamping.ShouldStampNewPlannedCall(owner)) {
                                table.AddFieldValue("agentic_call_enabled__v", "true");
                            }
                            // suggestion__v is written only when the metadata defines that field
                            // on call2__v.
                            if (!string.IsNullOrEmpty(suggestionID) && metadata.GetFieldDefn("call2__v", "suggestion__v", true) != null) {
                                table.AddFieldValue("suggestion__v", suggestionID);
                            }
                            // A channel override goes only into the channel fields the metadata
                            // marks editable; if neither is editable, the override is dropped.
                            if (callChannelOverride.IsSomething()) {
                                if (metadata.GetFieldDefn("call2__v", "call_channel__v", true)?.Editable == true) {
                                    table.AddFieldValue("call_channel__v", callChannelOverride);
                                }
                                if (metadata.GetFieldDefn("call2__v", "suggested_call_channel__v", true)?.Editable == true) {
                                    table.AddFieldValue("suggested_call_channel__v", callChannelOverride);
                                }
                            }

                            var args = new Dictionary<string, object>();
                            args.Add("account__v", accountId);

                            // A call view model is built with record defaults so its default
                            // custom field values can be read; nothing here saves the view model
                            // itself.
                            var vmCall = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "call2__v", callObjectType, eObjectState.recordDefaults, args) as VMCallReport;

                            vmCall.PostInitInstance();

                            // Custom field defaults are added first, then the picklist defaults
                            // for the record type.
                            PopulateCustomFieldDefaults(vmCall.Call.CustomFields, table, callObjectType);

                            var defaultValues = getDefaultValues(callObjectType);
                            foreach (var defaultValue in defaultValues) {
                                table.AddFieldValue(defaultValue.Key, defaultValue.Value);
                            }

                            // Each direct insert writes an activity log entry that names the
                            // account and the address id.
                            ActivityLog.updateActionLog("Save", "", "My Accounts: Scheduling call with " + metadata.EscapeSingleQuotes(account["a.name__v"]), metadata.EscapeSingleQuotes(account["a.name__v"]), "", metadata.EscapeSingleQuotes(recAddress.id), "", "", ActivityLog.logid.AddCallFromTerritory);

                            SQLite.SQLiteCommand cmd = DbConnectionProvider.SqliteConn.CreateCommand();
                            logInfo = table.GetSqlInsert();
                            cmd.CommandText = logInfo;
                            // If an insert fails, the error is logged and the loop goes on to the
                            // next account, so a run can succeed for only part of its accounts.
                            try {
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception e) {
                                Logger.WriteException("scheduleCalls", e);
                            }
                        }
                    }
                }

                // Auto-send fires once after all inserts. Callers that batch many runs pass false
                // and trigger it themselves.
                if (allowAutoSend)
                    RealTimeSyncUtils.TriggerAutoSend();
            }
            finally {
                CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
            }
            return now;
        }

        /// <summary>
        /// Returns false when the repository finds no record for the id.
        /// </summary>
        private static bool IsAcctPersonAccount(string acctId) {
            var acct = RepoAccounts.GetIsPersonAccount(acctId);
            return acct != null && acct.ispersonaccount__v;
        }

        /// <summary>
        /// Creates the call-location form of a planned call. The view model is built with the
        /// parent as Default_Location_Account and with attendee setup deferred, so its CallLocation
        /// and CallAddress reflect that parent. The account's call is inserted first as the parent,
        /// with IsParentCall 1. A second call for the location account follows only if that insert
        /// returned an id and a location was resolved. It has parent_call__v set to the first
        /// call's id and IsParentCall 0. Both rows share the date, duration, notes, territory,
        /// address and child account.
        /// </summary>
        private static void InsertCallForCallLocation(string acctId, string acctRecordType, string callRecordType, DateTime callDateTime, string nextCallNote, string territory, int callDuration, string parentAccountId, string suggestionID = "", string callChannelOverride = "")
        {
            var args = new Dictionary<string, object>();
            args.Add("account__v", acctId);
            args.Add("Default_Location_Account", parentAccountId);
            args.Add("Defer_Attendee_Init", true);

            var vmCall = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "call2__v", callRecordType, eObjectState.recordDefaults, args) as VMCallReport;
            
            vmCall.PostInitInstance();

            var callAddress = vmCall.CallAddress;

            // With a parent id and a loaded entity, the entity's child account, if any, supplies
            // the display name from parent_child_name__v; otherwise the entity's own display name
            // is used.
            var childAccount = vmCall.Entity != null && !string.IsNullOrEmpty(parentAccountId) ? vmCall.Entity.ChildAccount : null;
            var entityDisplayName = childAccount == null ? vmCall.Entity.DisplayName : childAccount.parent_child_name__v;

            var callId = InsertCall(vmCall.Call.CustomFields, acctId, callRecordType, acctRecordType, callDateTime, nextCallNote, territory, callDuration, string.Empty, entityDisplayName, callAddress, 1, childAccount, suggestionID, callChannelOverride);

            if (vmCall.CallLocation != null && !string.IsNullOrEmpty(callId))
            {
                var acct = vmCall.CallLocation.Entity;

                InsertCall(vmCall.Call.CustomFields, acct.id, callRecordType, acct.object_type__v, callDateTime, nextCallNote, territory, callDuration, callId, vmCall.CallLocation.DisplayName, callAddress, 0, childAccount, suggestionID, callChannelOverride);
            }
        }

        /// <summary>
        /// Returns true when the layout of the given call record type holds a business_account__v
        /// control; that result switches scheduleCalls to the parent/child call path.
        /// </summary>
        private static bool HasCallLocation(string callRecordTypeId)
        {
            return MetadataProvider.IsControlOnLayout("call2__v", callRecordTypeId, "business_account__v");
        }

        /// <summary>
        /// Inserts one planned call row and returns its new mobile id. If the insert throws it
        /// returns an empty string, which InsertCallForCallLocation uses to skip the child call.
        /// The same new id is written to id and mobile_id__v. The attendee type comes from the
        /// PersonType of the account record type, and an unknown type gives group_account__v.
        /// IsParentCall is stored as the text "1" or "0".
        /// </summary>
        private static String InsertCall(IDictionary<string, object> customFields, String AcctId, string callRecordTypeId, string acctRecordTypeId, DateTime callDateTime, String nextCallNote, String territory, int callDuration, String parent_call_vod, string entityDisplayName, MAddress mAddress, int IsParentCall, MChildAccount childAccount, string suggestionID = "", string callChannelOverride = "") {
            var NewId = SObject.GetNewMobileID();

            var metadata = MetadataProvider;
            var owner = metadata.GetUserInfo()?.userId;
            var call_type = MCall.CallType_CallOnly;

            string ptype = metadata.GetObjectTypeById(acctRecordTypeId, "account__v")?.PersonType == true ? "person_account__v" : "group_account__v";

            var table = new SqlTable("call2__v");
            table.AddFieldValueForce("IsNew_vod", "true");
            table.AddFieldValueDatetimeCurrent("modified_date__v");
            table.AddFieldValue("modified_by__v", owner);
            table.AddFieldValueDatetimeCurrent("created_date__v");
            table.AddFieldValue("id", NewId);
            table.AddFieldValue("created_by__v", owner);
            table.AddFieldValue("ownerid__v", owner);
            table.AddFieldValue("name__v", VMCallUtils.getNewName());
            table.AddFieldValue("call2_status__v", "planned__v");
            table.AddFieldValue("call_date__v", callDateTime.ToString(LocalizationUtils.DBDATEFORMAT));
            table.AddFieldValue("territory__v", metadata.EscapeSingleQuotes(territory));
            table.AddFieldValue("call_datetime__v", LocalizationUtils.convertDatetimeToDB(callDateTime.ToString(LocalizationUtils.TODBDATETIMEFORMAT, CultureInfo.InvariantCulture)));
            table.AddFieldValueDatetimeCurrent("mobile_created_datetime__v");
            table.AddFieldValueDatetimeCurrent("mobile_last_modified_datetime__v");
            table.AddFieldValue("last_device__v", "winmodern__v");
            table.AddFieldValue("pre_call_notes__v", metadata.EscapeSingleQuotes(nextCallNote));
            table.AddFieldValue("call_type__v", call_type);
            table.AddFieldValue("mobile_id__v", NewId);
            table.AddFieldValue("object_type__v", callRecordTypeId ?? string.Empty);
            table.AddFieldValue("duration__v", "" + callDuration);
            table.AddFieldValue("attendee_type__v", ptype);
            table.AddFieldValue("account__v", AcctId);
            table.AddFieldValue("entity_reference_id__v", AcctId);
            table.AddFieldValue("entity_display_name__v", metadata.EscapeSingleQuotes(entityDisplayName));
            table.AddFieldValue("parent_call__v", parent_call_vod ?? string.Empty);
            table.AddFieldValue("is_parent_call__v", "" + IsParentCall);
            table.AddFieldValue("UploadTimeStamp", LocalizationUtils.convertSourceDatetimeToDBString(DateTime.Now.AddYears(1)));
            if (AgenticCallStamping.ShouldStampNewPlannedCall(owner)) {
                table.AddFieldValue("agentic_call_enabled__v", "true");
            }
            // Address columns are written only for an address that has an id; otherwise the call
            // carries no address.
            if (mAddress != null && !string.IsNullOrEmpty(mAddress.id)) {
                table.AddFieldValue("parent_address__v", mAddress.id);
                table.AddFieldValue("parent_address_id__v", mAddress.id);
                table.AddFieldValue("address__v", MetadataProvider.EscapeSingleQuotes(mAddress.ToString()));
                table.AddFieldValue("address_line_1__v", metadata.EscapeSingleQuotes(mAddress.name__v));
                table.AddFieldValue("address_line_2__v", metadata.EscapeSingleQuotes(mAddress.street_address_2_cda__v));
                table.AddFieldValue("city__v", metadata.EscapeSingleQuotes(mAddress.city_cda__v));
                table.AddFieldValue("state_province__v", metadata.EscapeSingleQuotes(mAddress.state_province__v));
                table.AddFieldValue("zip__v", metadata.EscapeSingleQuotes(mAddress.postal_code_cda__v));
                table.AddFieldValue("zip_4__v", metadata.EscapeSingleQuotes(mAddress.zip_4__v));
            }
            if (!string.IsNullOrEmpty(suggestionID) && metadata.GetObjectField("suggestion__v", "call2__v", true) != null) {
                table.AddFieldValue("suggestion__v", suggestionID);
            }
            if (callChannelOverride.IsSomething()) {
                if (metadata.GetFieldDefn("call2__v", "call_channel__v", true)?.Editable == true) {
                    table.AddFieldValue("call_channel__v", callChannelOverride);
                }
                if (metadata.GetFieldDefn("call2__v", "suggested_call_channel__v", true)?.Editable == true) {
                    table.AddFieldValue("suggested_call_channel__v", callChannelOverride);
                }
            }

            PopulateCustomFieldDefaults(customFields, table, callRecordTypeId);

            var defaultValues = getDefaultValues(callRecordTypeId);
            foreach (var defaultValue in defaultValues) {
                table.AddFieldValue(defaultValue.Key, defaultValue.Value);
            }

            // With child accounts enabled, account__v is added again with the child record's
            // child_account__v, and the parent account fills the location fields. child_account__v
            // and child_account_id__v get the child record's own id.
            if (childAccount != null && TortenexSettings.EnableChildAccount) {
                table.AddFieldValue("account__v", childAccount.child_account__v);
                table.AddFieldValue("location_name__v", childAccount.parent_account__v);
                table.AddFieldValue("location_id__v", childAccount.parent_account__v);
                table.AddFieldValue("location_text__v", childAccount.parent_name__v);
                table.AddFieldValue("child_account__v", childAccount.id);
                table.AddFieldValue("child_account_id__v", childAccount.id);
            }

            SQLite.SQLiteCommand cmd = DbConnectionProvider.SqliteConn.CreateCommand();
            cmd.CommandText = table.GetSqlInsert();
            try {
                cmd.ExecuteNonQuery();
                return NewId;
            }
            catch (Exception e) {
                Logger.WriteException("scheduleCalls", e);
                return String.Empty;
            }
        }

        /// <summary>
        /// Copies values from a newly built call's custom fields into the insert. Only fields that
        /// are defined on call2__v, are editable or creatable, and have a default-value formula for
        /// the record type are copied. Null values and values that format to an empty string are
        /// skipped. Formatting uses the invariant culture, so the stored text does not depend on
        /// the user's locale.
        /// </summary>
        private static void PopulateCustomFieldDefaults(IDictionary<string, object> customFields, SqlTable table, string objectTypeId)
        {
            foreach (var customField in customFields)
            {
                var value = customField.Value;

                if (value == null)
                {
                    continue;
                }

                var fieldInfo = MetadataProvider.GetFieldDefn("call2__v", customField.Key, true);

                if (fieldInfo != null)
                {
                    if (fieldInfo.Editable || fieldInfo.Creatable)
                    {
                        var formula = MetadataProvider.GetDefaultValueFormula("call2__v", fieldInfo.Name, objectTypeId);

                        if (!string.IsNullOrEmpty(formula))
                        {
                            var stringValue = ValueFormatterAPI.ValueToString(value, fieldInfo, CultureInfo.InvariantCulture, true);

                            if (!string.IsNullOrEmpty(stringValue))
                            {
                                table.AddFieldValue(customField.Key, stringValue);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the calls of a call cycle onto a target week or day by scheduling each cycle item
        /// separately through scheduleCalls. The CallCycle caller type makes every call keep the
        /// exact date and time computed here. Do-not-call accounts are skipped, and items with
        /// neither a matching child account nor a loaded account are ignored. Auto-send is off in
        /// each inner call and is triggered once at the end.
        /// </summary>
        public static void scheduleCallsFromCycle(CycleData cycleData, DateTime targetDate) {
            targetDate = targetDate.Date;
            var accountIdDictionary = new Dictionary<String, String>();
            var childAccountIds = new List<string>();

            // The first pass gathers distinct account ids and child account ids, so each record is
            // loaded only once.
            foreach (var weekRow in cycleData.Data) {
                foreach (VMCalendarItem calItem in weekRow.DayData) {
                    if (calItem.CallCycleData.child_account__v != null && !childAccountIds.Contains(calItem.CallCycleData.child_account__v)) {
                        childAccountIds.Add(calItem.CallCycleData.child_account__v);
                    }

                    if (!string.IsNullOrEmpty(calItem.CallCycleData.account__v) && !accountIdDictionary.ContainsKey(calItem.CallCycleData.account__v)) {
                        accountIdDictionary.Add(calItem.CallCycleData.account__v, calItem.CallCycleData.account__v);
                    }
                }
            }

            var accounts = returnAccountForId(new List<string>(accountIdDictionary.Keys));
            var childAccounts = new List<MChildAccount>();

            // Child accounts are loaded only when the feature is enabled. Otherwise the list stays
            // empty, and child-account items find no match and are skipped.
            if (TortenexSettings.EnableChildAccount && childAccountIds.Count > 0) {
                childAccounts = returnChildAccounts(childAccountIds);
            }

            var accountIdAccountMap = new Dictionary<String, Dictionary<String, String>>();

            // Using a dictionary lowers the amount of time needed to retrieve accounts
            foreach (var account in accounts) {
                var accountId = account["a.id"];
                if (!accountIdAccountMap.ContainsKey(accountId)) {
                    accountIdAccountMap.Add(accountId, account);
                }
            }

            // Week mode: each item moves by the whole-day distance between the displayed week's
            // first day and the target week's first day, keeping its weekday and time. Example: if
            // the target week starts 14 days after the displayed week, an item on the displayed
            // Wednesday at 10:00 is planned for the Wednesday two weeks later at 10:00.
            if (cycleData.IsWeekData) {
                DateTime firstDayOfTargetWeek = LocalizationUtils.LocaleGetFirstDayOfWeekDate(targetDate).Date;
                DateTime firstDayOfDisplayWeek = LocalizationUtils.LocaleGetFirstDayOfWeekDate(cycleData.Data[0].Date).Date;
                int addDays = (int)(firstDayOfTargetWeek.Subtract(firstDayOfDisplayWeek).TotalDays);

                foreach (var weekRow in cycleData.Data) {
                    foreach (VMCalendarItem item in weekRow.DayData) {
                        if (DoNotCall(accounts, item)) continue;
                        
                        var callDate = item.CurrentDate.AddDays(addDays);

                        int duration = item.CallCycleData.duration__v.HasValue ? (int)item.CallCycleData.duration__v : 30;

                        if (item.IsChildAccountCall && item.CallCycleData.child_account__v != null) {
                            var childAccount = childAccounts.FirstOrDefault(x => x.id == item.CallCycleData.child_account__v);
                            if (childAccount != null) {
                                // Each item is scheduled with callsPerDay 8 and auto-send off. The
                                // CallCycle type replaces any picked slot time with callDate.
                                scheduleCalls(childAccount.child_account__v, callDate, 8, CallScheduleCallerType.CallCycle, duration, childAccount.parent_account__v, false, false);
                            }
                        }
                        else if (!string.IsNullOrEmpty(item.CallCycleData.account__v)) {
                            Dictionary<String, String> account = null;
                            if (accountIdAccountMap.TryGetValue(item.CallCycleData.account__v, out account)) {
                                scheduleCalls(account["a.id"], callDate, 8, CallScheduleCallerType.CallCycle, duration, "", false, false);
                            }
                        }
                    }
                }
            }
            else {
                // Day mode: each item keeps its hour and minute but is placed on targetDate with
                // zero seconds. Example: an item at 14:30 lands on targetDate at 14:30:00.
                foreach (var weekRow in cycleData.Data) {
                    foreach (VMCalendarItem item in weekRow.DayData) {
                        if (DoNotCall(accounts, item)) continue;

                        DateTime cItemDate = item.CurrentDate;
                        DateTime planDate = new DateTime(targetDate.Year, targetDate.Month, targetDate.Day, cItemDate.Hour, cItemDate.Minute, 0);

                        int duration = item.CallCycleData.duration__v.HasValue ? (int)item.CallCycleData.duration__v : 30;

                        if (item.IsChildAccountCall && item.CallCycleData.child_account__v != null) {
                            var childAccount = childAccounts.FirstOrDefault(x => x.id == item.CallCycleData.child_account__v);
                            if (childAccount != null) {
                                scheduleCalls(childAccount.child_account__v, planDate, 8, CallScheduleCallerType.CallCycle, duration, childAccount.parent_account__v, false, false);
                            }
                        }
                        else if (!string.IsNullOrEmpty(item.CallCycleData.account__v)) {
                            Dictionary<String, String> account = null;
                            if (accountIdAccountMap.TryGetValue(item.CallCycleData.account__v, out account)) {
                                scheduleCalls(account["a.id"], planDate, 8, CallScheduleCallerType.CallCycle, duration, "", false, false);
                            }
                        }
                    }
                }
            }

            RealTimeSyncUtils.TriggerAutoSend();
        }

        /// <summary>
        /// Returns true only when the item's account is among the loaded rows and its DoNotCall
        /// value is exactly "yes__v"; an item whose account was not loaded is not blocked. The
        /// check uses the item's account__v even for child-account items.
        /// </summary>
        private static bool DoNotCall(List<Dictionary<String, String>> array, VMCalendarItem item) {
            var doNotCallKeys = array.FirstOrDefault(x => x["a.id"] == item.CallCycleData.account__v);

            if (doNotCallKeys != null && doNotCallKeys["a.DoNotCall"] == "yes__v") {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Loads id, child_account__v and parent_account__v for the given child account records.
        /// When mobile_id__v exists, the ids are matched against that field too.
        /// </summary>
        private static List<MChildAccount> returnChildAccounts(List<string> childAccountIds) {
            var data = DataServiceFactory.GetInstance();

            data.ObjectName = "child_account__v";
            data.SelectFields = new HashSet<string>() {
                "id",
                "child_account__v",
                "parent_account__v" };

            string childAcctIds = childAccountIds.ToCommaSeperated();
            if (MetadataProvider.DoesFieldExist("child_account__v", "mobile_id__v")) {
                data.WhereClause = "id in "+ childAcctIds + " or mobile_id__v in "+ childAcctIds;
            } else {
                data.WhereClause = "id in " + childAccountIds.ToCommaSeperated();
            }
            data.Execute();

            return data.GetSObjects().Cast<MChildAccount>().ToList();
        }

        /// <summary>
        /// Picks the TSF record that decides the account's address. For an account of the active
        /// business professional record type, it takes the first TSF, after sorting by last
        /// modified date, whose preferred_account__v equals the account's primary_parent__v. For
        /// other accounts it takes the first TSF after sorting. Returns null when none matches or
        /// there are no TSFs.
        /// </summary>
        private static MTSF GetPreferredTSF(MAccount recAcct, string activeBussinessProfessionalRecTypeId)
        {
            var tsfs = recAcct.GetChild("tsf__vr");
            tsfs.Sort(SObject.CompareByLastModifiedDate);

            MTSF rtsf = null;

            if (recAcct.object_type__v == activeBussinessProfessionalRecTypeId)
            {
                var rtsfObj = tsfs
                    .FirstOrDefault(x => (x as MTSF).preferred_account__v == recAcct.primary_parent__v);

                if (rtsfObj != null)
                {
                    rtsf = rtsfObj as MTSF;
                }
            }
            else if (tsfs.Count > 0)
            {
                rtsf = tsfs[0] as MTSF;
            }

            return rtsf;
        }

        /// <summary>
        /// Returns the first territory name the user has for the account, or an empty string for an
        /// empty id or when there are no territories. Whether territory__v is on the call's edit
        /// layout is passed to the repository and can change which territories come back.
        /// </summary>
        private static String GetTerritoryInfo(string acctId, string callRecordTypeId) {
            if (string.IsNullOrEmpty(acctId))
                return string.Empty;

            var territoryFieldIsOnLayout = MetadataProvider.IsFieldOnEditLayout("call2__v", callRecordTypeId, "territory__v");
            List<ITerritoryObject> territories = RepoTerritory.GetAccountTerritoriesForUser(acctId, territoryFieldIsOnLayout);

            if (territories.Count <= 0)
                return string.Empty;

            return territories[0].Name;
        }

        /// <summary>
        /// Reduces the account's address children to the one address a call should use. Preference
        /// goes to the address named on the preferred TSF, then the primary address, then the first
        /// address after sorting by id descending. The list is cleared and refilled in place, so
        /// later readers of address__vr see at most one entry; an account with no addresses keeps
        /// an empty list.
        /// </summary>
        private static void SetProperAddress(MAccount recAcct, string activeBussinessProfessionalRecTypeId) {
            MTSF tsf = GetPreferredTSF(recAcct, activeBussinessProfessionalRecTypeId);
            var addresses = recAcct.GetChild("address__vr");
            addresses.Sort(SObject.CompareByIdDesc);

            SObject recAddress = null;


            if (tsf != null && !string.IsNullOrEmpty(tsf.address__v)) {
                recAddress = addresses.FirstOrDefault(x => x.id == tsf.address__v);
            }

            if (recAddress == null) {
                recAddress = addresses.FirstOrDefault(x => (x as MAddress).primary_cda__v);

                if (recAddress == null) {
                    if (addresses.Count > 0)
                        recAddress = addresses[0];
                }
            }

            if (recAddress != null) {
                addresses.Clear();
                addresses.Add(recAddress);
            }
        }

        /// <summary>
        /// Loads accounts with their addresses and TSF records in one data-service query. Each
        /// account's address list is trimmed by SetProperAddress, and the accounts are returned
        /// keyed by server id. Only the first record for each id is kept.
        /// </summary>
        public static Dictionary<String, MAccount> returnAccountAddresses(List<string> accIds) {
            var activeBussinessProfessionalRecTypeId = MetadataProvider.GetActiveBusinessProfessionalObjectTypeId();

            var accts = DataServiceFactory.GetInstance();
            accts = DataServiceFactory.GetInstance();
            accts.ObjectName = "account__v";
            accts.SelectFields = new HashSet<string>() {
                "id",
                "object_type__v",
                "primary_parent__v" };

            // When account__v has mobile_id__v, every id is matched against id, and ids longer
            // than 20 characters are also matched against mobile_id__v. Example: for one
            // 25-character id and one 18-character id, both are tried as id and only the
            // 25-character one as mobile_id__v.
            if (MetadataProvider.GetFieldDefn("account__v", "mobile_id__v", true) != null) {
                if (accIds.Any(x => x != null && x.Length > 20)) {
                    string accIdString = accIds.ToCommaSeperated();
                    string accIdackendIdString = accIds.Where(x => x != null && x.Length > 20).ToCommaSeperated();
                    accts.WhereClause = $"(id in {accIdString} OR {"mobile_id__v"} in {accIdackendIdString})";
                } else {
                    accts.WhereClause = "id in " + accIds.ToCommaSeperated();
                }
            } else {
                accts.WhereClause = "id in " + accIds.ToCommaSeperated();
            }

            var addrs = DataServiceFactory.GetInstance();
            addrs.ObjectName = "address__v";
            addrs.SelectFields = new HashSet<string>() {
                "id",
                "name__v",
                "street_address_2_cda__v",
                "city_cda__v",
                "state_province__v",
                "postal_code_cda__v",
                "best_times__v",
                "license__v",
                "sample_status__v",
                "license_expiration_date__v",
                "primary_cda__v" };

            accts.AddChild("address__vr", addrs);


            // addrs is reused for the TSF child query, so the territory filter set below applies
            // to TSFs, not to addresses.
            addrs = DataServiceFactory.GetInstance();

            addrs.ObjectName = "tsf__v";

            addrs.SelectFields = new HashSet<string>() {
                "address__v",
                "preferred_account__v",
                "modified_date__v"};

            accts.AddChild("tsf__vr", addrs);

            var territory = new HashSet<string>();

            var listTerritoryObjects = RepoTerritory.GetUserTerritories(false);

            foreach (var ter in listTerritoryObjects) {
                territory.Add(ter.Name);
            }

            // TSFs are limited to the user's territory names: one name uses equality, several use
            // an IN list, and no territories leave the TSFs unfiltered.
            if (territory.Count == 1) {
                addrs.WhereClause = "territory_name__v = '" + territory.ElementAt(0) + "'";
            }
            else if (territory.Count > 1) {
                addrs.WhereClause = "territory_name__v in " +
                                          territory.ToCommaSeperated();
            }            

            accts.Execute();

            var tsAccountAddress = new Dictionary<String, MAccount>();

            foreach (MAccount recAcct in accts.GetSObjects()) {
                if (!tsAccountAddress.ContainsKey((recAcct).id)) {
                    SetProperAddress(recAcct, activeBussinessProfessionalRecTypeId);
                    tsAccountAddress.Add((recAcct).id, recAcct);
                }
            }

            return tsAccountAddress;
        }

        /// <summary>
        /// Reads one row per account for scheduling: id, do-not-call flag, notes, name, primary
        /// address columns, best times, person type and record type. Each row becomes a dictionary
        /// keyed by the prefixed names callers use, such as "a.id" and "c.city__v". Columns missing
        /// from the schema are selected as '' under the same alias, so the ordinal lookups below
        /// always resolve. A query error is logged and the rows read so far are returned.
        /// </summary>
        public static List<Dictionary<String, String>> returnAccountForId(List<string> accIds) {
            var ret = new List<Dictionary<string, string>>();

            var metadata = MetadataProvider;
            var sql = new StringBuilder();

            var isBestTimesExists = metadata.DoesFieldExist("address__v", "best_times__v");
            var userinfo = MetadataProvider.GetUserInfo()?.userId;

            //Build SQL statement
            sql.Append("Select a.id AS Acct_Id,");
            if (metadata.DoesFieldExist("account__v", "do_not_call__v"))
                sql.Append("a.do_not_call__v as DoNotCall,");
            else
                sql.Append("'' AS DoNotCall,");
            
            // The notes come from this user's most recent non-planned call for the account. {0} is
            // filled below with call_datetime__v when that field is defined, else call_date__v,
            // through string.Format on the whole statement.
            if (metadata.DoesFieldExist("call2__v", "next_call_notes__v"))
                sql.Append("(Select b.next_call_notes__v from call2__v b where b.call2_status__v != 'planned__v' and b.account__v=a.id and b.ownerid__v = '").Append(userinfo).Append("' ORDER BY {0} desc Limit 1) AS Call_Notes,");
            else
                sql.Append("'' AS Call_Notes,");

            sql.Append("a.name__v AS Acct_Name, c.id AS Addr_Id, c.name__v AS Addr_Name,");

            if (metadata.DoesFieldExist("address__v", "address_line_2__v"))
                sql.Append("c.address_line_2__v,");
            else
                sql.Append("'' AS address_line_2__v,");

            if (metadata.DoesFieldExist("address__v", "city__v"))
                sql.Append("c.city__v,");
            else
                sql.Append("'' AS city__v,");

            if (metadata.DoesFieldExist("address__v", "state_province__v"))
                sql.Append("c.state_province__v,");
            else
                sql.Append("'' AS state_province__v,");

            if (metadata.DoesFieldExist("address__v", "zip__v"))
                sql.Append("c.zip__v,");
            else
                sql.Append("'' AS zip__v,");

            if (metadata.DoesFieldExist("address__v", "license__v"))
                sql.Append("c.license__v,");
            else
                sql.Append("'' AS license__v,");

            sql.Append("d.person_type__v,a.object_type__v ");

            if (isBestTimesExists) {
                sql.Append(",c.best_times__v ");
            }

            var idClause = accIds.ToCommaSeperated();
            //Build SQL FROM and WHERE clauses
            if (metadata.DoesFieldExist("account__v", "mobile_id__v")) {
                // Only the primary address is joined, so an account without one still returns a
                // row with empty address columns. With mobile ids, accounts and addresses are
                // matched through either id.
                sql.Append("from account__v a LEFT OUTER JOIN address__v c on (c.account__v=a.id OR c.account__v=a.mobile_id__v) and c.primary_cda__v='true' ");
                sql.Append($"LEFT OUTER JOIN {"object_type__v"} d on d.id = a.object_type__v where (a.id in {idClause} OR a.mobile_id__v in {idClause})");
            } else {
                sql.Append("from account__v a LEFT OUTER JOIN address__v c on c.account__v=a.id and c.primary_cda__v='true' ");
                sql.Append($"LEFT OUTER JOIN {"object_type__v"} d on d.id = a.object_type__v where a.id in {idClause}");
            }
            // The date field is chosen after the statement is built because it is applied only at
            // the string.Format step.
            var dateField = "call_date__v";

            if (metadata.GetFieldDefn("call2__v", "call_datetime__v", true) != null)
                dateField = "call_datetime__v";

            SQLite.SQLiteCommand cmd = DbConnectionProvider.SqliteConn.CreateCommand();
            cmd.CommandText = string.Format(sql.ToString(), dateField);
            Logger.Debug("SQL", cmd.CommandText);
            SQLite.SQLiteDataReader reader = null;

            try {
                var uniqueAccountId = new List<string>();

                reader = cmd.ExecuteReader();

                //use ordinals so we don't hardcode index
                int ordAcctId = reader.GetOrdinal("Acct_Id");
                int ordDoNotCall = reader.GetOrdinal("DoNotCall");
                int ordCallNotes = reader.GetOrdinal("Call_Notes");
                int ordAcctName = reader.GetOrdinal("Acct_Name");
                int ordAddrId = reader.GetOrdinal("Addr_Id");
                int ordAddrName = reader.GetOrdinal("Addr_Name");
                int ordAddrAddrLine2 = reader.GetOrdinal("address_line_2__v");
                int ordAddrCity = reader.GetOrdinal("city__v");
                int ordAddrState = reader.GetOrdinal("state_province__v");
                int ordAddrZip = reader.GetOrdinal("zip__v");
                // best_times__v is selected only when the field exists; otherwise its ordinal is
                // -1 and is never read.
                int ordBestTimes = isBestTimesExists ? reader.GetOrdinal("best_times__v") : -1;
                int prdLicense = reader.GetOrdinal("license__v");
                int personType = reader.GetOrdinal("person_type__v");
                int objType = reader.GetOrdinal("object_type__v");

                while (reader.Read()) {
                    Dictionary<string, string> dict = new Dictionary<string, string>();

                    //use ordinals so we don't hardcode index
                    string AcctId = reader.VGetString(ordAcctId);
                    dict.Add("a.id", AcctId);
                    dict.Add("a.DoNotCall", reader.VGetString(ordDoNotCall));
                    dict.Add("NextCallNotes", reader.VGetString(ordCallNotes));
                    dict.Add("a.name__v", reader.VGetString(ordAcctName));
                    dict.Add("c.id", reader.VGetString(ordAddrId));
                    dict.Add("c.name__v", reader.VGetString(ordAddrName));
                    dict.Add("c.address_line_2__v", reader.VGetString(ordAddrAddrLine2));
                    dict.Add("c.city__v", reader.VGetString(ordAddrCity));
                    dict.Add("c.state_province__v", reader.VGetString(ordAddrState));
                    dict.Add("c.zip__v", reader.VGetString(ordAddrZip));

                    if (isBestTimesExists) {
                        dict.Add("c.best_times__v", reader.VGetString(ordBestTimes));
                    }

                    dict.Add("c.license__v", reader.VGetString(prdLicense));
                    dict.Add("d.person_type__v", reader.VGetString(personType));
                    dict.Add("a.object_type__v", reader.VGetString(objType));

                    // An account with several primary addresses yields several rows; only the
                    // first row for each Acct_Id is kept.
                    if (!uniqueAccountId.Contains(AcctId)) {
                        uniqueAccountId.Add(AcctId);
                        ret.Add(dict);
                    }
                }
            }
            catch (Exception e) {
                Logger.WriteException("returnAccountForId", e);
            }
            finally {
                cmd.VDispose(reader);
            }

            return ret;
        }

        /// <summary>
        /// Collects the default picklist value of every call2__v picklist field for the given
        /// record type, as field name to value. When a field has more than one default entry an
        /// error is logged and the last one wins.
        /// </summary>
        static Dictionary<String, String> getDefaultValues(String objectTypeId) {
            string objName = "call2__v";
            Dictionary<String, String> retVal = new Dictionary<string, string>();

            var callFields = MetadataProvider.GetObjectFields(objName);

            foreach (var field in callFields) {
                if (field.ActivePicklistValues != null) {
                    var picklistEntries = MetadataProvider.GetTortenexPicklistEntries(field, objName, objectTypeId, string.Empty, ignoreControllingField: false);
                    foreach (var option in picklistEntries) {
                        if (option.DefaultValue) {
                            if (retVal.ContainsKey((field.Name)))
                                Logger.Error("getDefaultValues", "Duplicate default picklist entries found for " + objName + "." + field.Name);

                            retVal[field.Name] = option.Value;
                        }
                    }
                }
            }

            return retVal;
        }
    }
}
