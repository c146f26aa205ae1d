/*
 * Models the state of a filter panel. A shared base holds each filter's kind, label and
 * visibility. A date-range filter holds an optional start and end, and a checkable-values filter
 * holds values that can be toggled, searched, cleared and copied into a UI collection.
 * UIFilterState bundles one date filter and five selectable filters with an applied flag, all
 * fixed at construction. The date bounds and the value list are reactive properties, so bindings
 * are notified when they change.
 */
using ReactiveUI.Fody.Helpers;
using SeltaVo.Localization;
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.Universal;

namespace SeltaVo.ViewModel.EM;

/// <summary>
/// Wrapper around filters shown in the UI to allow multiple checkable options.
/// </summary>
public abstract class FilterItem : ViewModelBase
{
	public EMFilterType Type { get; init; }
	public string Label { get; init; }
	public bool IsVisible { get; set; }

	protected FilterItem(EMFilterType type, string label, bool isVisible = true)
	{
		Type = type;
		Label = label;
		IsVisible = isVisible;
	}
}

public class DateRangeFilterItem : FilterItem
{
	[Reactive]
	public DateTimeOffset? FromDate { get; set; }

	[Reactive]
	public DateTimeOffset? EndDate { get; set; }

	public DateRangeFilterItem(string label, DateTimeOffset? fromDate, DateTimeOffset? endDate, bool isVisible = true)
		: base(EMFilterType.Date, label, isVisible)
	{
		this.FromDate = fromDate;
		this.EndDate = endDate;
	}

	public void UpdateFromDate(DateTimeOffset fromDate) => this.FromDate = fromDate;
	public void UpdateEndDate(DateTimeOffset endDate) => this.EndDate = endDate;

	public string FormattedDateRange
	{
		// Picks the message by which bounds are set, formatting each date with the short "d"
		// pattern. With only EndDate set, the "to date" message is used. With neither set, the
		// result is an empty string.
		get => this.FromDate switch
		{
			{ } from when this.EndDate is { } end => VaultCrmCommonMessageManager.FormatFilterDateRangeMessage(from.ToString("d"), end.ToString("d")),
			{ } from => VaultCrmCommonMessageManager.FormatFilterFromDateMessage(from.ToString("d")),
			_ when this.EndDate is { } end => VaultCrmCommonMessageManager.FormatFilterToDateMessage(end.ToString("d")),
			_ => ""
		};
	}

	public void Reset()
	{
		this.FromDate = null;
		this.EndDate = null;
	}
}

public class SelectableFilterItem : FilterItem
{
	[Reactive]
	public IList<SelectableFilterValue> Values { get; set; }
	
	/// <summary>
	/// Evaluated again on every enumeration, so it reflects the latest UpdateVisibility calls and
	/// needs Values to be non-null.
	/// </summary>
	public IEnumerable<SelectableFilterValue> VisibleValues => this.Values.Where(v => v.IsVisible);

	public SelectableFilterItem(EMFilterType type, string label, IList<SelectableFilterValue> values,
		bool isVisible = true)
		: base(type, label, isVisible)
	{
		this.Values = values;
	}

	/// <summary>
	/// Rewrites the target collection only when its elements or order differ from the visible
	/// values, which avoids needless resets. The returned item uses that collection as its Values,
	/// so values hidden at this moment are absent from it.
	/// </summary>
	public SelectableFilterItem SyncingWith(BatchObservableCollection<SelectableFilterValue> collectionToUpdate)
	{
		var updatedValues = this.VisibleValues.ToList();
		if (!collectionToUpdate.SequenceEqual(updatedValues))
		{
			collectionToUpdate.Reset(updatedValues);
		}

		return new SelectableFilterItem(this.Type, this.Label, collectionToUpdate, this.IsVisible);
	}
	
	/// <summary>
	/// Matches by Id rather than by reference, so every value sharing the toggled Id flips.
	/// </summary>
	public void Toggle(SelectableFilterValue toggled)
	{
		foreach (var v in this.Values)
		{
			if (v.Id == toggled.Id) v.Toggle();
		}
	}

	/// <summary>
	/// Each value's visibility is set from its own Matches result, so hidden values stay in Values
	/// and can reappear on a later search.
	/// </summary>
	public void Filter(string filterText)
	{
		foreach (var value in this.Values)
		{
			value.UpdateVisibility(value.Matches(filterText));
		}
	}

	public void Reset()
	{
		foreach (var v in this.Values) v.SetChecked(false);
	}

	/// <summary>
	/// Counts checked values among all Values, including hidden ones.
	/// </summary>
	public int Count => this.Values.Count(row => row.IsChecked);
}

public class UIFilterState : ViewModelBase
{
	public UIFilterState(DateRangeFilterItem dateRangeFilters,
		SelectableFilterItem statusFilters,
		SelectableFilterItem objectTypeFilters,
		SelectableFilterItem productFilters,
		SelectableFilterItem visibleSpeakerFilters,
		SelectableFilterItem visibleAccountFilters,
		bool isFilterApplied)
	{
		this.DateRangeFilters = dateRangeFilters;
		this.StatusFilters = statusFilters;
		this.ObjectTypeFilters = objectTypeFilters;
		this.ProductFilters = productFilters;
		this.VisibleSpeakerFilters = visibleSpeakerFilters;
		this.VisibleAccountFilters = visibleAccountFilters;
		this.IsFilterApplied = isFilterApplied;
	}

	public DateRangeFilterItem DateRangeFilters { get; }
	public SelectableFilterItem StatusFilters { get; }
	public SelectableFilterItem ObjectTypeFilters { get; }
	public SelectableFilterItem ProductFilters { get; }
	public SelectableFilterItem VisibleSpeakerFilters { get; }
	public SelectableFilterItem VisibleAccountFilters { get; }
	/// <summary>
	/// Taken as given by the caller rather than computed from the filters above.
	/// </summary>
	public bool IsFilterApplied { get; }
}
