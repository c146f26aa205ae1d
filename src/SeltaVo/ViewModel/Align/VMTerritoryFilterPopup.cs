/*
 * Runs the filter popup for a territory detail screen: it builds a filter from challenge-type
 * action items and user-made field/operator/value criteria, then rebuilds the parent view model's
 * Assignments or Geographies list from it. The parent's IsAssignmentsChecked flag decides which
 * mode every step uses. Choosing a field rebuilds the operator list, choosing an operator picks
 * the value editor, and the Add command turns the current entry into a TerritoryFilterItem in
 * CustomFilters. Apply copies the selected action items and custom criteria into the active filter
 * list and calls Filter. Filter selects rows by challenge type, applies custom expressions, sorts
 * by the parent's current sort button and refills the parent's collection.
 */
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using SeltaVo.Icons;
using SeltaVo.ViewModel.Align;
using WinRT;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Settings;
using SeltaVo.Sync.Align;
using SeltaVo.View.Controls;
using System.Globalization;
using Tortenex.CrmDesktop.Common.Localization;
using SeltaVo.Localization;
using SeltaVo.Service;
using Microsoft.UI.Xaml;
using SeltaVo.ViewModel.Base;
using SeltaVo.Model.Align;
using Windows.ApplicationModel.Core;
using System.Linq.Expressions;
using Microsoft.UI.Dispatching;
using SeltaVo.DataLayer;
using SeltaVo.Common.Align;
using SeltaVo.View.Align;

namespace SeltaVo.ViewModel.Align
{
    /// <summary>
    /// The popup state holds no data rows of its own; every filtering pass reads source rows from
    /// ParentVM and writes the result back into ParentVM's observable collections.
    /// </summary>
    public class VMTerritoryFilterPopup : TortenexObservableObject
    {
        #region Fields
        
        /// <summary>
        /// Members that read the parent (action labels, filtering, value pick lists, Apply and
        /// Clear) need this set first, either by the second constructor or by the ParentVM setter.
        /// </summary>
        private VMTerritoryDetail _parentVM;
        private RelayCommand _openFilterPopupCommand;
        private bool _displayFilterPopup;
        /// <summary>
        /// -1 means no field is chosen; HasSelectedField treats any index outside FieldPickList as
        /// no field as well.
        /// </summary>
        private int _selectedFieldPickListIndex = -1;
        private int _selectedValuePickListIndex;
        private ObservableCollection<string> _valuePickList = new ObservableCollection<string>();
        private bool _showValuePickList;
        /// <summary>
        /// The free-text value box starts visible; RenderValueField hides it for picklist, boolean
        /// and date fields.
        /// </summary>
        private bool _showValueTextbox = true;
        private int _selectedOperatorPickListIndex = -1;
        private bool _showOperators;
        private bool _showValue;
        private bool _showTimePicker;
        private string _valueText;
        private DateTime? _dateTimeEntryValue;
        private RelayCommand _txtValueGotFocusCommand;
        private RelayCommand<TextBox> _txtValueTextChangedCommand;
        private ObservableCollection<AlignField> _fieldPickList = new ObservableCollection<AlignField>();
        private ObservableCollection<OperatorPickListItem> _operatorPickList = new ObservableCollection<OperatorPickListItem>();
        /// <summary>
        /// Rebuilt each time the popup opens, so the add and drop labels follow the current
        /// assignments or geographies mode.
        /// </summary>
        private ObservableCollection<TerritoryFilterItem> _actionItems = new ObservableCollection<TerritoryFilterItem>();
        /// <summary>
        /// Holds the popup's current selection from ActionItems as plain objects; Apply casts each
        /// one back to TerritoryFilterItem.
        /// </summary>
        private IList<object> _selectedActionItems = new List<object>();
        /// <summary>
        /// The active filter lists: action items and custom criteria used when filtering
        /// assignments, and action items used when filtering geographies.
        /// </summary>
        private ObservableCollection<TerritoryFilterItem> _assignmentsFilters = new ObservableCollection<TerritoryFilterItem>();
        private ObservableCollection<TerritoryFilterItem> _geographiesFilters = new ObservableCollection<TerritoryFilterItem>();
        /// <summary>
        /// Staging list for criteria built with the Add command; they only affect the rows after
        /// Apply or through the delete commands.
        /// </summary>
        private ObservableCollection<TerritoryFilterItem> _customFilters = new ObservableCollection<TerritoryFilterItem>();
        private RelayCommand<Button> _clearCommand;
        private RelayCommand _applyCommand;
        private RelayCommand _cancelCommand;
        private RelayCommand _addCustomFilterCommand;
        private RelayCommand<object> _deleteSelectedFilterCommand;
        private RelayCommand<object> _deleteFilterCommand;

        #endregion

        #region Constructors

        public VMTerritoryFilterPopup()
        {
        }

        /// <summary>
        /// Links the popup to the detail view model whose mode flag, sort buttons, source data and
        /// result collections are used throughout.
        /// </summary>
        public VMTerritoryFilterPopup(VMTerritoryDetail parentVM)
        {
            _parentVM = parentVM;
        }

        #endregion

        /// <summary>
        /// Plain field accessor with no change notification, so bindings to ParentVM are not
        /// refreshed when it is replaced.
        /// </summary>
        public VMTerritoryDetail ParentVM
        {
            get { return _parentVM; }
            set { _parentVM = value; }
        }

        /// <summary>
        /// Creates three action items whose FilterID values stay "No Change", "Territory Add" and
        /// "Territory Drop" in both modes, because FilterAssignments and FilterGeographies match on
        /// those IDs; only the display labels switch between territory and geography text.
        /// </summary>
        private void InitFilterActionItems()
        {
            ActionItems.Clear();

            TerritoryFilterItem noChangeItem = new TerritoryFilterItem
            {
                FilterID = "No Change",
                FilterLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALIGN_NO_CHANGE, MessageCatalogConstants.MSG_CAT_ALIGN, "No Change"),
                IsActionItem = true
            };
            TerritoryFilterItem addItem = new TerritoryFilterItem
            {
                FilterID = "Territory Add",
                FilterLabel = _parentVM.IsAssignmentsChecked
                    ? MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALIGN_TERRITORY_ADD, MessageCatalogConstants.MSG_CAT_ALIGN, "Territory Adds")
                    : MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALIGN_GEOGRAPHY_ADD, MessageCatalogConstants.MSG_CAT_ALIGN, "Geography Adds"),
                IsActionItem = true
            };
            TerritoryFilterItem dropItem = new TerritoryFilterItem
            {
                FilterID = "Territory Drop",
                FilterLabel = _parentVM.IsAssignmentsChecked
                    ? MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALIGN_TERRITORY_DROP, MessageCatalogConstants.MSG_CAT_ALIGN, "Territory Drops")
                    : MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALIGN_GEOGRAPHY_DROP, MessageCatalogConstants.MSG_CAT_ALIGN, "Geography Drops"),
                IsActionItem = true
            };

            ActionItems.Add(noChangeItem);
            ActionItems.Add(addItem);
            ActionItems.Add(dropItem);
        }

        public string ActionLabel
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ACTION, MessageCatalogConstants.MSG_CAT_COMMON, "Action"); }
        }

        public string FilterTitleLabel
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_FILTER, MessageCatalogConstants.MSG_CAT_TABLET, "Filter"); }
        }

        /// <summary>
        /// Created on first access and cached, so every binding shares one command instance; the
        /// same pattern holds for the other command properties below.
        /// </summary>
        public RelayCommand OpenFilterPopupCommand
        {
            get
            {
                if (_openFilterPopupCommand == null)
                {
                    _openFilterPopupCommand = new RelayCommand(OnOpenFilterPopupCommand);
                }
                return _openFilterPopupCommand;
            }
        }

        /// <summary>
        /// Toggles the popup, so the same command both opens and closes it and runs the open or
        /// close logic in DisplayFilterPopup.
        /// </summary>
        private void OnOpenFilterPopupCommand()
        {
            DisplayFilterPopup = !DisplayFilterPopup;
        }

        /// <summary>
        /// Opening or closing the popup is driven entirely by this setter, after the change
        /// notification is raised.
        /// </summary>
        public bool DisplayFilterPopup
        {
            get { return _displayFilterPopup; }
            set
            {
                _displayFilterPopup = value;
                RaisePropertyChanged("DisplayFilterPopup");

                // On close the pending action-item selection is emptied, so the next open starts
                // from the applied filters rather than from unapplied clicks.
                if (!_displayFilterPopup)
                {
                    if (SelectedActionItems != null)
                    {
                        SelectedActionItems.Clear();
                    }
                    return;
                }

                // On open the action items are rebuilt first, so their labels match the mode
                // active at that moment.
                InitFilterActionItems();

                // The active list depends on the mode, and every action item already in it is
                // added back into the selection, so the popup shows the current action filters as
                // checked.
                ObservableCollection<TerritoryFilterItem> filters = _parentVM.IsAssignmentsChecked ? AssignmentsFilters : GeographiesFilters;
                if (filters != null && filters.Count > 0)
                {
                    foreach (TerritoryFilterItem filter in filters)
                    {
                        if (filter.IsActionItem)
                        {
                            SelectedActionItems.Add(filter);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Changing the field clears the typed value, hides the value editor and rebuilds the
        /// operators for the new field type.
        /// </summary>
        public int SelectedFieldPickListIndex
        {
            get { return _selectedFieldPickListIndex; }
            set
            {
                // While no fields are loaded, any assignment is ignored, including the reset to -1
                // done by Clear and Add.
                if (FieldPickList.Count == 0)
                {
                    return;
                }
                _selectedFieldPickListIndex = value;
                RaisePropertyChanged("SelectedFieldPickListIndex");
                ValueText = string.Empty;
                ShowValue = false;
                GetOperators();
            }
        }

        /// <summary>
        /// Choosing from the value pick list copies the chosen text into ValueText and then
        /// switches back to the text box, so the chosen value appears there; for example, index 1
        /// in the boolean list "True","False" sets ValueText to "False".
        /// </summary>
        public int SelectedValuePickListIndex
        {
            get { return _selectedValuePickListIndex; }
            set
            {
                _selectedValuePickListIndex = value;
                RaisePropertyChanged("SelectedValuePickListIndex");

                // A negative or out-of-range index clears the value instead of throwing.
                if (_selectedValuePickListIndex >= 0 && ValuePickList.Count > _selectedValuePickListIndex)
                {
                    ValueText = ValuePickList[_selectedValuePickListIndex];
                }
                else
                {
                    ValueText = string.Empty;
                }

                ShowValuePickList = false;
                ShowValueTextbox = true;
                ShowTimePicker = false;
            }
        }

        public bool ShowValuePickList
        {
            get { return _showValuePickList; }
            set
            {
                _showValuePickList = value;
                RaisePropertyChanged("ShowValuePickList");
            }
        }

        public ObservableCollection<string> ValuePickList
        {
            get { return _valuePickList; }
            set
            {
                _valuePickList = value;
                RaisePropertyChanged("ValuePickList");
            }
        }

        /// <summary>
        /// True only when the field index points inside FieldPickList; every lookup of
        /// FieldPickList[SelectedFieldPickListIndex] below is guarded by it.
        /// </summary>
        private bool HasSelectedField
        {
            get { return SelectedFieldPickListIndex >= 0 && FieldPickList.Count > SelectedFieldPickListIndex; }
        }

        private void AddOperator(string display, FilterExpressionType type)
        {
            OperatorPickList.Add(new OperatorPickListItem { OperatorDisplay = display, OperatorType = type });
        }

        /// <summary>
        /// The operators offered depend on the chosen field's type: two for boolean and picklist
        /// fields, six comparisons for date, date-time, number and autonumber fields, and five text
        /// operators for every other type.
        /// </summary>
        private void GetOperators()
        {
            if (OperatorPickList != null)
            {
                OperatorPickList.Clear();
            }

            // With no field chosen the operator list stays empty, and ShowOperators set to false
            // also hides the value area through its setter.
            if (!HasSelectedField)
            {
                ShowOperators = false;
                return;
            }

            // Each entry pairs the localized display text with the FilterExpressionType that later
            // becomes the filter's ComparisonOperator.
            switch (FieldPickList[SelectedFieldPickListIndex].type)
            {
                // Boolean and picklist values only support equality checks.
                case AlignFieldType.Boolean:
                case AlignFieldType.Picklist:
                    AddOperator(EqualsText, FilterExpressionType.Equal);
                    AddOperator(NotEqualToText, FilterExpressionType.NotEqual);
                    break;
                // Ordered types also get the greater-than and less-than comparisons.
                case AlignFieldType.Date:
                case AlignFieldType.DateTime:
                case AlignFieldType.Number:
                case AlignFieldType.Autonumber:
                    AddOperator(EqualsText, FilterExpressionType.Equal);
                    AddOperator(NotEqualToText, FilterExpressionType.NotEqual);
                    AddOperator(GreaterThanText, FilterExpressionType.GreaterThan);
                    AddOperator(GreaterThanEqualText, FilterExpressionType.GreaterThanOrEqual);
                    AddOperator(LessThanText, FilterExpressionType.LessThan);
                    AddOperator(LessThanEqualText, FilterExpressionType.LessThanOrEqual);
                    break;
                // Any other field type is treated as text and gets the contains, not-contains and
                // starts-with operators.
                default:
                    AddOperator(EqualsText, FilterExpressionType.Equal);
                    AddOperator(NotEqualToText, FilterExpressionType.NotEqual);
                    AddOperator(ContainsText, FilterExpressionType.Contains);
                    AddOperator(NotContainsText, FilterExpressionType.NotContains);
                    AddOperator(StartsWithText, FilterExpressionType.StartsWith);
                    break;
            }

            ShowOperators = true;
        }

        /// <summary>
        /// Hiding the operators also hides the value area; showing them leaves ShowValue as it was,
        /// so the value only appears after an operator is chosen.
        /// </summary>
        public bool ShowOperators
        {
            get { return _showOperators; }
            set
            {
                _showOperators = value;
                RaisePropertyChanged("ShowOperators");
                if (!_showOperators)
                {
                    ShowValue = _showOperators;
                }
            }
        }

        public bool ShowValue
        {
            get { return _showValue; }
            set
            {
                _showValue = value;
                RaisePropertyChanged("ShowValue");
            }
        }

        /// <summary>
        /// Hiding the date picker clears DateTimeEntryValue to null; that setter only writes
        /// ValueText for a real date, so the typed text is not cleared here.
        /// </summary>
        public bool ShowTimePicker
        {
            get { return _showTimePicker; }
            set
            {
                _showTimePicker = value;
                RaisePropertyChanged("ShowTimePicker");
                if (!_showTimePicker)
                {
                    DateTimeEntryValue = null;
                }
            }
        }

        public bool ShowValueTextbox
        {
            get { return _showValueTextbox; }
            set
            {
                _showValueTextbox = value;
                RaisePropertyChanged("ShowValueTextbox");
            }
        }

        /// <summary>
        /// Choosing an operator clears the typed value and then picks the value editor that matches
        /// the field type through RenderValueField.
        /// </summary>
        public int SelectedOperatorPickListIndex
        {
            get { return _selectedOperatorPickListIndex; }
            set
            {
                // Ignored while the operator list is empty, so the stored index only changes when
                // operators exist.
                if (OperatorPickList == null || OperatorPickList.Count == 0)
                {
                    return;
                }
                _selectedOperatorPickListIndex = value;
                RaisePropertyChanged("SelectedOperatorPickListIndex");
                ValueText = string.Empty;

                // Value visibility is first based on the field type, with picklist fields
                // excluded, before RenderValueField sets the editor switches.
                if (HasSelectedField)
                {
                    ShowValue = FieldPickList[SelectedFieldPickListIndex].type != AlignFieldType.Picklist;
                }
                else
                {
                    ShowValue = false;
                }

                RenderValueField();
            }
        }

        /// <summary>
        /// Chooses exactly one value editor for the selected field: a pick list, the text box or
        /// the date picker; it also runs when the value box gets focus.
        /// </summary>
        private void RenderValueField()
        {
            // Without a field the whole value area is hidden and the editor switches go back to
            // their defaults.
            if (!HasSelectedField)
            {
                ShowValue = false;
                ShowValueTextbox = true;
                ShowTimePicker = false;
                ShowValuePickList = false;
                return;
            }

            AlignField selectedField = FieldPickList[SelectedFieldPickListIndex];
            if (selectedField == null)
            {
                return;
            }

            // Any selected field shows the value area, regardless of the value set earlier in the
            // operator setter.
            ShowValue = true;
            switch (selectedField.type)
            {
                case AlignFieldType.Boolean:
                // Boolean and picklist fields get a freshly filled list of allowed values; it is
                // cleared first so values from an earlier field do not remain.
                case AlignFieldType.Picklist:
                    if (ValuePickList != null)
                    {
                        ValuePickList.Clear();
                    }
                    PopulateValuePickList(selectedField);
                    ShowValueTextbox = false;
                    ShowTimePicker = false;
                    ShowValuePickList = true;
                    break;
                case AlignFieldType.Number:
                case AlignFieldType.Autonumber:
                    ShowValueTextbox = true;
                    ShowTimePicker = false;
                    ShowValuePickList = false;
                    break;
                // Date fields use the date picker, whose chosen date is written into ValueText
                // through DateTimeEntryValue.
                case AlignFieldType.Date:
                case AlignFieldType.DateTime:
                    ShowValueTextbox = false;
                    ShowTimePicker = true;
                    ShowValuePickList = false;
                    break;
                default:
                    ShowValueTextbox = true;
                    ShowTimePicker = false;
                    break;
            }
        }

        /// <summary>
        /// Fills the value pick list either with a fixed True/False pair for boolean fields or with
        /// the distinct values of the field found in the parent's assignment data.
        /// </summary>
        private void PopulateValuePickList(AlignField alignField)
        {
            if (alignField.type == AlignFieldType.Boolean)
            {
                ValuePickList.Add("True");
                ValuePickList.Add("False");
                return;
            }

            // Reads the field by name from every aligned object's AlignedData, removes duplicates
            // and sorts them; the values always come from TerritoryAssignmentsData, even in
            // geographies mode.
            IEnumerable<object> values = ParentVM.TerritoryAssignmentsData.AlignedObjects
                .Select(x => x.AlignedData[alignField.name])
                .Distinct()
                .OrderBy(y => y);

            // Each value is treated as a string, and null, empty or whitespace-only values are
            // skipped so the list has no blank entries.
            foreach (string value in values)
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    ValuePickList.Add(value);
                }
            }
        }

        /// <summary>
        /// The setter also raises IsAddButtonEnabled, because that property is computed from this
        /// value and has no setter of its own.
        /// </summary>
        public string ValueText
        {
            get { return _valueText; }
            set
            {
                _valueText = value;
                RaisePropertyChanged("ValueText");
                RaisePropertyChanged("IsAddButtonEnabled");
            }
        }

        /// <summary>
        /// The Add button is enabled by any non-empty value text, whatever the field and operator
        /// state; OnAddCustomFilterCommand checks those itself.
        /// </summary>
        public bool IsAddButtonEnabled
        {
            get { return !string.IsNullOrEmpty(ValueText); }
        }

        /// <summary>
        /// Picking a date writes it into ValueText using the current culture's short date pattern,
        /// which OnAddCustomFilterCommand later parses back with the same culture.
        /// </summary>
        public DateTime? DateTimeEntryValue
        {
            get { return _dateTimeEntryValue; }
            set
            {
                _dateTimeEntryValue = value;
                RaisePropertyChanged("DateTimeEntryValue");
                // Null and DateTime.MinValue both count as no date and leave ValueText unchanged.
                if (_dateTimeEntryValue.HasValue && _dateTimeEntryValue.Value != DateTime.MinValue)
                {
                    ValueText = _dateTimeEntryValue.Value.ToString(DateTimeFormatInfo.CurrentInfo.ShortDatePattern);
                }
            }
        }

        public RelayCommand TxtValueGotFocusCommand
        {
            get
            {
                if (_txtValueGotFocusCommand == null)
                {
                    _txtValueGotFocusCommand = new RelayCommand(OnTxtValueGotFocusCommand);
                }
                return _txtValueGotFocusCommand;
            }
        }

        public RelayCommand<TextBox> TxtValueTextChangedCommand
        {
            get
            {
                if (_txtValueTextChangedCommand == null)
                {
                    _txtValueTextChangedCommand = new RelayCommand<TextBox>(OnTxtValueTextChangedCommand);
                }
                return _txtValueTextChangedCommand;
            }
        }

        /// <summary>
        /// Focusing the value box reruns RenderValueField, so the editor matches the current field
        /// even if visibility was changed elsewhere.
        /// </summary>
        private void OnTxtValueGotFocusCommand()
        {
            RenderValueField();
        }

        /// <summary>
        /// The trimmed text is copied into ValueText only when it is non-empty, so emptying the box
        /// or typing only spaces keeps the previous ValueText.
        /// </summary>
        private void OnTxtValueTextChangedCommand(TextBox sender)
        {
            if (sender != null && !string.IsNullOrEmpty(sender.Text.Trim()))
            {
                ValueText = sender.Text.Trim();
            }
        }

        public ObservableCollection<AlignField> FieldPickList
        {
            get { return _fieldPickList; }
            set
            {
                _fieldPickList = value;
                RaisePropertyChanged("FieldPickList");
            }
        }

        public ObservableCollection<OperatorPickListItem> OperatorPickList
        {
            get { return _operatorPickList; }
            set
            {
                _operatorPickList = value;
                RaisePropertyChanged("OperatorPickList");
            }
        }

        /// <summary>
        /// Sorts the given list in place with AlignFieldComparer and then refills FieldPickList in
        /// that order, so the caller's list order changes as well.
        /// </summary>
        internal void PopulateFieldPickList(List<AlignField> fields)
        {
            fields.Sort(new AlignFieldComparer());
            FieldPickList.Clear();
            foreach (AlignField alignField in fields)
            {
                FieldPickList.Add(alignField);
            }
        }

        public ObservableCollection<TerritoryFilterItem> ActionItems
        {
            get { return _actionItems; }
            set
            {
                _actionItems = value;
                RaisePropertyChanged("ActionItems");
            }
        }

        /// <summary>
        /// Replacing the selection list tells Apply and Clear to re-query whether they can run.
        /// </summary>
        public IList<object> SelectedActionItems
        {
            get { return _selectedActionItems; }
            set
            {
                _selectedActionItems = value;
                RaisePropertyChanged("SelectedActionItems");
                ApplyCommand.NotifyCanExecuteChanged();
                ClearCommand.NotifyCanExecuteChanged();
            }
        }

        /// <summary>
        /// Clear is enabled when there are assignment filters, staged custom filters or any
        /// selected action items; the Button parameter is only used to anchor the confirmation
        /// dialog.
        /// </summary>
        public RelayCommand<Button> ClearCommand
        {
            get
            {
                if (_clearCommand == null)
                {
                    _clearCommand = new RelayCommand<Button>(OnClearCommand,
                        button => AssignmentsFilters.Count > 0 || CustomFilters.Count > 0 || SelectedActionItems.Count > 0);
                }
                return _clearCommand;
            }
        }

        /// <summary>
        /// Asks for confirmation only when some filter list has entries; if all three are empty the
        /// command does nothing.
        /// </summary>
        private void OnClearCommand(Button sender)
        {
            // The confirmation is shown next to the pressed button, and ClearCommandConfirmed runs
            // only on a yes answer.
            if (AssignmentsFilters.Count > 0 || GeographiesFilters.Count > 0 || CustomFilters.Count > 0)
            {
                string message = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSC_COMMON_CLEAR_FILTER_CONFIRM, MessageCatalogConstants.MSG_CAT_COMMON, "Are you sure you want to clear the filter criteria?");
                new TortenexWarningYesNo(message, ClearCommandConfirmed, null).Show(sender);
            }
        }

        /// <summary>
        /// Resets the field and operator choice, empties the staged criteria and the active list
        /// for the current mode, reruns filtering and closes the popup.
        /// </summary>
        private void ClearCommandConfirmed(object sender, RoutedEventArgs args)
        {
            SelectedFieldPickListIndex = -1;
            SelectedOperatorPickListIndex = -1;
            CustomFilters.Clear();

            // Only the active mode's list is emptied; the other mode keeps its filters.
            if (_parentVM.IsAssignmentsChecked)
            {
                AssignmentsFilters.Clear();
            }
            else
            {
                GeographiesFilters.Clear();
            }

            // Filtering with an empty list shows every row, as the zero-action branches of the
            // filter methods take the full source list.
            Filter();
            RaisePropertyChanged("IsZeroFilters");
            DisplayFilterPopup = false;
        }

        /// <summary>
        /// Has no can-execute predicate, so Apply is always enabled, even though
        /// SelectedActionItems and OnAddCustomFilterCommand call NotifyCanExecuteChanged on it.
        /// </summary>
        public RelayCommand ApplyCommand
        {
            get
            {
                if (_applyCommand == null)
                {
                    _applyCommand = new RelayCommand(OnApplyCommand);
                }
                return _applyCommand;
            }
        }

        /// <summary>
        /// Rebuilds the active filter list from the popup state: the current action selection
        /// replaces the old one, then staged custom criteria are appended, then the rows are
        /// filtered again and the popup closes.
        /// </summary>
        private void OnApplyCommand()
        {
            // The active list is emptied first, so Apply replaces rather than merges action
            // filters; custom criteria are added back from CustomFilters below.
            if (_parentVM.IsAssignmentsChecked)
            {
                AssignmentsFilters.Clear();
            }
            else
            {
                GeographiesFilters.Clear();
            }

            // Each selected object is cast with as, so a selected object that is not a
            // TerritoryFilterItem is added as null.
            foreach (object selected in SelectedActionItems)
            {
                if (_parentVM.IsAssignmentsChecked)
                {
                    AssignmentsFilters.Add(selected as TerritoryFilterItem);
                }
                else
                {
                    GeographiesFilters.Add(selected as TerritoryFilterItem);
                }
            }

            // Staged criteria always go into AssignmentsFilters, and one whose label already
            // appears there is skipped, so applying twice does not duplicate a criterion.
            foreach (TerritoryFilterItem customFilter in CustomFilters)
            {
                if (!FiltersContainsFilterItem(customFilter, false))
                {
                    AssignmentsFilters.Add(customFilter);
                }
            }

            // IsZeroFilters is raised after filtering so the empty-list message follows the staged
            // criteria.
            Filter();
            RaisePropertyChanged("IsZeroFilters");
            DisplayFilterPopup = false;
        }

        public ObservableCollection<TerritoryFilterItem> AssignmentsFilters
        {
            get { return _assignmentsFilters; }
            set
            {
                _assignmentsFilters = value;
                RaisePropertyChanged("AssignmentsFilters");
            }
        }

        public ObservableCollection<TerritoryFilterItem> GeographiesFilters
        {
            get { return _geographiesFilters; }
            set
            {
                _geographiesFilters = value;
                RaisePropertyChanged("GeographiesFilters");
            }
        }

        public ObservableCollection<TerritoryFilterItem> CustomFilters
        {
            get { return _customFilters; }
            set
            {
                _customFilters = value;
                RaisePropertyChanged("CustomFilters");
            }
        }

        /// <summary>
        /// Runs the filter for the current mode and then raises the parent's count and row-count
        /// notifications; any exception is logged and swallowed, so a failed pass leaves the UI
        /// running.
        /// </summary>
        private void Filter()
        {
            // Filtering is skipped entirely while the assignments list is scrolling, so a filter
            // change during scrolling does not refresh the rows.
            if (_parentVM.IsAssignmentsListViewScrolling)
            {
                return;
            }

            try
            {
                if (_parentVM.IsAssignmentsChecked)
                {
                    FilterAssignments();
                    RaisePropertyChanged("ParentVM.AssignmentChallengedCount");
                    RaisePropertyChanged("ParentVM.AssignmentChallengedCountText");
                }
                else
                {
                    FilterGeographies();
                    RaisePropertyChanged("ParentVM.GeographyChallengedCount");
                    RaisePropertyChanged("ParentVM.GeographyChallengedCountText");
                }
                RaisePropertyChanged("ParentVM.RowsCountText");
            }
            catch (Exception ex)
            {
                Logger.WriteException("Filter method in VMTerritoryDetail", ex);
            }
        }

        /// <summary>
        /// True only when exactly one item has the ID; a duplicated ID counts as not selected, and
        /// so does a missing one.
        /// </summary>
        private static bool HasSingleFilter(IEnumerable<TerritoryFilterItem> filters, string filterId)
        {
            return filters.Count(x => x.FilterID == filterId) == 1;
        }

        /// <summary>
        /// Builds the visible assignment rows in three passes: select by challenge type from the
        /// action items, narrow by the custom expression, then optionally narrow by person or
        /// business account; each result is sorted with the current sort button's field and
        /// direction.
        /// </summary>
        private void FilterAssignments()
        {
            TerritoryFeedbackConnectedListSortCmdParam sortParam = null;
            // The sort parameter comes from the Tag of the parent's current sort button; without
            // one, the method returns before touching the rows.
            if (_parentVM.CurrentAssignmentSortButton != null && _parentVM.CurrentAssignmentSortButton.Tag is TerritoryFeedbackConnectedListSortCmdParam)
            {
                sortParam = _parentVM.CurrentAssignmentSortButton.Tag as TerritoryFeedbackConnectedListSortCmdParam;
            }
            if (sortParam == null)
            {
                return;
            }

            TerritoryFeedbackGenericFilters<MTerritoryAssignment> sortFilters = new TerritoryFeedbackGenericFilters<MTerritoryAssignment>();
            Expression<Func<MTerritoryAssignment, object>> sortExpression = sortFilters.GetAssignmentsSortExpression(sortParam.FieldName);

            // With no source assignments the method returns and the current rows stay as they are.
            if (_parentVM.TerritoryAssignmentsData == null || _parentVM.TerritoryAssignmentsData.AlignedObjects == null || _parentVM.TerritoryAssignmentsData.AlignedObjects.Count <= 0)
            {
                return;
            }

            // The branch is chosen by how many action items are in the filter list. Example: with
            // "Territory Add" and "Territory Drop" selected, actionCount is 2, hasAdd and hasDrop
            // are true, and only rows whose CLType is Add or Drop are kept.
            int actionCount = AssignmentsFilters.Count(x => x.IsActionItem);
            bool hasAdd = HasSingleFilter(AssignmentsFilters, "Territory Add");
            bool hasDrop = HasSingleFilter(AssignmentsFilters, "Territory Drop");
            bool hasNoChange = HasSingleFilter(AssignmentsFilters, "No Change");

            IEnumerable<MTerritoryAssignment> allAssignments = _parentVM.TerritoryAssignmentsData.AlignedObjects.Cast<MTerritoryAssignment>();
            List<MTerritoryAssignment> assignments = null;

            // One action item keeps rows of that single challenge type.
            if (actionCount == 1)
            {
                if (hasAdd)
                {
                    assignments = allAssignments.Where(x => x.CLType == ChallengeType.Add).ToList();
                }
                else if (hasDrop)
                {
                    assignments = allAssignments.Where(x => x.CLType == ChallengeType.Drop).ToList();
                }
                else if (hasNoChange)
                {
                    assignments = allAssignments.Where(x => x.CLType == ChallengeType.NoChange).ToList();
                }
            }
            else if (actionCount == 2)
            {
                // The non-short-circuit & still gives a plain logical AND here, because both
                // operands are already computed booleans.
                if (hasAdd & hasDrop)
                {
                    assignments = allAssignments.Where(x => x.CLType == ChallengeType.Add || x.CLType == ChallengeType.Drop).ToList();
                }
                else if (hasAdd & hasNoChange)
                {
                    assignments = allAssignments.Where(x => x.CLType == ChallengeType.Add || x.CLType == ChallengeType.NoChange).ToList();
                }
                else if (hasDrop & hasNoChange)
                {
                    assignments = allAssignments.Where(x => x.CLType == ChallengeType.Drop || x.CLType == ChallengeType.NoChange).ToList();
                }
            }
            else if (actionCount == 0 || actionCount == 3)
            {
                // No action items, or all three, means every challenge type is shown, so the full
                // source list is copied.
                assignments = allAssignments.ToList();
            }

            // Custom criteria are the non-action items; they are added to a filter builder keyed
            // by AlignConnectedObject.DictionaryName, which produces one expression for all of
            // them.
            TerritoryFeedbackGenericFilters<MTerritoryAssignment> customFilters = new TerritoryFeedbackGenericFilters<MTerritoryAssignment>
            {
                DictionaryName = AlignConnectedObject.DictionaryName
            };
            foreach (TerritoryFilterItem filterItem in AssignmentsFilters.Where(x => !x.IsActionItem))
            {
                customFilters.Add(filterItem);
            }

            // The expression is applied only when at least one custom criterion was added; the
            // list is wrapped with AsQueryable so the expression tree can run over it in memory.
            if (customFilters.HasFilter)
            {
                assignments = assignments.AsQueryable().Where(customFilters.GetExpression()).ToList();
            }

            if (sortExpression != null)
            {
                assignments = SortAssignments(assignments, sortExpression, sortParam.Ascending);
            }

            // The parent's collection is cleared and refilled item by item, so bindings on it see
            // the new contents.
            _parentVM.Assignments.Clear();
            if (assignments != null)
            {
                foreach (MTerritoryAssignment assignment in assignments)
                {
                    _parentVM.Assignments.Add(assignment);
                }
            }

            // An account-type pass then narrows the rows just placed in the parent's collection;
            // these IDs are matched like the action IDs, with exactly one occurrence required.
            bool hasPersonAccounts = HasSingleFilter(AssignmentsFilters, "Person Accounts");
            bool hasBusinessAccounts = HasSingleFilter(AssignmentsFilters, "Business Accounts");

            // The non-short-circuit | is a plain OR here; if both account types are present, the
            // person-account branch wins because it is checked first.
            if (hasPersonAccounts | hasBusinessAccounts)
            {
                // Rows whose IsPersonAccount is null match neither account type and drop out of
                // this pass.
                if (hasPersonAccounts)
                {
                    assignments = _parentVM.Assignments.Where(x => x.IsPersonAccount.HasValue && x.IsPersonAccount.Value).ToList();
                }
                else if (hasBusinessAccounts)
                {
                    assignments = _parentVM.Assignments.Where(x => x.IsPersonAccount.HasValue && !x.IsPersonAccount.Value).ToList();
                }

                if (sortExpression != null)
                {
                    assignments = SortAssignments(assignments, sortExpression, sortParam.Ascending);
                }

                _parentVM.Assignments.Clear();
                if (assignments != null)
                {
                    foreach (MTerritoryAssignment assignment in assignments)
                    {
                        _parentVM.Assignments.Add(assignment);
                    }
                }
            }
        }

        /// <summary>
        /// Sorts by the given expression through AsQueryable, ascending or descending, and returns
        /// a new list while leaving the input list in its original order.
        /// </summary>
        private static List<MTerritoryAssignment> SortAssignments(List<MTerritoryAssignment> assignments, Expression<Func<MTerritoryAssignment, object>> sortExpression, bool ascending)
        {
            return ascending
                ? assignments.AsQueryable().OrderBy(sortExpression).ToList()
                : assignments.AsQueryable().OrderByDescending(sortExpression).ToList();
        }

        /// <summary>
        /// Builds the visible geography rows by challenge type only, then sorts them with the
        /// current geography sort button; geography mode applies no custom expression.
        /// </summary>
        private void FilterGeographies()
        {
            TerritoryFeedbackConnectedListSortCmdParam sortParam = null;
            if (_parentVM.CurrentGeographySortButton != null && _parentVM.CurrentGeographySortButton.Tag is TerritoryFeedbackConnectedListSortCmdParam)
            {
                sortParam = _parentVM.CurrentGeographySortButton.Tag as TerritoryFeedbackConnectedListSortCmdParam;
            }
            // As with assignments, a missing sort parameter ends the method before any row
            // changes.
            if (sortParam == null)
            {
                return;
            }

            TerritoryFeedbackGenericFilters<MTerritoryGeography> sortFilters = new TerritoryFeedbackGenericFilters<MTerritoryGeography>();
            Expression<Func<MTerritoryGeography, object>> sortExpression = sortFilters.GetSortExpression(sortParam.FieldName);

            if (_parentVM.TerritoryGeographiesData == null || _parentVM.TerritoryGeographiesData.geographies == null || _parentVM.TerritoryGeographiesData.geographies.Count <= 0)
            {
                return;
            }

            // The geography branches count every entry in GeographiesFilters; Apply puts only
            // selected action items there, so the count equals the number of action items chosen.
            bool hasAdd = HasSingleFilter(GeographiesFilters, "Territory Add");
            bool hasDrop = HasSingleFilter(GeographiesFilters, "Territory Drop");
            bool hasNoChange = HasSingleFilter(GeographiesFilters, "No Change");

            List<MTerritoryGeography> allGeographies = _parentVM.TerritoryGeographiesData.geographies;
            List<MTerritoryGeography> geographies = null;

            // Example: only "No Change" selected gives a count of 1 and keeps rows whose CLType is
            // NoChange.
            if (GeographiesFilters.Count == 1)
            {
                if (hasAdd)
                {
                    geographies = allGeographies.Where(x => x.CLType == ChallengeType.Add).ToList();
                }
                else if (hasDrop)
                {
                    geographies = allGeographies.Where(x => x.CLType == ChallengeType.Drop).ToList();
                }
                else if (hasNoChange)
                {
                    geographies = allGeographies.Where(x => x.CLType == ChallengeType.NoChange).ToList();
                }
            }
            else if (GeographiesFilters.Count == 2)
            {
                if (hasAdd & hasDrop)
                {
                    geographies = allGeographies.Where(x => x.CLType == ChallengeType.Add || x.CLType == ChallengeType.Drop).ToList();
                }
                else if (hasAdd & hasNoChange)
                {
                    geographies = allGeographies.Where(x => x.CLType == ChallengeType.Add || x.CLType == ChallengeType.NoChange).ToList();
                }
                else if (hasDrop & hasNoChange)
                {
                    geographies = allGeographies.Where(x => x.CLType == ChallengeType.Drop || x.CLType == ChallengeType.NoChange).ToList();
                }
            }
            else if (GeographiesFilters.Count == 0 || GeographiesFilters.Count == 3)
            {
                // No action items, or all three, shows every geography; without a sort expression
                // this is the source list itself rather than a copy.
                geographies = allGeographies;
            }

            // Sorting through AsQueryable returns a new sorted list in the chosen direction.
            if (sortExpression != null)
            {
                geographies = sortParam.Ascending
                    ? geographies.AsQueryable().OrderBy(sortExpression).ToList()
                    : geographies.AsQueryable().OrderByDescending(sortExpression).ToList();
            }

            // The parent's collection is cleared and refilled item by item with the result.
            _parentVM.Geographies.Clear();
            if (geographies != null)
            {
                foreach (MTerritoryGeography geography in geographies)
                {
                    _parentVM.Geographies.Add(geography);
                }
            }
        }

        public RelayCommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new RelayCommand(OnCancelCommand);
                }
                return _cancelCommand;
            }
        }

        /// <summary>
        /// Closes the popup without applying; the DisplayFilterPopup setter drops the unapplied
        /// action selection, while staged custom criteria stay in CustomFilters.
        /// </summary>
        private void OnCancelCommand()
        {
            DisplayFilterPopup = false;
        }

        public RelayCommand AddCustomFilterCommand
        {
            get
            {
                if (_addCustomFilterCommand == null)
                {
                    _addCustomFilterCommand = new RelayCommand(OnAddCustomFilterCommand);
                }
                return _addCustomFilterCommand;
            }
        }

        /// <summary>
        /// Turns the current field, operator and value into a staged criterion, converting the text
        /// to a typed comparison value first, and refuses a criterion whose label already exists
        /// among the staged ones.
        /// </summary>
        private void OnAddCustomFilterCommand()
        {
            // A field, an in-range operator and a non-empty value are all required; otherwise
            // nothing is staged but the notifications at the end still run.
            if (HasSelectedField && SelectedOperatorPickListIndex >= 0 && OperatorPickList.Count > SelectedOperatorPickListIndex && !string.IsNullOrEmpty(ValueText))
            {
                AlignField selectedField = FieldPickList[SelectedFieldPickListIndex];
                OperatorPickListItem selectedOperator = OperatorPickList[SelectedOperatorPickListIndex];
                object comparisonValue;
                Type comparisonValueType;

                // The comparison value is converted by field type: integers for number fields,
                // dates parsed with the current culture for date fields, booleans for boolean
                // fields, and the raw text for all others.
                switch (selectedField.type)
                {
                    case AlignFieldType.Number:
                    case AlignFieldType.Autonumber:
                        comparisonValue = ValueFormatter.ValueToInt(ValueText);
                        // When conversion returns null, the nullable type is recorded instead, so
                        // the criterion carries a null value of type int?.
                        comparisonValueType = comparisonValue != null ? typeof(int) : typeof(int?);
                        break;
                    case AlignFieldType.Date:
                    case AlignFieldType.DateTime:
                        // The entered text is read back as a date in the current culture.
                        comparisonValue = LocalizationUtils.TargetStringToSourceDate(ValueText, CultureInfo.CurrentCulture);
                        comparisonValueType = comparisonValue != null ? typeof(DateTime) : typeof(DateTime?);
                        break;
                    case AlignFieldType.Boolean:
                        comparisonValue = ValueFormatter.ValueToBoolean(ValueText);
                        comparisonValueType = comparisonValue != null ? typeof(bool) : typeof(bool?);
                        break;
                    default:
                        comparisonValue = ValueText;
                        comparisonValueType = typeof(string);
                        break;
                }

                // The label doubles as the duplicate key. Example: field label "Status", operator
                // "equals (=)" and value "Open" give "Status equals (=) Open".
                string filterLabel = selectedField.label + " " + selectedOperator.OperatorDisplay + " " + ValueText;
                TerritoryFilterItem filterItem = new TerritoryFilterItem
                {
                    FilterLabel = filterLabel,
                    FieldName = selectedField.name,
                    ComparisonOperator = selectedOperator.OperatorType,
                    ComparisonValue = comparisonValue,
                    ComparisonValueType = comparisonValueType,
                    IsActionItem = false
                };

                // Only a new label is staged; after staging the entry form is reset so the next
                // criterion starts empty.
                if (!FiltersContainsFilterItem(filterItem, true))
                {
                    CustomFilters.Add(filterItem);
                    SelectedFieldPickListIndex = -1;
                    SelectedOperatorPickListIndex = -1;
                    ShowValue = false;
                    ShowValueTextbox = true;
                    ShowTimePicker = false;
                    ValueText = string.Empty;
                }
            }

            // The empty-list message and both command states are refreshed whether or not a
            // criterion was added.
            RaisePropertyChanged("IsZeroFilters");
            ApplyCommand.NotifyCanExecuteChanged();
            ClearCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// True when no criteria are staged; action items do not count.
        /// </summary>
        public bool IsZeroFilters
        {
            get { return CustomFilters == null || CustomFilters.Count == 0; }
        }

        /// <summary>
        /// Checks by FilterLabel text only: with isSelectedFilter true it searches the staged
        /// CustomFilters, with false it searches AssignmentsFilters. Null items and empty lists
        /// give false.
        /// </summary>
        private bool FiltersContainsFilterItem(TerritoryFilterItem item, bool isSelectedFilter)
        {
            bool contains = false;

            if (!isSelectedFilter && AssignmentsFilters.Count > 0 && item != null)
            {
                if (AssignmentsFilters.Any(x => x.FilterLabel == item.FilterLabel))
                {
                    contains = true;
                }
            }
            else if (isSelectedFilter && CustomFilters.Count > 0 && item != null)
            {
                if (CustomFilters.Any(x => x.FilterLabel == item.FilterLabel))
                {
                    contains = true;
                }
            }

            return contains;
        }

        public RelayCommand<object> DeleteSelectedFilterCommand
        {
            get
            {
                if (_deleteSelectedFilterCommand == null)
                {
                    _deleteSelectedFilterCommand = new RelayCommand<object>(OnDeleteSelectedFilterCommand);
                }
                return _deleteSelectedFilterCommand;
            }
        }

        /// <summary>
        /// Removes a staged criterion from CustomFilters only, without filtering again, so the rows
        /// change only after the next Apply.
        /// </summary>
        private void OnDeleteSelectedFilterCommand(object sender)
        {
            TerritoryFilterItem filterItem = sender as TerritoryFilterItem;
            // The argument is cast with as, so any non-filter argument is ignored.
            if (filterItem != null && CustomFilters.Contains(filterItem))
            {
                CustomFilters.Remove(filterItem);
            }
            RaisePropertyChanged("IsZeroFilters");
        }

        public RelayCommand<object> DeleteFilterCommand
        {
            get
            {
                if (_deleteFilterCommand == null)
                {
                    _deleteFilterCommand = new RelayCommand<object>(OnDeleteFilterCommand);
                }
                return _deleteFilterCommand;
            }
        }

        /// <summary>
        /// Removes a filter from the active mode's list and filters again straight away, so the
        /// rows update at once.
        /// </summary>
        private void OnDeleteFilterCommand(object sender)
        {
            TerritoryFilterItem filterItem = sender as TerritoryFilterItem;
            if (filterItem == null)
            {
                return;
            }

            // In assignments mode the item is also removed from the staged list, so the next Apply
            // does not add it back.
            if (_parentVM.IsAssignmentsChecked && AssignmentsFilters.Contains(filterItem))
            {
                AssignmentsFilters.Remove(filterItem);
                if (CustomFilters.Contains(filterItem))
                {
                    CustomFilters.Remove(filterItem);
                }
            }
            else if (!_parentVM.IsAssignmentsChecked && GeographiesFilters.Contains(filterItem))
            {
                // In geographies mode only the geography list changes; staged criteria are left as
                // they are.
                GeographiesFilters.Remove(filterItem);
            }

            // Runs for any filter item, even one found in neither list, so the rows are filtered
            // again in every case.
            Filter();
            RaisePropertyChanged("IsZeroFilters");
        }

        #region Labels

        /// <summary>
        /// Each label below is fetched from the message catalog by key and category, with the
        /// English text passed as the default.
        /// </summary>
        public string AddFilterButtonLabel
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_FILTER, MessageCatalogConstants.MSG_CAT_TABLET, "Filter"); }
        }

        public string ApplyButtonLabel
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_APPLY, MessageCatalogConstants.MSG_CAT_COMMON, "Apply"); }
        }

        public string ClearButtonLabel
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSC_COMMON_CLEAR_FILTER, MessageCatalogConstants.MSG_CAT_COMMON, "Clear"); }
        }

        public string CancelButtonLabel
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"); }
        }

        public string FilterCriteriaLabel
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_FILTER_CRITERIA, MessageCatalogConstants.MSG_CAT_COMMON, "Filter Criteria"); }
        }

        public string SelectedFiltersLabel
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_SELECTED_FILTERS, MessageCatalogConstants.MSG_CAT_TABLET, "Selected Filters"); }
        }

        public string FieldLabel
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_VIEW_FIELD, MessageCatalogConstants.MSG_CAT_VIEW, "Field"); }
        }

        public string OperatorLabel
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_VIEW_OPERATOR, MessageCatalogConstants.MSG_CAT_VIEW, "Operator"); }
        }

        public string ValueLabel
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_VIEW_VALUE, MessageCatalogConstants.MSG_CAT_VIEW, "Value"); }
        }

        public string AddLabel
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ADD, MessageCatalogConstants.MSG_CAT_COMMON, "Add"); }
        }

        public string ZeroFiltersMessage
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSC_COMMON_ZERO_FILTERS, MessageCatalogConstants.MSG_CAT_COMMON, "No filters"); }
        }

        /// <summary>
        /// The comparison operator labels add a symbol suffix, for example "equals" becomes "equals
        /// (=)"; the contains and starts-with labels have none.
        /// </summary>
        public string EqualsText
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_VIEW_EQUALS, MessageCatalogConstants.MSG_CAT_VIEW, "equals") + " (=)"; }
        }

        public string NotEqualToText
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OPR_NOT_EQUALS, MessageCatalogConstants.MSG_CAT_VIEW, "not equal to") + " (!=)"; }
        }

        public string GreaterThanText
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OPR_GREATER_THAN, MessageCatalogConstants.MSG_CAT_VIEW, "greater than") + " (>)"; }
        }

        public string GreaterThanEqualText
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OPR_GREATER_THAN_EQUAL, MessageCatalogConstants.MSG_CAT_VIEW, "greater or equal") + " (>=)"; }
        }

        public string LessThanText
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OPR_LESS_THAN, MessageCatalogConstants.MSG_CAT_VIEW, "less than") + " (<)"; }
        }

        public string LessThanEqualText
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OPR_LESS_THAN_EQUAL, MessageCatalogConstants.MSG_CAT_VIEW, "less or equal") + " (<=)"; }
        }

        public string ContainsText
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OPR_CONTAINS, MessageCatalogConstants.MSG_CAT_VIEW, "contains"); }
        }

        public string NotContainsText
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OPR_DOES_NOT_CONTAIN, MessageCatalogConstants.MSG_CAT_VIEW, "does not contain"); }
        }

        public string StartsWithText
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OPR_STARTS_WITH, MessageCatalogConstants.MSG_CAT_VIEW, "starts with"); }
        }

        #endregion
    }
}
