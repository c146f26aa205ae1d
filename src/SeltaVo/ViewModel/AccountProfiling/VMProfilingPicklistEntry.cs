using System;
using Tortenex.CrmDesktop.Common.Models.Visuals;

namespace SeltaVo.ViewModel.AccountProfiling
{
	/// <summary>
	/// Picklist item for profiling editors. Wraps a <see cref="TortenexPicklistEntry"/> with
	/// its ordinal <see cref="Index"/> and <see cref="TotalCount"/> so that initials and
	/// tints can be computed at render time via <c>CrmColorMap.ColorForPicklist</c>.
	/// </summary>
	public class VMProfilingPicklistEntry : TortenexObservableObject
	{
		/// <summary>
		/// Index and TotalCount together form the colour key, so two lists of different length give
		/// the same index different tints.
		/// </summary>
		public VMProfilingPicklistEntry(
			TortenexPicklistEntry entry,
			int index,
			int totalCount)
		{
			Entry = entry;
			Index = index;
			TotalCount = totalCount;
		}

		public TortenexPicklistEntry Entry { get; init; }
		public int Index { get; init; }
		public int TotalCount { get; init; }

		// Precomputed key passed to CrmColorMap.ColorForPicklist
		public (int index, int total) ProfilingColorKey => (Index, TotalCount);

		/// <summary>
		/// Suppresses <see cref="IsCheckedChanged"/> while true.
		/// Set before batch updates (e.g. all entries at once) and reset to false afterwards,
		/// so the subscriber can react once rather than on each individual entry change.
		/// </summary>
		public bool SuppressIsCheckedChanged { get; set; }

		public event EventHandler IsCheckedChanged;

		bool _isChecked;
		public bool IsChecked
		{
			get => _isChecked;
			set
			{
				if (_isChecked != value)
				{
					_isChecked = value;
					RaisePropertyChanged(nameof(IsChecked));
					// The property change is still raised while suppressed; only the event is held
					// back, and nothing re-raises it when suppression ends.
					if (!SuppressIsCheckedChanged)
						IsCheckedChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}
	}
}
