/*
 * Supplies the filter side of the MCCP targets view model: localized operator labels, the channel,
 * product, field and operator pick lists, the selected filters, and the tri-state select-all
 * checkbox. Choosing a channel goes through GetPickLists, which runs GetProducts and then
 * GetFields, and afterwards drops selected filters tied to channel or product fields. GetFields
 * rebuilds FieldPickList as one flat list in which disabled group header items come before the
 * selectable fields they group. Field definitions come from object metadata, and channel, priority
 * and product metrics data come from RepoMCCP. AddProductGroupsFilterFields and
 * AddProductFilterInGroup add one product header plus its fields per channel and detail priority,
 * numbering each group with a running ProductIndex.
 */
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using SeltaVo.Api.Model.Ajax.V24_2;
using SeltaVo.Const;
using SeltaVo.Database;
using SeltaVo.Database.Statements;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.MCCP
{
    public partial class VMMCCPTargets : TortenexObservableObject
    {
        /// <summary>
        /// Operator labels are read from the message catalog in the view category, falling back to
        /// the English text given when no entry exists; only this label appends the symbol "
        /// (&lt;=)" after the localized word.
        /// </summary>
        public string LessThanEqualText
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OPR_LESS_THAN_EQUAL, MessageCatalogConstants.MSG_CAT_VIEW, "less or equal") + " (<=)";
            }
        }

        public string ContainsText
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OPR_CONTAINS, MessageCatalogConstants.MSG_CAT_VIEW, "contains");
            }
        }

        public string NotContainsText
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OPR_DOES_NOT_CONTAIN, MessageCatalogConstants.MSG_CAT_VIEW, "does not contain");
            }
        }

        public string StartsWithText
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OPR_STARTS_WITH, MessageCatalogConstants.MSG_CAT_VIEW, "starts with");
            }
        }
        
        /// <summary>
        /// True both when SelectedFilters is unset and when it holds no items, so callers can read
        /// it without a null check of their own.
        /// </summary>
        public bool IsZeroFilters
        {
            get
            {
                return SelectedFilters == null || SelectedFilters.Count == 0;
            }
        }

        public string CreateListIcon
        {
            get
            {
                return _createListIcon;
            }
            set
            {
                SetProperty(ref _createListIcon, value);
            }
        }

        /// <summary>
        /// The setter is private: validity is only derived from CreateListName and is never
        /// assigned from outside.
        /// </summary>
        public bool IsValidCreateListName
        {
            get => _isValidCreateListName;
            private set
            {
                SetProperty(ref _isValidCreateListName, value);
            }
        }

        public string CreateListName
        {
            get
            {
                return _createListName;
            }
            set
            {
                // IsValidCreateListName is recomputed only when SetProperty reports a change; a
                // null, empty or whitespace-only name such as "   " makes it false.
                if (SetProperty(ref _createListName, value))
                {
                    IsValidCreateListName = !String.IsNullOrWhiteSpace(_createListName);
                }
            }
        }

        /// <summary>
        /// Unlike the SetProperty-backed properties above, this and the other list setters raise
        /// PropertyChanged on every assignment, even when the same collection is assigned again.
        /// </summary>
        public ObservableCollection<SeltaVo.Repository.MCCPChannelPickListItem> ChannelPickList
        {
            get
            {
                return _channelPickList;
            }
            set
            {
                _channelPickList = value;
                RaisePropertyChanged("ChannelPickList");
            }
        }

        public ObservableCollection<SeltaVo.Repository.MCCPProductPickListItem> ProductPickList
        {
            get
            {
                return _productPickList;
            }
            set
            {
                _productPickList = value;
                RaisePropertyChanged("ProductPickList");
            }
        }

        public bool ShowProduct
        {
            get
            {
                return _showProduct;
            }

            set
            {
                _showProduct = value;
                RaisePropertyChanged("ShowProduct");
            }
        }

        public ObservableCollection<SeltaVo.Repository.MCCPFieldPickListItem> FieldPickList
        {
            get
            {
                return _fieldPickList;
            }
            set
            {
                _fieldPickList = value;
                RaisePropertyChanged("FieldPickList");
            }
        }

        public ObservableCollection<SeltaVo.Repository.MCCPOperatorPickListItem> OperatorPickList
        {
            get
            {
                return _operatorPickList;
            }
            set
            {
                _operatorPickList = value;
                RaisePropertyChanged("OperatorPickList");
            }
        }

        // The main checkbox that controls all the item checkboxes
        public bool? TargetsSelected
        {
            get
            {
                return _targetsSelected;
            }
            // Null is the indeterminate state; assigning it does not change the individual
            // targets, and UpdateTargetsSelected derives the value from them.
            set
            {
                SetProperty(ref _targetsSelected, value);
            }
        }

        // Compute the state of the main checkbox from the individual selected
        // items, without updating the individual items
        public void UpdateTargetsSelected()
        {
            // Update the state of the main checkbox
            if (Targets.All(i => i.IsSelected))
            {
                // All() is true for an empty Targets collection, so with no targets the main
                // checkbox ends up checked.
                TargetsSelected = true;
            }
            else if (Targets.All(i => !i.IsSelected))
            {
                TargetsSelected = false;
            }
            else
            {
                // A mixed selection, for example 1 of 3 targets selected, fails both All checks
                // and gives null, the indeterminate state.
                TargetsSelected = null;
            }
        }

        public ObservableCollection<VMMCCPTarget> Targets
        {
            get
            {
                return _targets;
            }
            set
            {
                _targets = value;
                RaisePropertyChanged("Targets");
            }
        }
        
        public ObservableCollection<MCCPTargetFilterItem> Filters
        {
            get
            {
                return _filters;
            }
            set
            {
                _filters = value;
                RaisePropertyChanged("Filters");
            }
        }

        public bool IsFilterApplied
        {
            get
            {
                // Reads Filters rather than SelectedFilters.
                return Filters.Count > 0;
            }
        }

        public ObservableCollection<MCCPTargetFilterItem> SelectedFilters
        {
            get
            {
                return _selectedFilters;
            }
            set
            {
                _selectedFilters = value;
                RaisePropertyChanged("SelectedFilters");
            }
        }        

        public bool IsTeamActivityOn
        {
            get
            {
                return _isTeamActivityOn;
            }
            set
            {
                _isTeamActivityOn = value;
                // IsMyActivityOn is computed as the inverse of this flag, so both notifications
                // are raised together to keep bindings on either switch current.
                RaisePropertyChanged("IsTeamActivityOn");
                RaisePropertyChanged("IsMyActivityOn");

                // first manage local state of team activity on
                if (GroupedColumns != null)
                {
                    // Grouped columns are cleared on every assignment, including when the same
                    // value is assigned again.
                    GroupedColumns.Clear();
                }

                // The status model is written only for non-event channels and only when its flag
                // differs, so assigning back the value it already holds does not write it again.
                if (!IsEventChannel && (VMMCCP != null && VMMCCP.VMStatus != null && VMMCCP.VMStatus.IsTeamActivityOn != value))
                {
                    VMMCCP.VMStatus.IsTeamActivityOn = value;
                }
            }
        }

        public bool IsMyActivityOn
        {
            get
            {
                return !IsTeamActivityOn;
            }
        }

        public bool IsActivitySwitchEnabled
        {
            get
            {
                return _isActivitySwitchEnabled;
            }
            set
            {
                _isActivitySwitchEnabled = value;
                RaisePropertyChanged("IsActivitySwitchEnabled");
            }
        }

        public int SelectedStatusIndex
        {
            get
            {
                return _selectedStatusIndex;
            }
            set
            {
                _selectedStatusIndex = value;
                RaisePropertyChanged("SelectedStatusIndex");
                // The index is mirrored into ValueText: a valid index copies that status entry's
                // FieldLabel, while a negative index such as -1, a missing StatusList, or an index
                // past its end sets ValueText to an empty string.
                if (_selectedStatusIndex >= 0 && StatusList != null && StatusList.Count > _selectedStatusIndex)
                {
                    ValueText = StatusList[_selectedStatusIndex].FieldLabel;
                }
                else
                {
                    ValueText = String.Empty;
                }
            }
        }

        public bool ShowStatusCmb
        {
            get
            {
                return _showStatusCmb;
            }
            set
            {
                _showStatusCmb = value;
                RaisePropertyChanged("ShowStatusCmb");
            }
        }

        public bool ShowTeamSwitch 
        {
            get
            {
                // Read from RepoMCCP on each access; GetFields and AddProductFilterInGroup consult
                // it to leave out team fields.
                return RepoMCCP.ShowTeamSwitchOnTargets;
            }
        }

        public int SelectedChannelPickListIndex
        {
            get
            {
                return _selectedChannelPickListIndex;
            }
            set
            {
                // Assignments are ignored entirely while there is no channel to choose, so the
                // stored index and the field list stay as they were.
                if (ChannelPickList == null || ChannelPickList.Count == 0)
                {
                    return;
                }

                _selectedChannelPickListIndex = value;
                RaisePropertyChanged("SelectedChannelPickListIndex");
                // Pick lists are rebuilt first, so GetFields sees the new index. Selected filters
                // on channel and product fields are removed afterwards, because the groups those
                // fields came from have just been replaced.
                GetPickLists();
                CleanupChannelAndProductSelectedFilters();
            }
        }
        /// <summary>
        /// Runs the same steps as the SelectedChannelPickListIndex setter, writing the backing
        /// field directly and raising the same notification.
        /// </summary>
        public void ChangeSelectedChannelPickListIndex(int index)
        {
            if (ChannelPickList == null || ChannelPickList.Count == 0)
            {
                return;
            }

            _selectedChannelPickListIndex = index;
            RaisePropertyChanged("SelectedChannelPickListIndex");
            GetPickLists();
            CleanupChannelAndProductSelectedFilters();
        }

        /// <summary>
        /// Removal is by substring on FieldName: any filter whose FieldName contains "MCCPChannel."
        /// or "MCCPProducts." anywhere is dropped, while filters with a null or empty FieldName are
        /// kept.
        /// </summary>
        internal void CleanupChannelAndProductSelectedFilters()
        {
            if (SelectedFilters != null && SelectedFilters.Count > 0)
            {
                // Remove the Channel fields
                var selectedCycleChannelFilters = SelectedFilters.Where(x => !String.IsNullOrEmpty(x.FieldName) && x.FieldName.Contains("MCCPChannel.")).ToList();
                // Matches were copied with ToList before this loop, since removing from
                // SelectedFilters while enumerating a live Where query over it would break the
                // enumeration.
                if (selectedCycleChannelFilters != null && selectedCycleChannelFilters.Count() > 0)
                {
                    foreach (var item in selectedCycleChannelFilters)
                    {
                        SelectedFilters.Remove(item);
                    }
                }

                // Remove the Product filters
                var selectedCycleProductFilters = SelectedFilters.Where(x => !String.IsNullOrEmpty(x.FieldName) && x.FieldName.Contains("MCCPProducts.")).ToList();
                if (selectedCycleProductFilters != null && selectedCycleProductFilters.Count() > 0)
                {
                    foreach (var item in selectedCycleProductFilters)
                    {
                        SelectedFilters.Remove(item);
                    }
                }
            }
        }

        internal void GetPickLists()
        {
            // GetProducts runs first; GetFields then reads ProductPickList and
            // SelectedProductPickListIndex1 to decide which product groups to build.
            GetProducts();
            GetFields();
        }

        /// <summary>
        /// Builds FieldPickList in display order: a none entry, then either the selected channel's
        /// group or the selected product's groups, then the target group, then pulled address and
        /// tsf groups. Channel, product-group and target fields are kept only if the describe
        /// result of their object lists them.
        /// </summary>
        private void GetFields()
        {
            // Clear all items made
            FieldPickList.Clear();
            // Add default
            MCCPFieldPickListItem noneFieldPickListItem = new MCCPFieldPickListItem()
            {
                FieldName = noneText,
                IsGroupName = false,
                Enabled = true
            };
            // The list is cleared in place beforehand, so the same collection instance is reused;
            // the none entry therefore always sits at index 0, which is the index selected at the
            // end of the method.
            FieldPickList.Add(noneFieldPickListItem);

            // Add channel fields
            // if no product is selected then use the detail_priority and the channel fields
            if (SelectedProductPickListIndex1 == 0 && SelectedChannelPickListIndex > 0)
            {
                // Reached only with product index 0 and a channel index above 0; once a product is
                // chosen, the product branch below runs instead, even if a channel is also chosen.
                if (ChannelPickList != null && ChannelPickList.Count > SelectedChannelPickListIndex)
                {
                    // add the channel group
                    string channelFilterGroup = ChannelPickList[SelectedChannelPickListIndex].ChannelName;
                    MCCPFieldPickListItem filterGroupChannel = new MCCPFieldPickListItem()
                    {
                        FieldName = channelFilterGroup,
                        IsGroupName = true,
                        Enabled = false,
                    };
                    FieldPickList.Add(filterGroupChannel);

                    var targetObjectDesc = _metadataProvider.GetDescribeObjectResult("mc_cycle_plan_channel__v");
                    if (targetObjectDesc != null && targetObjectDesc.Fields != null)
                    {
                        // IsEventChannel is recalculated from the channel's object name each time
                        // this branch runs, and the IsTeamActivityOn setter checks it before
                        // writing the status model.
                        IsEventChannel = ChannelPickList[SelectedChannelPickListIndex].channel_object__v == "event_attendee__v" || ChannelPickList[SelectedChannelPickListIndex].channel_object__v == "em_attendee__v";

                        // MM 25.1 SF add filters on channel groups if no product is selected
                        var channelGroupFields = IsEventChannel ? _channelGroupFields.Where(x => x.StartsWith("team_") || x.StartsWith("zvod_team_")).ToList() : _channelGroupFields;
                        // For event attendee channels only fields starting with "team_" or
                        // "zvod_team_" are kept; the check below then drops the "team_" ones when
                        // ShowTeamSwitch is off, leaving only "zvod_team_" fields in that case.
                        foreach (var targetField in channelGroupFields)
                        {
                            // The prefix tested here is lowercase "team_", while the target and
                            // product loops below test "Team_"; StartsWith with a string argument
                            // is case-sensitive.
                            if (!ShowTeamSwitch && targetField.StartsWith("team_"))
                            {
                                continue;
                            }

                            //Verify field exists
                            Field outputField = targetObjectDesc.Fields.Where(x => x.Name == targetField).FirstOrDefault();
                            // Names in _channelGroupFields that the mc_cycle_plan_channel__v
                            // describe result does not contain add nothing.
                            if (outputField != null)
                            {
                                MCCPFieldPickListItem fieldPickListItem = new MCCPFieldPickListItem()
                                {
                                    SObjectName = "mc_cycle_plan_channel__v",
                                    Name = outputField.Name,
                                    FieldName = outputField.Label,
                                    IsGroupName = false,
                                    Enabled = true,
                                    FieldType = outputField.Type,
                                    Field = outputField,
                                    GroupName = channelFilterGroup
                                };
                                FieldPickList.Add(fieldPickListItem);
                            }
                        }
                    }
                }
            }
            else if (SelectedProductPickListIndex1 > 0) // Add product group fields
            {
                // The selected product's id and group id feed both the product metrics lookup and
                // the product group fields below.
                string productId = ProductPickList[SelectedProductPickListIndex1].ProductId;
                string productGroupId = ProductPickList[SelectedProductPickListIndex1].GroupId;

                // V25.2 - Add the product metrics fields first
                if (VMCyclePlan != null && VMCyclePlan.CyclePlan != null && IsProductMetricsPullinEnabled)
                {
                    // get cycle for the product metrics
                    if (VMMCCP != null && VMMCCP.CurrentMCCyclePlan != null && VMMCCP.CurrentMCCyclePlan.Model != null && VMMCCP.CurrentMCCyclePlan.Model is Model.MMCCyclePlan mmcCyclePlan)
                    {
                        // Product metrics pull-in fields come first in the product branch and need
                        // a cycle plan, the pull-in feature flag and a current MMCCyclePlan model;
                        // their header text comes from GetProductMetricsPullinGroupFieldNameLabel.
                        string cyclePlanNDFilterId = mmcCyclePlan.cycle__v;

                        // With an empty cycle id the repository is not queried and
                        // _productMetricsPullinFields keeps whatever it already held.
                        if (!String.IsNullOrEmpty(cyclePlanNDFilterId))
                        {
                            _productMetricsPullinFields = RepoMCCP.GetProductMetricsPullinFields(cyclePlanNDFilterId, productId, productGroupId);
                        }

                        if (_productMetricsPullinFields != null && _productMetricsPullinFields.Count > 0)
                        {
                            MCCPFieldPickListItem filterGroupProduct = new MCCPFieldPickListItem()
                            {
                                FieldName = GetProductMetricsPullinGroupFieldNameLabel(),
                                IsGroupName = true,
                                Enabled = false,
                            };
                            FieldPickList.Add(filterGroupProduct);

                            foreach (var targetField in _productMetricsPullinFields)
                            {
                                // These fields are not checked against a describe result: a field
                                // the metadata lacks is still listed, with Field null and
                                // FieldType falling back to default(FieldType), and its label
                                // comes from GetObjectFieldLabel with an empty default.
                                Field FieldPickListItem = _metadataProvider.GetObjectField(targetField, "mc_cycle_plan_product__v", true);

                                var objLabel = _metadataProvider.GetObjectFieldLabel(targetField, "mc_cycle_plan_product__v", "");
                                MCCPFieldPickListItem pickFieldPickListItem = new MCCPFieldPickListItem()
                                {
                                    SObjectName = "mc_cycle_plan_product__v",
                                    Name = targetField,
                                    FieldName = objLabel,
                                    IsGroupName = false,
                                    Enabled = true,
                                    Field = FieldPickListItem,
                                    FieldType = FieldPickListItem?.Type ?? default(FieldType)
                                };
                                FieldPickList.Add(pickFieldPickListItem);
                            }
                        }
                    }
                }

                // With a specific channel only that channel's id is used; with channel index 0 the
                // channel ids are fetched from the cycle plan for the selected product and sorted
                // ascending, after both indices are checked against their lists.
                if (SelectedChannelPickListIndex > 0)
                {
                    AddProductGroupsFilterFields(new List<string> { ChannelPickList[SelectedChannelPickListIndex].ChannelId }, productId, productGroupId);
                }
                else if (SelectedChannelPickListIndex == 0 && VMCyclePlan != null && VMCyclePlan.CyclePlan != null && (SelectedProductPickListIndex1 > 0 && ProductPickList != null && ChannelPickList != null && SelectedProductPickListIndex1 < ProductPickList.Count && SelectedChannelPickListIndex < ChannelPickList.Count))
                {
                    var channelProductsInCyclePlan = RepoMCCP.GetChannelIdsForSelectedProduct(ProductPickList[SelectedProductPickListIndex1].ProductId, ProductPickList[SelectedProductPickListIndex1].GroupId, VMCyclePlan.CyclePlan.id);
                    // A null result from the repository stays null through the ?. chain, and
                    // AddProductGroupsFilterFields returns early on null or empty input.
                    var channelIds = channelProductsInCyclePlan?.OrderBy(x => x).ToList();
                    AddProductGroupsFilterFields(channelIds, productId, productGroupId);
                }
            }

            // Each target user (account, address, ...) or asset in there own group
            MCCPFieldPickListItem filterGroupTarget = new MCCPFieldPickListItem()
            {
                FieldName = TargetGroupLable,
                IsGroupName = true,
                Enabled = false
            };
            // The target header is added in every case, after any channel or product groups.
            FieldPickList.Add(filterGroupTarget);

            // Add target fields
            var describeObject = _metadataProvider.GetDescribeObjectResult("mc_cycle_plan_target__v");
            // Target fields, and the pulled account fields inside this check, are all skipped when
            // the mc_cycle_plan_target__v describe result or its field list is missing.
            if (describeObject != null && describeObject.Fields != null)
            {
                foreach (var targetField in TargetGroupFields)
                {
                    // location__v is offered only when at least one target's model is a child
                    // account.
                    if (targetField == "location__v" && Targets.Where(x => x.Model.IsChildAccount == true).Count() == 0)
                    {
                        continue;
                    }

                    // Target fields prefixed "Team_" are hidden when ShowTeamSwitch is off.
                    if (!ShowTeamSwitch && targetField.StartsWith("Team_"))
                    {
                        continue;
                    }

                    //Verify field exists
                    Field outputField = describeObject.Fields.Where(x => x.Name == targetField).FirstOrDefault();
                    // Each listed target field shows the metadata label as FieldName and keeps the
                    // API name as Name.
                    if (outputField != null)
                    {
                        MCCPFieldPickListItem operatorPickItem = new MCCPFieldPickListItem()
                        {
                            SObjectName = "mc_cycle_plan_target__v",
                            Name = outputField.Name,
                            FieldName = outputField.Label,
                            IsGroupName = false,
                            Enabled = true,
                            FieldType = outputField.Type,
                            Field = outputField,
                            GroupName = TargetGroupLable
                        };
                        FieldPickList.Add(operatorPickItem);
                    }
                }

                // Add Pulling field, it should not repeat field from target
                if (PullingFields != null && PullingFields.Count > 0)
                {
                    // Pulled account__v fields join the target group, sorted by DisplayLabel.
                    var pullingFields = PullingFields.Where(x => x.SObjectName == "account__v").OrderBy(x => x.DisplayLabel);
                    if (pullingFields != null && pullingFields.Count() > 0)
                    {
                        foreach (var pullingField in pullingFields)
                        {
                            // Pulled fields use zvodName as Name and still carry SObjectName
                            // mc_cycle_plan_target__v; pullingField.Field must be set, because its
                            // Type is read directly.
                            MCCPFieldPickListItem operatorPickItem = new()
                            {
                                SObjectName = "mc_cycle_plan_target__v",
                                Name = pullingField.zvodName,
                                FieldName = pullingField.DisplayLabel,
                                IsGroupName = false,
                                Enabled = true,
                                FieldType = pullingField.Field.Type,
                                Field = pullingField.Field,
                                GroupName = TargetGroupLable
                            };
                            FieldPickList.Add(operatorPickItem);
                        }
                    }
                }
            }
            
            // Address and tsf pulled fields lie outside the describe check and each get their own
            // header, titled with the SObjectDisplayName of the first field after sorting; an
            // object with no pulled fields gets no header.
            if (PullingFields != null && PullingFields.Count > 0)
            {
                var pullingAddresFields = PullingFields.Where(x => x.SObjectName == "address__v").OrderBy(x => x.DisplayLabel);
                if (pullingAddresFields != null && pullingAddresFields.Count() > 0)
                {
                    MCCPFieldPickListItem filterGroupAddress = new MCCPFieldPickListItem()
                    {
                        FieldName = pullingAddresFields.FirstOrDefault().SObjectDisplayName,
                        IsGroupName = true,
                        Enabled = false,
                    };
                    FieldPickList.Add(filterGroupAddress);

                    foreach (var pullingField in pullingAddresFields)
                    {
                        MCCPFieldPickListItem operatorPickItem = new MCCPFieldPickListItem()
                        {
                            SObjectName = "mc_cycle_plan_target__v",
                            Name = pullingField.zvodName,
                            FieldName = pullingField.DisplayLabel,
                            IsGroupName = false,
                            Enabled = true,
                            FieldType = pullingField.Field.Type,
                            Field = pullingField.Field,
                            GroupName = pullingField.SObjectDisplayName
                        };
                        FieldPickList.Add(operatorPickItem);
                    }
                }

                // Same pattern as the address group, for fields pulled from tsf__v.
                var pullingTsfFields = PullingFields.Where(x => x.SObjectName == "tsf__v").OrderBy(x => x.DisplayLabel);
                if (pullingTsfFields != null && pullingTsfFields.Count() > 0)
                {
                    MCCPFieldPickListItem filterGroupTsf = new MCCPFieldPickListItem()
                    {
                        FieldName = pullingTsfFields.FirstOrDefault().SObjectDisplayName,
                        IsGroupName = true,
                        Enabled = false,
                    };
                    FieldPickList.Add(filterGroupTsf);

                    foreach (var pullingField in pullingTsfFields)
                    {
                        MCCPFieldPickListItem operatorPickItem = new MCCPFieldPickListItem()
                        {
                            SObjectName = "mc_cycle_plan_target__v",
                            Name = pullingField.zvodName,
                            FieldName = pullingField.DisplayLabel,
                            IsGroupName = false,
                            Enabled = true,
                            FieldType = pullingField.Field.Type,
                            Field = pullingField.Field,
                            GroupName = pullingField.SObjectDisplayName
                        };
                        FieldPickList.Add(operatorPickItem);
                    }
                }
            }

            // Selecting index 0 resets the field choice to the none entry, which is always present
            // at this point.
            if (FieldPickList != null && FieldPickList.Count > 0)
            {
                SelectedFieldPickListIndex = 0;
            }

            return;
        }

        /// <summary>
        /// Adds one product header plus its fields per channel, or per detail priority row of a
        /// channel, for the given product and group.
        /// </summary>
        private void AddProductGroupsFilterFields(IList<string> channelIds, string productId, string productGroupId)
        {
            if (channelIds == null || channelIds.Count < 1)
            {
                return;
            }

            // Add product fields
            var productDescrib = _metadataProvider.GetDescribeObjectResult("mc_cycle_plan_product__v");
            if (productDescrib == null || productDescrib.Fields == null)
            {
                return;
            }

            StringBuilder sb = new StringBuilder();

            foreach (string channelId in channelIds)
            {
                // Ids are quoted with apostrophes doubled and joined by commas, for example ids A1
                // and B'2 give 'A1','B''2', before the trailing comma is removed.
                sb.Append("'").Append(channelId?.Replace("'", "''")).Append("',");
            }
            string filter = sb.ToString();

            // The last character is always the trailing comma here, because channelIds holds at
            // least one id by now.
            string tempChannelIdsParam = filter.Remove(filter.Length - 1);

            // _channel_Priorites is replaced on each call with the detail priority rows for these
            // channels, product and group; VMCyclePlan.CyclePlan must be set.
            _channel_Priorites = RepoMCCP.GetChanelPrioritiesDict(tempChannelIdsParam, productId, productGroupId, VMCyclePlan.CyclePlan.id);

            // The detail_priority__v label is looked up once and reused in every group name.
            string detailPriorityLabel = _metadataProvider.GetObjectFieldLabel("detail_priority__v", "mc_cycle_plan_product__v", "");
            // orderedProductIndex counts groups across all channels, not per channel: two priority
            // rows on one channel and one group on the next give ProductIndex 0, 1 and 2.
            var orderedProductIndex = 0;

            for (var i = 0; i < channelIds.Count; i++)
            {
                var channelId = channelIds[i];
                var channelSelectPickListItem = ChannelPickList.Where(x => x.ChannelId == channelId).FirstOrDefault();
                var channelName = channelSelectPickListItem != null ? channelSelectPickListItem.ChannelName : string.Empty;
                var isCallChannel = "call2__v" == channelSelectPickListItem?.channel_object__v;
                // Channel ids not found in ChannelPickList, or whose name is empty, add no group
                // and do not advance the index.
                if (String.IsNullOrEmpty(channelName))
                {
                    continue;
                }

                // 25.1 - Add additional filters by detail priority                
                var productDetailPriorities = _channel_Priorites.Where(x => x.ChannelId == channelId).ToList();
                // A channel with priority rows gets one group per row; a channel without any gets
                // a single group named from the selected product.
                if (productDetailPriorities.Any())
                {
                    foreach (var item in productDetailPriorities)
                    {
                        int? detailPriority = item.DetailPriority;
                        string productChannelDetailPriorityGroupName = string.Empty;
                        var groupId = item.ProductGroupId;                   
                        // The group name comes from the pick list item matching both the row's
                        // group id and product id; no match gives an empty string.
                        string productGroup = ProductPickList.FirstOrDefault(x => x.GroupId == groupId && x.ProductId == item.ProductId)?.GroupName ?? string.Empty;
                        string formattedProductName = ProductPickList[SelectedProductPickListIndex1].FormattedProductName;
                        // For a call channel named Call, formatted product name P, label Detail
                        // Priority and priority 2, the name is "P (Detail Priority 2) @ Call", or
                        // "P (Detail Priority 2) | G @ Call" with group G. Non-call channels and
                        // rows without a priority omit the parenthesis.
                        if (detailPriority != null && isCallChannel)
                        {
                            productChannelDetailPriorityGroupName = string.IsNullOrEmpty(groupId) ? $"{formattedProductName} ({detailPriorityLabel} {detailPriority}) @ {channelName}" :
                                                                        $"{formattedProductName} ({detailPriorityLabel} {detailPriority}) | {productGroup} @ {channelName}";
                        }
                        else
                        {
                            productChannelDetailPriorityGroupName = string.IsNullOrEmpty(groupId) ? formattedProductName + " @ " + channelName :
                                                                        $"{formattedProductName} | {productGroup} @ {channelName}";
                        }

                        AddProductFilterInGroup(productChannelDetailPriorityGroupName, orderedProductIndex, productDescrib, isCallChannel);
                        orderedProductIndex++;
                    }
                }
                else
                {
                    // Without priority rows the name uses ProductName rather than
                    // FormattedProductName, for example "P | G @ Call" when the product has a
                    // group id.
                    string productChannelDetailPriorityGroupName = string.IsNullOrEmpty(ProductPickList[SelectedProductPickListIndex1].GroupId) ? ProductPickList[SelectedProductPickListIndex1].ProductName + " @ " + channelName :
                                                                        ProductPickList[SelectedProductPickListIndex1].ProductName + " | " + ProductPickList[SelectedProductPickListIndex1].GroupName + " @ " + channelName;

                    AddProductFilterInGroup(productChannelDetailPriorityGroupName, orderedProductIndex, productDescrib, isCallChannel);
                    orderedProductIndex++;
                }
            }
        }

        /// <summary>
        /// Adds a disabled header, then every field from _productGroupFields that the product
        /// describe result contains, tagging each with the header text as GroupName and with
        /// productIndex as ProductIndex.
        /// </summary>
        private void AddProductFilterInGroup(string groupName, int productIndex, DescribeObjectResult productDescrib, bool isCallChannel)
        {
            MCCPFieldPickListItem filterGroupProduct = new MCCPFieldPickListItem()
            {
                FieldName = groupName,
                IsGroupName = true,
                Enabled = false,
            };
            FieldPickList.Add(filterGroupProduct);

            foreach (var targetField in _productGroupFields)
            {
                if (!ShowTeamSwitch && targetField.StartsWith("Team_"))
                {
                    continue;
                }

                // only for call channels
                if (targetField == "detail_priority__v" && !isCallChannel)
                {
                    // detail_priority__v is offered only under call channels, matching the group
                    // names, which show a priority only for call channels.
                    continue;
                }

                //Verify field exists
                Field outputField = productDescrib.Fields.Where(x => x.Name == targetField).FirstOrDefault();
                // Fields the mc_cycle_plan_product__v describe result does not contain are
                // skipped.
                if (outputField != null)
                {
                    MCCPFieldPickListItem operatorPickItem = new MCCPFieldPickListItem()
                    {
                        SObjectName = "mc_cycle_plan_product__v",
                        Name = outputField.Name,
                        FieldName = outputField.Label,
                        IsGroupName = false,
                        Enabled = true,
                        FieldType = outputField.Type,
                        Field = outputField,
                        GroupName = groupName,
                        ProductIndex = productIndex
                    };
                    FieldPickList.Add(operatorPickItem);
                }
            }
        }

        /// <summary>
        /// Returns an empty string unless both a product and a channel past index 0 are selected
        /// and both indices fall within their lists; otherwise "ProductName @ ChannelName", or
        /// "ProductName | GroupName @ ChannelName" when the product has a group id.
        /// </summary>
        private string GetProductGroupFieldNameLabel()
        {
            string groupName = string.Empty;
            if (SelectedChannelPickListIndex > 0 && SelectedProductPickListIndex1 > 0 && ProductPickList != null && ChannelPickList != null && SelectedProductPickListIndex1 < ProductPickList.Count && SelectedChannelPickListIndex < ChannelPickList.Count)
            {
                groupName = string.IsNullOrEmpty(ProductPickList[SelectedProductPickListIndex1].GroupId) ? ProductPickList[SelectedProductPickListIndex1].ProductName + " @ " + ChannelPickList[SelectedChannelPickListIndex].ChannelName :
                                      ProductPickList[SelectedProductPickListIndex1].ProductName + " | " + ProductPickList[SelectedProductPickListIndex1].GroupName + " @ " + ChannelPickList[SelectedChannelPickListIndex].ChannelName;
            }

            return groupName;
        }

        /// <summary>
        /// Same naming without the channel part, for example "P" or "P | G"; it titles the product
        /// metrics group and is empty when no valid product is selected.
        /// </summary>
        private string GetProductMetricsPullinGroupFieldNameLabel()
        {
            string groupName = string.Empty;
            if (SelectedProductPickListIndex1 > 0 && ProductPickList != null && SelectedProductPickListIndex1 < ProductPickList.Count)
            {
                groupName = string.IsNullOrEmpty(ProductPickList[SelectedProductPickListIndex1].GroupId) ? ProductPickList[SelectedProductPickListIndex1].ProductName :
                                      ProductPickList[SelectedProductPickListIndex1].ProductName + " | " + ProductPickList[SelectedProductPickListIndex1].GroupName;
            }

            return groupName;
        }
    }
}
