/*
 * Represents an action item record stored as "action_item__v", tied to an account, an account
 * plan, an account tactic, a plan tactic and a call. It also carries an assignee, a completer,
 * start, due and completion dates, a description, a status, an external id and a share-with value.
 * Most setters compare the new value to the old one, ordinally for strings and by nullable
 * equality for dates. They store the value and raise a change notification only on a difference.
 * call2__v instead hands storing to the base SetProperty, and is_template__v is a plain
 * auto-property. The status is excluded when an item is cloned.
 */
using System;
using System.Collections.Generic;
namespace SeltaVo.Model
{
    public class MActionItem : SObject
	{
        string _account__v;
        string _account_plan__v;
        string _account_tactic__v;
        string _assignee__v;
        string _completed_by__v;
        DateTime? _completed_date__v;
        string _description__v;
        DateTime? _due_date__v;
        string _external_id__v;
        string _share_with__v;
        DateTime? _start_date__v;
        string _action_item_status__v;
        string _plan_tactic__v;

        /// <summary>
        /// Only the persistent object name is set here; every backing field starts as null.
        /// </summary>
        public MActionItem()
		{
			// Set the name of the persistent S Object
			base.SObjName = "action_item__v";
		}

        /// <summary>
        /// The string link setters below share this shape. A value that differs only in letter
        /// case, such as "abc" versus "ABC", counts as a change and notifies.
        /// </summary>
        public string account__v
        {
            get
            {
                return _account__v;
            }
            set
            {
                if (!string.Equals(_account__v, value, StringComparison.Ordinal))
                {
                    _account__v = value;
                    RaisePropertyChanged("account__v");
                }
            }
        }

        public string account_plan__v
        {
            get
            {
                return _account_plan__v;
            }
            set
            {
                if (!string.Equals(_account_plan__v, value, StringComparison.Ordinal))
                {
                    _account_plan__v = value;
                    RaisePropertyChanged("account_plan__v");
                }
            }
        }

        public string account_tactic__v
        {
            get
            {
                return _account_tactic__v;
            }
            set
            {
                if (!string.Equals(_account_tactic__v, value, StringComparison.Ordinal))
                {
                    _account_tactic__v = value;
                    RaisePropertyChanged("account_tactic__v");
                }
            }
        }

        public string assignee__v
        {
            get
            {
                return _assignee__v;
            }
            set
            {
                if (!string.Equals(_assignee__v, value, StringComparison.Ordinal))
                {
                    _assignee__v = value;
                    RaisePropertyChanged("assignee__v");
                }
            }
        }

        public string completed_by__v
        {
            get
            {
                return _completed_by__v;
            }
            set
            {
                if (!string.Equals(_completed_by__v, value, StringComparison.Ordinal))
                {
                    _completed_by__v = value;
                    RaisePropertyChanged("completed_by__v");
                }
            }
        }

        public DateTime? completed_date__v
        {
            get
            {
                return _completed_date__v;
            }
            set
            {
                // DateTime equality compares only ticks, so a value that differs from the current
                // one only in DateTimeKind is treated as unchanged and raises no notification.
                if (_completed_date__v != value)
                {
                    _completed_date__v = value;
                    RaisePropertyChanged("completed_date__v");
                }
            }
        }

        public string description__v
        {
            get
            {
                return _description__v;
            }
            set
            {
                if (!string.Equals(_description__v, value, StringComparison.Ordinal))
                {
                    _description__v = value;
                    RaisePropertyChanged("description__v");
                }
            }
        }

        public DateTime? due_date__v
        {
            get
            {
                return _due_date__v;
            }
            set
            {
                // Nullable comparison: clearing a set due date to null notifies, while assigning
                // null when it is already null does not.
                if (_due_date__v != value)
                {
                    _due_date__v = value;
                    RaisePropertyChanged("due_date__v");
                }
            }
        }

        /// <summary>
        /// Plain auto-property: setting it raises no change notification, unlike its neighbours.
        /// </summary>
        public bool is_template__v { get; set; }

        public string external_id__v
        {
            get
            {
                return _external_id__v;
            }
            set
            {
                // Notifies under "external_id__v" only when the new value differs ordinally.
                if (!string.Equals(_external_id__v, value, StringComparison.Ordinal))
                {
                    _external_id__v = value;
                    RaisePropertyChanged("external_id__v");
                }
            }
        }

        public string share_with__v
        {
            get
            {
                return _share_with__v;
            }
            set
            {
                if (!string.Equals(_share_with__v, value, StringComparison.Ordinal))
                {
                    _share_with__v = value;
                    RaisePropertyChanged("share_with__v");
                }
            }
        }

        public DateTime? start_date__v
        {
            get
            {
                return _start_date__v;
            }
            set
            {
                // Same nullable rule as the other dates: null to a value, or a value to null,
                // notifies.
                if (_start_date__v != value)
                {
                    _start_date__v = value;
                    RaisePropertyChanged("start_date__v");
                }
            }
        }

        public string action_item_status__v
        {
            get
            {
                return _action_item_status__v;
            }
            set
            {
                // Status changes notify here, while FieldsToNotClone keeps the status from being
                // copied into clones.
                if (!string.Equals(_action_item_status__v, value, StringComparison.Ordinal))
                {
                    _action_item_status__v = value;
                    RaisePropertyChanged("action_item_status__v");
                }
            }
        }

        public string plan_tactic__v
        {
            get
            {
                return _plan_tactic__v;
            }
            set
            {
                if (!string.Equals(_plan_tactic__v, value, StringComparison.Ordinal))
                {
                    // Notifies under "plan_tactic__v" only when the plan tactic link differs
                    // ordinally.
                    _plan_tactic__v = value;
                    RaisePropertyChanged("plan_tactic__v");
                }
            }
        }

        /// <summary>
        /// Backing field for call2__v; its name does not repeat the property's name.
        /// </summary>
        string _call;

        public string call2__v
        {
            get
            {
                return _call;
            }
            set
            {
                // The base SetProperty receives the field by reference so it can overwrite it, and
                // it handles any comparison and notification.
                SetProperty(ref _call, value);
            }
        }

        public override HashSet<string> FieldsToNotClone
        {
            get
            {
                HashSet<string> isSkipped = base.FieldsToNotClone;
                // Adds the status to the base set so that a cloned action item does not carry over
                // the source item's status.
                isSkipped.Add("action_item_status__v");
                return isSkipped;
            }
        }
    }
}
