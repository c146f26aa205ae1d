/*
 * Drives a speaker picker for an event. It builds an EMSpeakerManager from the event, splits the
 * manager's qualification filters into service and training groups, and shows the speakers as
 * chips and sortable rows. Filter changes write SatisfiesFilter on every speaker and then refresh
 * the visible list. Selections are persisted only when Save runs. Save creates event speaker
 * records for newly selected speakers and deletes records for deselected ones, collecting errors
 * per speaker. The constructor creates the manager before SwitchToView, because that step
 * evaluates filters against the manager's speakers.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml.Data;
using SQLite;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Localization;
using SeltaVo.View.EM;
using SeltaVo.View.Controls.EM;
using static SeltaVo.Localization.EMMessageManager;
using static SeltaVo.Localization.CommonMessageManager;
using SeltaVo.Repository;
using SeltaVo.ViewModel.EM.PLE;
using SeltaVo.ViewModel.Interfaces;
using AsyncTask = System.Threading.Tasks.Task;

namespace SeltaVo.ViewModel.EM;

public partial class VMEMSpeakerSelector : VMEMRecordSelector
{
	public static readonly Type PageType = typeof(EMSpeakerSelectorPage);

	private readonly EMSpeakerManager _manager;
	private readonly string _objectType;

	private readonly IEMDialogService _dialogService = CommonServiceLocator.ServiceLocator.Current
		.GetInstance<IEMDialogService>();

	public EMSpeakerManager.Filter[] ActiveFilters =>
		_manager.Filters.Where(f => f.IsActive).ToArray();

	public readonly EMSpeakerManager.Filter[] ServiceFilters;
	public readonly EMSpeakerManager.Filter[] TrainingFilters;

	public override bool HasFilters => ServiceFilters.Length > 0 || TrainingFilters.Length > 0;

	public Action PerformResetFilters;

	/// <summary>
	/// Compares the qualification IDs active before and after the change. With none active, every
	/// speaker is shown. If the old set is non-empty and contained in the new one, only speakers
	/// already passing are rechecked: with old {A} and new {A,B}, a speaker hidden under A stays
	/// hidden. Otherwise every speaker is re-evaluated, since a removed filter may reveal some.
	/// </summary>
	public void FilterSelectionChanged(EMSpeakerManager.Filter[] oldActiveFilters)
	{
		var oldIDs = oldActiveFilters.Select(f => f.QualificationID).ToHashSet();
		var newIDs = ActiveFilters.Select(f => f.QualificationID).ToHashSet();

		if (newIDs.Count == 0) // nothing selected
		{
			ApplyFilter(_ => true);
		}
		else if (oldIDs.Count > 0 && oldIDs.IsSubsetOf(newIDs)) // adding new filter
		{
			ApplyFilter(i => i.SatisfiesFilter && i.HasQualifications(newIDs));
		}
		else // possible removal of filter
		{
			ApplyFilter(i => i.HasQualifications(newIDs));
		}

		// These flags come from IsSelected and IsChanged across all filters, while the predicates
		// above use the IsActive set.
		IsFilterApplied = _manager.Filters.Any(f => f.IsSelected);
		IsFilterChanged = _manager.Filters.Any(f => f.IsChanged);
	}

	private void ApplyFilter(Predicate<EMSpeakerManager.SpeakerItem> predicate)
	{
		// Flags are written to every speaker before Refresh so the view reads the updated values.
		_manager.Speakers.ForEach(s => s.SatisfiesFilter = predicate(s));

		VisibleItems.Refresh();
	}

	/// <summary>
	/// Does nothing if no reset action has been assigned.
	/// </summary>
	protected override void ResetFilters() => PerformResetFilters?.Invoke();

	public VMEMSpeakerSelector(Model.EM.MEMEvent @event, string objectType) : base(@event)
	{
		_objectType = objectType;

		// ItemSelectionChanged is passed in so the manager can report selection changes back to
		// this view model.
		_manager = new EMSpeakerManager(@event, _database, _metadata, ItemSelectionChanged);

		ServiceFilters = _manager.Filters.Where(f => f.IsServiceFilter).ToArray();
		TrainingFilters = _manager.Filters.Where(f => !f.IsServiceFilter).ToArray();

		AddChipsForItems(_manager.Speakers);
		SwitchToView(_manager.Speakers, _manager.Columns);

		IsFilterApplied = _manager.Filters.Any(f => f.IsSelected);
	}

	private void SwitchToView(Item[] items, Column[] columns)
	{
		// Sorting starts ascending on the first column, and null clears sorting on the rest.
		columns[0].IsSortAscending = true;
		columns.Skip(1).ForEach(c => c.IsSortAscending = null);

		Columns = columns;
		SearchText = string.Empty;
		VisibleItems.Source = items;

		// An empty old set keeps the narrowing branch from running, so every speaker is evaluated
		// fresh.
		FilterSelectionChanged(Array.Empty<EMSpeakerManager.Filter>());
	}

	internal override void Cleanup()
	{
		base.Cleanup();

		_manager.Speakers = Array.Empty<EMSpeakerManager.SpeakerItem>();
	}

	public override string GetNavTitle() => SelectSpeakerMessage;

	protected override string GetObjectLabel(int count)
	{
		var speakerObject = _metadata.GetDescribeObjectResult("em_event_speaker__v");
		// Falls back to fixed English labels when no object description is available.
		return count == 1
			? speakerObject?.Label ?? "Event Speaker"
			: speakerObject?.LabelPlural ?? "Event Speakers";
	}

	public EMRowFlyoutAction[] SpeakerRowMoreActions => _speakerRowMoreActions ??= new[]
	{
		new EMRowFlyoutAction
		{
			Label = ViewDetailsMessage,
			Command = ViewDetailsCommand
		}
	};

	private EMRowFlyoutAction[] _speakerRowMoreActions;

	[RelayCommand]
	private async AsyncTask ViewDetailsAsync(EMRowActionContext context)
	{
		var item = (EMSpeakerManager.SpeakerItem)context.Item;
		// The dialog's result decides whether to flip the selection. A flip is then reported
		// exactly like a normal row selection.
		var shouldToggle = await _dialogService.ShowSpeakerModalDetailDialogAsync(item, Event);
		if (shouldToggle)
		{
			item.IsSelected = !item.IsSelected;
			ItemSelectionChanged(item);
		}
	}

	protected override string FormatSelectingDuplicateRecordErrorMessage()
	{
		var attendeeObject = _metadata.GetDescribeObjectResult("em_attendee__v");
		var attendeeLabel = attendeeObject?.Label ?? "Attendee";
		return EMMessageManager.FormatSelectingDuplicateRecordErrorMessage(attendeeLabel);
	}

	protected override async void Save()
	{
		var items = _manager.Speakers;

		// Adds are selected speakers without a record, and deletes are deselected speakers with
		// one. Both are ordered by label, so error lines come out alphabetically.
		var toAdd = items.Where(i => i.IsSelected && i.EventSpeaker == null).OrderBy(i => i.Label).ToArray();
		var toDelete =
			items.Where(i => !i.IsSelected && i.EventSpeaker != null).OrderBy(i => i.Label).ToArray();

		// Exceeding the limit on either side aborts the whole save before anything changes.
		if (toAdd.Length > MaximumChanges || toDelete.Length > MaximumChanges)
		{
			await ShowMaximumChangesError(toAdd.Length, toDelete.Length);
			return;
		}

		if (TryGetEventLockError(toAdd, toDelete, out var lockError))
		{
			ShowErrorMessage(lockError);
			return;
		}

		AddEventSpeakers(toAdd, out var failedAddCount, out var addErrors);
		DeleteEventSpeakers(toDelete, out var failedDeleteCount, out var deleteErrors);

		// Recounted after records change so that SaveCommand can re-evaluate whether it is
		// enabled.
		_netChangeCount = _manager.Speakers.Count(i => i.IsChanged);
		SaveCommand.NotifyCanExecuteChanged();

		var totalSuccessAdd = toAdd.Length - failedAddCount;
		var totalSuccessDelete = toDelete.Length - failedDeleteCount;

		// A completion message appears only when there was at least one add or delete.
		if (toAdd.Length > 0 || toDelete.Length > 0)
			HandleSaveCompletion(totalSuccessAdd, totalSuccessDelete, failedAddCount, addErrors,
				failedDeleteCount, deleteErrors);
	}

	private void AddEventSpeakers(EMSpeakerManager.SpeakerItem[] addItems, 
		out int failedAddCount, out List<string> addErrors)
	{
		var viewModelBuilder = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>();
		failedAddCount = 0;
		addErrors = new List<string>();

		var successfulAdds = new List<(EMSpeakerManager.SpeakerItem, VMBase)>();

		foreach (var item in addItems)
		{
			var speaker = (Model.EM.MEMSpeaker)item.Model;

			var parameters = BuildSpeakerParameters(speaker);
			// Builds a new event speaker record prefilled with the event, speaker, tier and
			// furigana values.
			var speakerVM = viewModelBuilder.CreateInstance(string.Empty, "em_event_speaker__v", _objectType,
				Metadata.eObjectState.New, parameters);

			speakerVM.PostInitInstance();

			if (speakerVM.Validate(false, true))
			{
				successfulAdds.Add((item, speakerVM));
				continue;
			}

			failedAddCount++;
			// Each validation error becomes a bulleted line prefixed with the speaker's label.
			addErrors.AddRange(speakerVM.RecordErrors.Select(error => $" • {item.Label}: {error}"));
		}

		// Note: Prevent saving common notes until all validation has been done to reduce chance of
		// inconsistency in case something fails validation. There is still the possibility
		// for unknown failures in save due to things like unexpected database errors.
		foreach (var (item, vm) in successfulAdds)
		{
			vm.DoSave(false);
			// Storing the saved model marks the item as having a record, so a later Save will not
			// add it again.
			item.EventSpeaker = (Model.EM.MEMEventSpeaker)vm.Model;
		}
	}

	private void DeleteEventSpeakers(EMSpeakerManager.SpeakerItem[] deleteItems,
		out int failedDeleteCount, out List<string> deleteErrors)
	{
		 failedDeleteCount = 0;
		 deleteErrors = new List<string>();
		
		var ple = CommonServiceLocator.ServiceLocator.Current.GetInstance<IPageLayoutEngine>();
		var ds = DataServiceFactory.GetInstance();
		foreach (var item in deleteItems)
		{
			if (item.EventSpeaker == null)
				continue;

			var fcPLE = ple.CreatePLECriteria(item.EventSpeaker);

			// Deletion is refused only when layout criteria exist and they hide the Delete button.
			// Without criteria, the record is deleted.
			if(fcPLE.HasValue && !ple.IsButtonVisible(PLEButton.Delete, fcPLE.Value))
			{
				failedDeleteCount++;
				deleteErrors.Add($" • {item.Label}: {NotAllowedToDeleteMessage}");
				continue;
			}

			ds.Delete(item.EventSpeaker);
			// Cleared so that a later Save treats this speaker as having no record.
			item.EventSpeaker = null;
		}
	}

	private Dictionary<string, object> BuildSpeakerParameters(Model.EM.MEMSpeaker speaker)
	{
		return new Dictionary<string, object>
		{
			{ "event__v", Event.id },
			{ "speaker__v", speaker.id },
			{ "tier__v", speaker.tier__v },
			{ "furigana__v", speaker.furigana__v },
		};
	}
}
