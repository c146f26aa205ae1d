/*
 * Holds one time_off_territory__v record as bindable properties, together with MayEdit and
 * IsLocked flags. Every setter notifies only when its value changes, and cloning skips the status
 * field.
 */
using System;
using System.Collections.Generic;

namespace SeltaVo.Model
{
	public class MToT : SObject
	{
		private bool _mayEdit;
		private bool _isLocked;
		private string _reason__v;
		private string _territory__v;
		/// <summary>
		/// The date is nullable, so a record without a date keeps null rather than a default date.
		/// </summary>
		private DateTime? _date__v;
		private string _time_off_territory_status__v;
		private string _time__v;
		/// <summary>
		/// hours__v is a non-nullable long, so an unset value reads as 0, while hours_off__v is
		/// kept as text.
		/// </summary>
		private long _hours__v;
		private string _hours_off__v;
		private string _start_time__v;

        public MToT()
        {
			SObjName = "time_off_territory__v";
        }
        
		public bool MayEdit
		{
			get { return _mayEdit; }
			set
			{
				// As in every setter here, assigning the value already held raises no
				// notification.
				if (_mayEdit != value)
				{
					_mayEdit = value;
					RaisePropertyChanged("MayEdit");
				}
			}
		}

		public bool IsLocked
		{
			get { return _isLocked; }
			set
			{
				if (_isLocked != value)
				{
					_isLocked = value;
					RaisePropertyChanged("IsLocked");
				}
			}
		}
		
		public string reason__v
		{
			get { return _reason__v; }
			set
			{
				if(_reason__v != value)
				{
					_reason__v = value;
					RaisePropertyChanged("reason__v");
				}
			}
		}
		public string territory__v
		{
			get { return _territory__v; }
			set
			{
				if(_territory__v != value)
				{
					_territory__v = value;
					RaisePropertyChanged("territory__v");
				}
			}
		}
		public DateTime? date__v
		{
			get { return _date__v; }
			set
			{
				if(_date__v != value)
				{
					_date__v = value;
					RaisePropertyChanged("date__v");
				}
			}
		}
		public string time_off_territory_status__v
		{
			get { return _time_off_territory_status__v; }
			set
			{
				if(_time_off_territory_status__v != value)
				{
					_time_off_territory_status__v = value;
					RaisePropertyChanged("time_off_territory_status__v");
				}
			}
		}
		public string time__v
		{
			get { return _time__v; }
			set
			{
				if(_time__v != value)
				{
					_time__v = value;
					RaisePropertyChanged("time__v");
				}
			}
		}
		public long hours__v
		{
			get { return _hours__v; }
			set
			{
				if(_hours__v != value)
				{
					_hours__v = value;
					RaisePropertyChanged("hours__v");
				}
			}
		}
		public string hours_off__v
		{
			get { return _hours_off__v; }
			set
			{
				if(_hours_off__v != value)
				{
					_hours_off__v = value;
					RaisePropertyChanged("hours_off__v");
				}
			}
		}
		public string start_time__v
		{
			get { return _start_time__v; }
			set
			{
				if(_start_time__v != value)
				{
					_start_time__v = value;
					RaisePropertyChanged("start_time__v");
				}
			}
		}
		/// <summary>
		/// Adds time_off_territory_status__v to the base set of fields skipped when cloning, so a
		/// copy starts without the source record's status.
		/// </summary>
		public override HashSet<string> FieldsToNotClone
		{
			get
			{
				HashSet<string> fields = base.FieldsToNotClone;
				fields.Add("time_off_territory_status__v");
				return fields;
			}
		}
	}
}
