/*
 * Represents an account delta record stored as "AccountDelta_vod", linking an account to a parent
 * account with an identifier, a modification time and an add flag. Each setter stores the value
 * and raises a change notification under the property's own name only when the value differs.
 */
using System;

namespace SeltaVo.Model
{
	public class MAccountDelta:SObject
	{
		private bool _isadd_vod;
		private DateTime? _modified_date__v;
		private string _account__v;
		private string _parent_account__v;
		private string _account_identifier__v;

		public MAccountDelta()
		{
			SObjName = "AccountDelta_vod";
		}

		public bool isadd__v
		{
			get
			{
				return _isadd_vod;
			}
			set
			{
				if (_isadd_vod != value)
				{
					_isadd_vod = value;
					base.RaisePropertyChanged("isadd__v");
				}
			}
		}

		public DateTime? modifieddate__v
		{
			get
			{
				return _modified_date__v;
			}
			set
			{
				// Nullable comparison: going from null to a date, or back, counts as a change,
				// while two nulls do not.
				if (_modified_date__v != value)
				{
					_modified_date__v = value;
					base.RaisePropertyChanged("modifieddate__v");
				}
			}
		}

		public string account__v
		{
			get
			{
				return _account__v;
			}
			set
			{
				// In C#, string != compares values ordinally, which matches the string.Equals
				// checks used by the other models.
				if(_account__v != value)
				{
					_account__v = value;
					base.RaisePropertyChanged("account__v");
				}
			}
		}

		public string parent_account__v
		{
			get
			{
				return _parent_account__v;
			}
			set
			{
				if(_parent_account__v != value)
				{
					_parent_account__v = value;
					base.RaisePropertyChanged("parent_account__v");
				}
			}
		}

		public string account_identifier__v
		{
			get
			{
				return _account_identifier__v;
			}
			set
			{
				if(_account_identifier__v != value)
				{
					_account_identifier__v = value;
					base.RaisePropertyChanged("account_identifier__v");
				}
			}
		}
	}
}
