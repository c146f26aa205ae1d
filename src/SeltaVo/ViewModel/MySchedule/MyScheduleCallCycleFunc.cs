/*
 * Loads the call cycle entries owned by a user and turns each into a scheduler calendar item whose
 * start is placed relative to a base cycle date. AddScheduleItemsToList copies
 * SchedulerInfo.BaseCycleDate into a static field before converting, and ToVMCalendarItem reads
 * that field, so conversions depend on that step having run first. GetItems builds one
 * data-service query on call_cycle_entry__v with an account join, plus a child account join when
 * child accounts are enabled, and returns the cast results. Each item's title comes from the child
 * account when that setting is on and one is joined, otherwise from the account's formatted name
 * or plain name.
 */
using System;
using System.Collections.Generic;
using SQLite;
using SeltaVo.Service;

namespace SeltaVo.ViewModel.MySchedule
{
  class MyScheduleCallCycleFunc
  {
    /// <summary>
    /// Shared by every call; it holds whatever base date the most recent AddScheduleItemsToList set
    /// and is read by ToVMCalendarItem to compute start times.
    /// </summary>
    private static DateTime baseCycleDate = DateTime.Today;

    public static void AddScheduleItemsToList(List<VMCalendarItem> listData)
    {
      // Uses the logged-in user as the owner whose entries are loaded.
      AddScheduleItemsToList(listData, Model.MUser.LoginUser);
    }

    /// <summary>
    /// Get Call_Cycle_Entry__v and transfer it to VMCalendarItem for scheduler
    /// </summary>
    /// <param name="listData">The entitity data list of Call_Cycle_Entry__v</param>
    /// <param name="lastEmp">The MUser is to look for the Call_Cycle_Entry__v</param>
    public static void AddScheduleItemsToList(List<VMCalendarItem> listData, Model.MUser lastEmp)
    {
      // Must run before the conversion loop, because ToVMCalendarItem computes StartTime from this
      // static field rather than from a parameter.
      MyScheduleCallCycleFunc.baseCycleDate = SchedulerInfo.BaseCycleDate;

      var enableAcctParentDisplay = Settings.TortenexSettings.GetBooleanWithDefault("enable_account_parent_display__v", false);
      // Keyed by item Id, which is the entry id, so two entries with the same id make Add throw
      // and stop the loop part way through.
      Dictionary<string, VMCalendarItem> listScheduleCycleItem = new();
      // Stays null unless parent display is enabled; ToVMCalendarItem only dereferences it when
      // the same flag is true.
      AccountPreferredOrPrimary cacheAcctPrefPrimaryData = null;

      if (enableAcctParentDisplay)
      {
        cacheAcctPrefPrimaryData = new AccountPreferredOrPrimary();
      }

      foreach (var cycItem in GetItems(lastEmp))
      {
        var scheItem = ToVMCalendarItem(cycItem, cacheAcctPrefPrimaryData, enableAcctParentDisplay);
        if (scheItem != null)
        {
          listScheduleCycleItem.Add(scheItem.Id, scheItem);
          listData.Add(scheItem);
        }
      }
    }

    private static VMCalendarItem ToVMCalendarItem(Model.MCallCycleEntry data,
                                                   AccountPreferredOrPrimary cacheAcctPrefPrimaryData,
                                                   bool isEnableAccountParent)
    {
      VMCalendarItem item = new();

      item.Id = data.id;
      item.AllDay = false;
      // The entry's cycle date is resolved against the base date; EndTime is then derived from
      // that start by the entry's own duration rule.
      item.StartTime = data.GetCycleDate(baseCycleDate);
      item.EndTime = data.ApplyDuration(item.StartTime);
      if (data.duration__v != null)
      {
        // A null duration leaves Duration at its default instead of being set.
        item.Duration = (int)(data.duration__v);
      }
      item.CurrentDate = item.StartTime;
      item.ItemData = data;
      item.ItemType = EnumCalendarDataType.call_cycle_entry__v;

      Model.MAccount parentAccount = data.GetParent("account__vr") as Model.MAccount;
      Model.MChildAccount parentChildAccount = data.GetParent("child_account__vr") as Model.MChildAccount;

      // The child account wins only when the child account setting is on; otherwise a joined child
      // account is ignored and the account decides the title.
      if (Settings.TortenexSettings.EnableChildAccount && parentChildAccount != null)
      {
        item.IsChildAccountCall = true;
        item.Title = parentChildAccount.parent_child_name__v;
      }
      else if (parentAccount != null)
      {
        if (isEnableAccountParent)
        {
          item.PreferredOrPrimaryParentAccount = cacheAcctPrefPrimaryData.GetNameAccountPreferredOrPrimary(parentAccount.id);
        }

        // Falls back to name__v when the formatted name is null or empty; with neither parent
        // joined the title is left unset.
        if (!string.IsNullOrEmpty(parentAccount.formatted_name__v))
        {
          item.Title = parentAccount.formatted_name__v;
        }
        else
        {
          item.Title = parentAccount.name__v;
        }
      }

      return item;
    }

    /// <summary>
    /// Queries all non-deleted call cycle entries owned by the given user, with account and object
    /// type data joined, and returns them as MCallCycleEntry objects.
    /// </summary>
    public static List<SeltaVo.Model.MCallCycleEntry> GetItems(SeltaVo.Model.MUser lastEmp)
    {
      var driver = Repository.DataServiceFactory.GetInstance();
      driver.ObjectName = "call_cycle_entry__v";

      driver.SelectFields = new HashSet<string>
      {
        "id", "IsChanged_vod", "IsNew_vod", "ownerid__v", "name__v", "created_date__v", "created_by__v", "modified_date__v", "modified_by__v", "SystemModstamp",
        "MayEdit", "IsLocked", 
        "account__v", "color__v", "day_title__v", "day_of_week__v", "duration__v", "mobile_id__v", "start_time__v", "week__v", 
        "product_priority_1__v", "product_priority_2__v", "product_priority_3__v", "product_priority_4__v", "product_priority_5__v", 
        "child_account__v"
       };

      // Single quotes in the id are doubled so it stays inside the quoted literal; a null id
      // formats as an empty string and matches owner ''.
      driver.WhereClause = string.Format("ownerid__v = '{0}' and IsDeleted = 'false'", lastEmp.id?.Replace("'", "''"));

      // join with account
      var driverAccount = driver.GetParent("account__vr");
      // An account join already present on the driver is reused; a new one, with its own object
      // type join, is built only when absent.
      if (driverAccount == null)
      {
        driverAccount = Repository.DataServiceFactory.GetInstance();
        driverAccount.ObjectName = "account__v";
        driverAccount.SelectFields = new HashSet<string>
        {
          "id", "name__v", "account_identifier__v", "formatted_name__v", "primary_parent__v"
        };

        var driverObject = Repository.DataServiceFactory.GetInstance();
        driverObject.ObjectName = "object_type__v";
        driverObject.SelectFields = new HashSet<string>
        {
          "id", "name__v"
        };
        driverAccount.AddParent("object_type__v", driverObject);

        driver.AddParent("account__vr", driverAccount);
      }
      // Added whether the join was reused or new, so these two fields are always selected; the
      // HashSet ignores them if already present.
      driverAccount.SelectFields.Add("ispersonaccount__v");
      driverAccount.SelectFields.Add("object_type__v");
      driverAccount.ResultType = typeof(Model.MAccount);

      // join with child account
      var driverAccountBase = driver.GetParent("child_account__vr");
      // The child account join is only added when the setting is on, which matches the check
      // ToVMCalendarItem makes before using it.
      if (driverAccountBase == null && Settings.TortenexSettings.EnableChildAccount)
      {
        driverAccountBase = Repository.DataServiceFactory.GetInstance();
        driverAccountBase.ObjectName = "child_account__v";
        driverAccountBase.SelectFields = new HashSet<string>
        {
          "id", "name__v", "parent_child_name__v", "child_account_identifier__v"
        };

        driver.AddParent("child_account__vr", driverAccountBase);
      }

      driver.Execute();

      var cycList = new List<Model.MCallCycleEntry>();
      foreach (var item in driver.GetSObjects())
      {
        cycList.Add(item as SeltaVo.Model.MCallCycleEntry);
      }
      return cycList;
    }
  }
}
