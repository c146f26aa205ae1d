/*
 * Drives the cascading filter editor for cycle plan targets and the column grouping and sorting of
 * the targets grid. A channel choice reloads the product list. Setting a product reloads the
 * fields, a field rebuilds the operators, and an operator decides which value editor is shown: a
 * text box, a date picker or a combo filled into StatusList. Each stage is a property setter that
 * stores its backing field (declared in another part of this partial class), raises change
 * notification and then recomputes the next stage, so the order of assignments matters. Commands
 * forwarded from the view open or close the filter popup, copy a channel's grouped columns into
 * GroupedColumns for the column selector, and re-sort Targets when a column header is clicked.
 */
using AutoMapper;
using CommunityToolkit.Mvvm.Input;
using DataModels;
using DynamicData;
using Metadata.SeltaVo.Metadata.VaultObject;
using Metadata.SeltaVo.Metadata.VaultPicklist;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Tortenex.CrmDesktop.Services;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Calendar;
using SeltaVo.Localization;
using SeltaVo.Log;
using SeltaVo.Repository;
using SeltaVo.Repository.MCCyclePlan;
using SeltaVo.Settings;
using SeltaVo.ViewModel.MCCP;
using Windows.UI.Popups;
using InteractivityUtility;
using RepoMCCP = SeltaVo.Repository.RepoMCCP;
using MessageManager = SeltaVo.Settings.MessageManager;

namespace SeltaVo.ViewModel.MCCP;

public partial class VMMCCPTargets : TortenexObservableObject {

    #region UI Logic
    /// <summary>
    /// Reloads ProductPickList for the selected channel. Entry 0 of ChannelPickList is treated as
    /// "all channels", so its own ChannelId is not used. Instead the ids of entries 1..n are joined
    /// as quoted, comma-separated text: for channels [All, A, B] the builder yields "'A','B',", and
    /// the trailing comma is removed to give "'A','B'".
    /// </summary>
    private void GetProducts() {
        // Nothing happens unless the stored channel index is a valid position in a non-null
        // channel list.
        if (this.ChannelPickList != null && this.ChannelPickList.Count > _selectedChannelPickListIndex && _selectedChannelPickListIndex >= 0) {
            var channelId = this.ChannelPickList[this._selectedChannelPickListIndex].ChannelId;

            if (_selectedChannelPickListIndex == 0) { //we have all channel selected
                StringBuilder stringBuilder = new StringBuilder();
                for (int channelIndex = 1; channelIndex < this.ChannelPickList.Count; channelIndex++) {
                    stringBuilder.Append("'").Append(this.ChannelPickList[channelIndex].ChannelId).Append("',");
                }

                string channelIdParam = stringBuilder.ToString();
                // The length is 0 when the list holds only the "all" entry; ProductPickList then
                // keeps whatever it held before.
                if (channelIdParam.Length > 0) {
                    ProductPickList = RepoMCCP.GetProductPicklist(channelIdParam.Remove(channelIdParam.Length - 1));
                }
                //else all channel list is empty
            } else {
                ProductPickList = RepoMCCP.GetProductPicklist(channelId);
            }

            // Assigning through the property rather than the field runs the setter, so GetFields
            // and CleanupChannelAndProductSelectedFilters run for the first product.
            if (ProductPickList.Any()) {
                SelectedProductPickListIndex = 0;
            }

            // ShowProduct is only recomputed in the all-channels case, where the product selector
            // is shown only when more than one product came back; for a single channel its
            // previous value stays.
            if (_selectedChannelPickListIndex == 0) {
                ShowProduct = ProductPickList != null && ProductPickList.Count > 1;
            }
        }
    }

    /// <summary>
    /// When the product list is null or empty the index is forced to 0 and the setter returns
    /// without notifying, reloading fields or cleaning filters. Otherwise the fields are rebuilt
    /// for the new product before the channel/product filters are cleaned up.
    /// </summary>
    public int SelectedProductPickListIndex {
        get { return _selectedProductPickListIndex; }
        set {
            if (ProductPickList == null || ProductPickList.Count == 0) {
                _selectedProductPickListIndex = 0; //fix - crash when ProductPickList has null or 0 elements
                return;
            }

            _selectedProductPickListIndex = value;
            RaisePropertyChanged("SelectedProductPickListIndex");

            GetFields();

            this.CleanupChannelAndProductSelectedFilters();
        }
    }
    /// <summary>
    /// Maps -1, the "nothing selected" value of a bound selector, to 0 so the result can be used
    /// directly as a list index.
    /// </summary>
    public int SelectedProductPickListIndex1 {
        get {
            if (SelectedProductPickListIndex == -1)
                return 0;
            else
                return SelectedProductPickListIndex;
        }
    }

    /// <summary>
    /// Ignored while there are no fields. Entry 0 of FieldPickList acts as "no field": choosing it
    /// stores -1. Trace: value 0 gives a stored -1, SelectedFieldPickListIndex1 returns 0,
    /// GetOperators fails its "&gt; 0" test, ShowOperators becomes false, and that in turn hides
    /// the value editor.
    /// </summary>
    public int SelectedFieldPickListIndex {
        get { return _selectedFieldPickListIndex; }
        set {
            if (FieldPickList == null || FieldPickList.Count == 0)
                return;  //if there are no Fields to select from, do no proceed with the code below

            if (value == 0)
                value = -1;
            _selectedFieldPickListIndex = value;

            RaisePropertyChanged("SelectedFieldPickListIndex");

            GetOperators();
            // The operator selection is cleared only after the list is rebuilt. The operator
            // setter returns early on an empty list, so when the new field has no operators the
            // old operator index stays stored.
            SelectedOperatorPickListIndex = -1;
        }
    }
    /// <summary>
    /// Same -1 to 0 mapping as SelectedProductPickListIndex1, used by GetOperators and the value
    /// rendering.
    /// </summary>
    public int SelectedFieldPickListIndex1 {
        get {
            if (SelectedFieldPickListIndex == -1)
                return 0;
            else
                return SelectedFieldPickListIndex;
        }
    }

    /// <summary>
    /// Hiding the operators also hides the value editor, but showing them does not show it;
    /// ShowValue is turned on only once an operator is chosen.
    /// </summary>
    public bool ShowOperators {
        get { return _showOperators; }
        set {
            _showOperators = value;
            RaisePropertyChanged("ShowOperators");
            if (!_showOperators) {
                ShowValue = _showOperators;
            }
        }
    }

    public bool ShowValue {
        get { return _showValue; }
        set {
            _showValue = value;
            RaisePropertyChanged("ShowValue");
        }
    }

    /// <summary>
    /// Hiding the date picker clears DateTimeEntryValue. That setter only rewrites ValueText when a
    /// date is present, so the last formatted text stays in ValueText.
    /// </summary>
    public bool ShowTimePicker {
        get { return _showTimePicker; }
        set {
            _showTimePicker = value;
            RaisePropertyChanged("ShowTimePicker");

            if (!_showTimePicker) {
                DateTimeEntryValue = null;
            }

        }
    }
    public bool ShowValueTextbox {
        get { return _showValueTextbox; }
        set {
            _showValueTextbox = value;
            RaisePropertyChanged("ShowValueTextbox");
        }
    }

    /// <summary>
    /// Rebuilds the operator choices for the selected field's type. The list is cleared in place
    /// rather than replaced, so a control bound to the same collection sees the new items.
    /// </summary>
    private void GetOperators() {
        if (OperatorPickList != null)
            OperatorPickList.Clear();

        // Index 0 is excluded because the first field entry stands for "no field", as set up in
        // SelectedFieldPickListIndex.
        if (SelectedFieldPickListIndex1 > 0 && FieldPickList != null && FieldPickList.Count > SelectedFieldPickListIndex1) {
            switch (FieldPickList[SelectedFieldPickListIndex1].FieldType) {
                // Discrete values (yes/no, references, picklist entries) only allow equality
                // tests.
                case FieldType.Boolean:
                case FieldType.Lookup:
                case FieldType.Picklist:
                    OperatorPickList.Add(new MCCPOperatorPickListItem { OperatorDisplay = EqualsText, OperatorType = MCCPExpressionType.Equal });
                    OperatorPickList.Add(new MCCPOperatorPickListItem { OperatorDisplay = NotEqualToText, OperatorType = MCCPExpressionType.NotEqual });
                    break;
                // Ordered types get equality plus the four comparison operators: six choices in
                // all.
                case FieldType.Date:
                case FieldType.DateTime:
                case FieldType.Number:
                    OperatorPickList.Add(new MCCPOperatorPickListItem { OperatorDisplay = EqualsText, OperatorType = MCCPExpressionType.Equal });
                    OperatorPickList.Add(new MCCPOperatorPickListItem { OperatorDisplay = NotEqualToText, OperatorType = MCCPExpressionType.NotEqual });
                    OperatorPickList.Add(new MCCPOperatorPickListItem { OperatorDisplay = GreaterThanText, OperatorType = MCCPExpressionType.GreaterThan });
                    OperatorPickList.Add(new MCCPOperatorPickListItem { OperatorDisplay = GreaterThanEqualText, OperatorType = MCCPExpressionType.GreaterThanOrEqual });
                    OperatorPickList.Add(new MCCPOperatorPickListItem { OperatorDisplay = LessThanText, OperatorType = MCCPExpressionType.LessThan });
                    OperatorPickList.Add(new MCCPOperatorPickListItem { OperatorDisplay = LessThanEqualText, OperatorType = MCCPExpressionType.LessThanOrEqual });
                    break;
                // Any other field type, for example text, gets equality plus contains,
                // does-not-contain and starts-with.
                default:
                    OperatorPickList.Add(new MCCPOperatorPickListItem { OperatorDisplay = EqualsText, OperatorType = MCCPExpressionType.Equal });
                    OperatorPickList.Add(new MCCPOperatorPickListItem { OperatorDisplay = NotEqualToText, OperatorType = MCCPExpressionType.NotEqual });
                    OperatorPickList.Add(new MCCPOperatorPickListItem { OperatorDisplay = ContainsText, OperatorType = MCCPExpressionType.Contains });
                    OperatorPickList.Add(new MCCPOperatorPickListItem { OperatorDisplay = NotContainsText, OperatorType = MCCPExpressionType.NotContain });
                    OperatorPickList.Add(new MCCPOperatorPickListItem { OperatorDisplay = StartsWithText, OperatorType = MCCPExpressionType.StartsWith });
                    break;
            }

            ShowOperators = true;

        } else {
            ShowOperators = false;
        }
    }

    /// <summary>
    /// Ignored while no operators exist, which also covers the null list seen while switching
    /// products. Each accepted change clears ValueText, so a value typed for the previous operator
    /// is dropped and IsAddButonnEnabled turns false.
    /// </summary>
    public int SelectedOperatorPickListIndex {
        get { return _selectedOperatorPickListIndex; }
        set {
            if (OperatorPickList == null || OperatorPickList.Count == 0) {
                return;  //if there are no operators to select from , do not render things in UI
                //also if OperatorPickList is null (when switching between products, the UI has a change of event)
            }

            _selectedOperatorPickListIndex = value;
            RaisePropertyChanged("SelectedOperatorPickListIndex");

            ValueText = string.Empty;

            // A picklist field sets ShowValue false here, but RenderValueField checks the same
            // conditions again and sets ShowValue true whenever the field entry is non-null. The
            // false value therefore stands only if that entry is null.
            if (SelectedOperatorPickListIndex >= 0 &&
                SelectedFieldPickListIndex1 > 0 &&
                FieldPickList != null &&
                FieldPickList.Count > SelectedFieldPickListIndex1) {
                if (FieldPickList[SelectedFieldPickListIndex1].FieldType == FieldType.Picklist) {
                    ShowValue = false;
                } else {
                    ShowValue = true;
                }
            } else {
                ShowValue = false;
            }

            RenderValueField();
        }
    }

    /// <summary>
    /// Chooses which value editor is visible for the selected field and operator. Every branch that
    /// returns leaves exactly one of ShowValueTextbox, ShowTimePicker and ShowStatusCmb true. The
    /// combo branches refill StatusList, which they clear in place.
    /// </summary>
    private void RenderValueField() {
        if (SelectedOperatorPickListIndex >= 0 &&
                SelectedFieldPickListIndex1 > 0 &&
                FieldPickList != null &&
                FieldPickList.Count > SelectedFieldPickListIndex1) {
            MCCPFieldPickListItem selectedField = FieldPickList[SelectedFieldPickListIndex1];

            if (selectedField != null) {
                ShowValue = true;

                switch (selectedField.FieldType) {
                    // Numbers are typed as text.
                    case FieldType.Number:
                        ShowValueTextbox = true;
                        ShowTimePicker = false;
                        ShowStatusCmb = false;
                        return;
                    // Both date types use the picker, whose chosen value is formatted into
                    // ValueText by DateTimeEntryValue.
                    case FieldType.Date:
                    case FieldType.DateTime:
                        ShowValueTextbox = false;
                        ShowTimePicker = true;
                        ShowStatusCmb = false;
                        return;
                    // Picklist values come from the repository for the field's object and name.
                    // Each entry's label is looked up through the metadata provider from the raw
                    // value, object type and field name.
                    case FieldType.Picklist:
                        if (StatusList != null)
                            StatusList.Clear();

                        var picklistEntries = RepoMCCP.GetStatusList(selectedField.SObjectName, selectedField.Name);
                        if (picklistEntries != null && picklistEntries.Count > 0) {
                            foreach (var item in picklistEntries) {
                                var statusItem = new MCCPTargetStatusPickListEntry() {
                                    SObjectType = selectedField.SObjectName,
                                    FieldName = selectedField.Name,
                                    FieldValue = item
                                };
                                statusItem.FieldLabel = _metadataProvider.GetPicklistLabel(statusItem.FieldValue, statusItem.SObjectType, statusItem.FieldName);
                                StatusList.Add(statusItem);
                            }
                        }

                        ShowValueTextbox = false;
                        ShowTimePicker = false;
                        ShowStatusCmb = true;
                        return;
                    // Yes/no fields get two fixed entries with values "True" and "False". Their
                    // labels come from the message catalog and fall back to "Yes" and "No".
                    case FieldType.Boolean:
                        if (StatusList != null)
                            StatusList.Clear();

                        var trueStatus = new MCCPTargetStatusPickListEntry() {
                            SObjectType = selectedField.SObjectName,
                            FieldName = selectedField.Name,
                            FieldValue = "True",
                            FieldLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_YES, MessageCatalogConstants.MSG_CAT_COMMON, "Yes")
                        };
                        StatusList.Add(trueStatus);

                        var falseStatus = new MCCPTargetStatusPickListEntry() {
                            SObjectType = selectedField.SObjectName,
                            FieldName = selectedField.Name,
                            FieldValue = "False",
                            FieldLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NO, MessageCatalogConstants.MSG_CAT_COMMON, "No")
                        };
                        StatusList.Add(falseStatus);

                        ShowValueTextbox = false;
                        ShowTimePicker = false;
                        ShowStatusCmb = true;
                        return;
                    // Only the location field of a cycle plan target gets a combo, and only while
                    // a current cycle plan is loaded. Any other lookup breaks out of the switch
                    // with ShowValue already true and the three editor flags left as they were.
                    case FieldType.Lookup:
                        if (StatusList != null)
                            StatusList.Clear();

                        if (selectedField.SObjectName == "mc_cycle_plan_target__v" && selectedField.Name == "location__v" &&
                           this.VMMCCP != null && this.VMMCCP.CurrentMCCyclePlan != null && this.VMMCCP.CurrentMCCyclePlan.CyclePlan != null) {

                            // GetLocationItemList reports through the out parameter whether
                            // locations are enabled. A "None" entry with a null value is put first
                            // only when that result is true; a null result counts as not enabled.
                            bool? isLocationEnabled = null;
                            var locations = RepoMCCP.GetLocationItemList(this.VMMCCP.CurrentMCCyclePlan.CyclePlan.id, out isLocationEnabled);
                            if (isLocationEnabled != null && isLocationEnabled.Value) {
                                var emptyLocationStatus = new MCCPTargetStatusPickListEntry() {
                                    SObjectType = selectedField.SObjectName,
                                    FieldName = selectedField.Name,
                                    FieldValue = null,
                                    FieldLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NONE, MessageCatalogConstants.MSG_CAT_COMMON, "None")
                                };
                                StatusList.Add(emptyLocationStatus);
                            }

                            // Each location becomes an entry whose stored value is location__v and
                            // whose shown label is LocationName.
                            if (locations != null && locations.Count > 0) {
                                foreach (var location in locations) {
                                    var locationStatus = new MCCPTargetStatusPickListEntry() {
                                        SObjectType = selectedField.SObjectName,
                                        FieldName = selectedField.Name,
                                        FieldValue = location.location__v,
                                        FieldLabel = location.LocationName
                                    };

                                    StatusList.Add(locationStatus);
                                }
                            }

                            ShowValueTextbox = false;
                            ShowTimePicker = false;
                            ShowStatusCmb = true;

                            return;
                        }

                        // Leaves the switch with no change to the editor flags, unlike every other
                        // case, which returns after setting them.
                        break;
                    default:
                        ShowValueTextbox = true;
                        ShowTimePicker = false;
                        ShowStatusCmb = false;
                        return;
                }
            }
        } else {
            // With no valid field and operator the value area is hidden, but the text box flag is
            // set true so it is the default editor when the area shows again.
            ShowValue = false;
            ShowValueTextbox = true;
            ShowTimePicker = false;
            ShowStatusCmb = false;
        }
    }

    /// <summary>
    /// IsAddButonnEnabled is derived from this text, so its notification is raised here as well.
    /// </summary>
    public string ValueText {
        get { return _valueText; }
        set {
            _valueText = value;
            RaisePropertyChanged("ValueText");
            RaisePropertyChanged("IsAddButonnEnabled");
        }
    }

    /// <summary>
    /// True for any non-empty text, including text made only of spaces.
    /// </summary>
    public bool IsAddButonnEnabled {
        get { return !String.IsNullOrEmpty(ValueText); }
    }

    /// <summary>
    /// Setting a date formats it into ValueText using LocalizationUtils.Culture. DateTime.MinValue
    /// and null are not formatted, so ValueText keeps its earlier text in those cases.
    /// </summary>
    public DateTime? DateTimeEntryValue {
        get { return _dateTimeEntryValue; }
        set {
            _dateTimeEntryValue = value;
            RaisePropertyChanged("DateTimeEntryValue");

            //do not convert min date
            if (_dateTimeEntryValue.HasValue && _dateTimeEntryValue.Value != DateTime.MinValue) {
                ValueText = LocalizationUtils.DateToString(_dateTimeEntryValue.Value, LocalizationUtils.Culture);
            }
        }
    }

    /// <summary>
    /// The command is created on first access. Taps that pass a null target are ignored; otherwise
    /// the target goes to TargetColumnClickAction when a handler is attached.
    /// </summary>
    public RelayCommand<VMMCCPTarget> FirstColumnGridTappedCommand => _firstColumnGridTappedCommand ?? (_firstColumnGridTappedCommand = new RelayCommand<VMMCCPTarget>(OnFirstColumnGridTapped));

    private void OnFirstColumnGridTapped(VMMCCPTarget target) {
        if (target is null) return;

        TargetColumnClickAction?.Invoke(target);
    }

    /// <summary>
    /// Focusing the value box runs RenderValueField again, which refreshes the editor flags and
    /// reloads StatusList from the repository for picklist and location fields.
    /// </summary>
    public RelayCommand TxtValueGotFocusCommand {
        get {
            if (_txtValueGotFocusCommand == null)
                _txtValueGotFocusCommand = new RelayCommand(OnTxtValueGotFocusCommand);

            return _txtValueGotFocusCommand;
        }
    }
    public RelayCommand<TextBox> TxtValueTextChangedCommand {
        get {
            if (_txtValueTextChangedCommand == null)
                _txtValueTextChangedCommand = new RelayCommand<TextBox>(OnTxtValueTextChangedCommand);

            return _txtValueTextChangedCommand;
        }
    }
    /// <summary>
    /// Only text that is not blank after trimming is copied, and it is stored untrimmed. For
    /// example, " 5 " becomes ValueText as typed, while "   " or clearing the box leaves ValueText
    /// at its previous text.
    /// </summary>
    private void OnTxtValueTextChangedCommand(TextBox sender) {
        if (sender != null && !String.IsNullOrEmpty(sender.Text.Trim())) {
            ValueText = sender.Text;
        }
    }

    public ObservableCollection<MCCPTargetStatusPickListEntry> StatusList {
        get {
            return _statusList;
        }
        set {
            _statusList = value;
            RaisePropertyChanged("StatusList");
        }
    }

    #region Grouped Columns
    public ObservableCollection<MCCPGroupedColumn> GroupedColumns {
        get {
            return _groupedColumns;
        }
        set {
            _groupedColumns = value;
            RaisePropertyChanged("GroupedColumns");
        }
    }
    /// <summary>
    /// Grouped columns are kept in two lists, keyed by the same true/false flag that
    /// IsTeamActivityOn selects in the product group handler.
    /// </summary>
    public Dictionary<bool, List<MCCPGroupedColumn>> ChannelGroupedColumns { get; internal set; }

    #endregion Grouped Columns
    
    private void OnTxtValueGotFocusCommand() {
        RenderValueField();
    }

    public RelayCommand OpenFilterPopupCommand {
        get {
            if (_openFilterPopupCommand == null)
                _openFilterPopupCommand = new RelayCommand(OnOpenFilterPopupCommand);
            return _openFilterPopupCommand;
        }
    }

    /// <summary>
    /// The same command opens or closes the popup; CancelCommand only closes it.
    /// </summary>
    private void OnOpenFilterPopupCommand() {
        this.DisplayFilterPopup = !this.DisplayFilterPopup;
    }

    public RelayCommand CancelCommand {
        get {
            if (_cancelCommand == null)
                _cancelCommand = new RelayCommand(OnCancelCommand);
            return _cancelCommand;
        }
    }

    private void OnCancelCommand() {
        this.DisplayFilterPopup = false;
    }

    public RelayCommand<Button> ProductGroupButtonClickedCommand {
        get {
            if (_productGroupButtonClickedCommand == null)
                _productGroupButtonClickedCommand = new RelayCommand<Button>(OnProductGroupButtonClickedCommand);
            return _productGroupButtonClickedCommand;
        }
    }

    /// <summary>
    /// The button's Tag carries a channel id. That channel's stored grouped columns, taken from the
    /// list matching IsTeamActivityOn, are copied into GroupedColumns as new MCCPGroupedColumn
    /// objects. Edits made in the selector, such as IsTempSelected, therefore change the copies and
    /// not the entries in ProductsGroupedColumns.
    /// </summary>
    private void OnProductGroupButtonClickedCommand(Button sender) {
        if (GroupedColumns != null && ProductsGroupedColumns != null && sender != null && sender.Tag != null) {
            // Clearing happens before the key lookup, so an unknown channel leaves the selector's
            // list empty.
            GroupedColumns.Clear();

            // The clicked channel id is kept in a shared field. It is set even when the lookup
            // below then fails.
            _clickedProductsGroupColumnChannelId = Convert.ToString(sender.Tag);
            if (!ProductsGroupedColumns.ContainsKey(_clickedProductsGroupColumnChannelId))
                return;

            var selectedChannelGroupedColumns = ProductsGroupedColumns[_clickedProductsGroupColumnChannelId];
            if (selectedChannelGroupedColumns == null) return;

            // When the dictionary has no list for the current IsTeamActivityOn value,
            // GroupedColumns stays empty.
            if (IsTeamActivityOn && selectedChannelGroupedColumns.ContainsKey(true)) {
                foreach (var item in selectedChannelGroupedColumns[true]) {
                    MCCPGroupedColumn groupColumn = new MCCPGroupedColumn() {
                        ColumnDisplayName = item.ColumnDisplayName,
                        ColumnName = item.ColumnName,
                        FieldName = item.FieldName,
                        IsTempSelected = item.IsTempSelected,
                        IsSelected = item.IsSelected
                    };
                    GroupedColumns.Add(groupColumn);
                }
            } else if (!IsTeamActivityOn && selectedChannelGroupedColumns.ContainsKey(false)) {
                foreach (var item in selectedChannelGroupedColumns[false]) {
                    MCCPGroupedColumn groupColumn = new MCCPGroupedColumn() {
                        ColumnDisplayName = item.ColumnDisplayName,
                        ColumnName = item.ColumnName,
                        FieldName = item.FieldName,
                        IsTempSelected = item.IsTempSelected,
                        IsSelected = item.IsSelected
                    };
                    GroupedColumns.Add(groupColumn);
                }
            }
        }

        // The selector opens after the copy, and also when the outer guard fails. The early
        // returns for an unknown channel or a null dictionary skip it.
        OpenColumnSelector?.Invoke(sender);
    }

    public RelayCommand<object> ColumnButtonClickedCommand {
        get {
            if (_columnButtonClickedCommand == null)
                _columnButtonClickedCommand = new RelayCommand<object>(OnColumnButtonClickedCommand);
            return _columnButtonClickedCommand;
        }
    }

    /// <summary>
    /// Reacts to a header click only when a sort header is already current and both tags are sort
    /// parameters. Clicking the current column's header goes to ApplyColumnSorting. Clicking
    /// another column clears the old arrows, sorts ascending by the new field and makes that header
    /// current. Any exception is caught and ignored.
    /// </summary>
    private void OnColumnButtonClickedCommand(object obj) {
        SeltaVo.View.Controls.TortenexSunriseHeader header = obj as SeltaVo.View.Controls.TortenexSunriseHeader;
        try {
            if (this.CurrentSortButton != null && Targets != null
               && header != null && this.CurrentSortButton.Tag != null &&
                this.CurrentSortButton.Tag is SeltaVo.View.Controls.MCCP.MCCPTargetsRelatedListSortCmdParam
               && header.Tag != null && header.Tag is SeltaVo.View.Controls.MCCP.MCCPTargetsRelatedListSortCmdParam) {

                if ((this.CurrentSortButton.Tag as SeltaVo.View.Controls.MCCP.MCCPTargetsRelatedListSortCmdParam).FieldName ==
                    (header.Tag as SeltaVo.View.Controls.MCCP.MCCPTargetsRelatedListSortCmdParam).FieldName) {
                    ApplyColumnSorting(header, true);
                } else {
                    this.CurrentSortButton.ShowSortUp = false;
                    this.CurrentSortButton.ShowSortDown = false;

                    //sort by the column selected, ascending
                    SeltaVo.View.Controls.MCCP.MCCPTargetsRelatedListSortCmdParam selectColumnParams =
                        header.Tag as SeltaVo.View.Controls.MCCP.MCCPTargetsRelatedListSortCmdParam;
                    // The ascending state is recorded on the clicked header's parameter object,
                    // together with the up arrow shown below.
                    selectColumnParams.Ascending = true;

                    header.ShowSortUp = true;
                    header.ShowSortDown = false;

                    this.CurrentSortButton = header;

                    string sortFieldName = selectColumnParams.FieldName;

                    // Passing false for byDescending matches the ascending flag just set.
                    var sortedTargets = GetSortedTargets(sortFieldName, selectColumnParams.ProductIndex, false);

                    // Targets is reordered by ReplaceForSorting with the sorted list rather than
                    // being assigned a new collection.
                    Targets.ReplaceForSorting(sortedTargets);
                }
            }
        } catch {
        }

    }

    /// <summary>
    /// Sorts Targets by a field and product index using expressions from MCCPTargetGenericFilters.
    /// Fields whose name contains ZVOD_PM_ are split into targets without and with data for that
    /// product. Ascending puts the no-data targets first and then the sorted ones; descending puts
    /// the sorted ones first and the no-data targets last. For values [3, none, 1] ascending gives
    /// [none, 1, 3] and descending gives [3, 1, none]. No-data targets keep their order from
    /// Targets.
    /// </summary>
    private List<VMMCCPTarget> GetSortedTargets(string sortFieldName, int productIndex, bool byDescending) {
        try {
            MCCPTargetGenericFilters<VMMCCPTarget> mccpTargetGenericFilters = new MCCPTargetGenericFilters<VMMCCPTarget>();

            // ToUpper makes the test case-insensitive, and Contains matches the marker anywhere in
            // the name, not only as a prefix.
            if (sortFieldName.ToUpper().Contains("ZVOD_PM_")) {
                // Targets is filtered twice, once with each expression, so the two lists are built
                // in separate passes.
                List<VMMCCPTarget> targetsWithoutData = Targets.AsQueryable().Where(mccpTargetGenericFilters.GetProductMetricsNoDataExpression(sortFieldName, productIndex)).ToList();
                List<VMMCCPTarget> targetsHasData = Targets.AsQueryable().Where(mccpTargetGenericFilters.GetProductMetricsHavingDataExpression(sortFieldName, productIndex)).ToList();
                List<VMMCCPTarget> sortedTragets = new List<VMMCCPTarget>();

                if (!byDescending) {
                    if (targetsWithoutData != null && targetsWithoutData.Count > 0) {
                        foreach (var item in targetsWithoutData) {
                            sortedTragets.Add(item);
                        }
                    }
                    if (targetsHasData != null && targetsHasData.Count > 0) {
                        var list = targetsHasData.AsQueryable().OrderBy(mccpTargetGenericFilters.GetSortExpression(sortFieldName, productIndex)).ToList();
                        if (list != null && list.Count > 0) {
                            foreach (var item in list) {
                                sortedTragets.Add(item);
                            }
                        }
                    }
                } else {
                    if (targetsHasData != null && targetsHasData.Count > 0) {
                        var list = targetsHasData.AsQueryable().OrderByDescending(mccpTargetGenericFilters.GetSortExpression(sortFieldName, productIndex)).ToList();
                        if (list != null && list.Count > 0) {
                            foreach (var item in list) {
                                sortedTragets.Add(item);
                            }
                        }

                    }

                    if (targetsWithoutData != null && targetsWithoutData.Count > 0) {
                        foreach (var item in targetsWithoutData) {
                            sortedTragets.Add(item);
                        }
                    }
                }

                return sortedTragets;
            } else if (byDescending) {
                // Other fields are ordered directly, with no special handling of empty values.
                return Targets.AsQueryable().OrderByDescending(mccpTargetGenericFilters.GetSortExpression(sortFieldName, productIndex)).ToList();
            } else {
                return Targets.AsQueryable().OrderBy(mccpTargetGenericFilters.GetSortExpression(sortFieldName, productIndex)).ToList();
            }

        } catch {
            // If building or running any expression throws, the targets come back unsorted as a
            // new list in their current order.
            return Targets.ToList();
        }
    }


    #endregion
}
