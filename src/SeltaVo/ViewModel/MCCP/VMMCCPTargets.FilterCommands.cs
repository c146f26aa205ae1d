/*
 * Handles the targets view model's user commands: sorting the target list from a column header,
 * building field filters from the filter editor, and choosing visible columns in a column
 * selector. Sorting reads the sort parameter attached to the clicked header, moves the sort arrow
 * from the previously active header to it, and replaces the order of the Targets collection. The
 * filter command turns the chosen field, operator and typed text into a filter item that holds a
 * property path, a typed comparison value and a display label, then adds it to SelectedFilters
 * unless an equal one exists. Column selection edits copies in GroupedColumns, which are written
 * back to the stored per-channel or per-product column lists only when Done is pressed.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Localization;
using SeltaVo.Model.MCCP;
using SeltaVo.Repository;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.MCCP;
using SeltaVo.ViewModel.Services;
using Windows.Foundation;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Localization;
using VOFieldType = global::Metadata.SeltaVo.Metadata.VaultObject.FieldType;

namespace SeltaVo.ViewModel.MCCP
{
    public partial class VMMCCPTargets : TortenexObservableObject
    {
        /// <summary>
        /// Sorts Targets by the column whose header was clicked, using the
        /// MCCPTargetsRelatedListSortCmdParam stored in the header's Tag. When revert is true the
        /// stored direction is flipped first, so repeated calls on the same header toggle between
        /// ascending and descending, and the flipped direction stays on the param. Any exception is
        /// swallowed, and the list keeps its previous order.
        /// </summary>
        public void ApplyColumnSorting(TortenexSunriseHeader sender, bool revert)
        {
            try
            {
                // A header without a sort parameter in its Tag is ignored, so neither the arrows
                // nor the list change.
                if (sender != null
                   && sender.Tag != null
                   && sender.Tag is MCCPTargetsRelatedListSortCmdParam)
                {
                    // Clears the arrows on the previously active header before marking the new
                    // one. CurrentSortButton must already be set, because a null value throws here
                    // and the catch ends the call without sorting.
                    CurrentSortButton.ShowSortUp = false;
                    CurrentSortButton.ShowSortDown = false;

                    MCCPTargetsRelatedListSortCmdParam param = sender.Tag as MCCPTargetsRelatedListSortCmdParam;
                    // Example: a param with Ascending true and revert true becomes descending, so
                    // the down arrow is shown and the descending branch below runs.
                    if (revert)
                    {
                        param.Ascending = !param.Ascending;
                    }
                    if (param.Ascending == true)
                    {
                        sender.ShowSortUp = true;
                        sender.ShowSortDown = false;
                    }
                    else
                    {
                        sender.ShowSortUp = false;
                        sender.ShowSortDown = true;
                    }
                    // Remembered so the next sort can clear this header's arrows.
                    CurrentSortButton = sender;

                    string fieldName = param.FieldName;
                    List<VMMCCPTarget> sortedTargets = null;
                    // The prefix check ignores case, so a user language such as "ja-JP" or "JA"
                    // selects the furigana ordering. A null language counts as not Japanese.
                    bool isJapanese = _metadataProvider.GetUserInfo().userLanguage?.StartsWith("JA",StringComparison.OrdinalIgnoreCase) == true;
                    if (param.Ascending)
                    {
                        // The account name column gets its own ordering only when child accounts
                        // are supported. Every other column, and this column without child account
                        // support, goes through GetSortedTargets with the product index from the
                        // header.
                        if (fieldName == "Account.formatted_name__v" && IsChildAccountSupported)
                        {
                            if (isJapanese && IsChildAccountSupported)
                            {
                                // Sorts first by the furigana reading and breaks ties by the
                                // display name, which for a child account is parent_child_name__v
                                // instead of the account's formatted name. Targets without a Model
                                // or Account are left out.
                                sortedTargets = Targets.Where(x => x.Model != null && x.Account != null).OrderBy(x => x.Model.furigana__v).ThenBy(x => x.Model.IsChildAccount ? x.Model.parent_child_name__v : x.Account.formatted_name__v).ToList();
                            }
                            else
                            {
                                // Here targets whose account formatted name is empty are also left
                                // out, so only named accounts are in the list passed on.
                                sortedTargets = Targets.Where(x => x.Account != null && !String.IsNullOrEmpty(x.Account.formatted_name__v) && x.Model != null).OrderBy(x => x.Model.IsChildAccount ? x.Model.parent_child_name__v : x.Account.formatted_name__v).ToList();
                            }
                        }
                        else
                        {
                            sortedTargets = GetSortedTargets(fieldName, param.ProductIndex, false);
                        }
                    }
                    else
                    {
                        if (fieldName == "Account.formatted_name__v" && IsChildAccountSupported)
                        {
                            if (isJapanese && IsChildAccountSupported)
                            {
                                // Same ordering as the ascending Japanese case, with both keys
                                // reversed.
                                sortedTargets = Targets.Where(x => x.Model != null && x.Account != null).OrderByDescending(x => x.Model.furigana__v).ThenByDescending(x => x.Model.IsChildAccount ? x.Model.parent_child_name__v : x.Account.formatted_name__v).ToList();
                            }
                            else
                            {
                                sortedTargets = Targets.Where(x => x.Account != null && !String.IsNullOrEmpty(x.Account.formatted_name__v) && x.Model != null).OrderByDescending(x => x.Model.IsChildAccount ? x.Model.parent_child_name__v : x.Account.formatted_name__v).ToList();
                            }
                        }
                        else
                        {
                            // The last argument asks GetSortedTargets for descending order, the
                            // opposite of the flag passed in the ascending branch.
                            sortedTargets = GetSortedTargets(fieldName, param.ProductIndex, true);
                        }
                    }

                    Targets.ReplaceForSorting(sortedTargets);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Header that currently shows a sort arrow. ApplyColumnSorting reads it to clear the old
        /// arrows and then replaces it with the clicked header.
        /// </summary>
        public TortenexSunriseHeader CurrentSortButton { get; set; }

        /// <summary>
        /// Created on first access and cached in the backing field, so every binding gets the same
        /// command instance. The other command properties below work the same way.
        /// </summary>
        public CommunityToolkit.Mvvm.Input.RelayCommand<Button> ChannelGroupButtonClickedCommand
        {
            get
            {
                if (_channelGroupButtonClickedCommand == null)
                {
                    _channelGroupButtonClickedCommand = new CommunityToolkit.Mvvm.Input.RelayCommand<Button>(OnChannelGroupButtonClickedCommand);
                }
                return _channelGroupButtonClickedCommand;
            }
        }
        /// <summary>
        /// Prepares the column selector for the channel list, then asks the view to open it. The
        /// stored columns for the current team-activity mode are copied into GroupedColumns as new
        /// objects, so ticking boxes in the selector changes only the copies until Done writes them
        /// back.
        /// </summary>
        private void OnChannelGroupButtonClickedCommand(Button sender)
        {
            if (this.GroupedColumns != null && this.ChannelGroupedColumns != null)
            {
                // Clearing first means the selector never shows columns left over from an earlier
                // opening or from the other mode.
                this.GroupedColumns.Clear();
                // The stored lists are keyed by the team-activity flag. If the key for the current
                // mode is missing, GroupedColumns stays empty.
                if (IsTeamActivityOn && this.ChannelGroupedColumns.ContainsKey(true))
                {
                    foreach (MCCPGroupedColumn col in this.ChannelGroupedColumns[true])
                    {
                        MCCPGroupedColumn newCol = new MCCPGroupedColumn()
                        {
                            ColumnDisplayName = col.ColumnDisplayName,
                            ColumnName = col.ColumnName,
                            FieldName = col.FieldName,
                            IsTempSelected = col.IsTempSelected,
                            IsSelected = col.IsSelected
                        };
                        this.GroupedColumns.Add(newCol);
                    }
                }
                else if (!IsTeamActivityOn && this.ChannelGroupedColumns.ContainsKey(false))
                {
                    foreach (MCCPGroupedColumn col in this.ChannelGroupedColumns[false])
                    {
                        MCCPGroupedColumn newCol = new MCCPGroupedColumn()
                        {
                            ColumnDisplayName = col.ColumnDisplayName,
                            ColumnName = col.ColumnName,
                            FieldName = col.FieldName,
                            IsTempSelected = col.IsTempSelected,
                            IsSelected = col.IsSelected
                        };
                        this.GroupedColumns.Add(newCol);
                    }
                }
            }
            // The open request is raised even when either column collection is null, and
            // GroupedColumns is then left as it was.
            if (OpenColumnSelector != null)
            {
                OpenColumnSelector(sender);
            }
        }

        public CommunityToolkit.Mvvm.Input.RelayCommand AddSelectedFilterCommand
        {
            get
            {
                if (_addSelectedFilterCommand == null)
                {
                    _addSelectedFilterCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(OnAddSelectedFilterCommand);
                }
                return _addSelectedFilterCommand;
            }
        }
        /// <summary>
        /// Builds one field filter from the editor state and appends it to SelectedFilters. The
        /// selected field decides the property path the filter compares on, the field type decides
        /// how ValueText is parsed into a typed value, and the field, operator and text make up the
        /// label. Nothing is added unless a field past the first picklist entry and an operator are
        /// selected and the text is not empty after trimming.
        /// </summary>
        private void OnAddSelectedFilterCommand()
        {
            if (!string.IsNullOrEmpty(this.ValueText))
            {
                // Trimming before the emptiness check below means text made only of spaces counts
                // as empty.
                this.ValueText = this.ValueText.Trim();
            }
            if (SelectedFieldPickListIndex1 > 0
                && this.FieldPickList != null && this.FieldPickList.Count > SelectedFieldPickListIndex1
                && SelectedOperatorPickListIndex >= 0
                && this.OperatorPickList != null && this.OperatorPickList.Count > SelectedOperatorPickListIndex
                && !string.IsNullOrEmpty(ValueText))
            {
                MCCPFieldPickListItem field = this.FieldPickList[SelectedFieldPickListIndex];
                MCCPOperatorPickListItem op = this.OperatorPickList[SelectedOperatorPickListIndex];

                // Stays empty for objects the switch does not handle, which gives the filter an
                // empty path.
                string comparisonField = string.Empty; 
                bool isProductMetricsPullinField = false;
                switch (field.SObjectName)
                {
                    case "mc_cycle_plan_target__v":
                        // Properties declared on MMCCyclePlanTarget are addressed directly, and
                        // any other name is looked up in the model's CustomFields dictionary.
                        // Example: a name not declared on the class, such as "abc__c", gives the
                        // path Model.CustomFields["abc__c"], while a declared name gives
                        // Model.<name>.
                        if (typeof(SeltaVo.Model.MMCCyclePlanTarget).GetTypeInfo().DeclaredProperties.FirstOrDefault(x => x.Name == field.Name) == null)
                        {
                            comparisonField = "Model.CustomFields[\"" + field.Name + "\"]";
                        }
                        else
                        {
                            comparisonField = "Model." + field.Name;
                        }
                        break;
                    case "mc_cycle_plan_channel__v":
                        comparisonField = "MCCPChannel." + field.Name;
                        // When a specific channel is chosen, each target's MCCPChannel is reloaded
                        // for that channel, so the filter compares against that channel's record.
                        // At index 0 the existing records are kept.
                        if (SelectedChannelPickListIndex > 0 
                            && VMCyclePlan != null && VMCyclePlan.CyclePlan != null)
                        {
                            IList<MMCCyclePlanChannel> channels = RepoMCCP.GetMCCPChannelByPlanAndChannel(VMCyclePlan.CyclePlan.id, ChannelPickList[SelectedChannelPickListIndex].ChannelId);
                            if (channels != null && channels.Count > 0)
                            {
                                foreach (VMMCCPTarget target in this.Targets)
                                {
                                    // Matches on the target's model id. A target with no record
                                    // for this channel gets null.
                                    target.MCCPChannel = channels.Where(x => x.cycle_plan_target__v == target.Model.id).FirstOrDefault();

                                    // When HasFLSChannelStatus is false, the status is computed
                                    // locally from the target and the team-activity mode and
                                    // stored on the record, so filters on it still have a value.
                                    if (!HasFLSChannelStatus && target.MCCPChannel != null)
                                    {
                                        target.MCCPChannel.channel_status__v = RepoMCCP.GetLocalCaluclatedChannelStatus(target, IsTeamActivityOn);
                                    }
                                }
                            }
                        }
                        break;
                    case "mc_cycle_plan_product__v":
                        // Names with the ZVOD_PM_ prefix, compared in upper case so the prefix's
                        // case does not matter, are read from the product's CustomFields and set
                        // IsProductMetricsPullinField on the filter.
                        if (!string.IsNullOrEmpty(field.Name) && field.Name.ToUpper().StartsWith("ZVOD_PM_"))
                        {
                            isProductMetricsPullinField = true;
                            comparisonField = "MCCPProducts.CustomFields[\"" + field.Name + "\"]";
                        }
                        else
                        {
                            comparisonField = "MCCPProducts." + field.Name;
                        }

                        if (SelectedChannelPickListIndex >= 0
                            && this.ChannelPickList != null && this.ChannelPickList.Count > SelectedChannelPickListIndex)
                        {
                            string channelId = string.Empty;
                            string productId = ProductPickList[SelectedProductPickListIndex1].ProductId;
                            string groupId = ProductPickList[SelectedProductPickListIndex1].GroupId;

                            if (SelectedChannelPickListIndex == 0)
                            {
                                StringBuilder channelPickSB = new StringBuilder();
                                for (int i = 1; i < this.ChannelPickList.Count; ++i)
                                {
                                    channelPickSB.Append("'").Append(ChannelPickList[i].ChannelId).Append("',");
                                }
                                string channelPick = channelPickSB.ToString();
                                channelPick.Remove(channelPick.Length - 1);
                            }
                            else
                            {
                                channelId = ChannelPickList[SelectedChannelPickListIndex].ChannelId;
                            }
                        }
                        break;
                }

                // Each branch below sets the value and the type the filter compares with. A
                // nullable type marks text that could not be parsed, and the value is then null.
                Object comparisonValue = null;
                Type comparisonValueType = null;
                switch (field.FieldType)
                {
                    case VOFieldType.Number:
                        {

                            // Currency fields accept negatives written in parentheses: "(12.50)"
                            // leaves "12.50" in comparisonValue and sets the negate flag. The
                            // length check keeps "()" from being treated this way.
                            bool needToNegateValue = false;
                            if (field.Field.IsCurrency && this.ValueText != null)
                            {
                                string enteredValue = this.ValueText.Trim();
                                if (enteredValue.StartsWith("(") && enteredValue.EndsWith(")") && enteredValue.Length > 2)
                                {
                                    comparisonValue = enteredValue.Substring(1, enteredValue.Length - 2);
                                    needToNegateValue = true;
                                }
                            }

                            if (field.Field != null)
                            {
                                // Scale 0 means whole numbers. The parsed long is narrowed to
                                // Int32 when Precision is at most 9 digits, because any such value
                                // fits in Int32, and is kept as Int64 otherwise.
                                if (field.Field.Scale == 0)
                                {
                                    long? longValue = null;
                                    if (field.Field.IsCurrency)
                                    {
                                        longValue = ValueFormatter.ValueToInt64(this.ValueText, CultureInfo.InvariantCulture);
                                    }
                                    else
                                    {
                                        longValue = ValueFormatter.ValueToInt64ForCurrencyField(comparisonValue != null ? (string)comparisonValue : this.ValueText, CultureInfo.InvariantCulture);
                                    }
                                    if (longValue != null)
                                    {
                                        if (field.Field.IsCurrency && needToNegateValue)
                                        {
                                            // if zero positive or negative doesn't make difference
                                            longValue = -1 * longValue;
                                        }
                                        if (field.Field.Precision <= 9)
                                        {
                                            comparisonValue = (Int32)longValue;
                                            comparisonValueType = typeof(Int32);
                                        }
                                        else
                                        {
                                            comparisonValue = longValue;
                                            comparisonValueType = typeof(Int64);
                                        }
                                    }
                                    else
                                    {
                                        // If the whole-number parse fails, the text is parsed as a
                                        // decimal with scale 0 and cast to the same integer type.
                                        // The cast drops any fractional part, and ValueText is
                                        // rewritten to the converted number so the label shows the
                                        // value actually compared.
                                        decimal? decimalValue = null;
                                        if (field.Field.IsCurrency)
                                        {
                                            decimalValue = ValueFormatter.ValueToDecimal(this.ValueText, CultureInfo.InvariantCulture, 0);
                                        }
                                        else
                                        {
                                            decimalValue = ValueFormatter.ValueToDecimalForCurrencyField(this.ValueText, CultureInfo.InvariantCulture, 0);
                                        }
                                        if (decimalValue != null)
                                        {
                                            // new value
                                            if (field.Field.Precision <= 9)
                                            {
                                                comparisonValue = (Int32)decimalValue;
                                                comparisonValueType = typeof(Int32);
                                            }
                                            else
                                            {
                                                comparisonValue = (Int64)decimalValue;
                                                comparisonValueType = typeof(Int64);
                                            }
                                            this.ValueText = comparisonValue.ToString();
                                        }
                                        else
                                        {
                                            // Both parses failed, so the filter compares against
                                            // null typed as Int64?.
                                            comparisonValue = longValue;
                                            comparisonValueType = typeof(Int64?);
                                        }
                                    }
                                }
                                else
                                {
                                    // Fields with a fractional scale are parsed as decimal at that
                                    // scale. Example: a currency field with scale 2 and the text
                                    // "(12.50)" parses "12.50" and, if that yields 12.50, stores
                                    // -12.50 typed as decimal.
                                    decimal? decimalValue = null;
                                    if (field.Field.IsCurrency)
                                    {
                                        decimalValue = ValueFormatter.ValueToDecimal(comparisonValue != null ? (string)comparisonValue : this.ValueText, CultureInfo.InvariantCulture, field.Field.Scale);
                                    }
                                    else
                                    {
                                        decimalValue = ValueFormatter.ValueToDecimalForCurrencyField(comparisonValue != null ? (string)comparisonValue : this.ValueText, CultureInfo.InvariantCulture, field.Field.Scale);
                                    }
                                    if (decimalValue != null)
                                    {
                                        if (field.Field.IsCurrency && needToNegateValue)
                                        {
                                            decimalValue = -1 * decimalValue;
                                        }
                                        comparisonValueType = typeof(decimal);
                                    }
                                    else
                                    {
                                        comparisonValueType = typeof(decimal?);
                                    }
                                    comparisonValue = decimalValue;
                                }
                            }
                        }
                        break;
                    case VOFieldType.Date:
                    case VOFieldType.DateTime:
                        // Date and date-time text is read with the current localization culture.
                        // Text that cannot be parsed yields null typed as DateTime?.
                        comparisonValue = LocalizationUtils.TargetStringToSourceDate(this.ValueText, LocalizationUtils.Culture);
                        if (comparisonValue != null)
                        {
                            comparisonValueType = typeof(DateTime);
                        }
                        else
                        {
                            comparisonValueType = typeof(DateTime?);
                        }
                        break;
                    case VOFieldType.String:
                    case VOFieldType.Picklist:
                        // Text that matches a status label is replaced by that label's stored
                        // value; other text is compared as typed.
                        comparisonValue = this.GetPicklistValueByLabel(this.ValueText);
                        comparisonValueType = typeof(string);
                        break;
                    case VOFieldType.Boolean:
                        bool boolValue = false;
                        // The mapped value must parse as a .NET boolean, that is "true" or "false"
                        // in any case with optional surrounding whitespace. Anything else becomes
                        // false instead of failing.
                        if (Boolean.TryParse(this.GetPicklistValueByLabel(this.ValueText), out boolValue))
                        {
                            comparisonValue = boolValue;
                        }
                        else
                        {
                            comparisonValue = false;
                        }
                        comparisonValueType = typeof(bool);
                        break;
                    default:
                        // Other field types compare the raw text as a string.
                        comparisonValue = this.ValueText;
                        comparisonValueType = typeof(string);
                        break;
                }
                string filterText = string.Empty;
                // The label is the field name, the group in parentheses, the operator and the
                // value. Product-metrics fields show GetProductMetricsPullinGroupFieldNameLabel as
                // the group instead of the field's own group name.
                if ((!String.IsNullOrEmpty(field.Name)) && field.Name.ToUpper().StartsWith("ZVOD_PM_"))
                {
                    filterText = field.FieldName + " (" + GetProductMetricsPullinGroupFieldNameLabel() + ") " + op.OperatorDisplay + " " + this.ValueText;
                }
                else
                {
                    filterText = field.FieldName + " (" + field.GroupName + ") " + op.OperatorDisplay + " " + this.ValueText;
                }
                // ProductIndex is set only for product fields, and -1 marks every other field.
                MCCPTargetFilterItem filter = new MCCPTargetFilterItem()
                {
                    FilterText = filterText,
                    FilterType = MCCPTargetFilterType.Field,
                    FieldName = comparisonField,
                    ComparisonOperator = op.OperatorType,
                    ComparisonValue = comparisonValue,
                    ComparisonValueType = comparisonValueType,
                    ProductIndex = (field.SObjectName == "mc_cycle_plan_product__v") ? field.ProductIndex : -1,
                    IsProductMetricsPullinField = isProductMetricsPullinField
                };
                // A filter equal to one already present is not added, and in that case the editor
                // keeps its inputs.
                if (!this.FiltersContainsFilterItem(filter, true))
                {
                    this.SelectedFilters.Add(filter);
                    //Reset
                    this.SelectedFieldPickListIndex = 0;
                    this.SelectedOperatorPickListIndex = 0;
                    // Hides the value area and the status and time pickers and leaves the text box
                    // as the visible editor, then empties the text for the next filter.
                    this.ShowValue = false;
                    this.ShowValueTextbox = true;
                    this.ShowStatusCmb = false;
                    this.ShowTimePicker = false;
                    this.ValueText = string.Empty;
                }
            }
            // Raised on every call, even when no filter was added, so bindings on IsZeroFilters
            // read it again.
            this.RaisePropertyChanged("IsZeroFilters");
        }

        /// <summary>
        /// Maps a display label to its stored value by returning the FieldValue of the first
        /// StatusList entry whose label matches exactly, with case counted. If the label is empty,
        /// StatusList is null or empty, or nothing matches, it returns ValueText, not label. Both
        /// calls here pass ValueText, so unmatched text comes back unchanged.
        /// </summary>
        private string GetPicklistValueByLabel(string label)
        {
            if (!String.IsNullOrEmpty(label) && this.StatusList != null && this.StatusList.Count > 0)
            {
                foreach (var val in this.StatusList)
                {
                    if (val.FieldLabel == label)
                    {
                        return val.FieldValue;
                    }
                }
            }
            return this.ValueText;
        }

        public CommunityToolkit.Mvvm.Input.RelayCommand ApplyCommand
        {
            get
            {
                if (_applyCommand == null)
                {
                    _applyCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(OnApplyCommand);
                }
                return _applyCommand;
            }
        }

        public CommunityToolkit.Mvvm.Input.RelayCommand ColumnSelectionDoneCommand
        {
            get
            {
                if (_columnSelectionDoneCommand == null)
                {
                    _columnSelectionDoneCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(OnColumnSelectionDoneCommand);
                }
                return _columnSelectionDoneCommand;
            }
        }

        public CommunityToolkit.Mvvm.Input.RelayCommand ColumnSelectionCancelCommand
        {
            get
            {
                if (_columnSelectionCancelCommand == null)
                {
                    _columnSelectionCancelCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(OnColumnSelectionCancelCommand);
                }
                return _columnSelectionCancelCommand;
            }
        }
        /// <summary>
        /// Closes the selector without writing anything back. Edits made in the selector stay in
        /// GroupedColumns, and nothing here copies them to the stored column lists.
        /// </summary>
        private void OnColumnSelectionCancelCommand()
        {
            if (CloseColumnSelector != null)
            {
                CloseColumnSelector();
            }
        }

        /// <summary>
        /// Marks every column in both team-activity lists as selected and temporarily selected, so
        /// all channel columns become visible again.
        /// </summary>
        private void CleanupChannelGroupedColumns()
        {
            if (this.ChannelGroupedColumns != null)
            {
                if (this.ChannelGroupedColumns.ContainsKey(true))
                {
                    foreach (MCCPGroupedColumn col in this.ChannelGroupedColumns[true])
                    {
                        col.IsSelected = col.IsTempSelected = true;
                    }
                }
                if (this.ChannelGroupedColumns.ContainsKey(false))
                {
                    foreach (MCCPGroupedColumn col in this.ChannelGroupedColumns[false])
                    {
                        col.IsSelected = col.IsTempSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the stored product column selections for every channel id.
        /// </summary>
        private void CleanupProductsGroupedColumns()
        {
            if (ProductsGroupedColumns != null)
            {
                ProductsGroupedColumns.Clear();
            }
        }

        /// <summary>
        /// Commits the selector's choices. Pending ticks in IsTempSelected become IsSelected on the
        /// GroupedColumns copies. Only if at least one column changed are the stored columns for
        /// the current team-activity mode updated by matching FieldName, and then a RelatedListType
        /// change is raised so anything bound to it reads it again.
        /// </summary>
        private void OnColumnSelectionDoneCommand()
        {
            if (RelatedListType == MCCPTargetRelatedListType.ChannelAndTarget)
            {
                bool columnIsSelectedChanged = false;
                foreach (MCCPGroupedColumn col in this.GroupedColumns)
                {
                    if(col.IsSelected != col.IsTempSelected)
                    {
                        col.IsSelected = col.IsTempSelected;
                        columnIsSelectedChanged = true;
                    }
                }

                if(columnIsSelectedChanged && this.ChannelGroupedColumns != null)
                {
                    if (IsTeamActivityOn && this.ChannelGroupedColumns.ContainsKey(true))
                    {
                        foreach (MCCPGroupedColumn col in this.ChannelGroupedColumns[true])
                        {
                            MCCPGroupedColumn matchCol = this.GroupedColumns.Where(x => x.FieldName == col.FieldName).FirstOrDefault();
                            if(matchCol != null)
                            {
                                // Both flags are set so the stored column starts the next selector
                                // session with the committed state. A stored column with no copy
                                // of the same FieldName keeps its old state.
                                col.IsSelected = col.IsTempSelected = matchCol.IsSelected;
                            }                            
                        }
                    }
                    else if(!IsTeamActivityOn && this.ChannelGroupedColumns.ContainsKey(false))
                    {
                        foreach (MCCPGroupedColumn col in this.ChannelGroupedColumns[false])
                        {
                            MCCPGroupedColumn matchCol = this.GroupedColumns.Where(x => x.FieldName == col.FieldName).FirstOrDefault();
                            if (matchCol != null)
                            {
                                col.IsSelected = col.IsTempSelected = matchCol.IsSelected;
                            }
                        }
                    }

                    RaisePropertyChanged("RelatedListType");
                }
            }
            else if(RelatedListType == MCCPTargetRelatedListType.ProductAndTarget)
            {
                bool columnIsSelectedChanged = false;
                foreach (MCCPGroupedColumn col in this.GroupedColumns)
                {
                    if (col.IsSelected != col.IsTempSelected)
                    {
                        col.IsSelected = col.IsTempSelected;
                        columnIsSelectedChanged = true;
                    }
                }

                if (columnIsSelectedChanged && this.ProductsGroupedColumns != null)
                {
                    // Product columns are stored per channel id, then per team-activity flag, and
                    // the channel is taken from _clickedProductsGroupColumnChannelId. A missing or
                    // null entry returns early, so the selector stays open and no change is
                    // raised.
                    if(!this.ProductsGroupedColumns.ContainsKey(_clickedProductsGroupColumnChannelId))
                    {
                        return;
                    }
                    Dictionary<bool, List<MCCPGroupedColumn>> colByProduct = this.ProductsGroupedColumns[_clickedProductsGroupColumnChannelId];
                    if (colByProduct == null)
                    {
                        return;
                    }

                    if (IsTeamActivityOn && colByProduct.ContainsKey(true))
                    {
                        foreach (MCCPGroupedColumn col in colByProduct[true])
                        {
                            MCCPGroupedColumn matchCol = this.GroupedColumns.Where(x => x.FieldName == col.FieldName).FirstOrDefault();
                            if (matchCol != null)
                            {
                                col.IsSelected = col.IsTempSelected = matchCol.IsSelected;
                            }
                        }
                    }
                    else if (!IsTeamActivityOn && colByProduct.ContainsKey(false))
                    {
                        foreach (MCCPGroupedColumn col in colByProduct[false])
                        {
                            MCCPGroupedColumn matchCol = this.GroupedColumns.Where(x => x.FieldName == col.FieldName).FirstOrDefault();
                            if (matchCol != null)
                            {
                                col.IsSelected = col.IsTempSelected = matchCol.IsSelected;
                            }
                        }
                    }

                    RaisePropertyChanged("RelatedListType");
                }
            }
            else
            {
                // Other list types return without closing the selector.
                return;
            }

            // Reached for both handled list types whether or not anything changed, so Done with no
            // changes still closes the selector.
            if (CloseColumnSelector != null)
            {
                CloseColumnSelector();
            }
        }
        /// <summary>
        /// Handler for ApplyCommand, which takes no parameter; it passes false to the overload that
        /// takes a flag.
        /// </summary>
        private void OnApplyCommand()
        {
            this.OnApplyCommand(false);
        }
    }
}
