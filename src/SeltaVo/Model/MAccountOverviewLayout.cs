/*
 * Holds the section visibility flags of an account overview layout, stored as
 * "account_overview_layout__v". Every flag is a plain boolean field exposed through a property
 * that raises a change notification under its own name only when the value flips. The timeline
 * flags and the suggestions flag start true. The stakeholder preferences, insights, product
 * metrics, cycle plan, call objectives and owner filter flags start false. A freshly constructed
 * layout therefore shows the timeline sections and hides the rest until values are loaded or
 * assigned.
 */
using System;

namespace SeltaVo.Model
{

    public class MAccountOverviewLayout : SObject
    {
		/// <summary>
		/// These five flags and _filterByOwner have no initializer, so they start at the C# default
		/// of false.
		/// </summary>
		bool   _zvod_Stakeholder_Preferences_vod__c;
		bool   _zvod_Insights_vod__c;
		bool   _zvod_Product_Metrics_vod__c;
		bool   _zvod_Cycle_Plan_vod__c;
		bool   _zvod_Call_Objectives_vod__c;
		bool   _filterByOwner;
		/// <summary>
		/// The timeline flags and the suggestions flag start true, so a layout that never receives
		/// a value for one of them keeps that section on.
		/// </summary>
		bool   _zvod_Timeline_Calls_vod__c = true;
		bool   _zvod_Timeline_Email_vod__c = true;
		bool   _zvod_Timeline_MI_vod__c = true;
		bool   _zvod_Timeline_ME_vod__c = true;
		bool   _zvod_Timeline_Engage_vod__c = true;
		bool   _zvod_Timeline_Orders_vod__c = true;
		bool   _zvod_Timeline_IM_vod__c = true;
		bool   _zvod_Suggestions_vod__c = true;
		bool   _zvod_Timeline_Publication_vod__c = true;
		bool   _zvod_Timeline_CT_vod__c = true;
		bool   _zvod_Timeline_Cases_vod__c = true;
		bool   _zvod_Timeline_OutboundAttempts_vod__c = true;

		/// <summary>
		/// Only the object name is set here; the field initializers above have already applied the
		/// defaults before this body runs.
		/// </summary>
		public MAccountOverviewLayout()
		{
			// Set the name of the persistent S Object
			base.SObjName = "account_overview_layout__v";
		}

		/// <summary>
		/// Every flag property in this class follows this shape. The setter skips equal values, so
		/// assigning the same value again, for example while reloading a record, raises no
		/// notification.
		/// </summary>
		public bool zvod_Timeline_Calls_vod__c
		{
			get
			{
				return _zvod_Timeline_Calls_vod__c;
			}
			set
			{
				if (_zvod_Timeline_Calls_vod__c != value)
				{
					_zvod_Timeline_Calls_vod__c = value;
					RaisePropertyChanged("zvod_Timeline_Calls_vod__c");
				}
			}
		}

		public bool zvod_Timeline_Email_vod__c
		{
			get
			{
				return _zvod_Timeline_Email_vod__c;
			}
			set
			{
				if (_zvod_Timeline_Email_vod__c != value)
				{
					_zvod_Timeline_Email_vod__c = value;
					RaisePropertyChanged("zvod_Timeline_Email_vod__c");
				}
			}
		}

		public bool zvod_Timeline_MI_vod__c
		{
			get
			{
				return _zvod_Timeline_MI_vod__c;
			}
			set
			{
				if (_zvod_Timeline_MI_vod__c != value)
				{
					_zvod_Timeline_MI_vod__c = value;
					RaisePropertyChanged("zvod_Timeline_MI_vod__c");
				}
			}
		}

		public bool zvod_Timeline_ME_vod__c
		{
			get
			{
				return _zvod_Timeline_ME_vod__c;
			}
			set
			{
				if (_zvod_Timeline_ME_vod__c != value)
				{
					_zvod_Timeline_ME_vod__c = value;
					RaisePropertyChanged("zvod_Timeline_ME_vod__c");
				}
			}
		}

		public bool zvod_Timeline_Engage_vod__c
		{
			get
			{
				return _zvod_Timeline_Engage_vod__c;
			}
			set
			{
				if (_zvod_Timeline_Engage_vod__c != value)
				{
					_zvod_Timeline_Engage_vod__c = value;
					RaisePropertyChanged("zvod_Timeline_Engage_vod__c");
				}
			}
		}

		public bool zvod_Timeline_Orders_vod__c
		{
			get
			{
				return _zvod_Timeline_Orders_vod__c;
			}
			set
			{
				if (_zvod_Timeline_Orders_vod__c != value)
				{
					_zvod_Timeline_Orders_vod__c = value;
					RaisePropertyChanged("zvod_Timeline_Orders_vod__c");
				}
			}
		}

		public bool zvod_Timeline_IM_vod__c
		{
			get
			{
				return _zvod_Timeline_IM_vod__c;
			}
			set
			{
				if (_zvod_Timeline_IM_vod__c != value)
				{
					_zvod_Timeline_IM_vod__c = value;
					RaisePropertyChanged("zvod_Timeline_IM_vod__c");
				}
			}
		}

		/// <summary>
		/// Starts true, like the timeline flags, even though its name lacks "Timeline".
		/// </summary>
		public bool zvod_Suggestions_vod__c
		{
			get
			{
				return _zvod_Suggestions_vod__c;
			}
			set
			{
				if(_zvod_Suggestions_vod__c != value)
				{
					_zvod_Suggestions_vod__c = value;
					RaisePropertyChanged("zvod_Suggestions_vod__c");
				}
			}
		}

		/// <summary>
		/// Starts false, so this section is off unless a value is assigned.
		/// </summary>
		public bool zvod_Stakeholder_Preferences_vod__c
		{
			get
			{
				return _zvod_Stakeholder_Preferences_vod__c;
			}
			set
			{
				if(_zvod_Stakeholder_Preferences_vod__c != value)
				{
					_zvod_Stakeholder_Preferences_vod__c = value;
					RaisePropertyChanged("zvod_Stakeholder_Preferences_vod__c");
				}
			}
		}

		public bool zvod_Insights_vod__c
		{
			get
			{
				return _zvod_Insights_vod__c;
			}
			set
			{
				if(_zvod_Insights_vod__c != value)
				{
					_zvod_Insights_vod__c = value;
					RaisePropertyChanged("zvod_Insights_vod__c");
				}
			}
		}

		/// <summary>
		/// Starts false, like the other non-timeline sections except suggestions.
		/// </summary>
		public bool zvod_Product_Metrics_vod__c
		{
			get
			{
				return _zvod_Product_Metrics_vod__c;
			}
			set
			{
				if(_zvod_Product_Metrics_vod__c != value)
				{
					_zvod_Product_Metrics_vod__c = value;
					RaisePropertyChanged("zvod_Product_Metrics_vod__c");
				}
			}
		}

		public bool zvod_Cycle_Plan_vod__c
		{
			get
			{
				return _zvod_Cycle_Plan_vod__c;
			}
			set
			{
				if(_zvod_Cycle_Plan_vod__c != value)
				{
					_zvod_Cycle_Plan_vod__c = value;
					RaisePropertyChanged("zvod_Cycle_Plan_vod__c");
				}
			}
		}

		public bool zvod_Call_Objectives_vod__c
		{
			get
			{
				return _zvod_Call_Objectives_vod__c;
			}
			set
			{
				if(_zvod_Call_Objectives_vod__c != value)
				{
					_zvod_Call_Objectives_vod__c = value;
					RaisePropertyChanged("zvod_Call_Objectives_vod__c");
				}
			}
		}

		/// <summary>
		/// Starts true, as do the CT, Cases and OutboundAttempts timeline flags that follow.
		/// </summary>
		public bool zvod_Timeline_Publication_vod__c
		{
			get
			{
				return _zvod_Timeline_Publication_vod__c;
			}
			set
			{
				if(_zvod_Timeline_Publication_vod__c != value)
				{
					_zvod_Timeline_Publication_vod__c = value;
					RaisePropertyChanged("zvod_Timeline_Publication_vod__c");
				}
			}
		}

		public bool zvod_Timeline_CT_vod__c 
		{ 
			get
			{
				return _zvod_Timeline_CT_vod__c;
			}
			set
			{
				if(_zvod_Timeline_CT_vod__c != value)
				{
					_zvod_Timeline_CT_vod__c = value;
					RaisePropertyChanged("zvod_Timeline_CT_vod__c");
				}
			}
		}

		public bool zvod_Timeline_Cases_vod__c
		{
			get
			{
				return _zvod_Timeline_Cases_vod__c;
			}
			set
			{
				if(_zvod_Timeline_Cases_vod__c != value)
				{
					_zvod_Timeline_Cases_vod__c = value;
					RaisePropertyChanged("zvod_Timeline_Cases_vod__c");
				}
			}
		}

		/// <summary>
		/// Starts true; it is the last of the timeline flags initialized to true above.
		/// </summary>
		public bool zvod_Timeline_OutboundAttempts_vod__c
		{
			get
			{
				return _zvod_Timeline_OutboundAttempts_vod__c;
			}
			set
			{
				if(_zvod_Timeline_OutboundAttempts_vod__c != value)
				{
					_zvod_Timeline_OutboundAttempts_vod__c = value;
					RaisePropertyChanged("zvod_Timeline_OutboundAttempts_vod__c");
				}
			}
		}

		/// <summary>
		/// Unlike the other flags, its name does not follow the "__c" field pattern. Listeners must
		/// watch "FilterByOwner" to see it change.
		/// </summary>
		public bool FilterByOwner
        {
            get
            {
                return _filterByOwner;
            }
            set
            {
                if (_filterByOwner != value)
                {
                    _filterByOwner = value;
                    RaisePropertyChanged("FilterByOwner");
                }
            }
        }
	}
}
