/*
 * Builds the groups of fields the scheduler sidebar offers for its display configuration.
 * GetConfigItems reads two semicolon-separated settings, starts the list with a formatted-address
 * group when address metadata exists, turns each "CODE.field" entry into a one-field group through
 * ObjectMap and the object describe, and merges groups that share a label. These groups are sorted
 * by label before the MCCP groups, one per cycle plan that has channels, are appended, so MCCP
 * groups follow all others. Finally each group sorts its own fields, channels and products by
 * label.
 */
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using System.Diagnostics;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using SeltaVo.Settings;
using static SeltaVo.ViewModel.SidebarFilterConstants;

namespace SeltaVo.ViewModel.MySchedule.SchedulerSidebar;

[DebuggerDisplay("VMSchedulerConfigureDisplayItem: {Label} {ObjectApiName} - Fields[0]: {Fields[0]}")]
public class VMSchedulerConfigureDisplayItem : SidebarDisplayConfiguration
{
    /// <summary>
    /// Resolved from the service locator on every access, so the locator must be set up before any
    /// method here runs.
    /// </summary>
    private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();

    public SchedulerConfigureDisplayItemType ItemType { get; set; }
    public List<SidebarDisplayConfiguration> Fields { get; } = new();

    public List<SidebarDisplayConfiguration> Channels { get; } = new();
    public List<SidebarDisplayConfiguration> Products { get; } = new();

    public VMSchedulerConfigureDisplayItem() : base("", "", null)
    {
        // no-op
    }

    /// <summary>
    /// Keys are the object codes used in the settings strings; each maps to an object API name and
    /// the group type given to fields parsed from it, and a code missing here makes ParseConfigItem
    /// return null.
    /// </summary>
    static readonly Dictionary<string, (string apiName, SchedulerConfigureDisplayItemType type)> ObjectMap = new()
    {
        ["ACC"] = ("account__v", SchedulerConfigureDisplayItemType.Default),
        ["ADD"] = ("address__v", SchedulerConfigureDisplayItemType.Default),
        ["CHILD_ACC"] = ("child_account__v", SchedulerConfigureDisplayItemType.Default),
        ["CHILD_ACC_TSF"] = ("childaccount_tsf__v", SchedulerConfigureDisplayItemType.TSF),
        ["tsf__v"] = ("tsf__v", SchedulerConfigureDisplayItemType.TSF),
        ["MCCP_Target"] = ("mc_cycle_plan_target__v", SchedulerConfigureDisplayItemType.MCCP),
        ["MCCP_Channel"] = ("mc_cycle_plan_channel__v", SchedulerConfigureDisplayItemType.MCCP),
        ["MCCP_Product"] = ("mc_cycle_plan_product__v", SchedulerConfigureDisplayItemType.MCCP),
    };

    /// <summary>
    /// Filled when the type initializes, so first use of the class already queries the message
    /// catalog and the metadata provider for these three labels.
    /// </summary>
    static readonly Dictionary<string, string> CodeToPrefix = new()
    {
        ["MCCP_Target"] = MessageManager.getMessageCatalogWithDefault(
            "TARGET", "Multichannel", "Target"),
        ["MCCP_Channel"] = MessageManager.getMessageCatalogWithDefault(
            "MCCP_CHANNEL", "Multichannel", "Channel"),
        ["MCCP_Product"] = MetadataProvider.GetObjectFieldLabel("product__v", "mc_cycle_product__v", "")
    };

    public void Sort()
    {
        // Ordinal case-insensitive comparison, so "alpha" and "Alpha" tie and culture rules play
        // no part.
        Fields.Sort((x, y) => string.Compare(x.Label, y.Label, StringComparison.OrdinalIgnoreCase));
        Channels.Sort((x, y) => string.Compare(x.Label, y.Label, StringComparison.OrdinalIgnoreCase));
        Products.Sort((x, y) => string.Compare(x.Label, y.Label, StringComparison.OrdinalIgnoreCase));
    }

    public static VMSchedulerConfigureDisplayItem GetDefaultItem()
    {
        // Without a describe for address__v no default item is made and null is returned.
        var accountDescribe = MetadataProvider.GetDescribeObjectResult("address__v", null);

        if (accountDescribe != null)
        {
            VMSchedulerConfigureDisplayItem item = new VMSchedulerConfigureDisplayItem()
            {
                ObjectApiName = "address__v",
                Label = accountDescribe.Label,
                Fields =
                {
                    new SidebarDisplayConfiguration(
                        "address__v",
                        FormattedAddressFieldName,
                        null)
                    {Label = FormattedAddressLabel}
                }
            };
            return item;
        }
        return null;
    }

    /// <summary>
    /// Returns a group holding one field, or null when the entry can't be used: "ACC.x" maps to
    /// account__v, and with isTSF a bare "x" is read as a tsf__v field, while three or more
    /// segments, an unknown code, a missing describe or field, or an unsupported field type all
    /// give null.
    /// </summary>
    public static VMSchedulerConfigureDisplayItem ParseConfigItem(string item, bool isTSF)
    {
        var segmentsRaw = item.Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (segmentsRaw == null || segmentsRaw.Length == 0)
            return null;

        string objCode;
        string fieldName;

        // Detect TSF single-segment case first
        if (segmentsRaw.Length == 1 & isTSF)
        {
            objCode = "tsf__v";
            fieldName = segmentsRaw[0];
        }
        // Detect Object.Field two-segment case
        else if (segmentsRaw.Length == 2)
        {
            objCode = segmentsRaw[0];
            fieldName = segmentsRaw[1];
            // Child-account TSF fields are accepted only from the TSF setting.
            if (!isTSF && objCode == "CHILD_ACC_TSF")
            {
                return null;
            }
        }
        else
        {
            return null;
        }

        var (apiName, type) = ObjectMap.GetValueOrDefault(objCode, (null, SchedulerConfigureDisplayItemType.Default));
        if (apiName != null)
        {
            var describe = MetadataProvider.GetDescribeObjectResult(apiName, null);
            if (describe != null)
            {
                // Field names must match exactly, including case.
                var field = describe.Fields.FirstOrDefault((x) => x.Name == fieldName);
                if (field == null || !IsFieldSupported(field))
                {
                    return null;
                }
                // The group label is the localized table name, which ParseOtherFields uses to find
                // the group to merge into.
                return new VMSchedulerConfigureDisplayItem
                {
                    ObjectApiName = apiName,
                    FieldApiName = string.Empty,
                    Label = GetLocalizedTableName(apiName),
                    ItemType = type,
                    Fields = {
                            new SidebarDisplayConfiguration(apiName, fieldName, null) { Label = field.Label }
                        }
                };
            }
        }
        return null;
    }

    /// <summary>
    /// Entries beginning with "CHILD_ACC", which covers CHILD_ACC_TSF as well, are dropped outside
    /// the child-account view. Groups are matched by label, so "ACC.a" followed by "ACC.b" yields
    /// one account group holding both fields, the second added through MergeItem.
    /// </summary>
    public static void ParseOtherFields(List<VMSchedulerConfigureDisplayItem> configItems, List<string> fields, bool isChildAccountView, bool isTSF)
    {
        foreach (var item in fields)
        {
            if (!isChildAccountView && item.StartsWith("CHILD_ACC"))
            {
                continue;
            }
            var configItem = ParseConfigItem(item, isTSF);
            if (configItem != null)
            {
                var existing = configItems.FirstOrDefault((x) => x.Label == configItem.Label);
                if (existing == null)
                {
                    configItems.Add(configItem);
                }
                else
                {
                    existing.MergeItem(configItem);
                }
            }
        }
    }

    /// <summary>
    /// Every parsed MCCP field goes into the first plan group, then that same set of field objects
    /// is appended to each other plan, so all plans offer identical fields and share the instances;
    /// with no plan having channels, the fields are dropped.
    /// </summary>
    public static void ParseMCCPFields(List<VMSchedulerConfigureDisplayItem> configItems, List<string> mccpFields)
    {
        var mccpItems = GetBaseMCCPItems();
        if (mccpItems.Count == 0)
            return;

        foreach (var item in mccpFields)
        {
            var configItem = ParseConfigItem(item, false);
            if (configItem != null)
            {
                mccpItems[0].Fields.AddRange(configItem.Fields);
            }
        }

        // Runs after the parsing loop so each plan receives the complete field list.
        for (int i = 1; i < mccpItems.Count; i++)
        {
            mccpItems[i].Fields.AddRange(mccpItems[0].Fields);
        }

        mccpItems.Sort((x, y) => string.Compare(x.Label, y.Label, StringComparison.OrdinalIgnoreCase));
        configItems.AddRange(mccpItems);
    }

    private static List<VMSchedulerConfigureDisplayItem> GetBaseMCCPItems()
    {
        var mccpItems = new List<VMSchedulerConfigureDisplayItem>();
        // A plan whose cycle has no channels gets no group at all.
        foreach (var plan in VMSchedulerSidebarMCCP.Instance.Plans)
        {
            var mccpItem = new VMSchedulerConfigureDisplayItem
            {
                ObjectApiName = "mc_cycle_plan__v",
                Label = plan.Model.Name,
                ItemType = SchedulerConfigureDisplayItemType.MCCP,
                MCCPConfiguration = new MccpConfiguration(plan.Model.id, "", "")
            };

            var channels = VMSchedulerSidebarMCCP.Instance.GetMcCycleChannels(plan.Model.cycle__v);
            if (channels != null && channels.Count > 0)
            {
                mccpItem.Channels.AddRange(channels.Select(
                    (x) => new SidebarDisplayConfiguration(x.Model.SObjName, "mc_cycle_channel__v",
                    new MccpConfiguration(plan.Model.id, x.Model.id, ""))
                    {
                        Label = x.Model.channel_label__v
                    }));
                mccpItems.Add(mccpItem);
            }
        }
        mccpItems.Sort((x, y) => string.Compare(x.Label, y.Label, StringComparison.OrdinalIgnoreCase));
        return mccpItems;
    }

    private static bool IsFieldSupported(global::Metadata.SeltaVo.Metadata.VaultObject.Field field)
    {
        if (field == null)
        {
            return false;
        }

        // Only these six field types can be displayed; any other type excludes the field.
        switch (field.Type)
        {
            case FieldType.Picklist:
            case FieldType.Boolean:
            case FieldType.String:
            case FieldType.Date:
            case FieldType.Time:
            case FieldType.Number:
                return true;
            default:
                return false;
        }
    }

    public bool HasData => Fields.Count > 0 || Channels.Count > 0 || Products.Count > 0;

    /// <summary>
    /// Adds only fields whose label is not yet present, so of two fields sharing a label but
    /// differing in object or API name, only the first is kept.
    /// </summary>
    internal void MergeItem(VMSchedulerConfigureDisplayItem item)
    {
        foreach (var field in item.Fields)
        {
            if (!Fields.Any((x) => x.Label == field.Label))
            {
                Fields.Add(field);
            }
        }
    }

    public static List<VMSchedulerConfigureDisplayItem> GetConfigItems(bool isChildAccountView)
    {
        List<VMSchedulerConfigureDisplayItem> configItems = new List<VMSchedulerConfigureDisplayItem>();
        ServiceLocator.Current.GetInstance<ITortenexSettingsProvider>();
        var vodConfiguration = TortenexSettings.GetTextWithDefault(
            "scheduler_configure_display__v",
            "",
            "tortenex_settings__v");
        var tsfConfiguration = TortenexSettings.GetTextWithDefault(
            "tsf_fields_scheduler__v",
            "",
            "tortenex_settings__v");
        var items = vodConfiguration.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        configItems.Clear();
        // The formatted-address item, when available, is sorted with the rest.
        var defaultItem = GetDefaultItem();
        if (defaultItem != null)
        {
            configItems.Add(defaultItem);
        }

        // MCCP entries are handled separately: only when MCCP is enabled, and only after the label
        // sort below.
        var mccpFieldItems = items.Where((x) => x.StartsWith("MCCP_")).ToList();
        var otherFieldItems = items.Where((x) => !x.StartsWith("MCCP_")).ToList();
        // TSF entries go through the same path with isTSF set, so their groups merge with groups
        // from the main setting whenever the labels match.
        var tsfFieldItems = tsfConfiguration.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

        if (otherFieldItems.Any())
        {
            ParseOtherFields(configItems, otherFieldItems, isChildAccountView, false);
        }
        if (tsfFieldItems.Any())
        {
            ParseOtherFields(configItems, tsfFieldItems, isChildAccountView, true);
        }

        configItems.Sort((x, y) => string.Compare(x.Label, y.Label, StringComparison.OrdinalIgnoreCase));

        if (VMSchedulerSidebarMCCP.IsMCCPEnabled && mccpFieldItems.Any())
        {
            ParseMCCPFields(configItems, mccpFieldItems);
        }

        foreach (var item in configItems)
        {
            item.Sort();
        }
        return configItems;
    }
}
