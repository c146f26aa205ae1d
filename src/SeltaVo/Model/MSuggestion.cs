/*
 * Holds the fields of one suggestion record as properties that report their own changes, on top of
 * SObject. Most setters write a private backing field and then call RaisePropertyChanged with the
 * property's name. The exceptions are planned_call_datetime__v and planned_call_channel__v, which
 * pass their field by reference to SetProperty. The DateTime? setters that call
 * RaisePropertyChanged compare with the old value first and stay silent when it is unchanged,
 * while the string, bool and count setters raise on every assignment. The constructor stamps the
 * instance with the object name suggestion__v.
 */
using System;

namespace SeltaVo.Model
{
    /// <summary>
    /// Each setter passes its property name as a literal string, and that string must be kept equal
    /// to the property name. If a property is renamed without updating it, listeners receive the
    /// old name.
    /// </summary>
    public class MSuggestion : SObject
    {
        string _account;
        public string account__v
        {
            get { return _account; }
            // Raises on every assignment, including when the same text is assigned again, so a
            // listener is notified even for an unchanged value.
            set { _account = value; RaisePropertyChanged("account__v"); }
        }

        string _owner;
        public string Owner_vod__c
        {
            get { return _owner; }
            set { _owner = value; RaisePropertyChanged("Owner_vod__c"); }
        }

        string _suggestion_external_id;
        public string suggestion_external_id__v
        {
            get { return _suggestion_external_id; }
            set { _suggestion_external_id = value; RaisePropertyChanged("suggestion_external_id__v"); }
        }

        string _title;
        public string title__v
        {
            get { return _title; }
            set { _title = value; RaisePropertyChanged("title__v"); }
        }

        /// <summary>
        /// record_type_name__v and RecordTypeName_vod__c have separate backing fields, and setting
        /// one leaves the other untouched.
        /// </summary>
        string _record_Type_Name;
        public string record_type_name__v
        {
            get { return _record_Type_Name; }
            set { _record_Type_Name = value; RaisePropertyChanged("record_type_name__v"); }
        }

        string _recordTypeName;
        public string RecordTypeName_vod__c
        {
            get { return _recordTypeName; }
            set { _recordTypeName = value; RaisePropertyChanged("RecordTypeName_vod__c"); }
        }

        DateTime? _posted_Date;
        public DateTime? posted_date__v
        {
            get { return _posted_Date; }
            set
            {
                // The comparison on DateTime? is lifted: null against null counts as equal and
                // raises nothing, while null against a date, or one date against another, raises.
                // For example, assigning the same date twice notifies only on the first
                // assignment.
                if (_posted_Date != value)
                {
                    _posted_Date = value;
                    RaisePropertyChanged("posted_date__v");
                }
            }
        }

        DateTime? _expiration_Date;
        public DateTime? expiration_date__v
        {
            get { return _expiration_Date; }
            set
            {
                if (_expiration_Date != value)
                {
                    _expiration_Date = value;
                    RaisePropertyChanged("expiration_date__v");
                }
            }
        }

        string _priority;
        public string priority__v
        {
            get { return _priority; }
            set { _priority = value; RaisePropertyChanged("priority__v"); }
        }

        /// <summary>
        /// This is a non-nullable long, so a record without a score reads as 0 rather than null,
        /// unlike the nullable count fields further down.
        /// </summary>
        long _account_Priority_Score;
        public long account_priority_score__v
        {
            get { return _account_Priority_Score; }
            set
            {
                _account_Priority_Score = value;
                RaisePropertyChanged("account_priority_score__v");
            }
        }

        string _reason;
        public string reason__v
        {
            get { return _reason; }
            set { _reason = value; RaisePropertyChanged("reason__v"); }
        }

        bool _no_Homepage;
        public bool no_homepage__v
        {
            get { return _no_Homepage; }
            set { _no_Homepage = value; RaisePropertyChanged("no_homepage__v"); }
        }

        DateTime? _planned_Call_Date;
        public DateTime? planned_call_date__v
        {
            get { return _planned_Call_Date; }
            set
            {
                if (_planned_Call_Date != value)
                {
                    _planned_Call_Date = value;
                    RaisePropertyChanged("planned_call_date__v");
                }
            }
        }

        DateTime? _plannedCallDateTime;
        public DateTime? planned_call_datetime__v
        {
            get => _plannedCallDateTime;
            // Unlike the neighbouring date setters, this one hands the field by reference to the
            // base SetProperty and names no property string here.
            set => SetProperty(ref _plannedCallDateTime, value);
        }
        
        /// <summary>
        /// Declared with the nullable string annotation, unlike the other string properties in this
        /// class.
        /// </summary>
        string? _plannedCallChannel;
        public string? planned_call_channel__v
        {
            get => _plannedCallChannel;
            set => SetProperty(ref _plannedCallChannel, value);
        }

        /// <summary>
        /// The from and to dates are stored independently, and no setter checks that the from date
        /// comes before the to date.
        /// </summary>
        DateTime? _call_Objective_From_Date;
        public DateTime? call_objective_from_date__v
        {
            get { return _call_Objective_From_Date; }
            set
            {
                if (_call_Objective_From_Date != value)
                {
                    _call_Objective_From_Date = value;
                    RaisePropertyChanged("call_objective_from_date__v");
                }
            }
        }

        DateTime? _call_Objective_To_Date;
        public DateTime? call_objective_to_date__v
        {
            get { return _call_Objective_To_Date; }

            set
            {
                if (_call_Objective_To_Date != value)
                {
                    _call_Objective_To_Date = value;
                    RaisePropertyChanged("call_objective_to_date__v");
                }
            }
        }

        string _call_Objective_Record_Type;
        public string call_objective_record_type__v
        {
            get { return _call_Objective_Record_Type; }
            set { _call_Objective_Record_Type = value; RaisePropertyChanged("call_objective_record_type__v"); }
        }

        string _call_Objective_CLM_ID_vod;
        public string call_objective_clm_id__v
        {
            get { return _call_Objective_CLM_ID_vod; }
            set { _call_Objective_CLM_ID_vod = value; RaisePropertyChanged("call_objective_clm_id__v"); }
        }

        bool _call_objective_on_by_default__v;
        public bool call_objective_on_by_default__v
        {
            get { return _call_objective_on_by_default__v; }
            set { _call_objective_on_by_default__v = value; RaisePropertyChanged("call_objective_on_by_default__v"); }
        }

        /// <summary>
        /// A bool flag kept apart from the template identifier strings that follow; setting it
        /// neither fills nor clears them.
        /// </summary>
        bool _email_Template;
        public bool email_template__v
        {
            get { return _email_Template; }
            set { _email_Template = value; RaisePropertyChanged("email_template__v"); }
        }

        string _email_Template_ID;
        public string email_template_id__v
        {
            get { return _email_Template_ID; }
            set { _email_Template_ID = value; RaisePropertyChanged("email_template_id__v"); }
        }

        string _email_Template_Vault_ID;
        public string email_template_vault_id__v
        {
            get { return _email_Template_Vault_ID; }
            set { _email_Template_Vault_ID = value; RaisePropertyChanged("email_template_vault_id__v"); }
        }

        string _email_Template_Title;
        public string Email_Template_Title_vod__c
        {
            get { return _email_Template_Title; }
            set { _email_Template_Title = value; RaisePropertyChanged("Email_Template_Title_vod__c"); }
        }

        /// <summary>
        /// display_dismiss__v, display_mark_as_complete__v and display_score__v are plain flags
        /// that raise on every set, even false to false.
        /// </summary>
        bool _display_dismiss__v;
        public bool display_dismiss__v
        {
            get { return _display_dismiss__v; }
            set { _display_dismiss__v = value; RaisePropertyChanged("display_dismiss__v"); }
        }

        bool _display_Mark_As_Complelte_vod__c;
        public bool display_mark_as_complete__v
        {
            get { return _display_Mark_As_Complelte_vod__c; }
            set { _display_Mark_As_Complelte_vod__c = value; RaisePropertyChanged("display_mark_as_complete__v"); }
        }

        bool _display_score__v;
        public bool display_score__v
        {
            get { return _display_score__v; }
            set { _display_score__v = value; RaisePropertyChanged("display_score__v"); }
        }

        /// <summary>
        /// The counts are nullable longs and the matching flags (actioned__v, dismissed__v,
        /// marked_as_complete__v) are nullable ints, so null stays distinct from zero. No setter
        /// links a count to its flag.
        /// </summary>
        long? _action_count__v;
        public long? action_count__v
        {
            get { return _action_count__v; }
            set { _action_count__v = value; RaisePropertyChanged("action_count__v"); }
        }

        int? _actioned__v;
        public int? actioned__v
        {
            get { return _actioned__v; }
            set { _actioned__v = value; RaisePropertyChanged("actioned__v"); }
        }

        long? _dismiss_count__v;
        public long? dismiss_count__v
        {
            get { return _dismiss_count__v; }
            set { _dismiss_count__v = value; RaisePropertyChanged("dismiss_count__v"); }
        }

        int? _dismissed__v;
        public int? dismissed__v
        {
            get { return _dismissed__v; }
            set { _dismissed__v = value; RaisePropertyChanged("dismissed__v"); }
        }

        long? _mark_complete_count__v;
        public long? mark_complete_count__v
        {
            get { return _mark_complete_count__v; }
            set { _mark_complete_count__v = value; RaisePropertyChanged("mark_complete_count__v"); }
        }

        int? _marked_as_complete__v;
        public int? marked_as_complete__v
        {
            get { return _marked_as_complete__v; }
            set { _marked_as_complete__v = value; RaisePropertyChanged("marked_as_complete__v"); }
        }

        bool _suppress_reason__v;
        public bool suppress_reason__v
        {
            get { return _suppress_reason__v; }
            set { _suppress_reason__v = value; RaisePropertyChanged("suppress_reason__v"); }
        }


        string _suggestion_survey__v;
        public string suggestion_survey__v
        {
            get { return _suggestion_survey__v; }
            set { _suggestion_survey__v = value; RaisePropertyChanged("suggestion_survey__v"); }
        }

        /// <summary>
        /// Every new instance gets the object name suggestion__v. All other properties start at
        /// their type defaults: null strings and dates, false flags and a score of 0.
        /// </summary>
        public MSuggestion()
        {
            SObjName = "suggestion__v";
        }
    }
}
