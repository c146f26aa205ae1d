/*
 * Holds one column of the profiling grid: its title, colour, read-only and picklist flags, the
 * numeric format used when values are edited in a textbox, and its sort and filter state. The sort
 * and filter setters raise a change notification only when the value actually changes.
 */
using Metadata.SeltaVo.Metadata;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Model.AccountProfiling;
using SeltaVo.Util;

namespace SeltaVo.ViewModel.AccountProfiling
{
	public class VMProfilingColumn : TortenexObservableObject
	{
		public string Title { get; set; }
		public string Color { get; set; }
		public bool IsReadOnly { get; set; }
		
		public bool IsPicklist { get; set; }

		public bool HasTooManyMetricsEntries { get; set; }
		
		// Field type and scale for textbox-based value editing
		public FieldType? FieldType { get; set; }
		/// <summary>
		/// The total digit count allowed when no other value is assigned.
		/// </summary>
		public int MaxDigits { get; set; } = 18;
		/// <summary>
		/// When Scale is 0, IsIntegralType treats the field as whole numbers only.
		/// </summary>
		public int Scale { get; set; }  // Number of digits after the decimal point
		
		// Convenience property for checking if field stores integral values
		public bool IsIntegralType => Scale == 0;

		public bool IsCurrency { get; set; }

		public ProfilingCellMode Mode { get; set; }
		public MProfilingAttribute Attribute { get; set; }

		bool _isAscending;
		/// <summary>
		/// IsAscending and IsDescending are stored separately, and nothing in this class stops both
		/// from being true.
		/// </summary>
		public bool IsAscending
		{
			get => _isAscending;
			set
			{
				if (_isAscending != value)
				{
					_isAscending = value;
					RaisePropertyChanged(nameof(IsAscending));
				}
			}
		}

		bool _isDescending;
		public bool IsDescending
		{
			get => _isDescending;
			set
			{
				if (_isDescending != value)
				{
					_isDescending = value;
					RaisePropertyChanged(nameof(IsDescending));
				}
			}
		}

		bool _isFilterOn;
		public bool IsFilterOn
		{
			get => _isFilterOn;
			set
			{
				if (_isFilterOn != value)
				{
					_isFilterOn = value;
					RaisePropertyChanged(nameof(IsFilterOn));
				}
			}
		}
	}
}
