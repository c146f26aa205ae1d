/*
 * Builds scheduler calendar items from call records, either for one user's schedule or for one
 * account's multi-channel view. Both public entry points return quietly on an empty id or null
 * list, then pass the repository's call list to AddCallItems. AddCallItems converts top-level
 * calls into items and afterwards folds child calls into their parent item as a location or as
 * person attendees, finding parents by id or mobile id. The user path also loads user-attendee
 * child calls for the same dates and attaches the user names. BuildAttendeeCallDateUpdates moves
 * an item's attendee calls to a new date and marks them changed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using SQLite;
using SeltaVo.CommonImp;
using SeltaVo.Foundation;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.View.Utility;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;

namespace SeltaVo.ViewModel.MySchedule
{
  class MyScheduleCallFunc
  {
    /// <summary>
    /// Expression-bodied, so the service is resolved from the locator again on every access.
    /// </summary>
    private static Service.IMetadataDbService MetadataDbService =>
       CommonServiceLocator.ServiceLocator.Current.GetInstance<Service.IMetadataDbService>();

    private static IMetadataProvider MetadataProvider =>
      CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

    /// <summary>
    /// Get Call2 and transfer it to VMCalendarItem for scheduler
    /// </summary>
    /// <param name="startDate">The start date</param>
    /// <param name="endDate">The end date for schedule</param>
    /// <param name="viewerId">The user id</param>
    /// <param name="listData">The entity data list of scheduler</param>
    public static void AddScheduleItemsToList(DateTime startDate, DateTime endDate, string viewerId, List<VMCalendarItem> listData)
    {
      if (string.IsNullOrEmpty(viewerId) || listData == null)
      {
        return;
      }

      // The user path is the only one that also attaches user attendee names.
      AddCallItemsForUser(startDate, endDate, viewerId, listData, true);
    }

    /// <summary>
    /// View channel call. To show multi-channel call in calendar
    /// </summary>
    /// <param name="startDate">The start date</param>
    /// <param name="endDate">The end date for schedule</param>
    /// <param name="acctId">The account id</param>
    /// <param name="listData">The entity data list of scheduler</param>
    public static void AddMultiChannelItemsToList(DateTime startDate, DateTime endDate,
                                                 string acctId, List<VMCalendarItem> listData)
    {
      if (string.IsNullOrEmpty(acctId) || listData == null)
      {
        return;
      }

      // The account path builds items the same way but does not load user attendees.
      AddCallItemsForAccount(startDate, endDate, acctId, listData, false);
    }

    /// <summary>
    /// Title order is: child account when enabled, else the parent call's display name, its account
    /// or its medical event, else the call's own display name, account or medical event.
    /// </summary>
    private static VMCalendarItem ToVMCalendarItem(Model.MCall data,
                                                   AccountPreferredOrPrimary cacheAcctPrefPrimaryData,
                                                   bool isEnableAccountParent,
                                                   bool isScheduleMode)
    {
      VMCalendarItem item = new();

      item.Id = data.id;

      Model.MCall parentCall = data.GetParent("parent_call__vr") as Model.MCall;
      Model.MChildAccount parentChildAccount = data.GetParent("child_account__vr") as Model.MChildAccount;

      if (Settings.TortenexSettings.EnableChildAccount && parentChildAccount != null)
      {
        item.IsChildAccountCall = true;
        item.Title = parentChildAccount.parent_child_name__v;
      }
      else if (parentCall != null)
      {
        // When a parent call is joined, the title comes from that parent rather than from this
        // call.
        item.Title = parentCall.entity_display_name__v;

        if (string.IsNullOrEmpty(item.Title))
        {
          Model.MAccount parentAccount = parentCall.GetParent("account__vr") as Model.MAccount;
          if (parentAccount != null)
          {
            if (isEnableAccountParent)
            {
              item.PreferredOrPrimaryParentAccount = cacheAcctPrefPrimaryData.GetNameAccountPreferredOrPrimary(parentAccount.id);
            }

            if (!string.IsNullOrEmpty(parentAccount.formatted_name__v))
            {
              item.Title = parentAccount.formatted_name__v;
            }
            else
            {
              item.Title = parentAccount.name__v;
            }
          }
          else
          {
            item.Title = GetTitleFromMedicalEvent(data);
          }
        }

        // Runs when the account branch did not fill it, e.g. when the title came straight from
        // entity_display_name__v, so the lookup falls back to the parent call's account__v.
        if (isEnableAccountParent &&
            string.IsNullOrEmpty(item.PreferredOrPrimaryParentAccount))
        {
          item.PreferredOrPrimaryParentAccount = cacheAcctPrefPrimaryData.GetNameAccountPreferredOrPrimary(parentCall.account__v);
        }
      }
      else
      {
        item.Title = data.entity_display_name__v;

        if (string.IsNullOrEmpty(item.Title))
        {
          Model.MAccount parentAccount = data.GetParent("account__vr") as Model.MAccount;
          if (parentAccount != null)
          {
            if (isEnableAccountParent)
            {
              item.PreferredOrPrimaryParentAccount = cacheAcctPrefPrimaryData.GetNameAccountPreferredOrPrimary(parentAccount.id);
            }

            if (!string.IsNullOrEmpty(parentAccount.formatted_name__v))
            {
              item.Title = parentAccount.formatted_name__v;
            }
            else
            {
              item.Title = parentAccount.name__v;
            }
          }
          else
          {
            item.Title = GetTitleFromMedicalEvent(data);
          }
        }

        // Same fallback for a top-level call, using this call's own account__v.
        if (isEnableAccountParent &&
            string.IsNullOrEmpty(item.PreferredOrPrimaryParentAccount))
        {
          item.PreferredOrPrimaryParentAccount = cacheAcctPrefPrimaryData.GetNameAccountPreferredOrPrimary(data.account__v);
        }
      }

      // Try to get the datetime value from Call_Datetime__v in case the field is on the user's layout
      if (MetadataProvider.IsFieldOnEditLayout(
        "call2__v",
        data.object_type__v,
        "call_datetime__v"))
      {
        // call_datetime__v is preferred; if both it and call_date__v are null, .Value throws.
        item.StartTime = data.call_datetime__v ?? data.call_date__v.Value;
        if (data.duration__v != null)
        {
          item.Duration = (int)(data.duration__v);
        }
        // CurrentDate is the midnight of the start, used to place the item on a day.
        item.CurrentDate = item.StartTime.Date;
        // Example: start 23:00 with CallAddDuration 120 ends at 01:00 the next day, the dates
        // differ, so the item is all-day; a duration of 1440 minutes or more is always all-day.
        if (item.CurrentDate != item.StartTime.AddMinutes(item.CallAddDuration).Date
            || item.Duration >= 1440)
        {
          item.AllDay = true;
        }
      }
      else
      {
        // Without call_datetime__v on the layout only the date is used and the item always shows
        // as all-day.
        item.AllDay = true;
        item.CurrentDate = item.StartTime = data.call_date__v.Value;
      }

      // The conflict key is the account, the day as yyyy-MM-dd, and the call id, taken from the
      // datetime when present and otherwise from the date.
      if (data.call_datetime__v != null)
      {
        item.SetTimeConflictParameters(data.account__v, data.call_datetime__v.Value.ToString("yyyy-MM-dd"), data.id);
      }
      else if (data.call_date__v != null)
      {
        item.SetTimeConflictParameters(data.account__v, data.call_date__v.Value.ToString("yyyy-MM-dd"), data.id);
      }

      item.ItemData = data;
      item.ItemType = EnumCalendarDataType.call2__v;

      // Counts as event-based only when there is no account, a medical event id is set and that
      // event record can be loaded.
      if (string.IsNullOrEmpty(data.account__v) && !string.IsNullOrEmpty(data.medical_event__v)
          && DataServiceUtils.GetObjectFromId("medical_event__v", data.medical_event__v,
                                              new List<string>(new[] { "id" })) != null)
      {
        item.IsEventBasedCall = true;
      }
      else
      {
        item.IsEventBasedCall = false;
      }

      return item;
    }

    private static void AddCallItemsForUser(DateTime startDate, DateTime endDate, string userId,
                                            List<VMCalendarItem> listData, bool isScheduleMode)
    {
      var listCalls = RepoCallReports.GetCallsByUser(startDate, endDate, userId);
      AddCallItems(startDate, endDate, listData, listCalls, isScheduleMode);

      AddUserAttendeeNames(listData, startDate, endDate);
    }

    private static void AddCallItemsForAccount(DateTime startDate, DateTime endDate, string acctId,
                                            List<VMCalendarItem> listData, bool isScheduleMode)
    {
      var listCalls = RepoCallReports.GetCallsByAccount(startDate, endDate, acctId);
      AddCallItems(startDate, endDate, listData, listCalls, isScheduleMode);
    }

    private static void AddCallItems(DateTime startDate, DateTime endDate, List<VMCalendarItem> listData,
                                            List<MCall> listCalls, bool isScheduleMode)
    {
      // Child calls are held back until every top-level call has an item, because a child may come
      // before its parent in the list.
      List<MCall> listChild = new List<MCall>();

      var enableAcctParentDisplay = Settings.TortenexSettings.GetBooleanWithDefault("enable_account_parent_display__v", false);
      Dictionary<string, VMCalendarItem> cacheListParent = new();
      AccountPreferredOrPrimary cacheAcctPrefPrimaryData = null;

      if (enableAcctParentDisplay)
      {
        cacheAcctPrefPrimaryData = new AccountPreferredOrPrimary();
      }

      foreach (var call in listCalls)
      {
        if (string.IsNullOrEmpty(call.parent_call__v))
        {
          var item = ToVMCalendarItem(call, cacheAcctPrefPrimaryData, enableAcctParentDisplay, isScheduleMode);
          if (item != null)
          {
            // The first item stored under an id is kept; later duplicates are still added to
            // listData but children attach to the first one.
            if (!cacheListParent.ContainsKey(call.id))
              cacheListParent.Add(item.Id, item);
            // Also keyed by mobile id, so children whose parent_call__v holds the parent's mobile
            // id still find it.
            if (!string.IsNullOrEmpty(call.mobile_id__v) && !cacheListParent.ContainsKey(call.mobile_id__v))
              cacheListParent.Add(call.mobile_id__v, item);
            listData.Add(item);
          }
        }
        else
        {
          listChild.Add(call);
        }
      }
      VMCalendarItem parentItem = null;
      foreach (var childcall in listChild)
      {
        // Children whose parent is not among this list's top-level calls are dropped.
        if (cacheListParent.TryGetValue(childcall.parent_call__v, out parentItem))
        {
          // A child carrying a child account and a location text only sets the parent's location
          // and is not counted as an attendee; a later such child overwrites an earlier one.
          if (childcall.child_account_id__v.IsSomething() || childcall.child_account__v.IsSomething())
          {
            if (childcall.location_text__v.IsSomething())
            {
              parentItem.CallLocation = childcall.location_text__v;
              continue;
            }
          }

          // Only person account attendees are added; other child calls without a location are
          // ignored.
          if (childcall.attendee_type__v == "person_account__v")
          {
            parentItem.CallAttendees.Add(childcall);
          }
        }
      }
    }

    /// <summary>
    /// Returns the medical event's name from the metadata database, or an empty string when there
    /// is no call or no event id.
    /// </summary>
    private static string GetTitleFromMedicalEvent(Model.MCall mcall)
    {
      if (mcall != null && !string.IsNullOrEmpty(mcall.medical_event__v))
      {
        return MetadataDbService.GetObjectNameFromId(
    "medical_event__v", mcall.medical_event__v);
      }

      return string.Empty;
    }

    private static void AddUserAttendeeNames(List<VMCalendarItem> listData, DateTime startDate, DateTime endDate)
    {
      if (listData == null || listData.Count == 0)
      {
        return;
      }

      // Loads every user with a non-empty id; with none, no names can be matched and the query for
      // attendee calls is skipped.
      var users = DataServiceUtils.GetObjectsByQuery("user__sys", new HashSet<string> { "name__v", "id" }, "id != ''")
                                  .Cast<MUser>()
                                  .ToList();
      if (users.Count == 0)
      {
        return;
      }

      // The dates are written in the call_date__v field's own format with the invariant culture so
      // the query compares them as stored.
      var startDateValue = ValueFormatterAPI.ValueToString(startDate, MetadataProvider.GetObjectField("call_date__v", "call2__v", true), CultureInfo.InvariantCulture, false);
      var endDateValue = ValueFormatterAPI.ValueToString(endDate, MetadataProvider.GetObjectField("call_date__v", "call2__v", true), CultureInfo.InvariantCulture, false);

      var strWhere = new StringBuilder("isDeleted = 'false' and parent_call__v != '' and attendee_type__v='user__v'");
      // Equal dates give an exact match; otherwise both ends of the range are inclusive.
      if (startDate == endDate)
      {
        strWhere.Append(" and call_date__v ='").Append(startDateValue).Append("'");
      }
      else
      {
        strWhere.Append(" and call_date__v >='").Append(startDateValue).Append("'");
        strWhere.Append(" and call_date__v <= '").Append(endDateValue).Append("'");
      }

      // Only parent_call__v and user__v are selected, which is all ApplyUserAttendeeRecords reads
      // from these calls.
      var attendeeCalls = DataServiceUtils.GetObjectsByQuery("call2__v", new HashSet<string> { "parent_call__v", "user__v" }, strWhere.ToString())
                                          .Cast<MCall>()
                                          .ToList();

      ApplyUserAttendeeRecords(listData, attendeeCalls, users);
    }

    /// <summary>
    /// For each attendee call, finds its user and then the first item whose call matches
    /// parent_call__v by id or mobile id, and appends the user's name and the call; calls with no
    /// matching user or item are skipped.
    /// </summary>
    internal static void ApplyUserAttendeeRecords(List<VMCalendarItem> listData, List<MCall> attendeeCalls, List<MUser> users)
    {
      if (listData == null || attendeeCalls == null || attendeeCalls.Count == 0 || users == null)
      {
        return;
      }

      foreach (var attendeeCall in attendeeCalls)
      {
        var user = users.FirstOrDefault(x => x.id == attendeeCall.user__v);
        if (user != null)
        {
          var parentItem = listData.Where(x => x.CallData != null &&
                                               (x.CallData.id == attendeeCall.parent_call__v ||
                                                x.CallData.mobile_id__v == attendeeCall.parent_call__v))
                                   .FirstOrDefault();
          if (parentItem != null)
          {
            parentItem.UserAttendees.Add(user.name__v);
            parentItem.UserAttendeeCalls.Add(attendeeCall);
          }
        }
      }
    }

    /// <summary>
    /// Gathers the item's person attendee calls and user attendee calls, sets each one's datetime
    /// to newDate and date to its day, and flags it changed; a null item gives an empty list.
    /// </summary>
    internal static List<SObject> BuildAttendeeCallDateUpdates(VMCalendarItem item, DateTime newDate)
    {
        List<SObject> attendeeCalls = new();

        if (item == null)
        {
            return attendeeCalls;
        }

        if (item.CallAttendees != null)
        {
            attendeeCalls.AddRange(item.CallAttendees.Cast<SObject>());
        }

        if (item.UserAttendeeCalls != null)
        {
            attendeeCalls.AddRange(item.UserAttendeeCalls.Cast<SObject>());
        }

        // Cast keeps the same references, so the call objects held by the item are changed in
        // place as well as returned.
        foreach (var call in attendeeCalls.Cast<SeltaVo.Model.MCall>())
        {
            call.call_datetime__v = newDate;
            call.call_date__v = newDate.Date;
            call.IsChanged_vod = true;
        }

        return attendeeCalls;
    }
  }
}
