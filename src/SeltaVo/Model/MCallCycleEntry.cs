/*
 * Holds one call-cycle entry under the object name call_cycle_entry__v and turns its week,
 * weekday, start time and duration fields into concrete dates. GetCycleDate shifts a base date by
 * the week, moves forward to the entry's weekday and then applies the start time through
 * ApplyStartTime. ApplyDuration adds the duration in minutes to a date the caller passes in, such
 * as GetCycleDate's result.
 */
using System;
using Metadata.SeltaVo.Metadata.Utilities;

namespace SeltaVo.Model
{
	public class MCallCycleEntry : SObject
	{
		public MCallCycleEntry()
		{
			SObjName = "call_cycle_entry__v";
		}

		private bool _mayEdit;
		public bool MayEdit
		{
			get { return _mayEdit; }
			set {
				if (_mayEdit != value) {
					_mayEdit = value;
					RaisePropertyChanged("MayEdit");
				}
			}
		}

		private bool _isLocked;
		public bool IsLocked
		{
			get { return _isLocked; }
			set {
				if (_isLocked != value) {
					_isLocked = value;
					RaisePropertyChanged("IsLocked");
				}
			}
		}

		/// <summary>
		/// These backing fields are public, so code that writes them directly skips the change
		/// notification that the matching properties raise.
		/// </summary>
		public string _account__v;
		public string _child_account__v;
		public string _color__v;
		public string _day_title__v;
		public string _day_of_week__v;
		public int? _duration__v;
		public string _start_time__v;
		public int? _week__v;
		public string _product_priority_1__v;
		public string _product_priority_2__v;
		public string _product_priority_3__v;
		public string _product_priority_4__v;
		public string _product_priority_5__v;

		public string account__v
		{
			get { return _account__v; }
			set {
				if (_account__v != value) {
					_account__v = value;
					RaisePropertyChanged("account__v");
				}
			}
		}
		public string child_account__v
		{
			get { return _child_account__v; }
			set {
				if (_child_account__v != value) {
					_child_account__v = value;
					RaisePropertyChanged("child_account__v");
				}
			}
		}
		public string color__v
		{
			get { return _color__v; }
			set {
				if (_color__v != value) {
					_color__v = value;
					RaisePropertyChanged("color__v");
				}
			}
		}
		public string day_title__v
		{
			get { return _day_title__v; }
			set {
				if (_day_title__v != value) {
					_day_title__v = value;
					RaisePropertyChanged("day_title__v");
				}
			}
		}
		public string day_of_week__v
		{
			get { return _day_of_week__v; }
			set {
				if (_day_of_week__v != value) {
					_day_of_week__v = value;
					RaisePropertyChanged("day_of_week__v");
				}
			}
		}
		public int? duration__v
		{
			get { return _duration__v; }
			set {
				if (_duration__v != value) {
					_duration__v = value;
					RaisePropertyChanged("duration__v");
				}
			}
		}
		public string start_time__v
		{
			get { return _start_time__v; }
			set {
				if (_start_time__v != value) {
					_start_time__v = value;
					RaisePropertyChanged("start_time__v");
				}
			}
		}
		public int? week__v
		{
			get { return _week__v; }
			set {
				if (_week__v != value) {
					_week__v = value;
					RaisePropertyChanged("week__v");
				}
			}
		}
		public string product_priority_1__v
		{
			get { return _product_priority_1__v; }
			set {
				if (_product_priority_1__v != value) {
					_product_priority_1__v = value;
					RaisePropertyChanged("product_priority_1__v");
				}
			}
		}
		public string product_priority_2__v
		{
			get { return _product_priority_2__v; }
			set {
				if (_product_priority_2__v != value) {
					_product_priority_2__v = value;
					RaisePropertyChanged("product_priority_2__v");
				}
			}
		}
		public string product_priority_3__v
		{
			get { return _product_priority_3__v; }
			set {
				if (_product_priority_3__v != value) {
					_product_priority_3__v = value;
					RaisePropertyChanged("product_priority_3__v");
				}
			}
		}
		public string product_priority_4__v
		{
			get { return _product_priority_4__v; }
			set {
				if (_product_priority_4__v != value) {
					_product_priority_4__v = value;
					RaisePropertyChanged("product_priority_4__v");
				}
			}
		}
		public string product_priority_5__v
		{
			get { return _product_priority_5__v; }
			set {
				if (_product_priority_5__v != value) {
					_product_priority_5__v = value;
					RaisePropertyChanged("product_priority_5__v");
				}
			}
		}

		/// <summary>
		/// The result depends only on baseDate and this entry's fields; nothing on the instance is
		/// changed.
		/// </summary>
		public DateTime GetCycleDate(DateTime baseDate)
		{
			// week__v counts from 1: week 1 adds nothing and week 3 adds 14 days, while a null
			// week leaves the base date as it is.
			if (week__v != null) {
				baseDate = baseDate.AddDays(((int)week__v - 1) * 7);
			}
			var cycleDate = baseDate;
			DayOfWeek dayOfWeek;
			// If day_of_week__v does not convert to a weekday, the week-shifted base date goes on
			// to ApplyStartTime unchanged.
			if (DateTimeMetadataTranslator.TryConvertPicklistEntryToDayOfWeek(this.day_of_week__v, out dayOfWeek))
			{
				int days = 0;

				// Walks forward at most six days: a Monday base and a Wednesday entry stop after
				// two steps and give that Wednesday, and a matching base day takes no step.
				while (days < 7 && !dayOfWeek.Equals(cycleDate.DayOfWeek))
				{
					cycleDate = cycleDate.AddDays(1);
					days++;
				}

				// did not find day.  default to the base date
				if (days >= 7) {
					cycleDate = baseDate;
				}
			}

			cycleDate = ApplyStartTime(cycleDate);
			return cycleDate;
		}

		/// <summary>
		/// Takes the time of day from start_time__v and adds it to the given date.
		/// </summary>
		public DateTime ApplyStartTime(DateTime date) {
			// Any exception from the conversion or the addition is swallowed, and the date comes
			// back unchanged.
			try {
				DateTime startTimeDate;
				if (DateTimeMetadataTranslator.TryConvertPicklistEntryToTime(this.start_time__v, out startTimeDate))
				{
					// Only the time-of-day part of the parsed value is added: a 09:30 start on a
					// midnight date gives 09:30, and a date that already carries a time gets 9.5
					// hours added on top.
					date = date.Add(startTimeDate.Subtract(startTimeDate.Date));
				}
			} catch { }

			return date;
		}

		public DateTime ApplyDuration(DateTime date) {
			// A null duration returns the date unchanged; a duration of 45 adds 45 minutes.
			if (this.duration__v != null) {
				date = date.AddMinutes((int) this.duration__v);
			}
			return date;
		}
	}
}
