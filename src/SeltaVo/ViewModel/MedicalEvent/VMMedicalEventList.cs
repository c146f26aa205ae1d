/*
 * Drives the medical event list screen. It loads every event from the repository into display
 * rows, then narrows them in a fixed pipeline: view mode (all, owned or attending), then the
 * filter panel's event types and dates, then the search text, and last the remembered sort column.
 * Three collections carry the data through the stages: _allData holds every row, _dataAfterFilters
 * is the working list for the view and filter stages, and EventDisplayData is what the view shows.
 * Field metadata decides which columns are shown, what their labels say and whether new events can
 * be created.
 */
namespace SeltaVo.ViewModel.MedicalEvent;

using System.Collections.ObjectModel;
using System.Collections.Generic;
using System;
using System.Linq;

using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;

using global::Metadata.SeltaVo.Metadata;
using global::Metadata.SeltaVo.Metadata.VaultObject;
using Service;
using Model;
using Repository;
using Settings;
using View.Controls;
using Localization;
using ConnectedMode;

using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.ViewModels.Controls;

using Action = System.Action;

using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.ConnectedMode;
using SeltaVo.ViewModel.Interfaces;

/// <summary>
/// ViewModel for the list of medical events.
/// </summary>
public class VMMedicalEventList : TortenexObservableObject
{
    #region Fields
    /// <summary>
    /// Resolved when the field is initialised, before the constructor body runs, so the label
    /// getters and column checks can use it as soon as construction starts.
    /// </summary>
    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
    private readonly INavigationService _navigationService;
    /// <summary>
    /// Holds every loaded row. Initialize clears and refills this same list instance, so the
    /// reference handed to VMMedicalEventFilters stays current after a refresh.
    /// </summary>
    private IList<MedicalEventListDisplayData> _allData = new List<MedicalEventListDisplayData>();
    /// <summary>
    /// Key is the header label text of the last sorted column and Value is true for ascending.
    /// ApplyFiltersAction replays it after each pass so a new filter or view keeps the user's
    /// order.
    /// </summary>
    private KeyValuePair<string, bool> _lastSortColumn;
    /// <summary>
    /// Working list for the pipeline. It first receives the view mode's rows, then is narrowed in
    /// place by the filter panel, and the search reads from it.
    /// </summary>
    private IList<MedicalEventListDisplayData> _dataAfterFilters = new List<MedicalEventListDisplayData>();
    private ObservableCollection<MedicalEventListDisplayData> _eventDisplayData = new ObservableCollection<MedicalEventListDisplayData>();
    /// <summary>
    /// Index of the chosen view mode. It survives InitializeFilterViewsList, which rebuilds the
    /// selector with fresh counts each time it runs.
    /// </summary>
    private int _lastViewIndex;
    #endregion

    #region Properties

    /// <summary>
    /// Space above list of medical events
    /// </summary>
    public VMSunrisebar VMSunrisebar { get; } = new VMSunrisebar();

    /// <summary>
    /// Data list to display.
    /// </summary>
    public ObservableCollection<MedicalEventListDisplayData> EventDisplayData
    {
        get
        {
            return _eventDisplayData;
        }

        set
        {
            SetProperty(ref _eventDisplayData, value, nameof(EventDisplayData));
        }
    }

    public int EventDisplayDataCount => EventDisplayData.Count;

    private VMSunriseSingleItemSelectionCtrl _vmViewSelection;

    /// <summary>
    /// View list selector
    /// </summary>
    public VMSunriseSingleItemSelectionCtrl VmViewSelection
    {
        get
        {
            return _vmViewSelection;
        }

        private set
        {
            SetProperty(ref _vmViewSelection, value, nameof(VmViewSelection));
        }
    }

    /// <summary>
    /// Holds the full display text of the selected entry, count included, such as "Events I Own
    /// (3)". That is why UpdateEventListBasedOnViewMode matches it with StartsWith.
    /// </summary>
    private string _viewListMode;

    /// <summary>
    /// The selected event filter as text.
    /// </summary>
    public string ViewListMode
    {
        get
        {
            return _viewListMode;
        }

        set
        {
            SetProperty(ref _viewListMode, value, nameof(ViewListMode));
        }
    }

    private string _searchText = string.Empty;

    #endregion

    /// <summary>
    /// The order of these calls matters. Rows must be loaded before the filters receive _allData,
    /// and the sort key must exist before ApplyFiltersAction replays it. The view selector must set
    /// ViewListMode before the final pass can choose a mode.
    /// </summary>
    public VMMedicalEventList()
    {
        _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
        InitSunrisebar();
        InitializeCommands();

        Initialize();

        InitializeFilterOptions();
        InitializeSortColumns();

        // ViewListMode is still null at this point, so this call only empties _dataAfterFilters.
        // The real pass happens in ApplyFiltersAction at the end.
        UpdateEventListBasedOnViewMode();

        InitializeFilterViewsList();

        // Must run only once per instance, because it only ever increments restColumnsCount.
        CalculateHeaderCount();
        ApplyFiltersAction();
    }

    private void InitializeSortColumns()
    {
        // The default sort is the name column, ascending. If the name field has no definition, the
        // label is empty and SortList returns without sorting.
        _lastSortColumn = new KeyValuePair<string, bool>(NameHeaderLabel, true);
    }

    private void InitializeFilterOptions()
    {
        // The filter view model gets the live row list and a callback. Any filter change it
        // reports reruns the whole pipeline through ApplyFiltersAction.
        VmMedEventFilters = new VMMedicalEventFilters(_allData, ApplyFiltersAction);
    }

    private void InitializeCommands()
    {
        ViewMedicalEventCommand = new(ViewMedicalEventExecute);
        CreateNewEventCommand = new(CreateNewEventExecute);
    }

    private void Initialize()
    {
        _allData.Clear();
        var medEvents = Repository.RepoMedicalEvents.getMedicalEvents();

        // Passed into each row's constructor so it can look up an owner name already resolved for
        // an earlier row.
        var existingNamesByUserID = new Dictionary<string, string>();

        foreach (var medEvent in medEvents)
        {
            var data = new MedicalEventListDisplayData(medEvent, existingNamesByUserID);
            _allData.Add(data);
            // This caches the owner name by owner id so the next row with the same owner can reuse
            // it. An owner met again overwrites the earlier entry; an event without an owner is
            // not cached.
            if (medEvent.ownerid__v != null)
                existingNamesByUserID[medEvent.ownerid__v] = data.OwnerName;
        }
    }

    /// <summary>
    /// Refresh the medical event data list
    /// </summary>
    public void RefreshData()
    {
        // Reloads the rows, then rebuilds the available event names, drops selected names that no
        // longer exist, and rebuilds the selector counts before rerunning the pipeline.
        Initialize();
        VmMedEventFilters?.PrepareAvailableEventNames(_allData);
        VmMedEventFilters?.UpdateUserSelectedEventNamesToMatchAvailableNames();
        // Recomputing the counts runs the attending lookup, which issues queries and can rewrite
        // event ids on loaded rows.
        InitializeFilterViewsList();
        ApplyFiltersAction();
    }

    private void InitSunrisebar()
    {
        VMSunrisebar.ParentVM = this;
        VMSunrisebar.SunrisebarHeaders.Clear();
    }

    private void InitializeFilterViewsList()
    {
        // The order of this list fixes the indexes: 0 is all, 1 is owned, 2 is attending.
        // _lastViewIndex depends on that order.
        var modeList = new List<string>();
        modeList.Add(ViewListAllLabel);
        modeList.Add(ViewListOwnedLabel);
        modeList.Add(ViewListAttendedLabel);

        var displayModeList = new List<string>();
        foreach (var mode in modeList)
        {
            // Produces entries such as "All Events (12)". The count comes from actually running
            // each mode's selection.
            string displayMode = $"{mode} ({GetViewListModeCount(mode)})";
            displayModeList.Add(displayMode);
        }

        VmViewSelection = new VMSunriseSingleItemSelectionCtrl(displayModeList);
        VmViewSelection.SelectedAction = SelectedFilterViewAction;

        // Falls back to the first entry if the stored index no longer fits the list.
        if (_lastViewIndex < 0 || _lastViewIndex >= displayModeList.Count)
        {
            _lastViewIndex = 0;
        }

        // Only the text is set here; the pipeline does not run. Both callers follow this with
        // ApplyFiltersAction.
        ViewListMode = displayModeList[_lastViewIndex];
    }

    #region Sorting

    /// <summary>
    /// Sorts the table by column.
    /// </summary>
    /// <param name="columnSelected">The name of the selected column.</param>
    internal void SortList(string columnSelected, bool isAscend)
    {
        // An empty column name, such as a header label whose field has no metadata, leaves the
        // list and the remembered sort untouched.
        if (string.IsNullOrEmpty(columnSelected))
        {
            return;
        }

        IEnumerable<MedicalEventListDisplayData> sortedList = null;

        // These checks are independent. If two header labels have the same text, the later block's
        // ordering replaces the earlier one.
        if (columnSelected == NameHeaderLabel)
        {
            // Sorts the rows currently displayed, which are already filtered and searched, not
            // _dataAfterFilters.
            sortedList = isAscend ? EventDisplayData.OrderBy(x => x.Name) : EventDisplayData.OrderByDescending(x => x.Name);
        }

        if (columnSelected == StatusHeaderLabel)
        {
            sortedList = isAscend ? EventDisplayData.OrderBy(x => x.Status) : EventDisplayData.OrderByDescending(x => x.Status);
        }

        if (columnSelected == LocationHeaderLabel)
        {
            sortedList = isAscend ? EventDisplayData.OrderBy(x => x.Location) : EventDisplayData.OrderByDescending(x => x.Location);
        }

        if (columnSelected == DescriptionHeaderLabel)
        {
            sortedList = isAscend ? EventDisplayData.OrderBy(x => x.Description) : EventDisplayData.OrderByDescending(x => x.Description);
        }

        if (columnSelected == EventTypeHeaderLabel)
        {
            sortedList = isAscend ? EventDisplayData.OrderBy(x => x.EventType) : EventDisplayData.OrderByDescending(x => x.EventType);
        }

        if (columnSelected == OwnerHeaderLabel)
        {
            sortedList = isAscend ? EventDisplayData.OrderBy(x => x.OwnerName) : EventDisplayData.OrderByDescending(x => x.OwnerName);
        }

        if (columnSelected == DateTimeHeaderLabel)
        {
            // Orders by the best start moment available for each event; see BestFitStartDateTime.
            sortedList = isAscend ? EventDisplayData.OrderBy(x => BestFitStartDateTime(x.MedEvt))
                                  : EventDisplayData.OrderByDescending(x => BestFitStartDateTime(x.MedEvt));
        }

        // A label that matches no column changes neither the order nor the remembered sort column.
        if (sortedList == null)
        {
            return;
        }

        _lastSortColumn = new KeyValuePair<string, bool>(columnSelected, isAscend);

        List<MedicalEventListDisplayData> sortedListData = sortedList.ToList();
        // Replaces the collection instance and raises a change for EventDisplayData.
        // PerformSearchText, in contrast, edits the current instance in place.
        EventDisplayData = new ObservableCollection<MedicalEventListDisplayData>(sortedListData);
    }

    /// <summary>
    /// Builds the sort key in three steps. With local time display on, and both a start date and a
    /// local start time present, it combines the date with the time of day: a start date plus a
    /// local time of 09:30 gives that day at 09:30. Otherwise it uses start_time__v, then
    /// start_date__v.
    /// </summary>
    private DateTime BestFitStartDateTime(MMedicalEvent medEvent)
    {
        if (EMSwitchManager.Instance.DisplayLocalTimeIsEnabled())
        {
            if (medEvent.start_date__v != null && medEvent.start_time_local__v != null)
            {
                return medEvent.start_date__v.Value.Date.Add(medEvent.start_time_local__v.Value.TimeOfDay);
            }
        }

        // if only start date but not start time, still want to sort
        if (medEvent.start_time__v != null)
        {
            return medEvent.start_time__v.Value;
        }

        // Events with neither value get DateTime.MinValue, so they come first in ascending order
        // and last in descending order.
        return medEvent.start_date__v ?? DateTime.MinValue;
    }
    #endregion

    /// <summary>
    /// Tells if the event can be created.
    /// </summary>
    /// <returns>True if it can.</returns>
    public bool IsAbleToCreateNewEvent
    {
        get
        {
            // Creation is allowed only when metadata has a definition for mobile_id__v on medical
            // events and that field is creatable.
            var objField = _metadataProvider.GetObjectField("mobile_id__v", "medical_event__v", true);
            return objField != null && objField.Creatable;
        }
    }

    /// <summary>
    /// Rebuilds the displayed rows from _dataAfterFilters. An empty search shows every row;
    /// otherwise a row is kept when its Name, Location or Description contains the text, ignoring
    /// case.
    /// </summary>
    private void PerformSearchText(string searchString)
    {
        var filteredData = _dataAfterFilters;

        if (!string.IsNullOrEmpty(searchString))
        {
            // Substring match, so "card" matches a name such as "Cardiology Summit".
            filteredData = _dataAfterFilters.Where(x => x.Name.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0
                                    || x.Location.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0
                                    || x.Description.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0
                                    ).ToList();
        }

        // Clears and refills the instance the view is already bound to, so the view gets
        // item-by-item change notifications rather than a new collection.
        EventDisplayData.Clear();
        foreach (var data in filteredData)
        {
            EventDisplayData.Add(data);
        }

        RaisePropertyChanged(nameof(PerformSearchText));
    }

    #region List View Types

    /// <summary>
    /// Runs when the user picks a view. A non-string or empty selection is ignored. Otherwise it
    /// stores the text and index, clears the filter panel and reruns the pipeline, so each view
    /// starts unfiltered.
    /// </summary>
    private void SelectedFilterViewAction(object selected)
    {
        if (string.IsNullOrEmpty(selected as string))
        {
            return;
        }

        ViewListMode = (string)selected;

        _lastViewIndex = VmViewSelection.LastSelectedIndex;

        VmMedEventFilters?.ClearAllFilters();
        ApplyFiltersAction();
    }

    /// <summary>
    /// Keeps the rows whose owner id equals the current user's id. For an empty list it returns
    /// _allData itself without asking for user info.
    /// </summary>
    private IList<MedicalEventListDisplayData> UpdateForEventsOwnedList()
    {
        if (_allData.Count == 0)
        {
            return _allData;
        }

        string userid = _metadataProvider.GetUserInfo().userId;

        return _allData.Where(x => x.MedEvt.ownerid__v == userid).ToList();
    }

    /// <summary>
    /// Collects the event ids, swaps lingering mobile ids for server ids where the server knows
    /// them, then queries the current user's attendee records for those events. It keeps the rows
    /// that any attendee record points to.
    /// </summary>
    private IList<MedicalEventListDisplayData> UpdateForEventsAttendedList()
    {
        if (_allData.Count == 0)
        {
            return _allData;
        }

        // The set removes duplicate ids before they go into the query.
        var eventIds = new HashSet<string>();

        foreach (var eventData in _allData)
        {
            eventIds.Add(eventData.MedEvt.id);
        }

        // medical_event__v -> mobile_id__v field
        if (_metadataProvider.DoesFieldExist("medical_event__v", "mobile_id__v"))
        {
            // we are online, but the finished status was updated while we were offline, means the medical event id were not updated
            // query all medical_event__v with mobile_id__v, since the result could have duplicate medical event, dedup and make it a List
            var mobileIdEntries = _allData.Where(x => IsMobileIdFormat(x.MedEvt.id)).Distinct().ToList();

            // Rows whose id is still in the long mobile format are looked up on the server by
            // their mobile_id__v value.
            if (mobileIdEntries.Count > 0)
            {
                List<string> mobileIdList = mobileIdEntries.Select(x => x.MedEvt.id).ToList();

                string whereIds = "mobile_id__v" + " in " + StringUtils.ToCommaSeperated(mobileIdList);
                var objs = DataServiceUtils
                            .GetObjectsByQuery("medical_event__v",
                                                ["id", "mobile_id__v"],
                                                whereIds)
                            .ToList();

                // A returned record with a standard-length id means the event has a server id.
                // That id is written into the shared row's MedEvt in place, so every later stage
                // sees it. The old mobile id also stays in eventIds.
                foreach (var sobj in objs)
                {
                    if (!IsMobileIdFormat(sobj.id))
                    {
                        var needUpdates = mobileIdEntries.FirstOrDefault(x => x.MedEvt.id == sobj.mobile_id__v);
                        if (needUpdates != null)
                        {
                            needUpdates.MedEvt.id = sobj.id;
                            eventIds.Add(sobj.id);
                        }
                    }
                }
            }
        }


        string medEventIdCommaSeperated = StringUtils.ToCommaSeperated(eventIds);

        string userId = _metadataProvider.GetUserInfo().userId;

        // Single quotes in the user id are doubled, so a'b becomes a''b, before the id goes into
        // the quoted comparison.
        string where = "user__v" + $"='{userId?.Replace("'", "''")}' AND " + "medical_event__v" + " in " + medEventIdCommaSeperated;
        var fields = new List<string> { "id", "medical_event__v" };

        // Results are cast to MEventAttendee. Distinct removes duplicates according to that type's
        // equality.
        System.Collections.Generic.List<MEventAttendee> attds = DataServiceUtils.GetObjectsByQuery("event_attendee__v", fields, where)
                                                                    .Cast<MEventAttendee>()
                                                                    .Distinct()
                                                                    .ToList();

        // A row matches when an attendee record references either its id or its mobile_id__v, so
        // events still known by their mobile id are also kept.
        return _allData.Where(x => attds.Any(y => y.medical_event__v == x.MedEvt.id || y.medical_event__v == x.MedEvt.mobile_id__v) ).Distinct().ToList();
    }

    /// <summary>
    /// An 18-character id returns false and a 40-character one returns true. A length of exactly
    /// 20, or a null or empty id, returns false.
    /// </summary>
    private bool IsMobileIdFormat(string Id)
    {
        // standard Vault Ids has fixed length 18, mobileIDs does not, pick 20 as standardized Id has 18 chars, plus prefix and suffix, [guid]_xxx_[guid]
        return !string.IsNullOrEmpty(Id) && Id.Length > 20;
    }

    /// <summary>
    /// Returns the same list instance as _allData; UpdateEventListBasedOnViewMode copies it rather
    /// than keeping it.
    /// </summary>
    private IList<MedicalEventListDisplayData> UpdateForAllEvents()
    {
        return _allData;
    }

    /// <summary>
    /// Gives the row count for one selector label. An unknown label counts as 0. The attending
    /// count runs the full lookup, including its queries.
    /// </summary>
    private int GetViewListModeCount(string mode)
    {
        if (mode == ViewListAllLabel)
        {
            return UpdateForAllEvents()?.Count ?? 0;
        }
        else if (mode == ViewListOwnedLabel)
        {
            return UpdateForEventsOwnedList()?.Count ?? 0;
        }
        else if (mode == ViewListAttendedLabel)
        {
            return UpdateForEventsAttendedList()?.Count ?? 0;
        }

        return 0;
    }
    #endregion

    /// <summary>
    /// Fills _dataAfterFilters from the selected mode. A null or empty mode, or one matching no
    /// label, leaves it empty. Because the check is StartsWith, the first label that is a prefix of
    /// the text wins.
    /// </summary>
    private void UpdateEventListBasedOnViewMode()
    {
        IList<MedicalEventListDisplayData> data = null;

        if (!string.IsNullOrEmpty(ViewListMode))
        {
            if (ViewListMode.StartsWith(ViewListAllLabel))
            {
                data = UpdateForAllEvents();
            }
            else if (ViewListMode.StartsWith(ViewListOwnedLabel))
            {
                data = UpdateForEventsOwnedList();
            }
            else if (ViewListMode.StartsWith(ViewListAttendedLabel))
            {
                data = UpdateForEventsAttendedList();
            }
        }

        // Clearing and refilling keeps one list instance and copies the rows, so later filtering
        // never shrinks _allData.
        _dataAfterFilters.Clear();

        if (data != null)
        {
            foreach (var row in data)
            {
                _dataAfterFilters.Add(row);
            }
        }
    }

    #region Filters

    public VMMedicalEventFilters VmMedEventFilters { get; private set; }

    /// <summary>
    /// Each stage reads what the previous one produced. The sort runs last because the search step
    /// rebuilds the displayed rows in _dataAfterFilters order, which would undo an earlier sort.
    /// </summary>
    private void ApplyFiltersAction()
    {
        UpdateEventListBasedOnViewMode();
        UpdateEventListsBasedOnFilters();
        PerformSearchText(SearchText);
        SortList(_lastSortColumn.Key, _lastSortColumn.Value);
    }

    /// <summary>
    /// Narrows _dataAfterFilters by event type, when any type is chosen, and by inclusive start and
    /// end date bounds. With a bound set, an event whose date is null is dropped, because a lifted
    /// comparison with null is false.
    /// </summary>
    private void UpdateEventListsBasedOnFilters()
    {
        // Filtering works on a copy, so _dataAfterFilters can then be cleared and refilled.
        var filteredData = new List<MedicalEventListDisplayData>(_dataAfterFilters);

        List<string> eventTypes = VmMedEventFilters.GetFilterEventTypeNames();
        if (eventTypes.Count > 0)
        {
            filteredData = filteredData.Where(x => eventTypes.Contains(x.EventType)).ToList();
        }

        if (VmMedEventFilters.FilterStartDate.HasValue)
        {
            filteredData = filteredData.Where(x => x.MedEvt.start_date__v >= VmMedEventFilters.FilterStartDate.Value).ToList();
        }

        if (VmMedEventFilters.FilterEndDate.HasValue)
        {
            filteredData = filteredData.Where(x => x.MedEvt.end_date__v <= VmMedEventFilters.FilterEndDate.Value).ToList();
        }

        _dataAfterFilters.Clear();
        foreach (var data in filteredData)
        {
            _dataAfterFilters.Add(data);
        }
    }
    #endregion

    /// <summary>
    /// Label for the search field.
    /// </summary>
    public string SearchLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SEARCH, MessageCatalogConstants.MSG_CAT_COMMON, "Search");

    /// <summary>
    /// Gets the label for the name column.
    /// </summary>
    /// <returns>The label.</returns>
    public string NameHeaderLabel
    {
        get
        {
            // Falls back to an empty label when the field is undefined. SortList treats an empty
            // label as "no column".
            var objField = _metadataProvider.GetFieldDefn("medical_event__v", "name__v", true);
            return objField?.Label ?? string.Empty;
        }
    }

    /// <summary>
    /// Gets the label for the status column.
    /// </summary>
    /// <returns>The label.</returns>
    public string StatusHeaderLabel
    {
        get
        {
            var objField = _metadataProvider.GetFieldDefn("medical_event__v", "status__v", true);
            return objField?.Label ?? string.Empty;
        }
    }

    /// <summary>
    /// Gets the label for the location column.
    /// </summary>
    /// <returns>The label.</returns>
    public string LocationHeaderLabel
    {
        get
        {
            var objField = _metadataProvider.GetFieldDefn("medical_event__v", "location__v", true);
            return objField?.Label ?? string.Empty;
        }
    }

    /// <summary>
    /// Gets the label for the description column.
    /// </summary>
    /// <returns>The label.</returns>
    public string DescriptionHeaderLabel
    {
        get
        {
            var objField = _metadataProvider.GetFieldDefn("medical_event__v", "description__v", true);
            return objField?.Label ?? string.Empty;
        }
    }

    /// <summary>
    /// Gets the label for the event type column.
    /// </summary>
    /// <returns>The label.</returns>
    public string EventTypeHeaderLabel
    {
        get
        {
            return MessageManager.getMessageCatalogWithDefault("FILTER_EVENT_TYPE", "MEDICAL_EVENTS", "Event Type");
        }
    }

    /// <summary>
    /// Gets the label for the owner column.
    /// </summary>
    /// <returns>The label.</returns>
    public string OwnerHeaderLabel
    {
        get
        {
            return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OWNER, MessageCatalogConstants.MSG_CAT_COMMON, "Owner");
        }
    }

    /// <summary>
    /// Gets the label for the start date column.
    /// </summary>
    /// <returns>The label.</returns>
    public string DateTimeHeaderLabel
    {
        get
        {
            // The date column has a label only when both the start and end date fields are
            // defined, matching the check in CalculateHeaderCount.
            var startDateField = _metadataProvider.GetFieldDefn("medical_event__v", "start_date__v", true);
            var endDateField = _metadataProvider.GetFieldDefn("medical_event__v", "end_date__v", true);
            if (startDateField == null || endDateField == null)
            {
                return string.Empty;
            }

            return GetDateTimeColoumnHeaderDisplay();
        }
    }

    private string GetDateTimeColoumnHeaderDisplay()
    {
        // The time zone is added to the header only when local time display is off and
        // localization asks for it. The result is text such as "Event Time (UTC)".
        if (!EMSwitches.DisplayLocalTimeIsEnabled() && LocalizationUtils.ShouldDisplayTimeZone())
        {
            string shortName = LocalizationUtils.TimeZoneShortName(DateTime.UtcNow); // time zone may change, since this is header, use utcNow
            string startDateHeader = string.Format(MessageManager.getMessageCatalogWithDefault("EVENT_TIME", "MEDICAL_EVENTS", "Event Time ({0})"), 
                                                                                                shortName);
            return startDateHeader;
        }
        else
        {
            return MessageManager.getMessageCatalogWithDefault("EVENT_DATE", "MEDICAL_EVENTS", "Event Date");
        }
    }

    /// <summary>
    /// Label for filter view dropdown.
    /// </summary>
    /// <returns>The label.</returns>
    public string ViewListAllLabel
    {
        get
        {
            // These three labels both build the selector entries and are matched by prefix against
            // ViewListMode, so both uses always see the same text.
            return MessageManager.getMessageCatalogWithDefault("FILTER_ALL_EVENTS", MessageCatalogConstants.MSG_TABLET_MEDICAL_EVENTS, "All Events");
        }
    }

    /// <summary>
    /// Label for filter view dropdown.
    /// </summary>
    /// <returns>The label.</returns>
    public string ViewListOwnedLabel
    {
        get
        {
            return MessageManager.getMessageCatalogWithDefault("FILTER_EVENTS_I_OWN", MessageCatalogConstants.MSG_TABLET_MEDICAL_EVENTS, "Events I Own");
        }
    }

    /// <summary>
    /// Label for filter view dropdown.
    /// </summary>
    /// <returns>The label.</returns>
    public string ViewListAttendedLabel
    {
        get
        {
            return MessageManager.getMessageCatalogWithDefault("FILTER_EVENTS_I_ATTEND", MessageCatalogConstants.MSG_TABLET_MEDICAL_EVENTS, "Events I'm Attending");
        }
    }

    /// <summary>
    /// Search string.
    /// </summary>
    public string SearchText
    {
        get { return _searchText; }

        set
        {
            // Only the search step runs here. The filters are not reapplied and the sort is not
            // replayed, so rows appear in _dataAfterFilters order until the next full pass.
            if (_searchText != value)
            {
                _searchText = value;
                PerformSearchText(_searchText);
            }
        }
    }

    /// <summary>
    /// Selects an individual event.
    /// </summary>
    public RelayCommand<MedicalEventListDisplayData> ViewMedicalEventCommand { get; private set; }

    /// <summary>
    /// A null row, or a row without an event, is ignored. Otherwise it builds a view-state context
    /// for the event's id and object type, then navigates to the medical event screen with it.
    /// </summary>
    private void ViewMedicalEventExecute(MedicalEventListDisplayData data)
    {
        if (data?.MedEvt == null)
        {
            return;
        }

        var mEvent = data.MedEvt;

        string id = mEvent.id;

        var viewModelBuilder = ServiceLocator.Current.GetInstance<IViewModelBuilder>();
        var context = viewModelBuilder.CreateInstance(id, "medical_event__v", mEvent.object_type__v, SeltaVo.Metadata.eObjectState.View);
        _navigationService.Navigate("medical_event__v", context);
    }

    private bool IsEventInConnectedMode(MMedicalEvent mEvent)
    {
        return false;
    }

    /// <summary>
    /// Called when the user clicks the new event button.
    /// </summary>
    public RelayCommand<ButtonBase> CreateNewEventCommand { get; private set; }
    /// <summary>
    /// Builds a flyout anchored below the clicked button. Its content is a record type selector
    /// limited to creatable types of the object named in the data dictionary.
    /// </summary>
    private void CreateNewEventExecute(ButtonBase btn)
    {
        RecordTypeSelector rtSelctor;
        TortenexFlyout flyout = new TortenexFlyout();
        flyout.IsOpen = false;
        flyout.Placement = PlacementMode.Bottom;
        flyout.PlacementTarget = btn;
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["SObjName"] = "medical_event__v";

        rtSelctor = new RecordTypeSelector(flyout, data, ObjectTypeFilter.CREATABLE);

        flyout.Content = rtSelctor;
    }

    #region Event Columns

    /// <summary>
    /// Number of visible columns besides the name. CalculateHeaderCount increments it once for each
    /// defined field.
    /// </summary>
    int restColumnsCount = 0;
    private bool _oneColumn;
    public bool OneColumn => _oneColumn;
    public int RestColumnsCount => restColumnsCount;
    public bool ShowName = false;
    private bool showEventType;
    private bool showStatus;
    private bool showDateTime;
    private bool showLocation;
    private bool showDescription;
    private bool showOwner;

    /// <summary>
    /// Default widths: 360 for the first column and 220 as the weight for each other column.
    /// </summary>
    private double _firstColumnWidth = 360;
    public double FirstColumnWidth
    {
        get
        {
            return _firstColumnWidth;
        }

        set
        {
            if (_firstColumnWidth != value)
            {
                _firstColumnWidth = value;
                RaisePropertyChanged(nameof(FirstColumnWidth));
            }
        }
    }

    private double _restColumnWidth = 220;
    public double RestColumnWidth
    {
        get
        {
            return _restColumnWidth;
        }

        // All six column widths derive from this value, so each of them is notified along with it.
        set
        {
            if (_restColumnWidth != value)
            {
                _restColumnWidth = value;
                RaisePropertyChanged(nameof(RestColumnWidth));
                RaisePropertyChanged(nameof(EventTypeWidth));
                RaisePropertyChanged(nameof(StatusWidth));
                RaisePropertyChanged(nameof(DateTimeWidth));
                RaisePropertyChanged(nameof(LocationWidth));
                RaisePropertyChanged(nameof(DescriptionWidth));
                RaisePropertyChanged(nameof(OwnerWidth));
            }
        }
    }

    public Microsoft.UI.Xaml.GridLength EventTypeWidth
    {
        get
        {
            if (showEventType)
            {
                // A visible column is star-sized with RestColumnWidth as its weight, so three
                // visible columns at 220 share the leftover width equally. A hidden column gets
                // zero width.
                return new Microsoft.UI.Xaml.GridLength(RestColumnWidth, Microsoft.UI.Xaml.GridUnitType.Star);
            }

            return new Microsoft.UI.Xaml.GridLength(0);
        }
    }

    public Microsoft.UI.Xaml.GridLength StatusWidth
    {
        get
        {
            if (showStatus)
            {
                return new Microsoft.UI.Xaml.GridLength(RestColumnWidth, Microsoft.UI.Xaml.GridUnitType.Star);
            }

            return new Microsoft.UI.Xaml.GridLength(0);
        }
    }

    public Microsoft.UI.Xaml.GridLength DateTimeWidth
    {
        get
        {
            if (showDateTime)
            {
                return new Microsoft.UI.Xaml.GridLength(RestColumnWidth, Microsoft.UI.Xaml.GridUnitType.Star);
            }

            return new Microsoft.UI.Xaml.GridLength(0);
        }
    }

    public Microsoft.UI.Xaml.GridLength LocationWidth
    {
        get
        {
            if (showLocation)
            {
                return new Microsoft.UI.Xaml.GridLength(RestColumnWidth, Microsoft.UI.Xaml.GridUnitType.Star);
            }

            return new Microsoft.UI.Xaml.GridLength(0);
        }
    }

    public Microsoft.UI.Xaml.GridLength DescriptionWidth
    {
        get
        {
            if (showDescription)
            {
                return new Microsoft.UI.Xaml.GridLength(RestColumnWidth, Microsoft.UI.Xaml.GridUnitType.Star);
            }

            return new Microsoft.UI.Xaml.GridLength(0);
        }
    }

    public Microsoft.UI.Xaml.GridLength OwnerWidth
    {
        get
        {
            if (showOwner)
            {
                return new Microsoft.UI.Xaml.GridLength(RestColumnWidth, Microsoft.UI.Xaml.GridUnitType.Star);
            }

            return new Microsoft.UI.Xaml.GridLength(0);
        }
    }

    /// <summary>
    /// Checks metadata for each optional column and turns on the ones whose fields are defined. The
    /// date column needs both the start and end date fields. The name column does not count toward
    /// restColumnsCount.
    /// </summary>
    private void CalculateHeaderCount()
    {
        // Event Type
        if (_metadataProvider.GetFieldDefn("medical_event__v", "object_type__v", true) != null)
        {
            showEventType = true;
            restColumnsCount++;
        }

        // Status
        if (_metadataProvider.GetFieldDefn("medical_event__v", "status__v", true) != null)
        {
            showStatus = true;
            restColumnsCount++;
        }

        // Time and Date
        var startDateField = _metadataProvider.GetFieldDefn("medical_event__v", "start_date__v", true);
        var endDateField = _metadataProvider.GetFieldDefn("medical_event__v", "end_date__v", true);
        if (startDateField != null && endDateField != null)
        {
            showDateTime = true;
            restColumnsCount++;
        }

        // Location
        if (_metadataProvider.GetFieldDefn("medical_event__v", "location__v", true) != null)
        {
            showLocation = true;
            restColumnsCount++;
        }

        // Description
        if (_metadataProvider.GetFieldDefn("medical_event__v", "description__v", true) != null)
        {
            showDescription = true;
            restColumnsCount++;
        }

        // Owner
        if (_metadataProvider.GetFieldDefn("medical_event__v", "ownerid__v", true) != null)
        {
            showOwner = true;
            restColumnsCount++;
        }

        // Name
        if (_metadataProvider.GetFieldDefn("medical_event__v", "name__v", true) != null)
        {
            ShowName = true;
        }

        // _oneColumn is set only when the name column exists and no other column does.
        if (ShowName && restColumnsCount == 0)
        {
            _oneColumn = true;
        }
    }

    #endregion

    /// <summary>
    /// Walks every loaded row, including rows hidden by the view, filters or search, and calls
    /// GetStatusString on each.
    /// </summary>
    public void UpdateStatusString()
    {
        foreach (var data in _allData)
        {
            data.GetStatusString();
        }
    }
}
