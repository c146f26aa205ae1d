using Metadata.SeltaVo.Metadata;
using Metadata.SeltaVo.Metadata.VaultObject;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SeltaVo.Localization;
using SeltaVo.Model;

namespace SeltaVo.ViewModel.AccountProfiling
{
	/// <summary>
	/// View model for a single editable field within a profiling row.
	/// Combines a data structure for change tracking (original vs current value) with
	/// INotifyPropertyChanged support for data binding.
	/// </summary>
	public class ProfilingFieldValue : INotifyPropertyChanged
	{
		#region Original Value

		/// <summary>
		/// The originally loaded value. Set at construction and updated after a successful save confirmation.
		/// </summary>
		public object OriginalValue { get; private set; }

		public List<VMProfilingPicklistEntry> PicklistEntries { get; init; }

		private int _selectedPicklistIndex = -1;

		#endregion

		#region Construction

		/// <summary>
		/// The original value also becomes the current value, so a new instance starts with
		/// HasChanged false and its label and index already filled.
		/// </summary>
		public ProfilingFieldValue(object originalValue, List<VMProfilingPicklistEntry> picklistEntries, Field field = null, FieldType? fallbackFieldType = null)
		{
			OriginalValue = originalValue;
			PicklistEntries = picklistEntries;
			_field = field;
			_fallbackFieldType = fallbackFieldType;
			_currentValue = originalValue;
			UpdateCurrentLabelAndIndex();
		}

		#endregion

		#region Current (Editable) Value

		private readonly Field _field;
		private readonly FieldType? _fallbackFieldType;

		private object _currentValue;

		/// <summary>
		/// The user-modified value. Setting this to a value different from <see cref="OriginalValue"/> marks
		/// the field as changed and raises <see cref="PropertyChanged"/> for data binding.
		/// </summary>
		public object CurrentValue
		{
			get => _currentValue;
			set
			{
				// Setting an equal value neither clears the error nor raises change events.
				if (Equals(_currentValue, value))
					return;
				_currentValue = value;
				UpdateCurrentLabelAndIndex();
				// Any real edit clears the previous validation error.
				ErrorMessage = null;
				OnPropertyChanged();
				OnPropertyChanged(nameof(HasChanged));
			}
		}

		private void UpdateCurrentLabelAndIndex()
		{
			if (_currentValue == null)
			{
				CurrentLabel = string.Empty;
				SelectedPicklistIndex = -1;
				return;
			}

			var rawValue = _currentValue.ToString();

			// Update picklist index from raw stored value

			var entries = PicklistEntries;
			
			// Matching is on the string form of the stored value against each entry's raw value;
			// -1 when there are no entries or no match.
			SelectedPicklistIndex = entries?.FindIndex(e => e.Entry.Value == rawValue) ?? -1;

			// Entry 0 is shown with an empty label, the same as no value.
			if (SelectedPicklistIndex == 0)
			{
				CurrentLabel = string.Empty;
				return;
			}

			if (SelectedPicklistIndex > 0)
			{
				CurrentLabel = entries[SelectedPicklistIndex].Entry.Label;
				return;
			}

			// For non-picklist fields, derive the display label.
			// Primary path: we have a full Field object — use the standard Tortenex formatter.
			// Fallback path: only FieldType is known — format by type directly.
			if (_field != null)
			{
				// If the formatter returns null the raw ToString is used instead.
				CurrentLabel = ValueFormatterAPI.ValueToString(_currentValue, _field,
								   LocalizationUtils.Culture, false)
							   ?? _currentValue.ToString();
			}
			else if (_fallbackFieldType.HasValue)
			{
				CurrentLabel = _fallbackFieldType.Value switch
				{
					FieldType.Date when _currentValue is System.DateTime dt =>
						LocalizationUtils.DateToString(dt, LocalizationUtils.Culture),
					FieldType.DateTime when _currentValue is System.DateTime dt =>
						LocalizationUtils.DatetimeToString(dt, LocalizationUtils.Culture, false),
					FieldType.Number when _currentValue is System.IFormattable f =>
						f.ToString(null, LocalizationUtils.Culture),
					_ => _currentValue.ToString()
				};
			}
			else
			{
				CurrentLabel = _currentValue.ToString();
			}
		}

		private string _currentLabel;

		public string CurrentLabel
		{
			get => _currentLabel;
			set
			{
				if (_currentLabel == value)
					return;
				_currentLabel = value;
				OnPropertyChanged();
			}
		}
		public int SelectedPicklistIndex
		{
			get => _selectedPicklistIndex;
			set
			{
				if (_selectedPicklistIndex == value)
					return;
				_selectedPicklistIndex = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Returns <c>true</c> if the current value differs from the original.
		/// </summary>
		public bool HasChanged => !Equals(OriginalValue, CurrentValue);

		/// <summary>
		/// Marks the current value as the new baseline. Call after a confirmed successful save.
		/// </summary>
		public void ApplyChanges()
		{
			// Raises nothing when the values already match, so HasChanged listeners only hear real
			// baseline moves.
			if (Equals(OriginalValue, CurrentValue))
				return;
			OriginalValue = CurrentValue;
			OnPropertyChanged(nameof(OriginalValue));
			OnPropertyChanged(nameof(HasChanged));
		}

		#endregion

		#region Validation

		private string _errorMessage;

		/// <summary>
		/// Inline validation error for this field. Null when there is no error.
		/// </summary>
		public string ErrorMessage
		{
			get => _errorMessage;
			set
			{
				if (_errorMessage == value)
					return;
				_errorMessage = value;
				OnPropertyChanged();
				OnPropertyChanged(nameof(HasError));
			}
		}

		/// <summary>
		/// <c>true</c> when <see cref="ErrorMessage"/> is non-null and non-empty.
		/// </summary>
		public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

		#endregion

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
