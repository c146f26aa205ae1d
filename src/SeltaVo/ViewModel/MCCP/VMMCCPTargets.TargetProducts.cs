/*
 * Loads cycle plan product rows for the view model's targets and rebuilds the target list and its
 * grouped product columns from the active filters. Refilter is the entry point. It drops field
 * filters whose channel or product filter is missing, then handles each remaining filter: a
 * channel filter attaches channel rows to targets, and a product filter calls
 * GetMCCPProductsForAllTargets. That method appends matching product rows to each target and
 * records one channel/product/priority entry per combination in _channel_Priorites. It then builds
 * a team and a non-team column list per combination in ProductsGroupedColumns, keyed by header
 * text, and keeps only targets that ended up with products. Targets is cleared and refilled rather
 * than replaced, and the related list type is set last from which filter kinds remain.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Services;
using Tortenex.CrmDesktop.Universal.Navigations;
using SeltaVo.Model;
using MelneDor.Common;
using SeltaVo.Model.MCCP;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Utils;
using SeltaVo.Validation;
using MelneDor.Common.Wrappers;
using SeltaVoBase.Platform;
using MelneDor.MobileData;
using Tortenex.CrmDesktop.Services.Navigation;

#endregion

namespace SeltaVo.ViewModel.MCCP
{
    public partial class VMMCCPTargets : TortenexObservableObject
    {
        /// <summary>
        /// channelId is either a single channel id or a quoted, comma-separated list built by
        /// Refilter; rows are also narrowed by product, product group and the current cycle plan
        /// id. Targets must already be loaded, since rows are only attached to targets already in
        /// it. Column building reads the _productMetricsPullinFields field, while the
        /// productMetricsPullinFields argument is only passed to the repository.
        /// </summary>
        private void GetMCCPProductsForAllTargets(string channelId, string productId, string productGroupId, IList<string> productMetricsPullinFields)
        {
            //==Get All those part in the products;
            List<MMCCyclePlanProduct> mmccyclePlanProducts = RepoMCCP.GetMCCPProducts(channelId, productId, productGroupId, VMCyclePlan.CyclePlan.id, productMetricsPullinFields);

            // With no rows the column building is skipped, but the pruning after this block still
            // runs, so targets holding no product rows are dropped from Targets either way.
            if (mmccyclePlanProducts != null && mmccyclePlanProducts.Count > 0)
            {
                //==Get All channels
                List<string> channelObjectNames = mmccyclePlanProducts.Select(x => x.channel_object__v).OrderBy(y => y).Distinct().ToList();

                //==Get All targets
                HashSet<string> targetIds = mmccyclePlanProducts.Select(x => x.cycle_plan_target__v).ToHashSet();

                // channelObjectNames is sorted and de-duplicated, so channels are walked in name
                // order; targetIds lets the per-target loop skip targets that have no row at all
                // in the result.
                if (channelObjectNames.Any() && targetIds.Any())
                {
                    // _channel_Priorites is rebuilt on each call and read again by the header loop
                    // below, so it must be complete before that loop starts.
                    _channel_Priorites.Clear();

                    // Ends as the number of distinct channel/product/group/priority combinations
                    // recorded in this call.
                    _productGroupCount = 0;

                    foreach (string channel_object_name in channelObjectNames)
                    {
                        // Rows are sorted by detail priority before projecting, and the priority
                        // is kept only for call2__v rows, so other channels collapse to one
                        // combination per product and group. Example: call2__v rows for product P
                        // with priorities 1 and 2 give two combinations, while two event rows for
                        // P with priorities 1 and 2 give one combination with a null priority.
                        foreach ((int? detaiL_priority__v ,string? product__v ,string? detail_group__v ,string? channel_object__v) in mmccyclePlanProducts.Where(x => x.channel_object__v == channel_object_name).OrderBy(x => x.detail_priority__v).Select(x => (x.channel_object__v == "call2__v" ? x.detail_priority__v : null, x.product__v, x.detail_group__v, x.channel_object__v)).Distinct().ToList())
                        {
                            // Only call2__v combinations match rows on detail priority and carry a
                            // priority into the recorded entry.
                            bool isDetail = channel_object__v == "call2__v";

                            ChannelProductDetailPriority dpData = new ChannelProductDetailPriority
                                                                  {
                                                                      ChannelId = channel_object_name,

                                                                      ProductId = product__v,

                                                                      ProductGroupId = detail_group__v,

                                                                      DetailPriority = isDetail ? detaiL_priority__v : null
                                                                  };

                            _channel_Priorites.Add(dpData);

                            _productGroupCount += 1;

                            // Every target with any row in the result gets an entry for every
                            // combination, so targets line up column by column even where a target
                            // lacks that particular combination.
                            foreach (VMMCCPTarget target in Targets)
                            {
                                // A null target or model yields an empty id, which is never in
                                // targetIds, so such targets are skipped.
                                string targetId = target?.Model?.id ?? string.Empty;

                                if (targetIds.Contains(targetId))
                                {
                                    // For detail combinations the priority must match as well;
                                    // rows are ordered by product name, and detail rows then by
                                    // priority.
                                    List<MMCCyclePlanProduct> mmccyclePlanProductAry =
                                        isDetail
                                            ? mmccyclePlanProducts.Where(mmccPlanProduct => mmccPlanProduct.cycle_plan_target__v == targetId
                                                                                         && mmccPlanProduct.channel_object__v == channel_object__v
                                                                                         && mmccPlanProduct.product__v == product__v
                                                                                         && mmccPlanProduct.detail_group__v == detail_group__v
                                                                                         && mmccPlanProduct.detail_priority__v == detaiL_priority__v)
                                                                  .OrderBy(x => x.product_name__v)
                                                                  .ThenBy(x => x.detail_priority__v)
                                                                  .ToList()
                                            : mmccyclePlanProducts.Where(mmccPlanProduct => mmccPlanProduct.cycle_plan_target__v == targetId
                                                                                         && mmccPlanProduct.channel_object__v == channel_object__v
                                                                                         && mmccPlanProduct.product__v == product__v
                                                                                         && mmccPlanProduct.detail_group__v == detail_group__v)
                                                                  .OrderBy(x => x.product_name__v)
                                                                  .ToList();

                                    if (mmccyclePlanProductAry.Any())
                                    {
                                        // Rows are appended to whatever MCCPProducts already
                                        // holds; this method does not clear it first.
                                        target.MCCPProducts.AddRange(mmccyclePlanProductAry);
                                    }
                                    else
                                    {
                                        // We still need at least an MCCPProducts to show the channel
                                        target.MCCPProducts.Add(new MMCCyclePlanProduct());
                                    }
                                }
                            }
                        }
                    }
                }

                // Init Product Columns

                List<(string? cycle_channel__v ,string? channel_object__v ,string? product__v ,string? detail_group__v ,string? detail_priority_order__v)> channelSourceData = mmccyclePlanProducts
                                                                                                                                                                                               .Select(x => (x.cycle_channel__v, x.channel_object__v, x.product__v, x.detail_group__v, x.channel_sequence__v))
                                                                                                                                                                                               .Distinct()
                                                                                                                                                                                               .OrderBy(x => x.channel_sequence__v)
                                                                                                                                                                                               .ToList();

                // product_index numbers each grouped column set in creation order and is stored as
                // GroupProductIndex on its columns. channelSourceData, built just above, has one
                // entry per cycle channel, object, product, group and sequence value, sorted by
                // the sequence value.
                int    product_index = 0;
                
                // The priority field's label is fetched once and reused in every call2__v header.
                string priorityLabel = _metadataProvider.GetObjectFieldLabel("detail_priority__v", "mc_cycle_plan_product__v", "");

                foreach ((string? cycle_channel__v ,string? channel_object__v ,string? product__v ,string? detail_group__v ,string? detail_priority_order__v) in channelSourceData)
                {
                    string columnSet = channel_object__v;

                    // Without both pick lists nothing is built for this entry and product_index
                    // does not advance.
                    if (ProductPickList != null && ProductPickList.Count > 0 && ChannelPickList != null && ChannelPickList.Count > 0)
                    {
                        // Declared outside the priority loop, so when either pick-list lookup
                        // below finds nothing it stays empty for every priority, and those sets
                        // are keyed by the empty string.
                        string                     groupHeaderDisplayName = string.Empty;

                        // Matched on both group and product id, so one product under two groups
                        // gives two separate items and two headers.
                        MCCPProductPickListItem    productPickListItem    = ProductPickList.Where(x => x.GroupId   == detail_group__v
                                                                                                      && x.ProductId == product__v).FirstOrDefault();

                        // The pick list is matched on the cycle channel id, while
                        // _channel_Priorites below is matched on the channel object name.
                        MCCPChannelPickListItem    channelPickListItem    = ChannelPickList.Where(x => x.ChannelId == cycle_channel__v).FirstOrDefault();

                        // Several sequence entries can share a channel object, product and group,
                        // so the same priorities can be visited again from another entry. Distinct
                        // merges only items that the ChannelProductDetailPriority type treats as
                        // equal.
                        List<ChannelProductDetailPriority> matchedItems = _channel_Priorites
                                                                         .Where(x => x.ChannelId == channel_object__v
                                                                                  && x.ProductId == product__v
                                                                                  && x.ProductGroupId == detail_group__v)
                                                                         .Distinct()
                                                                         .OrderBy(x => x.DetailPriority)
                                                                         .ToList();
                        foreach (ChannelProductDetailPriority channelPriority in matchedItems)
                        {
                            if (productPickListItem != null && channelPickListItem != null)
                            {
                                // Example: product name "P", label "Priority", priority 2, group
                                // name "G", channel name "Call" gives "P (Priority 2) | G @ Call";
                                // when the item has no group id it becomes "P (Priority 2) @
                                // Call".
                                if (channel_object__v == "call2__v" && channelPriority.DetailPriority != null)
                                {
                                    groupHeaderDisplayName = !string.IsNullOrEmpty(productPickListItem.GroupId) ? $"{productPickListItem.FormattedProductName} ({priorityLabel} {channelPriority.DetailPriority}) | {productPickListItem.GroupName} @ {channelPickListItem.ChannelName}" : $"{productPickListItem.FormattedProductName} ({priorityLabel} {channelPriority.DetailPriority}) @ {channelPickListItem.ChannelName}";
                                }
                                else
                                {
                                    // Non-call channels, and call rows whose priority is null,
                                    // leave out the priority part, for example "P | G @ Call".
                                    groupHeaderDisplayName = !string.IsNullOrEmpty(productPickListItem.GroupId) ? $"{productPickListItem.FormattedProductName} | {productPickListItem.GroupName} @ {channelPickListItem.ChannelName}" : $"{productPickListItem.FormattedProductName} @ {channelPickListItem.ChannelName}";
                                }
                            }

                            // A column set is built only when the entry has a cycle channel id;
                            // otherwise product_index stays unchanged.
                            if (!string.IsNullOrEmpty(cycle_channel__v))
                            {
                                // Maps true to the team column list and false to the other column
                                // list.
                                Dictionary<bool ,List<MCCPGroupedColumn>> channelGroupedColumns = new Dictionary<bool ,List<MCCPGroupedColumn>>();

                                List<MCCPGroupedColumn>                   productChannelColumns = new List<MCCPGroupedColumn>();

                                List<MCCPGroupedColumn>                   teamChannelColumns    = new List<MCCPGroupedColumn>();

                                foreach (string fieldName in _productGroupFields)
                                {
                                    // Any field whose name contains "status" gets no column at
                                    // all.
                                    if (!fieldName.Contains("status"))
                                    {
                                        string fieldDisplayName = _metadataProvider.GetObjectFieldLabel(fieldName, "mc_cycle_plan_product__v", "");

                                        // The detail priority column appears only for call2__v
                                        // entries and then goes into both lists; for other
                                        // channels this field is dropped.
                                        if (fieldName == "detail_priority__v")
                                        {
                                            if (columnSet == "call2__v")
                                            {
                                                teamChannelColumns.Add(new MCCPGroupedColumn { ColumnDisplayName = fieldDisplayName,
                                                                                               ColumnName = fieldDisplayName,
                                                                                               GroupHeaderDisplayName = groupHeaderDisplayName,
                                                                                               FieldName = fieldName,
                                                                                               IsSelected = true,
                                                                                               IsTempSelected = true,
                                                                                               GroupProductIndex = product_index
                                                                                             });

                                                productChannelColumns.Add(new MCCPGroupedColumn { ColumnDisplayName = fieldDisplayName,
                                                                                                  ColumnName = fieldDisplayName,
                                                                                                  GroupHeaderDisplayName = groupHeaderDisplayName,
                                                                                                  FieldName = fieldName,
                                                                                                  IsSelected = true,
                                                                                                  IsTempSelected = true,
                                                                                                  GroupProductIndex = product_index
                                                                                                });
                                            }
                                        }
                                        else if (fieldName.StartsWith("team") || fieldName.StartsWith("zvod_team"))
                                        {
                                            // Fields starting with team or zvod_team go only into
                                            // the team list; all other fields go only into the
                                            // product list.
                                            teamChannelColumns.Add(new MCCPGroupedColumn { ColumnDisplayName = fieldDisplayName,
                                                                                           ColumnName = fieldDisplayName,
                                                                                           GroupHeaderDisplayName = groupHeaderDisplayName,
                                                                                           FieldName = fieldName,
                                                                                           IsSelected = true,
                                                                                           IsTempSelected = true,
                                                                                           GroupProductIndex = product_index
                                                                                         });
                                        }
                                        else
                                        {
                                            productChannelColumns.Add(new MCCPGroupedColumn { ColumnDisplayName = fieldDisplayName,
                                                                                              ColumnName         = fieldDisplayName,
                                                                                              GroupHeaderDisplayName = groupHeaderDisplayName,
                                                                                              FieldName          = fieldName,
                                                                                              IsSelected         = true,
                                                                                              IsTempSelected     = true,
                                                                                              GroupProductIndex  = product_index
                                                                                            });
                                        }
                                    }
                                }

                                // Pull-in metric fields come after the group fields in both lists
                                // and are flagged with IsProductMetricsPullinField. They are read
                                // from the _productMetricsPullinFields field, not from the
                                // method's parameter.
                                if (_productMetricsPullinFields != null && _productMetricsPullinFields.Count > 0)
                                {
                                    foreach (string fieldName in _productMetricsPullinFields)
                                    {
                                        string fieldDisplayName = _metadataProvider.GetObjectFieldLabel(fieldName, "mc_cycle_plan_product__v", "");

                                        productChannelColumns.Add(new MCCPGroupedColumn
                                                                  {
                                                                      ColumnDisplayName = fieldDisplayName,
                                                                      ColumnName = fieldDisplayName,
                                                                      GroupHeaderDisplayName = groupHeaderDisplayName,
                                                                      FieldName = fieldName,
                                                                      IsSelected = true,
                                                                      IsTempSelected = true,
                                                                      GroupProductIndex = product_index,
                                                                      IsProductMetricsPullinField = true
                                                                  });

                                        teamChannelColumns.Add(new MCCPGroupedColumn
                                                               {
                                                                   ColumnDisplayName = fieldDisplayName,
                                                                   ColumnName = fieldDisplayName,
                                                                   GroupHeaderDisplayName = groupHeaderDisplayName,
                                                                   FieldName = fieldName,
                                                                   IsSelected = true,
                                                                   IsTempSelected = true,
                                                                   GroupProductIndex = product_index,
                                                                   IsProductMetricsPullinField = true
                                                               });
                                    }
                                }

                                channelGroupedColumns.Add(true ,  teamChannelColumns);

                                channelGroupedColumns.Add(false , productChannelColumns);

                                // Both branches store the set the same way under its header text;
                                // an existing key with the same header is replaced rather than
                                // added twice.
                                if (channelPriority.DetailPriority != null)
                                {
                                    ProductsGroupedColumns[groupHeaderDisplayName] = channelGroupedColumns;
                                }
                                else
                                {
                                    ProductsGroupedColumns[groupHeaderDisplayName] = channelGroupedColumns;
                                }
                                // Advances once per stored set, including a set that replaced an
                                // earlier one under the same header, so the stored indexes can
                                // skip numbers.
                                product_index += 1;
                            }
                        }
                    }
                }
            }

            // Only targets holding at least one product row survive. The snapshot is taken first
            // because Targets is cleared before the survivors are added back in their previous
            // order.
            List<VMMCCPTarget> targetsWithProducts = Targets.Where(x => x.MCCPProducts != null && x.MCCPProducts.Count > 0).ToList();

            Targets.Clear();

            foreach (VMMCCPTarget vmmccpTarget in targetsWithProducts)
            {
                Targets.Add(vmmccpTarget);

                // Product status is worked out locally only when HasFLSProductStatus is false;
                // otherwise the loaded status is kept.
                if (!HasFLSProductStatus && vmmccpTarget != null && vmmccpTarget.MCCPProducts != null && vmmccpTarget.MCCPProducts.Count > 0)
                {
                    foreach (MMCCyclePlanProduct mccpProduct in vmmccpTarget.MCCPProducts)
                    {
                        // Team activity uses the team attainment and otherwise the product
                        // attainment; a row whose chosen attainment is null keeps its status.
                        if (IsTeamActivityOn)
                        {
                            //implicit target by filter;
                            if (mccpProduct.team_product_attainment__v != null)
                            {
                                // The nullable attainment is cast to int only after the null
                                // check, so the cast is never applied to null.
                                mccpProduct.product_status__v = RepoMCCP.GetLocalCaluclatedProductStatus(vmmccpTarget, (int)mccpProduct.team_product_attainment__v);
                            }
                        }
                        else
                        {
                            if (mccpProduct.product_attainment__v != null)
                            {
                                mccpProduct.product_status__v = RepoMCCP.GetLocalCaluclatedProductStatus(vmmccpTarget, (int)mccpProduct.product_attainment__v);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds Targets from Filters: channel filters attach channel rows and narrow the list,
        /// product filters reload product rows and columns, and field filters are applied after the
        /// loop. Any exception is logged and swallowed, so state changed before the failure stays
        /// as it is.
        /// </summary>
        private void Refilter()
        {
            try
            {

                // Re-enabled on each run and disabled again only when an event channel filter
                // applies below.
                IsActivitySwitchEnabled = true;

                if (Filters != null && Filters.Count > 0)
                {
                    // Runs before any filter below narrows Targets.
                    InitTargetData();

                    List<MCCPTargetFilterItem> channelTargetFilters = Filters.Where(x => x.FilterType == MCCPTargetFilterType.Channel).ToList();

                    // With no channel filter, a pick list left on a real channel (index 1 or more)
                    // goes back to index 0, event mode is turned off and the activity mode returns
                    // to the stored setting.
                    if (channelTargetFilters == null || channelTargetFilters.Count() == 0)
                    {
                        if (SelectedChannelPickListIndex >= 1)
                        {
                            ChangeSelectedChannelPickListIndex(0);

                            IsEventChannel = false;

                            IsTeamActivityOn = MCCPUtils.GetActivityStatus() == MCCPActivityType.TeamActivity;
                        }
                    }

                    // Field filters on MCCPChannel fields are kept only while a channel filter
                    // exists. Example: a filter on an MCCPChannel field with no channel filter is
                    // removed here.
                    List<MCCPTargetFilterItem> targetFilters = Filters.Where(x => !string.IsNullOrEmpty(x.FieldName) && x.FieldName.Contains("MCCPChannel.")).ToList();

                    if (targetFilters != null && targetFilters.Count() > 0)
                    {
                        List<MCCPTargetFilterItem> checkedChannelFilters = Filters.Where(x => x.FilterType == MCCPTargetFilterType.Channel).ToList();

                        if (checkedChannelFilters == null || checkedChannelFilters.Count() == 0)
                        {
                            foreach (MCCPTargetFilterItem filterItem in targetFilters)
                            {
                                Filters.Remove(filterItem);
                            }

                            // If that removal emptied Filters, the selected filter list is cleared
                            // too.
                            if (Filters.Count == 0 && SelectedFilters!=null)
                            {
                                SelectedFilters.Clear();
                            }
                        }
                    }

                    // Field filters on MCCPProducts fields are kept only while a product filter
                    // exists, by the same rule as the channel field filters above.
                    List<MCCPTargetFilterItem> productFilters = Filters.Where(x => !string.IsNullOrEmpty(x.FieldName) && x.FieldName.Contains("MCCPProducts.")).ToList();

                    if (productFilters != null && productFilters.Count() > 0)
                    {
                        // if there are product field filters but no product filters
                        List<MCCPTargetFilterItem> checkedProductFilters = Filters.Where(x => x.FilterType == MCCPTargetFilterType.Product).ToList();

                        if (checkedProductFilters == null || checkedProductFilters.Count() == 0)
                        {
                            foreach (MCCPTargetFilterItem filterItem in productFilters)
                            {
                                Filters.Remove(filterItem);
                            }

                            if (Filters.Count == 0 && SelectedFilters != null)
                            {
                                SelectedFilters.Clear();
                            }
                        }
                    }

                    // The removals above run before this loop, so it walks only the remaining
                    // filters and Filters is not changed while it is being enumerated.
                    foreach (MCCPTargetFilterItem filter in Filters)
                    {
                        switch (filter.FilterType)
                        {
                            case MCCPTargetFilterType.Channel:
                            {
                                // A channel filter loads channel rows only when no product filter
                                // exists; with one, the product case passes the channel to the
                                // product query instead.
                                IEnumerable<MCCPTargetFilterItem> productFilter = Filters.Where(x => x.FilterType == MCCPTargetFilterType.Product);

                                if (productFilter == null || productFilter.Count() <= 0)
                                {
                                    if (SelectedProductPickListIndex != 0)
                                    {
                                        // Product selection goes back to index 0 because no
                                        // product filter applies.
                                        SelectedProductPickListIndex = 0;
                                    }

                                    if (VMCyclePlan != null && VMCyclePlan.CyclePlan != null)
                                    {
                                        // If the plan has no rows for this channel, Targets is
                                        // left as it is.
                                        var mmccyclePlanChannels = RepoMCCP.GetMCCPChannelByPlanAndChannel(VMCyclePlan.CyclePlan.id, filter.ChannelId);

                                        if (mmccyclePlanChannels != null && mmccyclePlanChannels.Count() > 0)
                                        {
                                            // Event status is read from the channel currently
                                            // selected in ChannelPickList, not from this filter's
                                            // ChannelId.
                                            IsEventChannel = (ChannelPickList[SelectedChannelPickListIndex].channel_object__v == "event_attendee__v" ||
                                                              ChannelPickList[SelectedChannelPickListIndex].channel_object__v == "em_attendee__v");

                                            // Event channels force team activity on and lock the
                                            // switch; other channels take the stored activity
                                            // mode.
                                            if (IsEventChannel)
                                            {
                                                if (!IsTeamActivityOn)
                                                {
                                                    IsTeamActivityOn = true;
                                                }
                                                IsActivitySwitchEnabled = false;
                                            }
                                            else
                                            {
                                                IsTeamActivityOn = MCCPUtils.GetActivityStatus() == MCCPActivityType.TeamActivity;
                                            }

                                            // Each target gets the first channel row for its id.
                                            // With several channel filters each pass overwrites
                                            // MCCPChannel and narrows the Targets left by the
                                            // previous pass.
                                            foreach (VMMCCPTarget target in Targets)
                                            {
                                                target.MCCPChannel = mmccyclePlanChannels.Where(x => x.cycle_plan_target__v == target.Model.id).FirstOrDefault();
                                            }

                                            // Targets without a row for this channel are dropped;
                                            // the snapshot is needed because Targets is cleared
                                            // before refilling.
                                            List<VMMCCPTarget> matchedTargets = Targets.Where(x => x.MCCPChannel != null).ToList();

                                            Targets.Clear();

                                            foreach (VMMCCPTarget vmmccpTarget in matchedTargets)
                                            {
                                                Targets.Add(vmmccpTarget);

                                                // Channel status is calculated locally only when
                                                // HasFLSChannelStatus is false, using the activity
                                                // mode set just above.
                                                if (!HasFLSChannelStatus && vmmccpTarget.MCCPChannel != null)
                                                {
                                                    vmmccpTarget.MCCPChannel.channel_status__v = RepoMCCP.GetLocalCaluclatedChannelStatus(vmmccpTarget, IsTeamActivityOn);
                                                }
                                            }
                                        }
                                    }
                                }

                                break;
                            }
                            case MCCPTargetFilterType.Product:
                            {
                                string           display_productFilterChannelList = string.Empty;

                                string           productFilterProductId           = filter.ProductId;

                                string           productFilterProductGroupId      = filter.ProductGroupId;

                                // Runs before this product's column sets are built into
                                // ProductsGroupedColumns.
                                CleanupProductsGroupedColumns();

                                IEnumerable<MCCPTargetFilterItem> filterChannels = Filters.Where(x => x.FilterType == MCCPTargetFilterType.Channel);
                                // With exactly one channel filter its id is passed unchanged. With
                                // none or several, every pick-list channel id from index 1 on is
                                // quoted and joined. Example: ids A and B at indexes 1 and 2 give
                                // "'A','B'" once the trailing comma is removed.
                                if (filterChannels != null && filterChannels.Count() == 1)
                                {
                                    MCCPTargetFilterItem item = filterChannels.FirstOrDefault();

                                    display_productFilterChannelList = item.ChannelId;
                                }
                                else
                                {
                                    StringBuilder channelIdSb = new StringBuilder();

                                    // Index 0 is skipped, matching its use as the no-channel
                                    // selection earlier in this method.
                                    for (int i = 1; i < ChannelPickList.Count; i++)
                                    {
                                        channelIdSb.Append("\'").Append(ChannelPickList[i].ChannelId).Append("\'").Append(",");
                                    }

                                    string s = channelIdSb.ToString();

                                    display_productFilterChannelList = s.Remove(s.Length - 1);
                                }

                                // Finds the position of the filtered product and group in
                                // ProductPickList; the selection is assigned only when a match is
                                // found and differs from the current index.
                                if (ProductPickList != null && ProductPickList.Count > 0)
                                {
                                    int index = 0;

                                    bool foundIndex = false;

                                    foreach (MCCPProductPickListItem item in ProductPickList)
                                    {
                                        if (item.GroupId == productFilterProductGroupId && item.ProductId == productFilterProductId)
                                        {
                                            foundIndex = true;

                                            break;
                                        }

                                        index++;
                                    }

                                    if (foundIndex && SelectedProductPickListIndex != index)
                                    {
                                        SelectedProductPickListIndex = index;
                                    }
                                }

                                // Passes the _productMetricsPullinFields field. With several
                                // product filters, each call appends more rows to the targets left
                                // by the previous call.
                                GetMCCPProductsForAllTargets(display_productFilterChannelList, productFilterProductId, productFilterProductGroupId, _productMetricsPullinFields);

                                break;
                            }
                            // Field filters are skipped here and applied together after the loop,
                            // once all channel and product narrowing is done.
                            case MCCPTargetFilterType.Field:
                                break;
                        }
                    }

                    IEnumerable<MCCPTargetFilterItem> fieldTargetFilters = Filters.Where(x => x.FilterType == MCCPTargetFilterType.Field);

                    if (fieldTargetFilters != null && fieldTargetFilters.Count() > 0)
                    {
                        HandleFieldFiltering(fieldTargetFilters.ToList(), true);
                    }

                    // Filters can be empty here after the removals above, which leads to the plain
                    // Target type. Otherwise a product filter takes precedence over a channel
                    // filter, so a product plus a channel filter gives ProductAndTarget.
                    if (Filters != null && Filters.Count > 0)
                    {
                        if (Filters.Where(x => x.FilterType == MCCPTargetFilterType.Product).FirstOrDefault() != null)
                        {
                            RelatedListType = MCCPTargetRelatedListType.ProductAndTarget;
                        }
                        else if (Filters.Where(x => x.FilterType == MCCPTargetFilterType.Channel).FirstOrDefault() != null)
                        {
                            RelatedListType = MCCPTargetRelatedListType.ChannelAndTarget;
                        }
                        else
                        {
                            RelatedListType = MCCPTargetRelatedListType.Target;
                        }
                    }
                    else
                    {
                        RelatedListType = MCCPTargetRelatedListType.Target;
                    }
                }
                else
                {
                    // With no filters, event mode is turned off, the activity mode returns to the
                    // stored setting and InitData runs instead of InitTargetData.
                    IsEventChannel = false;

                    IsTeamActivityOn = MCCPUtils.GetActivityStatus() == MCCPActivityType.TeamActivity;

                    InitData();

                    RelatedListType = MCCPTargetRelatedListType.Target;
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged; the exception is not rethrown, so callers see no
                // failure.
                Logger.Critical("Refilter method in VMMCCPTargets.cs", ex.Message);
            }
        }
    }
}
