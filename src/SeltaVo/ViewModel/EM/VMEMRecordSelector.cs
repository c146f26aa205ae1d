/*
 * Base view model for a page that picks records to add to or remove from an event, shown as a
 * table of items plus a sorted strip of chips for the current selection. The table is the
 * VisibleItems view, which shows an item only while both its SatisfiesSearch and SatisfiesFilter
 * flags are true. Search narrows items by changing those flags and then refreshing the view. Each
 * select or deselect goes through CommitChangingItems, which updates the chips and the net change
 * count that enables the Save command. Subclasses supply labels and the save logic, and report the
 * outcome through TryGetEventLockError, ShowMaximumChangesError and HandleSaveCompletion.
 */
using System.Collections.ObjectModel;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.WinUI.Collections;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Localization;
using SeltaVo.Logging;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Navigation;
using SeltaVo.Repository.EM;
using SeltaVo.Service;
using SeltaVo.Sync;
using SeltaVo.Utils;
using static SeltaVo.Utils.AppMessage;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.EM;
using SeltaVo.View.Converter;
using SeltaVo.ViewModel.EventManagement;

namespace SeltaVo.ViewModel.EM;

public abstract partial class VMEMRecordSelector : ObservableObject, INavigationTitle
{
    /// <summary>
    /// Shortest trimmed search that is applied; shorter non-empty input counts as no search unless
    /// it matches AppConst.CjkRegex.
    /// </summary>
    private const int MinimumSearchTermLength = 2;

    /// <summary>
    /// Services are resolved from the global locator when the instance is created, so they must be
    /// registered before any selector is constructed.
    /// </summary>
    readonly INavigationService _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
    protected readonly IEMDatabaseServiceProviding _database = ServiceLocator.Current.GetInstance<IEMDatabaseServiceProviding>();
    protected readonly IMetadataProvider _metadata = ServiceLocator.Current.GetInstance<IMetadataProvider>();

    /// <summary>
    /// Setting this also raises a change for FilterButtonText, which is derived from it.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(FilterButtonText))] bool _isFilterApplied;
    [ObservableProperty] bool _isFilterChanged;
    [ObservableProperty] bool _isFilterPanelVisible;
    [ObservableProperty] string _noRecordsMessageText = CommonMessageManager.NoRecordsMessage;
    [ObservableProperty] string _searchText = string.Empty;
    [ObservableProperty] string _successMessage = string.Empty;
    [ObservableProperty] bool _isSuccessBannerOpen;
    [ObservableProperty] string _errorMessage = string.Empty;
    [ObservableProperty] bool _isErrorBannerOpen;

    public abstract string GetNavTitle();
    protected abstract string GetObjectLabel(int count);
    protected abstract string FormatSelectingDuplicateRecordErrorMessage();

    public MEMEvent Event { get; }

    /// <summary>
    /// Counts by walking the filtered view, so it covers only rows that pass search and filter, not
    /// the whole source.
    /// </summary>
    public int VisibleSelectionCount => VisibleItems.Count(i => i.IsSelected);

    public bool IsContentEmpty => VisibleItems.Count == 0;

    public SeltaVo.Metadata.eObjectState VMState { get => SeltaVo.Metadata.eObjectState.OS_DETAIL; }

    public virtual bool HasFilters { get => false; }

    public string FilterButtonText => IsFilterApplied ? VaultCrmCommonMessageManager.SelectedFiltersMessage : CommonMessageManager.FilterMessage;

    /// <summary>
    /// Chips are sorted ascending by SortKey, which the constructor sets up; the view does not
    /// filter them.
    /// </summary>
    public AdvancedCollectionView Chips { get; } = new(new ObservableCollection<IEMRecordSelectorChip>(), false);

    [ObservableProperty] EMDataTableColumn[] _columns = [];

    /// <summary>
    /// The filter reads flags that the view cannot observe, so code that changes SatisfiesSearch or
    /// SatisfiesFilter must call Refresh afterwards, as PerformSearch does.
    /// </summary>
    public EMFilteredCollectionView<Item> VisibleItems { get; } = new()
    {
        Filter = (item) => item.SatisfiesSearch && item.SatisfiesFilter
    };

    /// <summary>
    /// Net number of items whose state now differs from what was saved; CanSave depends on it, and
    /// subclasses compare change totals against MaximumChanges.
    /// </summary>
    protected int _netChangeCount;
    protected const int MaximumChanges = 2000;

    public VMEMRecordSelector(MEMEvent @event)
    {
        Event = @event;
        Chips.SortDescriptions.Add(new SortDescription(nameof(IEMRecordSelectorChip.SortKey), SortDirection.Ascending));
        // Rows leaving or entering the view change the empty state and the visible selection
        // count, so both bindings are refreshed on every view change.
        VisibleItems.CollectionChanged += (s, e) =>
        {
            OnPropertyChanged(nameof(IsContentEmpty));
            OnPropertyChanged(nameof(VisibleSelectionCount));
        };
    }

    public void ShowSuccessMessage(string message)
    {
        SuccessMessage = message;
        IsSuccessBannerOpen = true;
    }

    public void ShowErrorMessage(string message)
    {
        ErrorMessage = message;
        IsErrorBannerOpen = true;
    }

    #region Filters

    [RelayCommand]
    protected virtual void ResetFilters()
    {
        IsFilterChanged = false;
    }

    [RelayCommand]
    private void CloseFilters()
    {
        IsFilterPanelVisible = false;
    }

    [RelayCommand]
    private void ToggleFilter()
    {
        IsFilterPanelVisible = !IsFilterPanelVisible;
    }

    /// <summary>
    /// Save stays disabled until at least one net change exists; CommitChangingItems re-evaluates
    /// this after each batch.
    /// </summary>
    protected virtual bool CanSave
    {
        get => _netChangeCount > 0;
    }

    /// <summary>
    /// The base version only navigates back; subclasses override it to write the changes.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSave))]
    protected virtual void Save()
    {
        _navigationService.GoBack();
    }

    [RelayCommand]
    protected virtual void Cancel()
    {
        _navigationService.GoBack();
    }

    #endregion

    /// <summary>
    /// Detaches the item source and empties the chips so the collections release the items when the
    /// page is left.
    /// </summary>
    internal virtual void Cleanup()
    {
        VisibleItems.Source = [];
        Chips.Source.Clear();
    }

    #region Search

    /// <summary>
    /// Depends on EffectiveSearchText, not the raw SearchText, so a one-letter entry still shows
    /// the plain no-records text.
    /// </summary>
    public string EmptyContentText
    {
        get
        {
            if (EffectiveSearchText != string.Empty)
            {
                return CommonMessageManager.FormatNoSearchResultsMessage(EffectiveSearchText);
            }
            return CommonMessageManager.NoRecordsMessage;
        }
    }

    /// <summary>
    /// The column must be a Column instance, because it is cast to Column and used as the comparer
    /// for the sort.
    /// </summary>
    [RelayCommand]
    private void Sort((EMDataTableColumn column, bool ascending) sort)
    {
        if (sort.ascending)
        {
            VisibleItems.SortAscending((Column)sort.column);
        }
        else
        {
            VisibleItems.SortDescending((Column)sort.column);
        }
    }

    /// <summary>
    /// Normalised search term actually applied; only OnSearchTextChanged sets it, and a change also
    /// updates EmptyContentText.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(EmptyContentText))]
    public partial string EffectiveSearchText { get; private set; } = string.Empty;

    /// <summary>
    /// Example: "  Ab " becomes "ab" (length 2) and is applied; "a" becomes "" unless the CJK regex
    /// matches; blank input becomes "".
    /// </summary>
    partial void OnSearchTextChanged(string value)
    {
        var trimmed = value.Trim().ToLower();
        var searchText = trimmed.Length switch
        {
            >= MinimumSearchTermLength => trimmed,
            0 => "",
            _ => AppConst.CjkRegex.IsMatch(trimmed) ? trimmed : ""
        };
        EffectiveSearchText = searchText;
    }

    /// <summary>
    /// When the new term contains the old one, any text matching the new term also matches the old,
    /// so only items already passing need rechecking. Example: "ab" to "abc" narrows, while "abc"
    /// to "ab" rescans every item.
    /// </summary>
    partial void OnEffectiveSearchTextChanged(string oldValue, string newValue)
    {
        if (newValue == string.Empty)
        {
            ClearSearch();
        }
        else if (newValue.Contains(oldValue))
        {
            // An old value of "" is contained in any string, so the first search after a clear
            // takes this path, which is still correct because ClearSearch left every item passing.
            PerformSearch((i) => i.SatisfiesSearch && i.Matches(newValue));
        }
        else
        {
            PerformSearch((i) => i.Matches(newValue));
        }
    }

    protected void ClearSearch()
    {
        PerformSearch((_) => true);
    }

    /// <summary>
    /// Walks the full source, including hidden rows, so items that now match become visible again
    /// after the refresh.
    /// </summary>
    private void PerformSearch(Predicate<Item> predicate)
    {
        VisibleItems.Source.ForEach(i => i.SatisfiesSearch = predicate(i));
        VisibleItems.Refresh();
    }

    #endregion

    /// <summary>
    /// Called after the item's IsSelected has already been toggled by the user, so the current
    /// value tells which way the change went.
    /// </summary>
    protected void ItemSelectionChanged(Item item)
    {
        if (item.IsSelected)
        {
            // A single item is reported without its name appended, because the user just clicked
            // it.
            SelectAvailableItems([item], false);
        }
        else
        {
            // Deselection needs no availability check; only the chip is removed and the count
            // updated.
            CommitChangingItems([item], (i) => Chips.Remove(i));
        }
    }

    [RelayCommand]
    private void SelectAll()
    {
        // Rows that cannot be selected are ignored, and the rest are split into selected and
        // unselected groups.
        var items = VisibleItems.Where(i => i.IsSelectionEnabled).ToLookup(i => i.IsSelected);
        // Acts like a toggle: if any enabled visible row is unselected, all of them are selected;
        // only when every one is already selected are they all cleared.
        if (items.Contains(false))
        {
            SelectAvailableItems(items[false], true);
        }
        else
        {
            CommitChangingItems(items[true], (i) =>
            {
                i.IsSelected = false;
                Chips.Remove(i);
            });
        }
    }

    /// <summary>
    /// Unavailable items are reverted and reported, and only available ones are selected and get
    /// chips.
    /// </summary>
    private void SelectAvailableItems(IEnumerable<Item> items, bool appendErrorNames)
    {
        var available = items.ToLookup(i => i.IsAvailable);
        if (available.Contains(false))
        {
            // The dialog is started without awaiting it, so the available items are committed
            // straight away while the message is still open.
            _ = ReportUnavailableItemsAsync(available[false], appendErrorNames);
        }
        CommitChangingItems(available[true], (i) =>
        {
            i.IsSelected = true;
            Chips.Add(i);
        });
    }

    private async Task ReportUnavailableItemsAsync(IEnumerable<Item> items, bool appendNames)
    {
        foreach (var item in items)
        {
            // Undoes the selection the user made, so unavailable items never stay checked and
            // never reach the change count.
            item.IsSelected = false;
        }

        var message = FormatSelectingDuplicateRecordErrorMessage();

        if (appendNames)
        {
            // Names are taken from the first column and listed in that column's sort order, one
            // per line after a blank line.
            var nameColumn = (Column)Columns[0];
            var names = items.Order(nameColumn).Select(i => i.TextForColumn(nameColumn));
            message += "\n\n" + string.Join('\n', names);
        }

        await new TortenexMessageOK(VaultCrmCommonMessageManager.ErrorMessage, message).Show(this);
    }

    /// <summary>
    /// Gives a chip to every item that is selected when the page opens (the records the event
    /// already has). These are the saved state, so the change count stays as it is.
    /// </summary>
    protected void AddChipsForItems(IEnumerable<Item> items)
    {
        // Deferring the refresh makes the chip view re-sort once after the loop instead of once
        // per added chip.
        using (Chips.DeferRefresh())
        {
            foreach (var item in items.Where(i => i.IsSelected))
            {
                Chips.Add(item);
            }
        }
    }

    /// <summary>
    /// Each item is committed and then counted: +1 if it reports IsChanged afterwards, -1 if not.
    /// Example: selecting an unsaved item that then reports IsChanged gives +1; deselecting it
    /// again, when it no longer reports IsChanged, gives -1, leaving 0 and Save disabled.
    /// </summary>
    private void CommitChangingItems(IEnumerable<Item> items, Action<Item> commit)
    {
        using (Chips.DeferRefresh())
        {
            foreach (var item in items)
            {
                commit(item);

                _netChangeCount += item.IsChanged ? 1 : -1;
            }
            // Selection changes do not alter the view's contents, so the count has to be raised
            // here by hand; the Save command also re-checks CanSave.
            OnPropertyChanged(nameof(VisibleSelectionCount));
            SaveCommand.NotifyCanExecuteChanged();
        }
    }

    /// <summary>
    /// Returns false with an empty message when the event is not locked; otherwise returns true
    /// with one block for adds and one for deletes, each listing every item with the locked-event
    /// reason.
    /// </summary>
    protected bool TryGetEventLockError(Item[] addItems, Item[] deleteItems, out string errorMessage)
    {
        errorMessage = string.Empty;

        if (!Event.lock__v)
        {
            return false;
        }

        var errors = new List<string>();

        // A side with no items adds no block, so a lock with nothing to add or delete still
        // returns true with an empty message.
        if (addItems.Length > 0)
        {
            var createErrorMessage = EMMessageManager.FormatEventRecordAddFailMessage(addItems.Length.ToString(), GetObjectLabel(addItems.Length))
                + "\n" + string.Join("\n", addItems.Select((item) => " • " + item.Label + ": " + EMMessageManager.LockedEventMessage));
            errors.Add(createErrorMessage);
        }

        if (deleteItems.Length > 0)
        {
            var deleteErrorMessage = EMMessageManager.FormatEventRecordDeleteFailMessage(deleteItems.Length.ToString(), GetObjectLabel(deleteItems.Length))
                + "\n" + string.Join("\n", deleteItems.Select((item) => " • " + item.Label + ": " + EMMessageManager.LockedEventMessage));
            errors.Add(deleteErrorMessage);
        }

        errorMessage = string.Join("\n", errors);
        return true;
    }

    /// <summary>
    /// Triggers a sync send, then builds messages; failed counts are reported only when detail
    /// errors exist, and duplicate detail lines are shown once.
    /// </summary>
    protected void HandleSaveCompletion(
        int successfulAddCount,
        int successfulDeleteCount,
        int failedAddCount,
        List<string> additionalAddErrors,
        int failedDeleteCount,
        List<string> additionalDeleteErrors)
    {
        RealTimeSyncUtils.TriggerAutoSend();

        var successMessages = new List<string>();
        var errorMessages = new List<string>();

        if (successfulAddCount > 0)
        {
            successMessages.Add(EMMessageManager.FormatEventRecordAddSuccessMessage(successfulAddCount.ToString(), GetObjectLabel(successfulAddCount)));
        }

        if (successfulDeleteCount > 0)
        {
            successMessages.Add(EMMessageManager.FormatEventRecordDeleteSuccessMessage(successfulDeleteCount.ToString(), GetObjectLabel(successfulDeleteCount)));
        }

        if (failedAddCount > 0 && additionalAddErrors.Count != 0)
        {
            var errorMessage = EMMessageManager.FormatEventRecordAddFailMessage(failedAddCount.ToString(), GetObjectLabel(failedAddCount)) + "\n" + string.Join("\n", additionalAddErrors.Distinct());
            errorMessages.Add(errorMessage);
        }

        if (failedDeleteCount > 0 && additionalDeleteErrors.Count != 0)
        {
            var errorMessage = EMMessageManager.FormatEventRecordDeleteFailMessage(failedDeleteCount.ToString(), GetObjectLabel(failedDeleteCount)) + "\n" + string.Join("\n", additionalDeleteErrors.Distinct());
            errorMessages.Add(errorMessage);
        }

        // With any error, both banners are shown on this page and the user stays here to see the
        // failures.
        if (errorMessages.Count != 0)
        {
            ShowErrorMessage(string.Join("\n", errorMessages));

            if (successMessages.Count > 0)
            {
                ShowSuccessMessage(string.Join("\n", successMessages));
            }
        }
        else
        {
            // With only successes, the message is handed off through EMEventNotificationMessage
            // and the page goes back; with neither, nothing happens.
            if (successMessages.Count > 0)
            {
                var notificationInfo = new EMEventNotificationMessageInfo
                {
                    SuccessMessage = string.Join("\n", successMessages)
                };
                EMEventNotificationMessage.Send(notificationInfo);
                _navigationService.GoBack();
            }
        }
    }

    /// <summary>
    /// Adds one message for each side over the limit; if neither side is over, the dialog is shown
    /// with empty text.
    /// </summary>
    protected async Task ShowMaximumChangesError(int toCreate, int toDelete)
    {
        var errorMessages = new List<string>();
        var maxChangesString = MaximumChanges.ToString("N0");
        // The label is requested for a count of two, and MaximumChanges is formatted with group
        // separators, e.g. "2,000" in English cultures.
        var objectLabel = GetObjectLabel(2);

        if (toDelete > MaximumChanges)
        {
            errorMessages.Add(EMMessageManager.FormatMaxDeleteErrorMessage(maxChangesString, objectLabel));
        }
        if (toCreate > MaximumChanges)
        {
            errorMessages.Add(EMMessageManager.FormatMaxCreateErrorMessage(maxChangesString, objectLabel));
        }

        await new TortenexMessageOK(
            CommonMessageManager.ErrorMessage,
            string.Join("\n\n", errorMessages)
        ).Show(this);
    }

    /// <summary>
    /// Both a table column and the comparer used for sorting on it; BindingPath "[index]" binds
    /// each cell to the item indexer with this column's position.
    /// </summary>
    public class Column : EMDataTableColumn, IComparer<Item>
    {
        private readonly Field _field;
        private VMValueToViewConverter? _numberConverter;
        private IEMDatabaseServiceProviding? _emdb;
        /// <summary>
        /// Two caches: one by record, one by raw value, so records sharing a value format it once;
        /// neither cache is ever cleared for the life of the column.
        /// </summary>
        private readonly Dictionary<SObject, string> _formattedStringsByRecord = new();
        private readonly Dictionary<object, string> _formattedStringsByRawValue = new();

        public Column(Field field, int index)
        {
            Header = field.Label;
            BindingPath = $"[{index}]";
            _field = field;
        }

        /// <summary>
        /// Formatting goes through the per-record cache with FormatRecord as the factory.
        /// </summary>
        public string TextForObject(SObject sobject)
        {
            return _formattedStringsByRecord.GetOrAdd(sobject, FormatRecord);
        }

        /// <summary>
        /// Numbers go through the view converter and are cached only per record; every other type
        /// also uses the raw-value cache.
        /// </summary>
        private string FormatRecord(SObject sobject)
        {
            switch (_field.Type)
            {
                case FieldType.Number:
                    _numberConverter ??= new VMValueToViewConverter();
                    return _numberConverter.ConvertToString(sobject, _field.Name);
                default:
                    var value = sobject.GetValue(_field.Name);
                    // Null values give "" and are not put in the raw-value cache, since a
                    // dictionary key cannot be null.
                    if (value == null)
                    {
                        return "";
                    }

                    if (_formattedStringsByRawValue.TryGetValue(value, out var sFormattedValue))
                    {
                        return sFormattedValue;
                    }

                    if (value is string str && str.Length == 0)
                    {
                        return _formattedStringsByRawValue[""] = "";
                    }

                    if (_field.Type == FieldType.Boolean && value is bool boolValue)
                    {
                        var boolForamattedValue = boolValue ? CommonMessageManager.YesMessage : CommonMessageManager.NoMessage;
                        return _formattedStringsByRawValue[value] = boolForamattedValue;
                    }

                    // Object-type references show the type's name__v, falling back to the raw ID
                    // when no record or name is found.
                    if (_field.ReferenceTo == "object_type__v" && value is string objectTypeID)
                    {
                        _emdb ??= ServiceLocator.Current.GetInstance<IEMDatabaseServiceProviding>();
                        var objectType = _emdb.GetObject<MObjectType>("object_type__v", objectTypeID);
                        var text = objectType?.name__v ?? objectTypeID;
                        return _formattedStringsByRawValue[value] = text;
                    }

                    var text2 = SeltaVo.Localization.ValueFormatterAPI.ValueToFormatString(value, _field, LocalizationUtils.Culture);
                    return _formattedStringsByRawValue[value] = text2;
            }
        }

        /// <summary>
        /// Boolean, date and number fields compare raw values; any other type compares the
        /// formatted text case-insensitively.
        /// </summary>
        public int Compare(VMEMRecordSelector.Item lhs, VMEMRecordSelector.Item rhs)
        {
            int result;
            switch (_field.Type)
            {
                case FieldType.Boolean:
                    result = Compare(lhs, rhs, CompareValues<bool>);
                    break;
                case FieldType.Date:
                case FieldType.DateTime:
                    result = Compare(lhs, rhs, CompareValues<DateTime>);
                    break;
                case FieldType.Number:
                    result = Compare(lhs, rhs, CompareNumbers);
                    break;
                default:
                    result = CompareText(lhs.Model, rhs.Model);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Nulls sort before any value and two nulls are equal; a null item is treated like a null
        /// value.
        /// </summary>
        private int Compare(VMEMRecordSelector.Item lhs, VMEMRecordSelector.Item rhs, Func<object, object, int> compare)
        {
            var lhsValue = lhs?.Model.GetValue(_field.Name);
            var rhsValue = rhs?.Model.GetValue(_field.Name);
            int num;

            if (lhsValue == null)
            {
                num = rhsValue == null ? 0 : -1;
            }
            else if (rhsValue != null)
            {
                num = compare(lhsValue, rhsValue);
            }
            else
            {
                num = 1;
            }

            return num;
        }

        /// <summary>
        /// If either value is not of type T, the pair counts as equal instead of throwing.
        /// </summary>
        private static int CompareValues<T>(object lhs, object rhs) where T : IComparable<T>
        {
            if (lhs is T lhsValue && rhs is T rhsValue)
            {
                return lhsValue.CompareTo(rhsValue);
            }
            return CompareUnexpectedTypes();
        }

        /// <summary>
        /// Only matching types are compared, so an int and a long, for example, compare as equal.
        /// </summary>
        private static int CompareNumbers(object lhs, object rhs)
        {
            switch (lhs)
            {
                case int lhsInt when rhs is int rhsInt:
                    return lhsInt.CompareTo(rhsInt);
                case long lhsLong when rhs is long rhsLong:
                    return lhsLong.CompareTo(rhsLong);
                case decimal lhsDecimal when rhs is decimal rhsDecimal:
                    return lhsDecimal.CompareTo(rhsDecimal);
                case float lhsFloat when rhs is float rhsFloat:
                    return lhsFloat.CompareTo(rhsFloat);
                case double lhsDouble when rhs is double rhsDouble:
                    return lhsDouble.CompareTo(rhsDouble);
                default:
                    return CompareUnexpectedTypes();
            }
        }

        /// <summary>
        /// Uses the same cached display strings as the table, so text order matches what the user
        /// sees.
        /// </summary>
        private int CompareText(SObject lhs, SObject rhs)
        {
            return string.Compare(TextForObject(lhs), TextForObject(rhs), true);
        }

        private static int CompareUnexpectedTypes()
        {
            return 0;
        }
    }

    public abstract partial class Item : ObservableObject, IEMSelectable, IEMRecordSelectorChip
    {
        /// <summary>
        /// Column list shared with the page; indexer positions and SearchableText follow its order.
        /// </summary>
        readonly Column[] columns;

        /// <summary>
        /// Plain fields read by the VisibleItems filter; changing them has no visible effect until
        /// that view is refreshed.
        /// </summary>
        internal bool SatisfiesSearch = true;
        internal bool SatisfiesFilter = true;

        [ObservableProperty] private bool _isSelected;

        /// <summary>
        /// Built once on first search and never rebuilt afterwards.
        /// </summary>
        private string? _searchableText;

        internal abstract SObject Model { get; }

        protected Item(Column[] columns, bool isSelected)
        {
            this.columns = columns;
            _isSelected = isSelected;
            IsAvailable = true;
        }

        internal string TextForColumn(Column c) => c.TextForObject(Model);
        public string this[int columnIndex] => TextForColumn(columns[columnIndex]);
        private string SearchableText
        {
            // Column texts are joined with a unit separator so a term cannot match across two
            // adjacent cells, and lowercased to match the lowercased search term.
            get => _searchableText ??= string.Join('\x1F', columns.Select(TextForColumn)).ToLower();
        }

        internal bool Matches(string searchText) => SearchableText.Contains(searchText);

        /// <summary>
        /// Defaults to true in the constructor; items created with false are reverted and reported
        /// whenever selection is attempted.
        /// </summary>
        internal bool IsAvailable { get; init; }
        public virtual string Label => this[0];
        public virtual string SortKey => Label;
        public virtual ImageSource? Badge { get; }

        [RelayCommand]
        protected abstract void SelectionChanged();
        public abstract bool IsSelectionEnabled { get; }

        /// <summary>
        /// Deselects the item and then runs the subclass's selection handling, as a checkbox change
        /// would.
        /// </summary>
        [RelayCommand]
        private void Remove()
        {
            IsSelected = false;
            SelectionChanged();
        }
        /// <summary>
        /// The chip's remove button is enabled only when the item's selection can be changed.
        /// </summary>
        public bool RemoveCommandCanExecute => IsSelectionEnabled;
        internal abstract bool IsChanged { get; }

        public abstract ImageSource? Avatar { get; }
    }
}
