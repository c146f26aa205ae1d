/*
 * Models a content deployment record (content_deployment__v) with active and expired flags, last
 * view date, linked content, site, external ID and view count. Each setter raises a change
 * notification only when the value actually changes.
 */
using System;

namespace SeltaVo.Model
{
	public class MContentDeployment : SObject
	{
		private bool _active__v;
		private bool _expired__v;
		private DateTime? _last_view_date__v;
		private string _multichannel_content__v;
		private string _site__v;
		private string _vexternal_id__v;
		/// <summary>
		/// A long, so view counts past the int range still fit. It starts at 0 before any value is
		/// loaded.
		/// </summary>
		private long _view_count__v;
		
		public MContentDeployment()
		{
			SObjName = "content_deployment__v";
		}
	
		public bool active__v
		{
			get => _active__v;
			set
			{
				if (_active__v != value)
				{
					_active__v = value;
					RaisePropertyChanged(nameof(active__v));
				}
			}
		}

		public bool expired__v
		{
			get => _expired__v;
			set
			{
				if (_expired__v != value)
				{
					_expired__v = value;
					RaisePropertyChanged(nameof(expired__v));
				}
			}
		}

		public DateTime? last_view_date__v
		{
			get => _last_view_date__v;
			set
			{
				if (_last_view_date__v != value)
				{
					_last_view_date__v = value;
					RaisePropertyChanged(nameof(last_view_date__v));
				}
			}
		}

		public string multichannel_content__v
		{
			get => _multichannel_content__v;
			set
			{
				if (_multichannel_content__v != value)
				{
					_multichannel_content__v = value;
					RaisePropertyChanged(nameof(multichannel_content__v));
				}
			}
		}

		public string site__v
		{
			get => _site__v;
			set
			{
				if (_site__v != value)
				{
					_site__v = value;
					RaisePropertyChanged(nameof(site__v));
				}
			}
		}

		public string vexternal_id__v
		{
			get => _vexternal_id__v;
			set
			{
				if (_vexternal_id__v != value)
				{
					_vexternal_id__v = value;
					RaisePropertyChanged(nameof(vexternal_id__v));
				}
			}
		}

		public long view_count__v
		{
			get => _view_count__v;
			set
			{
				if (_view_count__v != value)
				{
					_view_count__v = value;
					RaisePropertyChanged(nameof(view_count__v));
				}
			}
		}
	}
}
