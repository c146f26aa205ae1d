/*
 * Models a consent template record (consent_template__v) with start and end dates, expiration
 * settings and sample consent fields. Each setter assigns and raises a change notification only
 * when the new value differs.
 */
using System;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.Model
{
	public class MConsentTemplate : SObject
	{
		private DateTime? _start_date__v;
		/// <summary>
		/// Backs end_date__v even though its name differs from that property's.
		/// </summary>
		private DateTime? _End_Date_vod;
		private string _expiration_type__v;
		/// <summary>
		/// Non-nullable, so an unset threshold reads as 0 rather than as missing.
		/// </summary>
		private int _expiration_threshold__v;
		private DateTime? _calendar_effective_date__v;
		private string _sample_consent_template__v;
		private string _sample_consent_template_data__v;
		/// <summary>
		/// Defaults to true, so a new template opts in to samples until the value is set to false.
		/// </summary>
		private bool _sample_opt_in__v = true;

		public MConsentTemplate()
		{
			SObjName = "consent_template__v";
		}

		public DateTime? start_date__v
		{
			get => _start_date__v;
			set
			{
				if (_start_date__v != value)
				{
					_start_date__v = value;
					RaisePropertyChanged(nameof(start_date__v));
				}
			}
		}

		public DateTime? end_date__v
		{
			get => _End_Date_vod;
			set
			{
				if (_End_Date_vod != value)
				{
					_End_Date_vod = value;
					RaisePropertyChanged(nameof(end_date__v));
				}
			}
		}

		public string expiration_type__v
		{
			get => _expiration_type__v;
			set
			{
				if (_expiration_type__v != value)
				{
					_expiration_type__v = value;
					RaisePropertyChanged(nameof(expiration_type__v));
				}
			}
		}

		public int expiration_threshold__v
		{
			get => _expiration_threshold__v;
			set
			{
				// Setting 0 on a fresh template raises nothing, because 0 is already the default.
				if (_expiration_threshold__v != value)
				{
					_expiration_threshold__v = value;
					RaisePropertyChanged(nameof(expiration_threshold__v));
				}
			}
		}

		public DateTime? calendar_effective_date__v
		{
			get => _calendar_effective_date__v;
			set
			{
				if (_calendar_effective_date__v != value)
				{
					_calendar_effective_date__v = value;
					RaisePropertyChanged(nameof(calendar_effective_date__v));
				}
			}
		}

		public string sample_consent_template__v
		{
			get => _sample_consent_template__v;
			set
			{
				if (_sample_consent_template__v != value)
				{
					_sample_consent_template__v = value;
					RaisePropertyChanged(nameof(sample_consent_template__v));
				}
			}
		}

		public string sample_consent_template_data__v
		{
			get => _sample_consent_template_data__v;
			set
			{
				if (_sample_consent_template_data__v != value)
				{
					_sample_consent_template_data__v = value;
					RaisePropertyChanged(nameof(sample_consent_template_data__v));
				}
			}
		}

		public bool sample_opt_in__v
		{
			get => _sample_opt_in__v;
			set
			{
				if (_sample_opt_in__v != value)
				{
					_sample_opt_in__v = value;
					RaisePropertyChanged(nameof(sample_opt_in__v));
				}
			}
		}
	}
}
