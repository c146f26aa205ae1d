/*
 * Represents an account plan record stored as "account_plan__v". Plans sort by name and compute
 * their editability lazily. Their progress is read from whichever of three progress fields the
 * metadata says exists. PercentCompleted turns that progress into a localized percent label. When
 * a plan is cloned, its status is excluded through FieldsToNotClone.
 */
using System;
using System.Collections.Generic;
using SeltaVo.Settings;

namespace SeltaVo.Model
{
    public class MAccountPlan : SObject, ISharingObject, IComparable<MAccountPlan>
	{
		string _account;
		/// <summary>
		/// Caches GetCalculatedEditable. It is filled on the first read of CalcEditable and never
		/// cleared in this class, so later field changes do not recompute it.
		/// </summary>
		bool? _calcEditable;
		decimal? _progress__v;

		public MAccountPlan()
		{
			// Set the name of the persistent S Object
			base.SObjName = "account_plan__v";
		}

		public string account__v
		{
			get
			{
				return _account;
			}
			set
			{
                if (!string.Equals(_account, value, StringComparison.Ordinal))
				{
					_account = value;
					RaisePropertyChanged("account__v");
				}
			}
		}

		#region Synchronized Data Properties
		public bool active__v { get; set; }
		public bool is_template__v { get; set; }
		public string description__v { get; set; }
		public string opportunities__c { get; set; }
		public string account_plan_status__v { get; set; }
		public string strengths__c { get; set; }
		public string threats__c { get; set; }
		public string type__c { get; set; }
        public string weaknesses__c { get; set; }
        public decimal? percent_complete__v { get; set; }
        public decimal? plan_tactic_progress__v { get; set; }

		public bool CalcEditable
		{
			get
			{
				if (!_calcEditable.HasValue)
				{
					_calcEditable = this.GetCalculatedEditable();
				}
				return _calcEditable.Value;
			}
		}

		
		public override bool IsEditable()
		{
			// Requires both the cached calculated flag and update permission on "account_plan__v".
			return this.CalcEditable && MetadataProvider.CanUpdate("account_plan__v", true);
		}
		#endregion

		public override string ToString()
		{
			return this.name__v;
		}

		public int CompareTo(MAccountPlan other)
		{
			int retval = 0;
			// Empty or null names sort after named plans: "" against "Alpha" gives 1, "Alpha"
			// against "" gives -1, and two empties give 0.
			if (string.IsNullOrEmpty(this.name__v))
			{
				retval = string.IsNullOrEmpty(other.name__v) ? 0 : 1;
			}
			else if (string.IsNullOrEmpty(other.name__v))
			{
				retval = -1;
			}
			else
			{
				// string.CompareTo uses the current culture, so the order of named plans can
				// differ between locales.
				retval = this.name__v.CompareTo(other.name__v);
			}
			return retval;
		}

		public decimal? progress__v
		{
			get
			{
				// The first field that exists wins, in this order: progress__v, then
				// plan_tactic_progress__v, then percent_complete__v. If the winning field has a
				// null value it reads as 0. The getter returns null only when none of the three
				// fields exists.
				if (MetadataProvider.DoesFieldExist("account_plan__v", "progress__v"))
				{ return _progress__v.HasValue ? _progress__v.Value : 0; }
				else if (MetadataProvider.DoesFieldExist("account_plan__v", "plan_tactic_progress__v"))
				{ return plan_tactic_progress__v.HasValue ? plan_tactic_progress__v.Value : 0; }
				else if (MetadataProvider.DoesFieldExist("account_plan__v", "percent_complete__v"))
				{ return percent_complete__v.HasValue ? percent_complete__v.Value : 0; }
				else
				{ return null; }
			}
			set
			{
                // The setter always writes _progress__v, which the getter reads only when the
                // progress__v field exists.
                if (value != _progress__v)
                {
                    _progress__v = value;
                    RaisePropertyChanged("progress__v");
                }
			}
		}

		public override HashSet<string> FieldsToNotClone
		{
			get
			{
				HashSet<string> isSkipped = base.FieldsToNotClone;
				// Adds the status to the base set so that a cloned plan does not carry over the
				// source plan's status.
				isSkipped.Add("account_plan_status__v");
				return isSkipped;
			}
		}

		public string PercentCompleted
		{
			get
			{
				if (!this.progress__v.HasValue)
				{ return string.Empty; }
				else
				{
					// Progress is treated as a fraction. For example, 0.12345 becomes 12.345, and
					// "0.##" formats it as "12.35", shown as "12.35% Complete". The invariant
					// culture keeps the decimal point from changing with the locale.
					Decimal pct = this.progress__v.Value * 100;
					string value = pct.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
					return MessageManager.getMessageCatalogWithDefault("PCT_COMPLETE", MessageCatalogConstants.MSG_CAT_COMMON, "{0}% Complete", value);
				}
			}
		}
	}
}
