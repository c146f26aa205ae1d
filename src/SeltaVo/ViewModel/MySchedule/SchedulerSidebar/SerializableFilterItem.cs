/*
 * Converts sidebar filters to and from a flat JSON array of FilterCriterion rows stored with
 * bookmarks. SerializableFilterItem is the in-memory form: it is built from a SidebarFilterItem
 * with the operator stored in bookmark form, and can be turned back into one. ToWireJson writes
 * the MCCP plan, product and channel as separate mc_cycle_plan__v rows ahead of the filter rows.
 * FromWireJson pulls those rows back out and attaches the resulting ids to every item whose object
 * is an MCCP table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.MySchedule.SchedulerSidebar
{
    // Used to serialize sidebar filter options so they can be saved with bookmarks
    // Includes sub-object filters as well as standard ones

    [DebuggerDisplay("SerializableFilterItem {ObjectName}.{FieldName} {OP} {FieldValue} MCCP:{MCCP}")]
    public class SerializableFilterItem
    {
        public string ObjectName { get; set; }
        public string FieldName { get; set; }
        public string FieldValue { get; set; }
        public string OP { get; set; }
        public int PickListSelectedIndex { get; set; }
        public bool IsSubObjectFilter { get; set; }
        public string UniqueName { get; set; }
        public string UniqueValue { get; set; }
        public bool IsLinkedSubFlo { get; set; }
        public string GroupingId { get; set; }
        [JsonIgnore]
        public SidebarFilterItem SidebarFilterItem => new SidebarFilterItem(this);

        /// <summary>
        /// The constructor's CopyFrom writes into this instance, which also relies on it being
        /// non-null.
        /// </summary>
        public MccpConfiguration MCCP { get; set; } = new MccpConfiguration(); // Must not be null for serialization.

        [JsonConstructor]
        public SerializableFilterItem(SidebarFilterItem item = null)
        {
            if (item != null)
            {
                ObjectName = item.TableName;
                FieldName = item.PropertyName;
                FieldValue = item.ComparedValue;
                OP = ConvertToBMOperator(item.Oper);
                PickListSelectedIndex = item.PickListSelectedIndex;
                MCCP.CopyFrom(item.MCCP);
            }
        }

        public string OP_Convert()
        {
            return ConvertFromBMOperator(OP);
        }

        /// <summary>
        /// Empty input gives an empty result; Trim(':') strips the surrounding colons from the
        /// converted operator.
        /// </summary>
        public static string ConvertToBMOperator(string op)
        {
            if (string.IsNullOrEmpty(op))
                return string.Empty;
            return SidebarFilterConstants.ConvertToBMOperator(op).Trim(':');
        }

        public static string ConvertFromBMOperator(string bmOp)
        {
            if (string.IsNullOrEmpty(bmOp))
                return string.Empty;
            // Bare operators are re-wrapped before lookup, for example "eq" becomes "::eq::";
            // values already starting with "::" pass through unchanged.
            if (!bmOp.StartsWith("::"))
                bmOp = "::" + bmOp + "::";
            return SidebarFilterConstants.ConvertBMOperatorToDisplayOperator(bmOp);
        }
    }

    // Serialize to and from a wire format.
    public static class SidebarFilterSerialiation
    {
        private const string McCyclePlanObject = "mc_cycle_plan__v";
        private const string FldCyclePlan      = "cycle_plan__v";
        private const string FldCycleChannel   = "cycle_channel__v";
        private const string FldCycleProduct   = "cycle_product__v";

        public static string ToWireJson(List<SerializableFilterItem> items)
        {
            // A null input list serializes as "[]".
            var list = items != null ? new List<SerializableFilterItem>(items) : new List<SerializableFilterItem>();
            if (list == null)
                list = new List<SerializableFilterItem>();
            var rows = new List<FilterCriterion>();

            // Only the first item with MCCP data supplies the ids; the MCCP settings on later
            // items are not written.
            var mccp = list.FirstOrDefault(x => x.MCCP.HasData)?.MCCP;
            if (mccp != null)
            {
                // Rows are written in the order plan, product, channel, and the plan and channel
                // rows are skipped when blank.
                if (!string.IsNullOrWhiteSpace(mccp.PlanId))
                    rows.Add(new FilterCriterion
                    {
                        ObjectName = McCyclePlanObject,
                        FieldName = FldCyclePlan,
                        OP = "eq",
                        FieldValue = mccp.PlanId
                    });

                // Always write Product so iPad can restore "All Products" (empty product id).
                rows.Add(new FilterCriterion
                {
                    ObjectName = McCyclePlanObject,
                    FieldName = FldCycleProduct,
                    OP = "eq",
                    FieldValue = mccp.ProductIdForiPad
                });

                if (!string.IsNullOrWhiteSpace(mccp.ChannelId))
                    rows.Add(new FilterCriterion
                    {
                        ObjectName = McCyclePlanObject,
                        FieldName = FldCycleChannel,
                        OP = "eq",
                        FieldValue = mccp.ChannelId
                    });

            }

            foreach (var item in list)
            {
                var row = new FilterCriterion
                {
                    ObjectName = item.ObjectName,
                    FieldName = item.FieldName,
                    OP = item.OP,
                    FieldValue = item.FieldValue,
                };
                // Sub-object fields are written only for sub-object items, with the boolean stored
                // as "1" or "0".
                if (item.IsSubObjectFilter)
                {
                    row.UniqueName = item.UniqueName;
                    row.UniqueValue = item.UniqueValue;
                    row.isLinkedSubFLO = item.IsLinkedSubFlo ? "1" : "0";
                    row.groupingId = item.GroupingId;
                }

                rows.Add(row);
            }

            // Null properties are omitted, so plain filter rows carry no sub-object keys.
            return JsonConvert.SerializeObject(rows, new JsonSerializerSettings { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });
        }

        public static List<SerializableFilterItem> FromWireJson(string json)
        {
            // JSON "null" yields an empty row list.
            var rows = JsonConvert.DeserializeObject<List<FilterCriterion>>(json);
            if (rows == null)
                rows = new List<FilterCriterion>();

            var mccp = new MccpConfiguration(string.Empty, string.Empty, string.Empty);
            var filterItem = new List<SerializableFilterItem>();
            foreach (var row in rows)
            {
                // A plan row is recognized by its object name plus the absence of a UniqueName. A
                // repeated field overwrites the earlier value, and other field names on that
                // object fall through as ordinary filters.
                if (row.ObjectName == McCyclePlanObject && string.IsNullOrEmpty(row.UniqueName))
                {
                    if (row.FieldName == FldCyclePlan)
                    {
                        mccp.PlanId = row.FieldValue;
                        continue;
                    }
                    if (row.FieldName == FldCycleChannel)
                    {
                        mccp.ChannelId = row.FieldValue;
                        continue;
                    }
                    if (row.FieldName == FldCycleProduct)
                    {
                        // The iPad marker or a blank value becomes an empty product id, meaning
                        // "All Products".
                        mccp.ProductIdForiPad = row.FieldValue;
                        continue;
                    }
                }

                // Sub-object status is inferred from the presence of a UniqueName, since the wire
                // rows carry no flag for it.
                var isSubObjectFilter = !string.IsNullOrEmpty(row.UniqueName);
                filterItem.Add(new SerializableFilterItem()
                {
                    ObjectName = row.ObjectName,
                    FieldName = row.FieldName,
                    FieldValue = row.FieldValue,
                    OP = row.OP,
                    IsSubObjectFilter = isSubObjectFilter,
                    UniqueName = row.UniqueName,
                    UniqueValue = row.UniqueValue,
                    IsLinkedSubFlo = row.isLinkedSubFLO == "1",
                    GroupingId = row.groupingId
                });
            }

            // Applying the ids after the loop lets MCCP rows anywhere in the array reach every
            // MCCP item.
            foreach (var item in filterItem)
            {
                if (SidebarFilterConstants.IsValidMccpTableName(item.ObjectName))
                    item.MCCP.CopyFrom(mccp);
            }

            return filterItem;
        }
    }
}
