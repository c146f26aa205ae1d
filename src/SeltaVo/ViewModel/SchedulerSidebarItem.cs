/*
 * Supplies the data shown for one account or child account row in the scheduler sidebar. The
 * constructors copy the preferred address, preferred location and office best times from lookup
 * data. UpdateUserSelectedField then fills two display lines from the sidebar configuration. These
 * are either address text or one configured field from the account, child account, address or
 * territory record. For cycle plan objects, GetMCCPDisplayValues first builds a map from account
 * id to formatted value. UpdateUserSelectedField then reads each row's entry from that map, so one
 * map can serve every row.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.View.Converter;
using SeltaVo.ViewModel.MySchedule.SchedulerSidebar;

namespace SeltaVo.ViewModel
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using global::Metadata.SeltaVo.Metadata;
  using Microsoft.UI;
  using Microsoft.UI.Xaml;
  using Microsoft.UI.Xaml.Media;

  using Service;

  using VQLAnalyzer;

  using SeltaVo.Database;
  using SeltaVo.Model;
  using SeltaVo.Settings;
  using SeltaVo.Utils;
  using SeltaVo.View;
  using SeltaVo.View.Utility;
  using SeltaVo.ViewModel.MySchedule;

  public class SchedulerSidebarItem : SchedulerItemBase
  {
    private string _userSelectedField1;
    private string _userSelectedField2;

    public SchedulerSidebarItem(LookupData data, bool isChildAccount)
      : base(data, isChildAccount)
    {
      // Regular accounts take their address, location and best times from the lookup data. Child
      // accounts take best times from the child account record and never show a preferred
      // location.
      if (!isChildAccount)
      {
        this.PreferredAddress = data.PreferredAddress;
        this.PreferredLocation = data.PreferredLocation;
        this.OfficeBestTimes = data.MAddr == null ? string.Empty : data.MAddr.best_times__v;
        // The preferred location is shown only for accounts that are not business professionals
        // and only when it has visible text.
        this.ShowPreferredLocation = !(data.MAcct.IsBussinesProfessional) && !string.IsNullOrWhiteSpace(this.PreferredLocation);
      }
      else
      {
        this.OfficeBestTimes = data.MChildAcct.best_times__v;
        this.ShowPreferredLocation = false;
      }
    }

    public SchedulerSidebarItem(MChildAccount childAccount, MAccount account)
      : base(childAccount, account)
    {
    }

    public string ParentAccountName { get; set; } = string.Empty;

    public string ParentFieldText { get; set; } = string.Empty;

    public override bool IsSidebarMode => true;

    public string PreferredAddress { get; }

    public string OfficeBestTimes { get;  }

    public string UserSelectedField1 { 
      get => this._userSelectedField1;
      protected set => this.SetProperty(ref this._userSelectedField1, value);
    }

    public string UserSelectedField2
    { 
      get => this._userSelectedField2;
      protected set => this.SetProperty(ref this._userSelectedField2, value);
    }

    public List<VMCalendarItem> CalenderItemsWithinDateRange { get; private set; } = new List<VMCalendarItem>();

    private static string GetAddrNameAndLine2(MAddress addr)
    {
      if (addr == null)
      {
        return string.Empty;
      }

      string addrName = addr.name__v ?? string.Empty;
      string addrLine2 = addr.street_address_2_cda__v ?? string.Empty;

      if (addrName != string.Empty && addrLine2 != string.Empty)
      {
        return $"{addrName}, {addrLine2}";
      }

      return string.IsNullOrEmpty(addrName) ? addrLine2 : addrName;
    }

    private static string GetAddrCityStateZip(MAddress addr)
    {
      if (addr == null)
      {
        return string.Empty;
      }

      string city = addr.city_cda__v ?? string.Empty;
      string stateString = MAddress.GetStateLabel(addr.state_province__v);
      // Trim removes the stray space left when the state label or the postal code is missing. For
      // example, a missing state leaves just the postal code.
      string stateZip = ($"{stateString ?? string.Empty} {addr.postal_code_cda__v ?? string.Empty}").Trim();

      if (city != string.Empty && !string.IsNullOrWhiteSpace(stateZip))
      {
        return $"{city}, {stateZip}";
      }

      return string.IsNullOrEmpty(city) ? stateZip : city;
    }

    public void UpdateUserSelectedField(SidebarDisplayConfiguration config, Dictionary<string, string> mccpValue)
    {
      // The default configuration always shows two address lines and ignores the object and field
      // settings.
      if (config.IsDefault)
      {
        // Without lookup data there is no address, so both fields come out empty.
        this.UserSelectedField1 = GetAddrNameAndLine2(this._lookupData?.MAddr);
        this.UserSelectedField2 = GetAddrCityStateZip(this._lookupData?.MAddr);
        return;
      }

      // Both lines are cleared first. In the configured path only the first line is ever set, so
      // the second stays empty, as does the first for an unrecognised object name.
      this.UserSelectedField1 = this.UserSelectedField2 = string.Empty;
      if (this._lookupData != null)
      {
        switch (config.ObjectApiName)
        {
          case "account__v":
            this.UserSelectedField1 = this.GetDisplayValue(this._lookupData.MAcct, config.FieldApiName);
            break;

          case "child_account__v":
            this.UserSelectedField1 = this.GetDisplayValue(this._lookupData.MChildAcct, config.FieldApiName);
            break;

          case "address__v":
            this.UserSelectedField1 = this.GetDisplayValue(this._lookupData.MAddr, config.FieldApiName);
            break;
          
          case "tsf__v":
            this.UserSelectedField1 = this.GetDisplayValue(this._lookupData.MTSF, config.FieldApiName);
            break;

          case "mc_cycle_plan_channel__v":
          case "mc_cycle_plan_product__v":
          case "mc_cycle_plan_target__v":
            // Cycle plan values are not read from the row's own records. They come from the
            // precomputed map, keyed by this row's AccountId.
            this.UserSelectedField1 = GetMCCPDisplayValueForAccount(mccpValue, this.AccountId);
            break;

          default:
            break;
        }
      }
      else if (config.ObjectApiName == "child_account__v")
      {
        // Items built from a child account and parent account have no lookup data, so only a
        // child-account field can be shown for them.
        this.UserSelectedField1 = this.GetDisplayValue(this.ChildAccount, config.FieldApiName);
      }
    }

    private string GetDisplayValue(SObject obj, string fieldApiName)
    {
      if (obj == null || string.IsNullOrWhiteSpace(fieldApiName))
      {
        return string.Empty;
      }

      // This can be null when the field has no value, and that null is then returned as is.
      var val = obj.GetValue(fieldApiName)?.ToString();
      Field f = _metadataProvider.GetObjectField(fieldApiName, obj.SObjName, true);
      // For picklist fields, the stored value is replaced by the matching entry's text when one
      // exists; otherwise the raw stored value is shown.
      if (f?.Type == FieldType.Picklist)
      {
        var pickListVal = _metadataProvider.GetPicklistEntries(obj.SObjName, fieldApiName).FirstOrDefault(x => x.Name == val)?.ToString();
        if (!string.IsNullOrWhiteSpace(pickListVal))
        {
          return pickListVal;
        }
      }

      return val;
    }

    private static string GetMCCPDisplayValueForAccount(Dictionary<string, string> mccps, string accountId)
    {
      // Accounts absent from the map, such as accounts not in the plan, show an empty line.
      if (mccps.ContainsKey(accountId))
      {
        return mccps[accountId];
      }

      return String.Empty;
    }

    /// <summary>
    /// Builds the account id to display value map for the configured cycle plan object. Any other
    /// object name returns an empty map.
    /// </summary>
    public static Dictionary<string, string> GetMCCPDisplayValues(SidebarDisplayConfiguration config)
    {
      Dictionary<string, string> mccps = new Dictionary<string, string>();
      var instance = VMSchedulerSidebarMCCP.Instance;
      if (config.ObjectApiName == "mc_cycle_plan_target__v")
      {
        List<McCyclePlanTarget> targets = instance.GetTargets(config.MCCPConfiguration.PlanId);
        if (targets != null && targets.Any())
        {
          foreach (var target in targets)
          {
            // Assigning through the indexer means a later record for the same account replaces an
            // earlier one rather than throwing.
            mccps[target.AccountId] = GetDisplayValue(config.ObjectApiName, config.FieldApiName, target.Model);
          }
        }
      }
      else if (config.ObjectApiName == "mc_cycle_plan_channel__v")
      {
        // Channel rows of the plan are kept only when their cycle channel equals the configured
        // channel id.
        List<McCyclePlanChannel> channelPlans = instance.GetChannels(config.MCCPConfiguration.PlanId)
                                                        ?.Where(c => c.Model.cycle_channel__v == config.MCCPConfiguration.ChannelId)
                                                        .ToList();

        if (channelPlans != null && channelPlans.Any())
        {
          foreach (var channelPlan in channelPlans)
          {
            mccps[channelPlan.AccountId] = GetDisplayValue(config.ObjectApiName, config.FieldApiName, channelPlan.Model);
          }
        }
      }
      else if (config.ObjectApiName == "mc_cycle_plan_product__v" && !string.IsNullOrWhiteSpace(config.MCCPConfiguration.ProductId) && config.MCCPConfiguration.ProductId != "mc_cycle_product_all")
      {
        // Only runs for one specific product; an empty product id or the all-products value leaves
        // the map empty.
        var productPlans = instance.GetCyclePlanProductForCyclePlanPerAccount(config.MCCPConfiguration.PlanId, config.MCCPConfiguration.ChannelId, config.MCCPConfiguration.ProductId);
        if (productPlans != null && productPlans.Any())
        {
          foreach (var productPlan in productPlans)
          {
            // Each product entry is a tuple; only its first item supplies the account id and the
            // record to format.
            mccps[productPlan.Item1.AccountId] = GetDisplayValue(config.ObjectApiName, config.FieldApiName, productPlan.Item1.Model);
          }
        }
      }

      return mccps;
    }

    private static string GetDisplayValue(string objectApiName, string fieldApiName, SObject model)
    {
      var field = _metadataProvider.GetObjectField(fieldApiName, objectApiName);
      // The value is formatted for display in the current localization culture, and "--" stands in
      // when formatting yields null.
      return VMSourceToViewTarget.ConvertForView(model.GetValue(fieldApiName), field, LocalizationUtils.Culture, null, objectApiName)?.ToString() ?? "--";
    }
  }
}
