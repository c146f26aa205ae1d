/*
 * Holds the filter state for an event timeline: a date range plus five selectable groups (status,
 * object type, product, speaker, account), each paired with a batch observable collection of the
 * same values. CreateWithData builds every group from raw tuples, taking labels from metadata
 * descriptions with fixed fallbacks. UpdateData later swaps in new values while keeping ids that
 * were checked. Selected ids and IsFilterApplied are recomputed from checked values on each read.
 * UIFilterState is only a snapshot, so UpdateUIState must run after CreateWithData, UpdateData or
 * Reset for the snapshot to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Universal;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.EM;

namespace SeltaVo.ViewModel.EM;

/// <summary>
/// Being a record, a with-expression copies these fields shallowly, so a copy shares the same
/// filter items and observable collections with the original.
/// </summary>
public record VMEMTimelineFilters
{
    public DateRangeFilterItem DateRangeFilters { get; init; }
    public SelectableFilterItem StatusFilters { get; init; }
    public SelectableFilterItem ObjectTypeFilters { get; init; }
    public SelectableFilterItem ProductFilters { get; init; }
    public SelectableFilterItem SpeakerFilters { get; init; }
    public SelectableFilterItem AccountFilters { get; init; }

    /// <summary>
    /// Each collection starts from the same value list as its filter item, and
    /// UpdateSelectableFilterItem resets it whenever that item's Values are replaced.
    /// </summary>
    BatchObservableCollection<SelectableFilterValue> _observableStatusList;
    BatchObservableCollection<SelectableFilterValue> _observableObjectTypeList;
    BatchObservableCollection<SelectableFilterValue> _observableProductList;
    BatchObservableCollection<SelectableFilterValue> _observableSpeakerList;
    BatchObservableCollection<SelectableFilterValue> _observableAccountList;

    UIFilterState _uiFilterState; // UIFilterState is computed from properties, kept cached through Record call to UpdateUIState
        
    // Visible filters (for UI binding)
    public SelectableFilterItem VisibleSpeakerFilters => new(SpeakerFilters.Type, SpeakerFilters.Label, SpeakerFilters.Values.Where(v => v.IsVisible).ToList(), SpeakerFilters.IsVisible);
    public SelectableFilterItem VisibleAccountFilters => new(AccountFilters.Type, AccountFilters.Label, AccountFilters.Values.Where(v => v.IsVisible).ToList(), AccountFilters.IsVisible);

    // NULLABLE properties
    public DateTime? FromDate => DateRangeFilters.FromDate?.DateTime;
    public DateTime? ToDate => DateRangeFilters.EndDate?.DateTime;

    // Selected IDs
    public List<string> SelectedStatuses => GetSelectedIds(StatusFilters);
    public List<string> SelectedEventTypes => GetSelectedIds(ObjectTypeFilters);
    public List<string> SelectedProducts => GetSelectedIds(ProductFilters);
    public List<string> SelectedSpeakers => GetSelectedIds(SpeakerFilters);
    public List<string> SelectedAccounts => GetSelectedIds(AccountFilters);

    // Computed state (call explicitly or whenever we need it)
    public void UpdateUIState()
    {
        // IsFilterApplied is evaluated here and frozen into the snapshot, so later checks or
        // unchecks are not reflected until this runs again.
        _uiFilterState = new UIFilterState(
            DateRangeFilters,
            StatusFilters.SyncingWith(_observableStatusList),
            ObjectTypeFilters.SyncingWith(_observableObjectTypeList),
            ProductFilters.SyncingWith(_observableProductList),
            SpeakerFilters.SyncingWith(_observableSpeakerList),
            AccountFilters.SyncingWith(_observableAccountList),
            IsFilterApplied()
        );
    }

    public UIFilterState UIFilterState => _uiFilterState;

    public bool IsFilterApplied()
    {
        // Example: no dates set and one status checked gives true; either date alone is also
        // enough.
        if (FromDate.HasValue || ToDate.HasValue)
            return true;

        if (SelectedStatuses.Any() || SelectedEventTypes.Any() ||
            SelectedProducts.Any() || SelectedSpeakers.Any() || SelectedAccounts.Any())
            return true;

        return false;
    }

    /// <summary>
    /// Falls back to defaultLabel when the description is null, has no field with that name, or the
    /// field's label is null.
    /// </summary>
    static string GetFieldLabel(DescribeObjectResult? emEventDesc, string fieldName, string defaultLabel) =>
        emEventDesc?.Fields.FirstOrDefault(f => f.Name == fieldName)?.Label ?? defaultLabel;

    // Returns (observableCollection, selectableFilterItem) pair
    static (BatchObservableCollection<SelectableFilterValue>, SelectableFilterItem) CreateFilterGroup<T>(
        IEnumerable<T> items,
        Func<T, SelectableFilterValue> creator,
        EMFilterType type,
        string label,
        bool isVisible = true)
    {
        // The list is materialized once so the filter item and the observable collection are built
        // from the same value objects.
        var values = items.Select(creator).ToList();
        var observable = new BatchObservableCollection<SelectableFilterValue>(values);
        var filterItem = new SelectableFilterItem(type, label, values, isVisible);
        return (observable, filterItem);
    }

    public static VMEMTimelineFilters CreateWithData(
        List<(string status, string id)> statuses,
        List<(string type, ObjectType objType)> objectTypes,
        List<(string name, string id)> products,
        List<(string name, MAccount account)> accounts,
        List<(string name, IEMSpeakerObjectResponding speaker)> speakers,
        bool showProducts,
        bool showAccounts,
        bool showSpeakers)
    {
        // The metadata provider must be registered with the service locator before this is called.
        var crmMetadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        var emEventDesc = crmMetadataProvider.GetDescribeObjectResult("em_event__v");

        var (observableStatusList, statusFilters) = CreateFilterGroup(statuses, SelectableFilterValue.CreateFromStatus, EMFilterType.Status, GetFieldLabel(emEventDesc, "em_event_status__v", "Event Status"));
        // Object type and speaker labels come from message managers, not from metadata.
        var (observableObjectTypeList, objectTypeFilters) = CreateFilterGroup(objectTypes, SelectableFilterValue.CreateFromObjectType, EMFilterType.ObjectType, MedicalEventsMessageManager.FilterEventTypeMessage);
        var (observableProductList, productFilters) = CreateFilterGroup(products, SelectableFilterValue.CreateFromProduct, EMFilterType.Product, GetFieldLabel(emEventDesc, "product__v", "Product"), showProducts);
        var (observableSpeakerList, speakerFilters) = CreateFilterGroup(speakers, SelectableFilterValue.CreateFromSpeaker, EMFilterType.Speaker, EMMessageManager.FilterSpeakerMessage, showSpeakers);
        // The account label is the label of the account object description, not a field of the
        // event description.
        var (observableAccountList, accountFilters) = CreateFilterGroup(accounts, SelectableFilterValue.CreateFromAccount, EMFilterType.Account, crmMetadataProvider.GetDescribeObjectResult("account__v")?.Label ?? "Account", showAccounts);

        return new VMEMTimelineFilters
        {
            _observableStatusList = observableStatusList,
            _observableObjectTypeList = observableObjectTypeList,
            _observableProductList = observableProductList,
            _observableSpeakerList = observableSpeakerList,
            _observableAccountList = observableAccountList,
            DateRangeFilters = new DateRangeFilterItem(CalendarMessageManager.DateMessage, default, default, true),
            StatusFilters = statusFilters,
            ObjectTypeFilters = objectTypeFilters,
            ProductFilters = productFilters,
            SpeakerFilters = speakerFilters,
            AccountFilters = accountFilters
        };
    }

    /// <summary>
    /// Ids come back in the order of Values, with no de-duplication.
    /// </summary>
    static List<string> GetSelectedIds(SelectableFilterItem f) =>
        f.Values.Where(a => a.IsChecked).Select(b => b.Id).ToList();

    /// <summary>
    /// Clears every group but leaves the cached UI snapshot unchanged until UpdateUIState runs.
    /// </summary>
    public void Reset()
    {
        DateRangeFilters.Reset();
        StatusFilters.Reset();
        ObjectTypeFilters.Reset();
        ProductFilters.Reset();
        SpeakerFilters.Reset();
        AccountFilters.Reset();
    }

    public void UpdateData(
        List<(string status, string id)> statuses,
        List<(string type, ObjectType objType)> objectTypes,
        List<(string name, string id)> products,
        List<(string name, MAccount account)> accounts,
        List<(string name, IEMSpeakerObjectResponding speaker)> speakers,
        bool showProducts,
        bool showAccounts,
        bool showSpeakers)
    {
        // Status and object type groups are always made visible; only the other three follow the
        // show flags.
        UpdateSelectableFilterItem(StatusFilters, statuses, SelectableFilterValue.CreateFromStatus, _observableStatusList, isVisible: true);
        UpdateSelectableFilterItem(ObjectTypeFilters, objectTypes, SelectableFilterValue.CreateFromObjectType, _observableObjectTypeList, isVisible: true);
        UpdateSelectableFilterItem(ProductFilters, products, SelectableFilterValue.CreateFromProduct, _observableProductList, showProducts);
        UpdateSelectableFilterItem(SpeakerFilters, speakers, SelectableFilterValue.CreateFromSpeaker, _observableSpeakerList, showSpeakers);
        UpdateSelectableFilterItem(AccountFilters, accounts, SelectableFilterValue.CreateFromAccount, _observableAccountList, showAccounts);
    }

    void UpdateSelectableFilterItem<T>(
        SelectableFilterItem filterItem,
        IEnumerable<T> items,
        Func<T, SelectableFilterValue> creator,
        BatchObservableCollection<SelectableFilterValue> observable,
        bool isVisible)
    {
        // Example: with ids a and b checked and new items with ids a and c, the result has a
        // checked, c unchecked, and b dropped.
        var selectedIds = new HashSet<string>(filterItem.Values.Where(v => v.IsChecked).Select(v => v.Id));
        var nextValues = items.Select(item =>
        {
            var value = creator(item);
            if (selectedIds.Contains(value.Id))
                value.SetChecked(true);
            return value;
        }).ToList();

        // Values is assigned before the observable is reset so both hold the same new list.
        filterItem.Values = nextValues;
        filterItem.IsVisible = isVisible;
        observable.Reset(nextValues);
    }
}
