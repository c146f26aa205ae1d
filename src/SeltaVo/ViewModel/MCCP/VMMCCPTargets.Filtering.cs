/*
 * Applies the filter popup's choices to the cycle plan's target list. OnApplyCommand rebuilds
 * Filters on each apply: it resets the target data, adds a channel filter and attaches each
 * target's channel record, adds a product filter and loads product data, then passes the chosen
 * field filters to HandleFieldFiltering. Last, it picks the related-list layout from the filter
 * kinds now in Filters. HandleFieldFiltering turns each field filter into an expression through
 * ConvertToMCCPTargetGenericFilter, and FilterTargetData narrows Targets in place. Targets is
 * cleared and refilled at each step, so every step only sees the targets that survived the step
 * before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using SeltaVo.Model.MCCP;
using SeltaVo.Model.MedicalEvent;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Utils;
using SeltaVo.ViewModel;
using System.Text;
using Prism.Events;
using SeltaVo.Service.MsgHub;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using SeltaVo.Service.Events;
using SeltaVo.Service.MefExtension;
using System.Text.RegularExpressions;

namespace SeltaVo.ViewModel.MCCP
{
    public partial class VMMCCPTargets : TortenexObservableObject
    {
        #region Methods

        /// <summary>
        /// Rebuilds Filters and Targets from the channel and product pick list selections and
        /// SelectedFilters. When isPersist is true, the existing grouped channel and product
        /// columns are not cleaned up. Any exception is logged and swallowed, and the finally block
        /// closes the popup in every case.
        /// </summary>
        internal void OnApplyCommand(bool isPersist)
        {
            try
            {
                // The activity switch is re-enabled on every apply, and only an event channel
                // selection below turns it off again.
                IsActivitySwitchEnabled = true;
                if (Filters != null)
                {
                    // Filters is cleared first, so the duplicate checks below compare only against
                    // filters added during this call.
                    Filters.Clear();

                    //call initTargetData to clear the target data so need to initialize them before filtering
                    InitTargetData();
                }

                // Index 0 of ChannelPickList is the all-channels entry, so a channel filter is
                // only built for a specific channel, meaning an index from 1 to Count-1.
                if (SelectedChannelPickListIndex > 0
                    && ChannelPickList != null
                    && ChannelPickList.Count > 0
                    && SelectedChannelPickListIndex < ChannelPickList.Count)
                {
                    MCCPTargetFilterItem channelFilterItem = new MCCPTargetFilterItem
                    {
                        FilterType = MCCPTargetFilterType.Channel,
                        FilterText = ChannelPickList[SelectedChannelPickListIndex].ChannelName,
                        ChannelId = ChannelPickList[SelectedChannelPickListIndex].ChannelId
                    };


                    // A channel whose object is "event_attendee__v" or "em_attendee__v" forces
                    // team activity on and locks the switch. Any other channel takes its activity
                    // status from MCCPUtils.GetActivityStatus.
                    IsEventChannel = (ChannelPickList[SelectedChannelPickListIndex].channel_object__v == "event_attendee__v" || ChannelPickList[SelectedChannelPickListIndex].channel_object__v == "em_attendee__v");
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
                    // To prevent adding same channel filter
                    if (!FiltersContainsFilterItem(channelFilterItem))
                    {
                        Filters.Add(channelFilterItem);
                        //1. To add channel RelatedListItems to the related target data, need remove old channel related list items
                        if (!isPersist)
                        {
                            CleanupChannelGroupedColumns();
                        }

                        //2. Get target channel data
                        if (SelectedProductPickListIndex1 <= 0)
                        {
                            // Channel records are attached here only when no product is selected,
                            // meaning the product index is 0 or less. When a product is chosen,
                            // the product branch below loads the data instead.
                            if (VMCyclePlan != null && VMCyclePlan.CyclePlan != null)
                            {
                                // Each target is matched to a channel record whose
                                // cycle_plan_target__v equals the target's Model.id. It takes the
                                // first match, or null when there is none.
                                IList<MMCCyclePlanChannel> channels = RepoMCCP.GetMCCPChannelByPlanAndChannel(VMCyclePlan.CyclePlan.id, ChannelPickList[SelectedChannelPickListIndex].ChannelId);
                                if (channels != null && channels.Count > 0)
                                {
                                    foreach (VMMCCPTarget target in Targets)
                                    {
                                        target.MCCPChannel = channels.Where(x => x.cycle_plan_target__v == target.Model.id).FirstOrDefault();
                                    }
                                    // Targets with no record for this channel are dropped. The
                                    // matches are copied to a list before Targets is cleared and
                                    // refilled. For example, 10 targets with 6 matching records
                                    // leave 6 targets.
                                    List<VMMCCPTarget> targets = Targets?.Where(x => x.MCCPChannel != null)?.ToList();
                                    Targets.Clear();
                                    foreach (VMMCCPTarget target in targets)
                                    {
                                        Targets.Add(target);
                                        // Without FLS channel status, channel_status__v is
                                        // computed locally from the target and IsTeamActivityOn,
                                        // so that flag has to be set above before this loop runs.
                                        if (!HasFLSChannelStatus && target.MCCPChannel != null)
                                        {
                                            target.MCCPChannel.channel_status__v = RepoMCCP.GetLocalCaluclatedChannelStatus(target, IsTeamActivityOn);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }


                // Product index 0 is skipped in the same way as channel index 0, so valid product
                // indexes run from 1 to Count-1.
                if (SelectedProductPickListIndex1 > 0
                    && ProductPickList != null
                    && ProductPickList.Count > 0
                    && SelectedProductPickListIndex1 < ProductPickList.Count)
                {
                    // A product in a group is shown as "ProductName | GroupName", otherwise by its
                    // name alone. For example, product "A" in group "G" gives "A | G".
                    MCCPTargetFilterItem productFilterItem = new MCCPTargetFilterItem
                    {
                        FilterType = MCCPTargetFilterType.Product,
                        FilterText = string.IsNullOrEmpty(ProductPickList[SelectedProductPickListIndex1].GroupId) ? ProductPickList[SelectedProductPickListIndex1].ProductName : ProductPickList[SelectedProductPickListIndex1].ProductName + " | " + ProductPickList[SelectedProductPickListIndex1].GroupName,
                        ProductId = ProductPickList[SelectedProductPickListIndex1].ProductId,
                        ProductGroupId = ProductPickList[SelectedProductPickListIndex1].GroupId
                    };

                    // To prevent adding same product filter
                    if (!FiltersContainsFilterItem(productFilterItem))
                    {
                        Filters.Add(productFilterItem);
                        //1. To add product channel RelatedListItems to the spedific target data if channel filter selected previously
                        if (!isPersist)
                        {
                            CleanupProductsGroupedColumns();
                        }

                        // Product data is loaded only when a channel is selected, and that
                        // includes index 0, which means all channels.
                        if (SelectedChannelPickListIndex >= 0
                            && ChannelPickList != null
                            && ChannelPickList.Count > SelectedChannelPickListIndex)
                        {
                            if (VMCyclePlan != null && VMCyclePlan.CyclePlan != null)
                            {
                                // 2. Get product for target channel data
                                string targetChannel = string.Empty, productId = string.Empty, productGroupId = string.Empty;
                                productId = ProductPickList[SelectedProductPickListIndex1].ProductId;
                                productGroupId = ProductPickList[SelectedProductPickListIndex1].GroupId;

                                // ALL channels selected, then need to retrieve all related list items for each target 
                                // and group all target channel products in related list target
                                // Else if specific channel selected then retrieve product with selected channel for the current target 
                                // and insert/group them in related list target
                                if (SelectedChannelPickListIndex == 0)
                                {
                                    // Joins the id of every channel after index 0 as quoted,
                                    // comma-separated text, then removes the trailing comma. For
                                    // example, ids C1 and C2 give 'C1','C2'.
                                    StringBuilder sb = new StringBuilder();
                                    for (int i = 1; i < ChannelPickList.Count; i++)
                                    {
                                        //Current index 0 is User Task, All Channels, skip it
                                        sb.Append('\'').Append(ChannelPickList[i].ChannelId).Append("',");
                                    }
                                    targetChannel = sb.ToString().Remove(sb.Length - 1);
                                }
                                else
                                {
                                    // A specific channel is passed as its bare id, without the
                                    // quotes used for the list above.
                                    targetChannel = ChannelPickList[SelectedChannelPickListIndex].ChannelId;
                                }
                                // One call serves both cases: targetChannel holds either a single
                                // id or the quoted list of all channel ids.
                                GetMCCPProductsForAllTargets(targetChannel, productId, productGroupId, _productMetricsPullinFields);
                            }
                        }
                    }
                }

                // Applying selected filter(s) to filter data
                if (SelectedFilters != null && SelectedFilters.Count > 0)
                {
                    // A copy of SelectedFilters is passed with isRefilter false, so each filter is
                    // also recorded in Filters after it has narrowed Targets.
                    HandleFieldFiltering(SelectedFilters.ToList(), false);
                }

                RaisePropertyChanged(nameof(IsZeroFilters));
                if (Filters != null && Filters.Count > 0)
                {
                    // A product filter takes precedence, giving ProductAndTarget even when a
                    // channel filter is also present. A channel filter alone gives
                    // ChannelAndTarget, and anything else gives Target.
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
            catch (System.Exception ex)
            {
                // Only the exception message is logged. Filters and Targets may be left partly
                // applied.
                Logger.Critical("OnApplyCommand method in VMMCCPTargets.cs", ex.Message);
            }
            finally
            {
                // The popup closes even when applying the filters failed.
                DisplayFilterPopup = false;
            }
        }
        // Do field filtering and Product Metrics Pullin filtering
        // Burst out into two filtering sections based on product metrics filtering flag
        // Join product filters with same product index using And
        // Join product filters with different product index using Or
        private void HandleFieldFiltering(List<MCCPTargetFilterItem> filters, bool isRefilter)
        {
            // A null or empty list does nothing. With isRefilter true the filters only narrow
            // Targets; with false each one is also added to Filters afterwards.
            if (filters != null && filters.Count > 0)
            {
                // Seperate Data Product Pull in Filters from other normal filters
                List<MCCPTargetFilterItem> dataFilters = filters.Where(x => x.IsProductFilter == true)?.ToList() ?? null;
                // Filters are split on IsProductFilter. Product filters are merged into one
                // expression and applied once. Normal filters are applied one pass each, and since
                // each pass narrows Targets further, they combine as AND.
                List<MCCPTargetFilterItem> normalFilters = filters.Where(x => x.IsProductFilter == false)?.ToList() ?? null;

                // Aggregate the Product Metrics pullin filters to filterss that will be avaialble to all products
                if (dataFilters != null && dataFilters.Count() > 0)
                {
                    // Replicate new product metrics pullin filters for each existing product group 
                    List<MCCPTargetFilterItem> productMetricsPullinFilters = dataFilters.Where(x => x.IsProductMetricsPullinField == true)?.ToList() ?? null;
                    // Each product metrics pullin filter is taken out and replaced by one copy per
                    // product group, with ProductIndex from 0 to _productGroupCount-1. For
                    // example, a count of 3 gives copies with indexes 0, 1 and 2. The copies do
                    // not carry over the filter's IsProductFilter or IsProductMetricsPullinField
                    // values.
                    if (productMetricsPullinFilters != null && productMetricsPullinFilters.Count > 0 && _productGroupCount > 0)
                    {
                        foreach (var filter in productMetricsPullinFilters)
                        {
                            // Remove the original filter item
                            if (dataFilters.Contains(filter))
                            {
                                dataFilters.Remove(filter);
                            }

                            // Add replications
                            for (int i = 0; i < _productGroupCount; i++)
                            {
                                var addedFilter = new MCCPTargetFilterItem
                                {
                                    FilterText = filter.FilterText,
                                    FilterType = filter.FilterType,
                                    FieldName = filter.FieldName,
                                    ComparisonOperator = filter.ComparisonOperator,
                                    ComparisonValue = filter.ComparisonValue,
                                    ComparisonValueType = filter.ComparisonValueType,
                                    ProductIndex = i,
                                };
                                dataFilters.Add(addedFilter);
                            }
                        }
                    }

                    // Group the filters by ProductIndex
                    var productFilters = dataFilters.GroupBy(x => x.ProductIndex);

                    // Filters that share a ProductIndex are joined with AndAlso, and the groups
                    // are joined with OrElse. For example, A and B at index 0 with C at index 1
                    // give (A AndAlso B) OrElse C.
                    if (productFilters != null && productFilters.Count() > 0)
                    {
                        MCCPTargetGenericFilters<VMMCCPTarget> mccpTargetsFilter = null;
                        Expression productMetricsPullinMergedFilter = null;

                        // Merge filters cross different filter items with Or condition
                        foreach (var groupedFilters in productFilters)
                        {
                            Expression groupFilterItemsMergedFilter = null;
                            if (mccpTargetsFilter != null)
                            {
                                // One filter object is reused for every conversion. Its BodyFilter
                                // is reset so that a condition from an earlier filter is not
                                // merged a second time.
                                mccpTargetsFilter.BodyFilter = null;
                            }

                            if (groupedFilters.Count() > 0)
                            {
                                // Merge filters from with And condition from same filter items with same product index
                                foreach (var filter in groupedFilters.ToList())
                                {
                                    if (mccpTargetsFilter != null)
                                    {
                                        mccpTargetsFilter.BodyFilter = null;
                                    }
                                    // On the first call this creates mccpTargetsFilter through
                                    // ref, and every later filter reuses that same object.
                                    ConvertToMCCPTargetGenericFilter(filter, ref mccpTargetsFilter);
                                    if (mccpTargetsFilter != null && mccpTargetsFilter.BodyFilter != null)
                                    {
                                        groupFilterItemsMergedFilter = (groupFilterItemsMergedFilter == null ? mccpTargetsFilter.BodyFilter : Expression.AndAlso(groupFilterItemsMergedFilter, mccpTargetsFilter.BodyFilter));
                                    }
                                }
                            }

                            if (groupFilterItemsMergedFilter != null)
                            {
                                productMetricsPullinMergedFilter = (productMetricsPullinMergedFilter == null ? groupFilterItemsMergedFilter : Expression.OrElse(productMetricsPullinMergedFilter, groupFilterItemsMergedFilter));
                            }
                        }

                        // mccpTargetsFilter cannot be null here, because a merged filter exists
                        // only after at least one conversion ran. The whole AND/OR tree is applied
                        // to Targets in one pass.
                        if (productMetricsPullinMergedFilter != null)
                        {
                            mccpTargetsFilter.BodyFilter = productMetricsPullinMergedFilter;
                            FilterTargetData(mccpTargetsFilter);
                        }
                    }
                }


                if (normalFilters != null && normalFilters.Count() > 0)
                {
                    foreach (var filter in normalFilters)
                    {
                        // Each normal filter gets a fresh filter object and its own pass over
                        // Targets.
                        MCCPTargetGenericFilters<VMMCCPTarget> mccpTargetsFilter = null;
                        ConvertToMCCPTargetGenericFilter(filter, ref mccpTargetsFilter);
                        FilterTargetData(mccpTargetsFilter);
                    }
                }

                // The original filters list is recorded, not the per-group copies, because the
                // copies were only added to dataFilters.
                if (!isRefilter)
                {
                    foreach (var filter in filters)
                    {
                        AddSelectedFilterToFilters(filter);
                    }
                }
            }
        }

        /// <summary>
        /// Creates sfilter if it is null, then adds one condition for sf. Comparison operators use
        /// the overload that takes an ExpressionType and a value type. Contains, NotContain and
        /// StartsWith use the overload that takes the operation as a string.
        /// </summary>
        private void ConvertToMCCPTargetGenericFilter(MCCPTargetFilterItem sf, ref MCCPTargetGenericFilters<VMMCCPTarget> sfilter)
        {
            // Init MCCCTargetGenericFilter
            if (sfilter == null)
            {
                sfilter = new MCCPTargetGenericFilters<VMMCCPTarget>();
            }
            switch (sf.ComparisonOperator)
            {
                case MCCPExpressionType.Equal:
                    sfilter.Add(sf.FieldName, ExpressionType.Equal, sf.ComparisonValue, sf.ComparisonValueType, sf.ProductIndex);
                    break;
                case MCCPExpressionType.NotEqual:
                    sfilter.Add(sf.FieldName, ExpressionType.NotEqual, sf.ComparisonValue, sf.ComparisonValueType, sf.ProductIndex);
                    break;
                case MCCPExpressionType.GreaterThan:
                    sfilter.Add(sf.FieldName, ExpressionType.GreaterThan, sf.ComparisonValue, sf.ComparisonValueType, sf.ProductIndex);
                    break;
                case MCCPExpressionType.GreaterThanOrEqual:
                    sfilter.Add(sf.FieldName, ExpressionType.GreaterThanOrEqual, sf.ComparisonValue, sf.ComparisonValueType, sf.ProductIndex);
                    break;
                case MCCPExpressionType.LessThan:
                    sfilter.Add(sf.FieldName, ExpressionType.LessThan, sf.ComparisonValue, sf.ComparisonValueType, sf.ProductIndex);
                    break;
                case MCCPExpressionType.LessThanOrEqual:
                    sfilter.Add(sf.FieldName, ExpressionType.LessThanOrEqual, sf.ComparisonValue, sf.ComparisonValueType, sf.ProductIndex);
                    break;
                case MCCPExpressionType.Contains:
                    sfilter.Add(sf.FieldName, sf.ComparisonValue, sf.ProductIndex, "Contains");
                    break;
                case MCCPExpressionType.NotContain:
                    sfilter.Add(sf.FieldName, sf.ComparisonValue, sf.ProductIndex, "NotContain");
                    break;
                case MCCPExpressionType.StartsWith:
                    sfilter.Add(sf.FieldName, sf.ComparisonValue, sf.ProductIndex, "StartsWith");
                    break;
                // Any other operator adds no condition to sfilter.
                default:
                    break;
            }
        }

        /// <summary>
        /// Narrows Targets in place with sfilter's expression, evaluated in memory through
        /// AsQueryable. When nothing matches, Targets ends up empty. Exceptions are swallowed.
        /// </summary>
        private void FilterTargetData(MCCPTargetGenericFilters<VMMCCPTarget> sfilter)
        {
            try
            {
                if (Targets != null && Targets.Count > 0)
                {
                    // The result is materialized before Targets is cleared, so an expression that
                    // throws while evaluating leaves Targets unchanged.
                    List<VMMCCPTarget> filteredTargets = Targets.AsQueryable().Where(sfilter.GetExpression()).ToList();
                    Targets.Clear();
                    if (filteredTargets != null && filteredTargets.Count > 0)
                    {
                        foreach (VMMCCPTarget target in filteredTargets)
                        {
                            Targets.Add(target);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds the selected filter to Filters unless it is already present or its channel/product filter is missing
        /// </summary>
        private void AddSelectedFilterToFilters(MCCPTargetFilterItem sf)
        {
            //Check if current selected filter already in Filter list
            if (!FiltersContainsFilterItem(sf))
            {
                // A filter with no FieldName skips both checks below and is added as long as it is
                // not already in Filters.
                if (!string.IsNullOrEmpty(sf.FieldName))
                {
                    //If fieldName contains MCCPChannel., skip the filter when no channel filter is present
                    if (sf.FieldName.Contains("MCCPChannel."))
                    {
                        // A field under MCCPChannel is kept only when Filters already holds a
                        // channel filter. OnApplyCommand adds channel and product filters before
                        // field filters, so this check sees the current apply's selections.
                        List<MCCPTargetFilterItem> channelFilters = Filters.Where(x => x.FilterType == MCCPTargetFilterType.Channel)?.ToList() ?? null;
                        if (channelFilters == null || channelFilters.Count() == 0)
                        {
                            return;
                        }
                    }

                    //If fieldName contains MCCPProducts., do the similar check for product filter
                    if (sf.FieldName.Contains("MCCPProducts."))
                    {
                        // A field under MCCPProducts needs a product filter in the same way. A
                        // field name that matches both checks must pass both.
                        List<MCCPTargetFilterItem> productFilters = Filters.Where(x => x.FilterType == MCCPTargetFilterType.Product)?.ToList() ?? null;
                        if (productFilters == null || productFilters.Count() == 0)
                        {
                            return;
                        }
                    }
                }
                Filters.Add(sf);
            }
        }

        #endregion
    }
}
