/*
 * Shows the records of one object that belong to an event as a table that can be sorted, searched
 * and filtered, and offers an optional inline bulk-edit session. LoadAsync queries the records
 * linked to the event on a background task. It wraps each record in a Row that snapshots the
 * column values and works out whether the row can be edited and which of its fields are read-only.
 * It then builds VisibleItems, whose filter combines each row's search and filter flags. Search
 * and filter changes only set those flags and refresh the view, with no new query. In edit mode,
 * rows create Cell objects on demand, and edits on a selected row are copied to the other selected
 * rows. Saving writes the dirty cells to the models, passes them to the object strategy, and
 * reloads only when no save reported errors.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml.Media;
using System.Collections;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Models.Visuals;
using Tortenex.CrmDesktop.Services.Engines;
using Tortenex.CrmDesktop.Universal;
using Tortenex.CrmDesktop.VqlAnalyzer.Connections.Ansi;
using Tortenex.CrmDesktop.VqlAnalyzer.VqlCommands.QBE;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Repository;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using SeltaVo.Properties;
using SeltaVo.Repository.EM;
using SeltaVo.Sync;
using SeltaVo.View;
using SeltaVo.View.EM;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.EM;
using SeltaVo.View.Metadata;
using SeltaVo.Localization;
using SeltaVo.Messages;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Navigation;
using SeltaVo.Repository;
using SeltaVo.Sync.SyncEngines;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.ViewModels.EM.WorkerEngines;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utilities;
using SeltaVo.ViewModel.EM.PLE;
using SeltaVo.ViewModel.Interfaces;
using Windows.UI.ViewManagement;
using Tortenex.CrmDesktop.Universal.ViewModels;
using Tortenex.CrmDesktop.Views;

namespace SeltaVo.ViewModel.EM;

public partial class VMEMManageSheet : ObservableObject, INavigationTitle {
	public static readonly Type PageType = typeof(EMManageSheetPage);

	/// <summary>
	/// Inline editing is offered only for the object names in InlineEditableObjects, and only when
	/// at least one loaded row was marked editable during LoadAsync. Source is read here, so rows
	/// hidden by search or filter count as well.
	/// </summary>
	public bool IsEditButtonVisible => InlineEditableObjects.Contains(ObjectName)
		&& VisibleItems.Source.Any(row => row.IsEditable);

	/// <summary>
	/// Entering or leaving edit mode also changes the title, the toolbar visibility and the
	/// selection message.
	/// </summary>
	[ObservableProperty, NotifyPropertyChangedFor(nameof(Title), nameof(IsViewToolbarVisible), nameof(SelectedRowsMessage))]
	private bool _isEditMode;
	[ObservableProperty]
	private bool _isSaving;
	/// <summary>
	/// Caps how many numbered errors appear inline across the two error columns; anything beyond
	/// this only sets HasHiddenSaveErrors.
	/// </summary>
	private const int MaxVisibleSaveErrors = 8;
	/// <summary>
	/// Set only by RecountSelectedRows and ClearSelection, and it drives the three selection
	/// messages.
	/// </summary>
	[ObservableProperty, NotifyPropertyChangedFor(nameof(SelectedRowsMessage)), NotifyPropertyChangedFor(nameof(RowsToBeAppliedMessage)), NotifyPropertyChangedFor(nameof(IsRowsToBeAppliedMessageVisible))]
	private int _selectedCount;

	private readonly DescribeRelatedListConfig _relatedListConfig;
	/// <summary>
	/// Null when no filter strategy exists for this object; FilterGroups is then empty and
	/// ApplyFilter only refreshes the view.
	/// </summary>
	private readonly IEMManageSheetFilterStrategy? _filterStrategy;
	private readonly IEMManageSheetObjectStrategy _objectStrategy;
	private readonly IEMManageSheetPresenter _presenter;
	/// <summary>
	/// Built on the first LoadAsync and reused afterwards, so sort state and per-column text caches
	/// outlive reloads. It stays null until the first load, which makes SaveEditedRows send an
	/// empty field set.
	/// </summary>
	private Column[]? _cachedColumns;

	public string Title => IsEditMode ? VaultCrmCommonMessageManager.FormatEditObjectMessage(GetNavTitle()) : GetNavTitle();
	public bool IsViewToolbarVisible => !IsEditMode;
	/// <summary>
	/// Reads Source, so edits on rows hidden by search or filter still count as pending.
	/// </summary>
	public bool HasPendingChanges => VisibleItems.Source.Any(row => row.HasDirtyCells);
	private static string SaveErrorLabel => CallReportMessageManager.ErrorMessage;

	[RelayCommand]
	private void EnterEdit() => IsEditMode = true;

	[RelayCommand]
	private async Task CancelEdit() {
		// Confirmation is asked only when some row has a dirty cell; if the user declines, the
		// session stays open unchanged.
		if (HasPendingChanges && !await _presenter.ConfirmCancelEditAsync()) {
			return;
		}
		ExitEditMode();
	}

	[RelayCommand]
	private async Task SaveEditSession() {
		// The flag is cleared in finally, so an exception thrown by the save still leaves IsSaving
		// false.
		IsSaving = true;
		try {
			// Yield so the UI can show the saving state before the
			// synchronous database writes below block the UI thread.
			await Task.Delay(50);
			await SaveEditedRows();
		} finally {
			IsSaving = false;
		}
	}

	private async Task SaveEditedRows() {
		// Snapshot of every row with a dirty cell, taken from Source, so rows hidden by search or
		// filter are saved too.
		Row[] editedRows = VisibleItems.Source.Where(row => row.HasDirtyCells).ToArray();
		foreach (Row row in editedRows) {
			// Models get the new values before saving; ApplySaveResultToRow reverts them for rows
			// that fail.
			row.ApplyChangedCellValuesToModel();
		}

		// Every column's field counts as inline-edited.
		HashSet<string> inlineEditFields = _cachedColumns?.Select(column => column.Field.Name).ToHashSet() ?? [];
		EMManageSheetSaveRequest[] requests = editedRows
			.Select(row => new EMManageSheetSaveRequest(row.Model, row.ReadOnlyFields))
			.ToArray();
		// Results are paired with rows by position through Zip, so the strategy's list must follow
		// request order, and any unmatched tail on either side is ignored.
		IReadOnlyList<EMManageSheetSaveResult> results = _objectStrategy.SaveObjects(requests, inlineEditFields);
		var errors = new List<string>();
		var successCount = 0;
		foreach ((Row row, EMManageSheetSaveResult result) in editedRows.Zip(results)) {
			ApplySaveResultToRow(row, result);
			if (result.Succeeded) {
				successCount++;
			} else {
				// The record name is resolved only for failures. A row with two errors adds two
				// lines, each formed as label, name and error joined by ": ".
				var name = _objectStrategy.ResolveRecordName(row.Model);
				errors.AddRange(result.Errors.Select(error => $"{SaveErrorLabel}: {name}: {error}"));
			}
		}

		// The success banner shows whenever at least one row saved, even if others failed. For
		// example, 3 of 5 rows saved gives "3" and "5", and N0 adds the culture's group
		// separators, so 1234 becomes "1,234" in an English culture.
		if (successCount > 0) {
			// The auto-send trigger runs on the thread pool and is awaited before the banner
			// appears.
			await Task.Run(RealTimeSyncUtils.TriggerBulkSaveAutoSend);

			// Cleared here so the banner does not appear under the saving state; finally clears it
			// again.
			IsSaving = false;
			var success = successCount.ToString("N0");
			var total = editedRows.Count().ToString("N0");
			var message = VaultCrmCommonMessageManager.FormatBulkSuccessUpdateMessage(success, total);

			ShowSuccessMessage(message);
		}

		// Always reassigned, so a fully successful save also clears errors from an earlier
		// attempt.
		SaveErrors = errors;

		// On any failure the session stays open. The count is redone because rows that saved were
		// deselected in ApplySaveResultToRow.
		if (errors.Count > 0) {
			RecountSelectedRows();
			return;
		}
		ExitEditMode();

		// Re-query only after a successful save, so the list reflects what was
		// actually written. Failed saves keep their edits on screen.
		if (editedRows.Length != 0) {
			await LoadAsync();
		}
	}

	/// <summary>
	/// Marks the row's error state from the result; ErrorMessages joins the errors one per line,
	/// and is empty when none are reported.
	/// </summary>
	private void ApplySaveResultToRow(Row row, EMManageSheetSaveResult result) {
		row.HasError = !result.Succeeded;
		row.ErrorMessages = string.Join(Environment.NewLine, result.Errors);
		if (result.Succeeded) {
			// Saved rows leave the selection.
			row.IsSelected = false;
			// Refreshes RawValues from the model and drops the cells, so the row shows the saved
			// values without a query.
			row.AcceptSavedValues();
		} else {
			// Restore the model; the cells keep the edits for the user to fix.
			row.RevertChangedModelValues();
		}
	}

	/// <summary>
	/// Assigning a new list raises every dependent summary property at once.
	/// </summary>
	[ObservableProperty, NotifyPropertyChangedFor(nameof(HasSaveErrors)), NotifyPropertyChangedFor(nameof(HasHiddenSaveErrors)), NotifyPropertyChangedFor(nameof(SaveErrorsTitle)), NotifyPropertyChangedFor(nameof(FirstSaveErrorColumn)), NotifyPropertyChangedFor(nameof(SecondSaveErrorColumn))]
	private IReadOnlyList<string> _saveErrors = [];
	public bool HasSaveErrors => SaveErrors.Count > 0;
	public bool HasHiddenSaveErrors => SaveErrors.Count > MaxVisibleSaveErrors;
	/// <summary>
	/// A single error is shown as the title itself; otherwise the title is the count followed by
	/// the localized errors label.
	/// </summary>
	public string SaveErrorsTitle => SaveErrors.Count == 1 ? SaveErrors[0] : $"{SaveErrors.Count} {TabletMessageManager.ErrorsMessage}";

	/// <summary>
	/// Empty for exactly one error, because the title already shows it. Otherwise the first
	/// MaxVisibleSaveErrors errors are numbered from 1.
	/// </summary>
	private IReadOnlyList<string> VisibleSaveErrors => SaveErrors.Count != 1
		? [.. SaveErrors.Take(MaxVisibleSaveErrors).Select((error, index) => $"{index + 1}. {error}")]
		: [];

	/// <summary>
	/// Half of the visible errors, rounded up: 5 errors split into 3 and 2, 8 into 4 and 4, and 0
	/// gives two empty columns.
	/// </summary>
	private int SaveErrorColumnLength => (VisibleSaveErrors.Count + 1) / 2;
	public IReadOnlyList<string> FirstSaveErrorColumn => [.. VisibleSaveErrors.Take(SaveErrorColumnLength)];
	public IReadOnlyList<string> SecondSaveErrorColumn => [.. VisibleSaveErrors.Skip(SaveErrorColumnLength)];

	[RelayCommand]
	private void ViewSaveErrors() => _presenter.ShowBulkSaveErrors(SaveErrors);

	/// <summary>
	/// Unlike ReleaseRows, this drops every row's cells, so any unsaved values are lost.
	/// </summary>
	private void ExitEditMode() {
		IsEditMode = false;
		SaveErrors = [];
		DiscardEdits();
		ClearSelection();
	}

	/// <summary>
	/// The total is VisibleItems.Count, meaning the rows that pass the current search and filter
	/// rather than every loaded row.
	/// </summary>
	public string SelectedRowsMessage =>
		VaultCrmCommonMessageManager.FormatBulkUpdateRowsSelectedMessage(SelectedCount.ToString(), VisibleItems.Count.ToString());
	public string RowsToBeAppliedMessage =>
		VaultCrmCommonMessageManager.FormatBulkUpdateRowsToBeAppliedMessage(SelectedCount.ToString());
	/// <summary>
	/// The "to be applied" message appears only from two selected rows up, since copying an edit
	/// needs a source row and at least one other row.
	/// </summary>
	public bool IsRowsToBeAppliedMessageVisible => SelectedCount >= 2;

	/// <summary>
	/// Only rows that are visible and were marked editable during load can be selected this way.
	/// </summary>
	private IEnumerable<Row> SelectableRows => VisibleItems.Where(row => row.IsEditable);

	[RelayCommand]
	private void SelectAll() {
		// Snapshot: Load and the filter setters can swap VisibleItems.Source
		// between bridge reads, so the visibility check and the flag
		// writes must work from one array.
		var selectable = SelectableRows.ToArray();
		// If every selectable row is already selected, all are deselected; otherwise all are
		// selected. With no selectable rows, All returns true, so selectAll is false and nothing
		// changes.
		var selectAll = !selectable.All(row => row.IsSelected);
		foreach (Row row in selectable) {
			row.IsSelected = selectAll;
		}
		RecountSelectedRows();
	}

	/// <summary>
	/// Counts only visible rows. Selected rows hidden by search or filter are left out of the
	/// count, but keep their flag.
	/// </summary>
	private void RecountSelectedRows() => SelectedCount = VisibleItems.Count(row => row.IsSelected);

	private void ClearSelection() {
		// Walks Source, so rows hidden by search or filter are deselected as well.
		foreach (Row row in VisibleItems.Source) {
			row.IsSelected = false;
		}
		SelectedCount = 0;
	}

	/// <summary>
	/// Dropping the cells throws away unsaved values, because RawValues still hold the loaded ones.
	/// The next access to Cells rebuilds each cell from those RawValues.
	/// </summary>
	internal void DiscardEdits() {
		foreach (Row row in VisibleItems.Source) {
			row.ReleaseCells();
			row.HasError = false;
			row.ErrorMessages = string.Empty;
		}
	}

	/// <summary>Copy a source cell's value to the same column on every other selected row.</summary>
	internal void PropagateEdit(Row sourceRow, Cell sourceCell) {
		// Only an edit made on a selected row is copied to other rows.
		if (!sourceRow.IsSelected) {
			return;
		}
		object? value = sourceCell.Value;
		// All rows of a load share one column array, so the same index addresses the same field on
		// every row.
		var columnIndex = sourceCell.Column.Index;
		// Walks Source, so selected rows hidden by search or filter receive the value too. Each
		// target cell still applies its own read-only and picklist checks in Accept.
		foreach (Row row in VisibleItems.Source.Where(row => row != sourceRow && row.IsSelected)) {
			// Accept does not raise CellChanged, so propagation does not cascade.
			row.Cells[columnIndex].Accept(value);
		}
	}

	/// <summary>
	/// The event whose records are listed. LoadAsync may replace its id with the server id once an
	/// offline-created event has synced.
	/// </summary>
	public MEMEvent Event { get; }
	public string ObjectName { get; }

	[ObservableProperty, NotifyPropertyChangedFor(nameof(IsContentEmpty))]
	private bool _isLoading;

	public EMRecordFilterGroup[] FilterGroups => _filterStrategy?.Groups ?? [];
	public IEMRecordFilter? FilterToggle => _filterStrategy?.ToggleFilter;

	[ObservableProperty, NotifyPropertyChangedFor(nameof(FilterButtonText))]
	private bool _isFilterApplied;
	/// <summary>
	/// Raised after the filter strategy is reset.
	/// </summary>
	public event EventHandler? FilterReset;

	[ObservableProperty]
	private bool _isFilterPanelVisible;

	[ObservableProperty]
	private bool _isSuccessBannerOpen;

	[ObservableProperty]
	private bool _isErrorBannerOpen;

	[ObservableProperty]
	private bool _isCreateButtonVisible;

	[ObservableProperty]
	private bool _isFilterButtonVisible;
	/// <summary>
	/// Raised explicitly by RefreshVisibleItems and RemoveRow, because a filter refresh changes
	/// Count without setting any property here.
	/// </summary>
	public bool IsContentEmpty => !IsLoading && VisibleItems.Count == 0;
	public bool ShowImages => _objectStrategy.ShowImages;
	public bool UseAvatarStyleImage => _objectStrategy.UseAvatarStyleImage;
	public double RowHeight => _objectStrategy.RowHeight;

	private const int MinimumSearchTermLength = 2;
	/// <summary>
	/// With no effective search, the generic no-records text is shown; otherwise the text names the
	/// search term.
	/// </summary>
	public string EmptyContentText => EffectiveSearchText == string.Empty
		? CommonMessageManager.NoRecordsMessage
		: CommonMessageManager.FormatNoSearchResultsMessage(EffectiveSearchText);
	public string FilterButtonText => IsFilterApplied
		? VaultCrmCommonMessageManager.SelectedFiltersMessage
		: CommonMessageManager.FilterMessage;

	/// <summary>
	/// Built on the first read of RowMoreActions and kept for the view model's lifetime.
	/// </summary>
	private EMRowFlyoutAction[]? _rowMoreActions;
	private IPageLayoutEngine? _layoutEngine;
	private IViewModelBuilder? _viewModelBuilder;
	private static readonly HashSet<string> InlineEditableObjects = ["em_attendee__v", "em_event__v", "em_event_budget__v", "em_event_material__v", "em_event_session__v", "em_event_speaker__v", "em_event_team_member__v"];
	/// <summary>
	/// For these objects the named field is moved to the front in BuildColumns. As the first column
	/// it gets the initial ascending sort and the first-column cell editor.
	/// </summary>
	private static readonly Dictionary<string, string> PinnedFirstColumnFields = new() {
		["em_attendee__v"] = "attendee_name__v",
		["em_event_speaker__v"] = "speaker_name__v",
		["em_event_team_member__v"] = "name__v",
		["em_event_material__v"] = "event_material_name__v",
		["em_event_budget__v"] = "budget__v"
	};

	/// <summary>
	/// The strategy's extra actions come first, followed by Edit and Delete. Their IsVisible
	/// callbacks run per row item, so visibility is decided row by row through
	/// ResolveActionAvailability.
	/// </summary>
	public EMRowFlyoutAction[] RowMoreActions => _rowMoreActions ??=
	[
		.._objectStrategy.GetAdditionalRowActions(),
		new EMRowFlyoutAction {
			Label = CommonMessageManager.EditMessage,
			Command = EditRecordCommand,
			IsVisible = CanEditRow
		},
		new EMRowFlyoutAction {
			Label = CommonMessageManager.DeleteMessage,
			Command = DeleteRecordCommand,
			IsVisible = CanDeleteRow
		}
	];

	/// <summary>
	/// Resolved from the service locator on first use and kept afterwards.
	/// </summary>
	private IPageLayoutEngine LayoutEngine => _layoutEngine ??= ServiceLocator.Current.GetInstance<IPageLayoutEngine>();
	private IViewModelBuilder ViewModelBuilder => _viewModelBuilder ??= ServiceLocator.Current.GetInstance<IViewModelBuilder>();

	private bool CanEditRow(object? item) => item is Row row && ResolveActionAvailability(row.Model).CanEdit;
	private bool CanDeleteRow(object? item) => item is Row row && ResolveActionAvailability(row.Model).CanDelete;

	/// <summary>Edit/delete availability: the object strategy first, then PLE, then object-level security.</summary>
	private (bool CanEdit, bool CanDelete) ResolveActionAvailability(SObject model) {
		// A non-null answer from the object strategy wins outright, and no later check runs.
		if (_objectStrategy.ResolveRowActions(model) is { } availability) {
			return availability;
		}
		var memObject = model as MEMObject;
		// Models that are not MEMObject, or objects without PLE, use the object-level permissions
		// of the page's object.
		if (memObject is null || !memObject.SObjName.IsPLEObject()) {
			return OLSAvailability(ObjectName);
		}
		// The result is cached per object type until the next LoadAsync, so the first record of a
		// type decides for all records of that type. A null PLE result is cached as well, so later
		// rows of that type go straight to object-level permissions.
		return _pleAvailabilityByObjectType.GetOrAdd(memObject.object_type__v, _ => ResolvePLEAvailability(memObject)) ?? OLSAvailability(ObjectName);
	}

	private (bool CanEdit, bool CanDelete) OLSAvailability(string objectName) =>
		(_metadataProvider.CanUpdate(objectName, true), _metadataProvider.CanDelete(objectName));

	/// <summary>PLE availability, or null when PLE cannot evaluate this record.</summary>
	private (bool CanEdit, bool CanDelete)? ResolvePLEAvailability(MEMObject memObject) {
		// A null criteria means PLE cannot judge this record, and the caller then falls back to
		// object-level permissions.
		PLECriteria? criteria = LayoutEngine.CreatePLECriteria(memObject);
		if (criteria is null) {
			return null;
		}
		var canEdit = LayoutEngine.IsButtonVisible(PLEButton.Edit, criteria.Value);
		var canDelete = LayoutEngine.IsButtonVisible(PLEButton.Delete, criteria.Value);
		return (canEdit, canDelete);
	}

	private readonly Dictionary<string, (bool CanEdit, bool CanDelete)?> _pleAvailabilityByObjectType = new();
	/// <summary>
	/// Field initializers run before the constructor body, so these services are already set when
	/// the constructor creates the strategies.
	/// </summary>
	private readonly INavigationService _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
	private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
	private readonly IEMDatabaseServiceProviding _db = ServiceLocator.Current.GetInstance<IEMDatabaseServiceProviding>();
	private readonly ILogWrapper _logWrapper = ServiceLocator.Current.GetInstance<ILogWrapper>();

	[ObservableProperty]
	private EMDataTableColumn[] _columns = [];

	/// <summary>
	/// Replaced by each LoadAsync and by ReleaseRows; RemoveRow swaps only its Source.
	/// </summary>
	[ObservableProperty, NotifyPropertyChangedFor(nameof(IsContentEmpty)), NotifyPropertyChangedFor(nameof(IsEditButtonVisible))]
	private EMFilteredCollectionView<Row> _visibleItems = new();

	[ObservableProperty]
	private string _searchText = string.Empty;

	/// <summary>
	/// Derived from SearchText in OnSearchTextChanged; this value, not the raw text, drives row
	/// matching.
	/// </summary>
	[ObservableProperty, NotifyPropertyChangedFor(nameof(EmptyContentText))]
	private string _effectiveSearchText = string.Empty;

	[ObservableProperty]
	private string _successMessage = string.Empty;

	[ObservableProperty]
	private string _errorMessage = string.Empty;

	public VMEMManageSheet(MEMEvent emEvent, DescribeRelatedListConfig describeControl) {
		Event = emEvent;
		_relatedListConfig = describeControl;
		ObjectName = describeControl.ObjectName;
		// Both strategies are chosen by the object name taken from the related-list config.
		_filterStrategy = EMManageSheetFilterStrategies.Create(ObjectName, _metadataProvider, _db);
		if (_filterStrategy is not null) {
			_filterStrategy.FilterChanged += delegate {
				ApplyFilter();
			};
		}
		_objectStrategy = EMManageSheetObjectStrategies.Create(ObjectName, _db, Event);
		// A change reported by the strategy starts a reload without awaiting it; LoadAsync itself
		// returns at once during edit mode.
		_objectStrategy.RecordsChanged = () => _ = LoadAsync();
		_presenter = ServiceLocator.Current.GetInstance<IEMManageSheetPresenterFactory>().Create(ObjectName);
	}

	/// <summary>
	/// Recomputes SatisfiesFilter on every row in Source from the strategy's current predicate.
	/// Without a strategy the flags keep their value and the view is only refreshed.
	/// </summary>
	private void ApplyFilter() {
		if (_filterStrategy is not null) {
			Predicate<SObject> predicate = _filterStrategy.GetPredicate();
			foreach (Row row in VisibleItems.Source) {
				row.SatisfiesFilter = predicate(row.Model);
			}
			IsFilterApplied = _filterStrategy.IsFilterApplied;
		}
		RefreshVisibleItems();
	}

	private void RefreshVisibleItems() {
		VisibleItems.Refresh();
		OnPropertyChanged(nameof(IsContentEmpty));
	}

	/// <summary>
	/// A row is visible only when it passes both the search and the filter.
	/// </summary>
	private EMFilteredCollectionView<Row> BuildVisibleItems(Row[] rows) => new() {
		Source = rows,
		Filter = row => row.SatisfiesSearch && row.SatisfiesFilter
	};

	public void ReleaseRows() {
		// Back out of edit mode without touching the cells, so navigating
		// away never writes pending edits.
		IsEditMode = false;
		SaveErrors = [];
		ClearSelection();
		// The new empty view drops every row and its cells; the next LoadAsync builds them again
		// from the database.
		VisibleItems = new();
	}

	public string GetNavTitle() => _metadataProvider.GetDescribeObjectResult(ObjectName)?.LabelPlural ?? ObjectName;

	/// <summary>
	/// Always reports a new-object state.
	/// </summary>
	public eObjectState VMState => eObjectState.NEW;

	/// <summary>
	/// The UI-facing properties are set on the calling thread. The query, row construction,
	/// reference-name lookup, editability and sorting run inside Task.Run.
	/// </summary>
	public async Task LoadAsync() {
		if (IsEditMode) {
			// Reloading while editing would rebuild the rows and drop the edits.
			return;
		}
		IsLoading = true;
		// Cleared so edit and delete availability is worked out again against the freshly loaded
		// records.
		_pleAvailabilityByObjectType.Clear();
		if (_cachedColumns is null) {
			_cachedColumns = BuildColumns();
			// Sort by the first column until the user picks another.
			if (_cachedColumns.FirstOrDefault() is { } firstColumn) {
				firstColumn.IsSortAscending = true;
			}
		}
		var columns = _cachedColumns;
		Columns = columns;
		// The first column with a sort direction set decides the order of the loaded rows. When no
		// column has one, the database order is kept.
		var sortColumn = columns.FirstOrDefault(column => column.IsSortAscending != null);

		// An event created offline may have synced since; pick up its server id.
		if (Event.IsIdMobile) {
			var localEvent = _db.GetObject<MEMEvent>("em_event__v", Event.id);
			if (localEvent?.IsIdMobile == false) {
				Event.id = localEvent.id;
			}
		}
		// Both the server id and the mobile id are used, so records linked to the event by either
		// one are found.
		string[] recordParentIds = new[] { Event.id, Event.mobile_id__v }.Choose(id => id).ToArray();
		var predicate = new EMPredicate(ResolveEventFieldName(), PredComp.In, recordParentIds);
		Row[] preLoadedRows = await Task.Run(() => {
			var dbRecords = _db.GetObjects<SObject>(ObjectName, predicate);
			var loadedRows = dbRecords.Select(r => new Row(r, columns)).ToArray();
			LoadReferenceNames(columns, loadedRows);

			// Resolve each distinct object type once, then stamp the winning
			// read-only-fields set onto every row. Per row only the
			// rule-based read-only fields are evaluated.
			var objectTypeIds = loadedRows.Choose(row => row.Model.object_type__v).ToHashSet();
			var editability = new EMManageSheetEditability(LayoutEngine, _metadataProvider, Event, ObjectName, objectTypeIds);
			// For each object type, the names of the columns that are not editable for that type.
			var objectTypeReadOnlyFields = objectTypeIds.ToDictionary(
				objectTypeId => objectTypeId,
				objectTypeId => columns.Where(column => !editability.IsEditable(column.Field, objectTypeId)).Select(column => column.Field.Name).ToHashSet());
			foreach (Row row in loadedRows) {
				row.PrecomputeText();
				var objectTypeId = row.Model.object_type__v;
				// Rows with no object type, or with a type that cannot be edited, keep IsEditable
				// false and get no edit callbacks. Their cells are all read-only and their
				// selection is disabled.
				if (objectTypeId is { Length: > 0 } && editability.IsRowEditable(objectTypeId)) {
					var readOnlyFields = editability.DetermineReadOnlyFieldsByRule(row.Model);
					// UnionWith changes the set returned for this row, so the per-type sets in the
					// dictionary stay unchanged.
					readOnlyFields.UnionWith(objectTypeReadOnlyFields[objectTypeId]);
					row.IsEditable = true;
					row.ReadOnlyFields = readOnlyFields;
					row.CellChanged = PropagateEdit;
					row.SelectionChanged = RecountSelectedRows;
				}
			}
			// The strategy sees the rows before they are sorted.
			_objectStrategy.LoadData(loadedRows);
			if (sortColumn is not null) {
				// Column implements IComparer<Row>, so the rows are ordered by that column's typed
				// comparison.
				loadedRows = sortColumn.IsSortAscending == true
					? [.. loadedRows.Order(sortColumn)]
					: [.. loadedRows.OrderDescending(sortColumn)];
			}
			return loadedRows;
		});
		// Apply icons before VisibleItems so the table renders rows complete.
		_objectStrategy.ApplyIcons(preLoadedRows);
		VisibleItems = BuildVisibleItems(preLoadedRows);
		// The filter strategy gets the new models before the filter group notifications are
		// raised.
		_filterStrategy?.UpdateRecords([.. preLoadedRows.Select(r => r.Model)]);

		OnPropertyChanged(nameof(FilterGroups));
		OnPropertyChanged(nameof(FilterToggle));

		// New rows start with SatisfiesSearch true, so an active search term is matched against
		// them again here.
		if (EffectiveSearchText.Length > 0) {
			foreach (Row row in preLoadedRows) {
				row.SatisfiesSearch = row.Matches(EffectiveSearchText);
			}
		}
		ApplyFilter();
		// A non-null strategy override decides. Otherwise creation is allowed only when the
		// section does not prevent it and the metadata grants create permission.
		IsCreateButtonVisible = _objectStrategy.CanCreateOverride()
			?? (_relatedListConfig.DescrSection?.IsPreventRecordCreate != true
				&& _metadataProvider.CanCreate(ObjectName, true));
		IsLoading = false;
	}

	/// <summary>
	/// Groups come from UpdateRecords during LoadAsync, so the button reflects the last loaded
	/// data.
	/// </summary>
	public void RevealFilterButton() => IsFilterButtonVisible = FilterGroups.Length > 0;

	/// <summary>
	/// Field on the related object that references the event, found through
	/// the related list's relationship; falls back to event__v.
	/// </summary>
	private string ResolveEventFieldName() {
		if (ObjectName == "attachment__sys") {
			return "object_record_id__sys";
		}
		var relationshipName = _relatedListConfig.DescrSection?.Relationship;
		if (string.IsNullOrEmpty(relationshipName)) {
			return "event__v";
		}
		var field = _metadataProvider.GetObjectFields(ObjectName)?.
			FirstOrDefault(f => f.RelationshipInboundName == relationshipName && f.ReferenceTo == "em_event__v");
		if (field is not null) {
			return field.Name;
		}
		var parentDescribe = _metadataProvider.GetDescribeObjectResult("em_event__v");
		var childRelationship = parentDescribe?.ChildRelationships.FirstOrDefault(r => r.Name == relationshipName);
		if (childRelationship?.Field is { Length: > 0 } fieldName) {
			return fieldName;
		}
		return "event__v";
	}

	/// <summary>
	/// Resolves the id-to-name map for each present reference column in one
	/// query per target object type, so every cell renders from memory.
	/// </summary>
	private void LoadReferenceNames(Column[] columns, Row[] rows) {
		foreach (var group in columns.Where(c => c.Field.Type == FieldType.Object
				&& !string.IsNullOrEmpty(c.Field.ReferenceTo)
				&& c.Field.ReferenceTo != "object_type__v").GroupBy(c => c.Field.ReferenceTo)) {
			var ids = group
				.SelectMany(column => rows.Choose(row => row.RawValues[column.Index] as string))
				.Distinct().ToArray();
			// No ids means no query and an empty map. A null record name is stored as empty and
			// later renders as "Not available".
			var nameById = ids.Length == 0
				? new Dictionary<string, string>()
				: _db.GetObjects<SObject>(group.Key!, new EMPredicate("id", PredComp.In, ids))
					.ToDictionarySafe(record => record.id, record => record.name__v ?? string.Empty);
			foreach (var column in group) {
				column.ReferenceNamesById = nameById;
			}
		}
	}

	/// <summary>
	/// Page fields with no field definition are dropped. The pinned field is moved first by a
	/// stable order, so the other columns keep their configured order.
	/// </summary>
	private Column[] BuildColumns() {
		var descrFields = _relatedListConfig.PageFields
			.Choose(fieldConfig => _metadataProvider.GetFieldDefn(ObjectName, fieldConfig.GetFieldName(), true)
				?.Let(field => new { fieldConfig, field }));

		if (PinnedFirstColumnFields.TryGetValue(ObjectName, out var pinnedField)) {
			descrFields = descrFields.OrderByDescending(t => t.field.Name == pinnedField);
		}

		return descrFields
			.Select((dfl, index) => {
				// Index is assigned after reordering, so it matches both the column position and
				// the slot in each row's RawValues. The header is the configured label if it is
				// not empty, otherwise the field label, and otherwise the field name.
				var column = new Column(dfl.fieldConfig.GetColumnHeaderLabel().Let(label =>
						label?.Length > 0 ? label : dfl.field.Label ?? dfl.field.Name),
					dfl.field, index, ObjectName, _db, _metadataProvider) {
					EditorCell = _presenter.CreateCellEditor(dfl.field, index, index == 0)
				};
				// The strategy runs after EditorCell is set, so it sees the finished column.
				_objectStrategy.CustomizeColumn(column);
				return column;
			})
			.ToArray();
	}

	/// <summary>
	/// Returns null once the strategy has navigated elsewhere; otherwise it returns what
	/// PrepareCreate supplies for the caller to use.
	/// </summary>
	public object? BeginCreate() {
		if (_objectStrategy.ResolveCreateNavigation(Event) is { } navigation) {
			_navigationService.Navigate(navigation.TargetType, navigation.Parameter);
			return null;
		}
		return _objectStrategy.PrepareCreate(Event, ObjectName, ResolveEventFieldName());
	}

	[RelayCommand]
	private void ToggleFilter() => IsFilterPanelVisible = !IsFilterPanelVisible;

	[RelayCommand]
	private void CloseFilters() => IsFilterPanelVisible = false;

	[RelayCommand]
	private void ResetFilters() {
		_filterStrategy?.Reset();
		FilterReset?.Invoke(this, EventArgs.Empty);
	}

	[RelayCommand]
	private void GoBack() => _navigationService.GoBack();

	/// <summary>
	/// Walks Source, so rows hidden by the filter also get up-to-date search flags.
	/// </summary>
	private void PerformSearch(Predicate<Row> predicate) {
		foreach (Row row in VisibleItems.Source) {
			row.SatisfiesSearch = predicate(row);
		}
		RefreshVisibleItems();
	}

	partial void OnSearchTextChanged(string value) {
		// Lowercased because the row search text is lowercased. "  AB " becomes "ab"; a single
		// non-CJK character such as "a" gives an empty term, which turns search off.
		var term = value.Trim().ToLower();
		// A single CJK character is a meaningful search term on its own.
		EffectiveSearchText = term.Length switch {
			0 => string.Empty,
			>= MinimumSearchTermLength => term,
			_ => AppConst.CjkRegex.IsMatch(term) ? term : string.Empty
		};
	}

	/// <summary>
	/// Example: going from "ab" to "abc" checks only the rows that matched "ab", while going from
	/// "abc" back to "ab" scans every row. Contains is used, not StartsWith, so "ab" to "xab" also
	/// narrows.
	/// </summary>
	partial void OnEffectiveSearchTextChanged(string? oldValue, string newValue) {
		if (newValue == string.Empty) {
			PerformSearch(_ => true);
		} else if (!string.IsNullOrEmpty(oldValue) && newValue.Contains(oldValue)) {
			// A longer term can only narrow the current matches.
			PerformSearch(row => row.SatisfiesSearch && row.Matches(newValue));
		} else {
			PerformSearch(row => row.Matches(newValue));
		}
	}

	[RelayCommand]
	private void Sort((EMDataTableColumn column, bool ascending) sort) {
		if (sort.ascending) {
			// Columns is only filled from BuildColumns, so every column the table passes here is a
			// Column.
			VisibleItems.SortAscending((Column)sort.column);
		} else {
			VisibleItems.SortDescending((Column)sort.column);
		}
	}

	[RelayCommand]
	private void OpenRecord(Row row) {
		// Records the strategy handles open through the presenter; all others navigate to the
		// record page in its unchanged state.
		if (_objectStrategy.HandlesOpen(row.Model)) {
			_presenter.Open(row.Model);
		} else {
			NavigateToRecord(row, eObjectState.UNCHANGED);
		}
	}

	[RelayCommand]
	private void EditRecord(EMRowActionContext context) {
		var row = (Row)context.Item;
		// A non-null edit context is shown anchored to the row's action; otherwise the record page
		// opens in its modified state.
		if (_objectStrategy.PrepareEditContext(row.Model) is { } editContext) {
			_presenter.ShowEdit(editContext, context.Anchor);
		} else {
			NavigateToRecord(row, eObjectState.MODIFIED);
		}
	}

	private void NavigateToRecord(Row row, eObjectState state) {
		VMBase vmRecord = ViewModelBuilder.CreateInstance(row.Model.id, row.Model.SObjName, row.Model.object_type__v, state, null);
		// For edit navigation, the current navigation entry is stored as the return target.
		if (state != eObjectState.UNCHANGED) {
			vmRecord.ReturnState = _navigationService.Peek();
		}
		_navigationService.Navigate(row.Model.SObjName, vmRecord);
	}

	[RelayCommand]
	private async Task DeleteRecord(EMRowActionContext context) {
		if (context.Item is not Row row) {
			return;
		}

		// A locked event blocks deletion before any confirmation appears.
		if (Event.lock__v) {
			await _presenter.ShowError(EMMessageManager.LockedEventMessage);
			return;
		}

		var objectLabel = _metadataProvider.GetDescribeObjectResult(ObjectName)?.Label ?? ObjectName;
		var confirmDialog = new TortenexWarning(
			CommonMessageManager.FormatGenericDeleteTitleMessage(objectLabel),
			CommonMessageManager.FormatGenericDeleteBodyMessage(objectLabel),
			CommonMessageManager.DeleteMessage,
			CommonMessageManager.CancelMessage,
			delegate {
				// The delegate given to the dialog is what runs the delete.
				ConfirmDeleteRecord(row);
			});

		await confirmDialog.Show();
	}

	/// <summary>
	/// As an async void method, it catches its own exceptions, logs them and shows the message. The
	/// row is removed only after DeleteRecord returns without throwing.
	/// </summary>
	private async void ConfirmDeleteRecord(Row row) {
		try {
			_objectStrategy.DeleteRecord(row.Model);
			RemoveRow(row);
		} catch (Exception ex) {
			_logWrapper.Error(ex);
			await _presenter.ShowError(ex.Message);
		}
	}

	private void RemoveRow(Row row) {
		// The row is removed by reference into a new Source array, with no database reload.
		VisibleItems.Source = [.. VisibleItems.Source.Where(item => !ReferenceEquals(item, row))];
		// Filter groups are rebuilt from the remaining models.
		_filterStrategy?.UpdateRecords([.. VisibleItems.Source.Select(item => item.Model)]);
		OnPropertyChanged(nameof(FilterGroups));
		OnPropertyChanged(nameof(IsContentEmpty));
		OnPropertyChanged(nameof(IsEditButtonVisible));
	}

	public void ShowSuccessMessage(string message) {
		SuccessMessage = message;
		IsSuccessBannerOpen = true;
	}

	/// <summary>
	/// One editable cell of a row. A row creates its cells on first access
	/// and drops them when an edit session ends.
	/// </summary>
	public partial class Cell : ObservableObject {
		/// <summary>
		/// Value and OriginalValue both start from the row's RawValues at the moment the cell is
		/// created. The cell is read-only when its row is not editable or its field is in
		/// ReadOnlyFields.
		/// </summary>
		public Cell(Row row, Column column) {
			_row = row;
			_column = column;
			OriginalValue = _row.RawValues[_column.Index];
			_value = _row.RawValues[_column.Index];
			_isReadOnly = !_row.IsEditable || _row.ReadOnlyFields.Contains(_column.Field.Name);
		}

		internal Column Column => _column;
		internal object? OriginalValue { get; }
		/// <summary>
		/// Uses object.Equals, so typing the original value back makes the cell clean again.
		/// </summary>
		public bool IsDirty => !Equals(Value, OriginalValue);
		public bool HasError => !string.IsNullOrEmpty(ValidationError);
		private readonly Row _row;
		private readonly Column _column;
		private ObservableCollection<TortenexPicklistEntry>? _picklistItems;
		private IList? _selectedPicklistItems;

		[ObservableProperty, NotifyPropertyChangedFor(nameof(IsDirty)), NotifyPropertyChangedFor(nameof(PicklistValue)), NotifyPropertyChangedFor(nameof(SelectedPicklistItems))]
		private object? _value;
		/// <summary>
		/// Built on first read, with the None entry added where it applies.
		/// </summary>
		public IReadOnlyList<TortenexPicklistEntry> PicklistItems => _picklistItems ??= new ObservableCollection<TortenexPicklistEntry>(BuildPicklistItems());

		/// <summary>Recompute the picklist entries after a controlling field's value changed.</summary>
		internal void OnControllingValueChanged() {
			if (_picklistItems is null) {
				_picklistItems = new ObservableCollection<TortenexPicklistEntry>(BuildPicklistItems());
			} else {
				_picklistItems.Replace(BuildPicklistItems());
			}
			_selectedPicklistItems = null;
			OnPropertyChanged(nameof(SelectedPicklistItems));
			// A value no longer valid under the new controlling value is
			// cleared without propagating.
			if (!IsReadOnly && !CanAcceptValue(Value)) {
				_isSuppressingCellChanged = true;
				Value = null;
				_isSuppressingCellChanged = false;
			}
		}

		/// <summary>Set the cell value from a propagation run, which only applies when the column accepts it.</summary>
		internal void Accept(object? value) {
			if (!IsReadOnly && CanAcceptValue(value)) {
				_isSuppressingCellChanged = true;
				Value = value;
				_isSuppressingCellChanged = false;
			}
		}

		/// <summary>
		/// Only multi-select picklists are checked, and each ';'-separated entry must be among the
		/// current items. For example, "A;B" passes only if both A and B are listed; null, an empty
		/// string or a non-string value always passes.
		/// </summary>
		private bool CanAcceptValue(object? value) {
			if (!(_column.Field.Type == FieldType.Picklist && _column.Field.Multivalue)) {
				return true;
			}
			if (value is not string text || text.Length == 0) {
				return true;
			}
			return text.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
				.All(entry => PicklistItems.Any(item => item.Value == entry));
		}

		/// <summary>Picklist selection binding. The None entry carries an empty value, which is written back as null; null writes are ignored.</summary>
		public object PicklistValue {
			get => Value ?? string.Empty;
			set {
				if (value is not null) {
					Value = value is string text && text.Length == 0 ? null : value;
				}
			}
		}

		public IList? SelectedPicklistItems {
			get => _selectedPicklistItems ??= BuildSelectedPicklistItems();
			set {
				_selectedPicklistItems = value;
				// Selecting A and B gives "A;B", and an empty selection stores null. Setting Value
				// clears the cached selection in OnValueChanged, so the next read rebuilds it from
				// the joined text.
				var joined = string.Join(';', value?.OfType<TortenexPicklistEntry>().Select(item => item.Value));
				Value = joined.Length == 0 ? null : joined;
			}
		}

		[ObservableProperty]
		private bool _isReadOnly;

		// Entries named in the ';'-joined value.
		private IList BuildSelectedPicklistItems() {
			var names = (Value as string)?
				.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) ?? [];
			// Returned as a list of objects so it can serve as the bound IList.
			return PicklistItems.Where(item => names.Contains(item.Value)).ToList<object>();
		}

		[ObservableProperty, NotifyPropertyChangedFor(nameof(HasError))]
		private string? _validationError;

		/// <summary>Option list for the dropdown, with a None entry for single-select fields.</summary>
		private IReadOnlyList<TortenexPicklistEntry> BuildPicklistItems() {
			var entries = _column.PicklistEntriesFor(_row);
			// Multi-select lists and the currency picker get no None entry.
			if (_column.Field.Multivalue || _column.Field.Name == "CurrencyIsoCode") {
				return entries;
			}
			// The None entry carries an empty value, which PicklistValue writes back as null.
			var noneEntry = new TortenexPicklistEntry(MessageManager.StringNone, string.Empty, false);
			return [noneEntry, ..entries];
		}

		private bool _isSuppressingCellChanged;

		// Runs for every change of Value, propagated ones included; only
		// CellChanged is suppressed for those.
		partial void OnValueChanged(object? value) {
			// The row first refreshes any dependent dropdowns; the propagation callback runs only
			// for edits that did not come from Accept or from clearing.
			_selectedPicklistItems = null;
			_row.OnCellValueChanged(this);
			if (!_isSuppressingCellChanged) {
				_row.CellChanged?.Invoke(_row, this);
			}
		}
	}

	/// <summary>
	/// Table column for one field: formats cell text, supplies search text
	/// and picklist entries, and compares rows for sorting.
	/// </summary>
	public class Column : EMDataTableColumn, IComparer<Row> {
		private readonly IEMDatabaseServiceProviding _db;
		private readonly IMetadataProvider _metadataProvider;
		private readonly string _objectName;
		private readonly Func<object, string> _formatRawValue;
		internal Dictionary<string, string>? ReferenceNamesById { get; set; }
		internal Field Field { get; }
		internal int Index { get; }

		/// <summary>
		/// BindingPath "[index]" binds to the Row indexer; for example, column 2 becomes "[2]",
		/// which returns Row[2], that is TextForRow for that column.
		/// </summary>
		internal Column(string header, Field field, int index, string objectName, IEMDatabaseServiceProviding db, IMetadataProvider metadataProvider) {
			_db = db;
			_metadataProvider = metadataProvider;
			_objectName = objectName;
			Header = header;
			BindingPath = $"[{index}]";
			Field = field;
			Index = index;
			// The formatter depends only on the field, so it is chosen once per
			// column; per cell the formatted text is cached by raw value.
			_formatRawValue = field.Type switch {
				FieldType.Object => FormatObjectReference(field),
				FieldType.Number when field.IsPercent => value => Tortenex.CrmDesktop.Common.Localization.ValueFormatter.ValueToDisplayString(value, field, LocalizationUtils.Culture, false) ?? string.Empty,
				_ when field.IsTimeOnly => value => LocalizationUtils.TimeToString(value, LocalizationUtils.Culture),
				_ => value => ValueFormatterAPI.ValueToFormatString(value, field, LocalizationUtils.Culture)
			};
		}

		/// <summary>Displayed text of this cell.</summary>
		internal string TextForRow(Row row) {
			// A custom formatter bypasses the text cache. Otherwise, formatted text is cached per
			// raw value for the column's lifetime, which spans reloads because the columns
			// themselves are reused.
			if (CustomRowFormatter is { } custom) {
				return custom(row);
			}
			var rawValue = row.RawValues[Index];
			return rawValue is null ? string.Empty : _formattedStringsByRawValue.GetOrAdd(rawValue, _formatRawValue);
		}

		/// <summary>Optional formatter that replaces the raw value formatting.</summary>
		internal Func<Row, string>? CustomRowFormatter { get; set; }
		private readonly Dictionary<object, string> _formattedStringsByRawValue = new();

		/// <summary>Formats a reference cell by the referenced record's name.</summary>
		private Func<object, string> FormatObjectReference(Field field) => rawValue => {
			// Object type references show the object type's name.
			if (field.ReferenceTo == "object_type__v" && rawValue is string typeId) {
				// Object type names are read from the database per value, and the cache in
				// TextForRow keeps each result.
				return _db.GetObject<MObjectType>("object_type__v", typeId)?.name__v ?? typeId;
			}
			return rawValue is string { Length: > 0 } id
				// The names are preloaded once per load; fall back to "Not available"
				// when the target record is not present locally.
				? ReferenceNamesById?.GetValueOrDefault(id) is { Length: > 0 } name ? name : TabletMessageManager.NotAvailableMessage
				: string.Empty;
		};

		/// <summary>Picklist entries for this cell, given the row's object type and controlling value.</summary>
		internal IReadOnlyList<TortenexPicklistEntry> PicklistEntriesFor(Row row) {
			// Entries depend on the row's object type and its current controlling value, so two
			// rows of one column can offer different lists.
			var controllingValueId = row.ControllingValueFor(this);
			return _metadataProvider.GetTortenexPicklistEntries(Field, _objectName, row.Model.object_type__v, controllingValueId, false);
		}

		/// <summary>Text for quick-search matching of this cell.</summary>
		internal string SearchTextForRow(Row row) => Field.Type != FieldType.Object
			? TextForRow(row)
			// For reference fields, the search text should be empty instead of "Not available" for reference values
			: TextForRow(row) == TabletMessageManager.NotAvailableMessage ? string.Empty : TextForRow(row);

		/// <summary>
		/// The comparison is chosen by field type; any other type compares the displayed search
		/// text without regard to case.
		/// </summary>
		public int Compare(Row? lhs, Row? rhs) => Field.Type switch {
			FieldType.Boolean => Compare(lhs, rhs, CompareValues<bool>),
			FieldType.Date or FieldType.DateTime => Compare(lhs, rhs, CompareValues<DateTime>),
			FieldType.Number => Compare(lhs, rhs, CompareNumbers),
			_ when Field.IsTimeOnly => Compare(lhs, rhs, CompareTimeOnly),
			_ => CompareText(lhs, rhs)
		};

		/// <summary>
		/// Nulls sort before values: null against a value gives -1, a value against null gives 1,
		/// and two nulls are equal.
		/// </summary>
		private int Compare(Row? lhs, Row? rhs, Func<object?, object?, int> compare) {
			var lval = lhs?.RawValues[Index];
			var rval = rhs?.RawValues[Index];
			if (lval is null) {
				if (rval is null) {
					return 0;
				}
				return -1;
			}
			if (rval is null) {
				return 1;
			}
			return compare(lval, rval);
		}

		/// <summary>
		/// Both values must be the same type T; a mismatch counts as equal.
		/// </summary>
		private static int CompareValues<T>(object? lhs, object? rhs) where T : IComparable<T> {
			if (lhs is T lhsValue && rhs is T rhsValue) {
				return lhsValue.CompareTo(rhsValue);
			}
			return CompareUnexpectedTypes();
		}

		/// <summary>
		/// Only same-type pairs are ordered. An int against a long, for example, counts as equal.
		/// </summary>
		private static int CompareNumbers(object? lhs, object? rhs) {
			if (lhs is int lhsInt && rhs is int rhsInt) {
				return lhsInt.CompareTo(rhsInt);
			}
			if (lhs is long lhsLong && rhs is long rhsLong) {
				return lhsLong.CompareTo(rhsLong);
			}
			if (lhs is decimal lhsDecimal && rhs is decimal rhsDecimal) {
				return lhsDecimal.CompareTo(rhsDecimal);
			}
			if (lhs is float lhsFloat && rhs is float rhsFloat) {
				return lhsFloat.CompareTo(rhsFloat);
			}
			if (lhs is double lhsDouble && rhs is double rhsDouble) {
				return lhsDouble.CompareTo(rhsDouble);
			}
			return CompareUnexpectedTypes();
		}

		// Time-only values are stored as DateTime.
		private static int CompareTimeOnly(object? lhs, object? rhs) => Nullable.Compare(lhs as DateTime?, rhs as DateTime?);

		private int CompareText(Row? lhs, Row? rhs) => string.Compare(SearchTextForRow(lhs!), SearchTextForRow(rhs!), true);

		// Mixed types are treated as equal rather than throwing from the comparer.
		private static int CompareUnexpectedTypes() => 0;
	}

	public partial class Row : ObservableObject, IEMSelectable {
		private readonly SObject _model;
		private readonly Column[] _columns;

		[ObservableProperty]
		private ImageSource? _avatar;

		[ObservableProperty]
		private bool _actionButtonAlwaysVisible;

		[ObservableProperty]
		private bool _hasError;

		[ObservableProperty]
		private string _errorMessages;

		[ObservableProperty]
		private bool _isSelected;

		/// <summary>
		/// Starts as the strong "more" icon.
		/// </summary>
		public DSIconType ActionButtonIcon { get; internal set; } = DSIconType.More_Strong;

		/// <summary>
		/// Only rows marked editable during load can be selected.
		/// </summary>
		public bool IsSelectionEnabled => IsEditable;

		internal Action? SelectionChanged;

		/// <summary>
		/// Both flags start true, so a new row stays visible until a search or filter is applied.
		/// </summary>
		internal bool SatisfiesSearch;
		internal bool SatisfiesFilter;

		public Row(SObject model, Column[] columns) {
			_model = model;
			_columns = columns;
			// A snapshot indexed like the columns. Later model changes do not show until
			// AcceptSavedValues reads the model again.
			RawValues = columns.Select(c => _model.GetValue(c.Field.Name)).ToArray();
			ReadOnlyFields = [];
			ActionButtonIcon = DSIconType.More_Strong;
			_errorMessages = string.Empty;
			SatisfiesSearch = true;
			SatisfiesFilter = true;
		}

		internal SObject Model => _model;
		internal object?[] RawValues { get; private set; }
		internal bool IsEditable;
		internal HashSet<string> ReadOnlyFields;
		public string this[int i] => _columns[i].TextForRow(this);

		private Cell[]? _cells;
		internal Action<Row, Cell>? CellChanged;
		/// <summary>
		/// The property name that bindings watch for indexer changes; raising it re-renders every
		/// column text of the row.
		/// </summary>
		private const string IndexerName = "Item[]";

		partial void OnIsSelectedChanged(bool value) => SelectionChanged?.Invoke();

		/// <summary>Edit cells of this row, created on first access.</summary>
		public Cell[] Cells => _cells ??= _columns.Select(c => new Cell(this, c)).ToArray();

		/// <summary>Drop the edit rows and their unsaved values once an edit session ends.</summary>
		internal void ReleaseCells() => _cells = null;

		/// <summary>Value the row's dependent field should currently be filtered by, or an empty value. The value already edited in a live session wins over the saved one.</summary>
		internal string ControllingValueFor(Column dependent) {
			var controllingFieldName = dependent.Field.ControllingField;
			if (string.IsNullOrEmpty(controllingFieldName)) {
				return string.Empty;
			}
			// ControllingField is the field's name, not its ordinal.
			var controlling = _columns.FirstOrDefault(c => c.Field.Name == controllingFieldName);
			var value = controlling is not null ? Cells[controlling.Index].Value : _model.GetValue(controllingFieldName);
			return value?.ToString() ?? string.Empty;
		}

		/// <summary>Refresh the dropdown of any dependent cell whose controlling field just changed.</summary>
		internal void OnCellValueChanged(Cell changedCell) {
			// Only cells that already exist are refreshed; with no cells, nothing happens.
			IEnumerable<Cell> dependents = _cells?.Where(c => c.Column.Field.ControllingField == changedCell.Column.Field.Name) ?? [];
			foreach (Cell dependent in dependents) {
				dependent.OnControllingValueChanged();
			}
		}

		/// <summary>Cells whose value differs from what is saved.</summary>
		private IEnumerable<Cell> DirtyCells => _cells?.Where(cell => cell.IsDirty) ?? [];
		internal bool HasDirtyCells => DirtyCells.Any();

		/// <summary>Write every changed cell value onto the model, before the save runs.</summary>
		internal void ApplyChangedCellValuesToModel() {
			foreach (Cell cell in DirtyCells) {
				_model.SetValue(cell.Column.Field.Name, cell.Value);
			}
		}

		/// <summary>Undo changed model values, so a failed save keeps the original record intact.</summary>
		internal void RevertChangedModelValues() {
			foreach (Cell cell in DirtyCells) {
				_model.SetValue(cell.Column.Field.Name, cell.OriginalValue);
			}
		}

		/// <summary>Fold the saved model values back into the cached row, so the table shows them without a re-query.</summary>
		internal void AcceptSavedValues() {
			// Re-reads every column from the model, clears the search text, drops the cells, and
			// notifies Cells and the indexer so the row re-renders.
			RawValues = _columns.Select(col => _model.GetValue(col.Field.Name)).ToArray();
			_searchableText = null;
			ReleaseCells();
			OnPropertyChanged(nameof(Cells));
			OnPropertyChanged(IndexerName);
		}

		private string? _searchableText;

		internal string SearchableText => _searchableText ??= BuildSearchableText();

		/// <summary>Compute the joined search text once, off the UI thread.</summary>
		internal void PrecomputeText() => _searchableText ??= BuildSearchableText();

		private string BuildSearchableText() => string.Join('\u001F', _columns.Select(c => c.SearchTextForRow(this))).ToLower();

		/// <summary>Predicate for quick-search; matches against every field of this row.</summary>
		internal bool Matches(string searchText) => SearchableText.Contains(searchText);
	}
}
