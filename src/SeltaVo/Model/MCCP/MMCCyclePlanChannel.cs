/*
 * Holds one plan-channel record as a flat set of change-notifying properties. Each stored property
 * has a backing field and a setter that writes the value and then calls RaisePropertyChanged with
 * the property's own name. Most setters compare first and skip both the write and the notice when
 * the value is equal; the four activity date setters do not compare. Two read-only properties
 * derive one activity date for the user and one for the team from a date-time field and a date
 * field. They read whatever those setters last stored. The constructor fixes the object name
 * before any field is assigned.
 */
using System;

namespace SeltaVo.Model.MCCP
{
    /// <summary>
    /// Per-target plan channel: the plain fields are the user's own figures and the team_ fields
    /// are the team totals, each with actual, goal, max, remaining, attainment and status.
    /// </summary>
    public class MMCCyclePlanChannel : SObject
    {
        /// <summary>The relation under which RepoMCCP loads a plan channel's cycle channel.</summary>
        public const string CYCLE_CHANNEL_TO_PLAN_CHANNEL_RELATION = "cycle_channel__vr";

        /// <summary>
        /// The base constructor runs first, so the SObjName assigned below replaces any name the
        /// base constructor may have set.
        /// </summary>
        public MMCCyclePlanChannel()
            : base()
        {
            // Set in the constructor so every new instance carries this object name before any
            // property is assigned.
            this.SObjName = "mc_cycle_plan_channel__v";
        }

        /// <summary>
        /// There is no initializer, so channel__v and every other string field in this class start
        /// as null, not string.Empty as in the cycle channel record. Code reading them must allow
        /// for null.
        /// </summary>
        private string _channel__v;
        public string channel__v
        {
            get { return _channel__v; }
            set
            {
                // String != compares by value, ordinal and case-sensitive. Changing "a" to "A"
                // writes and notifies, while assigning an equal string held in a different
                // instance does neither. Null against null counts as equal, so clearing an
                // already-null field raises nothing.
                if (_channel__v != value)
                {
                    _channel__v = value;
                    // The notice is raised only after the field holds the new value, so a listener
                    // that reads the property back during the notice sees the updated value.
                    RaisePropertyChanged("channel__v");
                }
            }
        }

        /// <summary>
        /// Activity counts are int? and interaction and attainment figures are decimal?, so null
        /// means no value, which is not the same as zero.
        /// </summary>
        private int? _channel_activity_actual__v;
        public int? channel_activity_actual__v
        {
            get { return _channel_activity_actual__v; }
            set
            {
                // Lifted != on int? treats null and 0 as different. Going from no value to 0
                // writes and notifies, 3 to 3 does nothing, and 3 to null writes and notifies.
                if (_channel_activity_actual__v != value)
                {
                    _channel_activity_actual__v = value;
                    RaisePropertyChanged("channel_activity_actual__v");
                }
            }
        }

        private int? _channel_activity_goal__v;
        public int? channel_activity_goal__v
        {
            get { return _channel_activity_goal__v; }
            set
            {
                if (_channel_activity_goal__v != value)
                {
                    _channel_activity_goal__v = value;
                    RaisePropertyChanged("channel_activity_goal__v");
                }
            }
        }

        /// <summary>
        /// Max is stored beside goal with no check tying the two. A max below the goal, or a
        /// negative value, is accepted as assigned.
        /// </summary>
        private int? _channel_activity_max__v;
        public int? channel_activity_max__v
        {
            get { return _channel_activity_max__v; }
            set
            {
                if (_channel_activity_max__v != value)
                {
                    _channel_activity_max__v = value;
                    RaisePropertyChanged("channel_activity_max__v");
                }
            }
        }

        /// <summary>
        /// Remaining is stored, not derived from goal minus actual, so it can drift from the other
        /// two until the record is set again.
        /// </summary>
        private int? _channel_activity_remaining__v;
        public int? channel_activity_remaining__v
        {
            get { return _channel_activity_remaining__v; }
            set
            {
                if (_channel_activity_remaining__v != value)
                {
                    // Assigning actual 4 against a goal of 10 does not touch this field. If it
                    // held 8 it keeps 8 until someone assigns 6 here directly.
                    _channel_activity_remaining__v = value;
                    RaisePropertyChanged("channel_activity_remaining__v");
                }
            }
        }

        /// <summary>
        /// Attainment is a stored number; no range is enforced here.
        /// </summary>
        private decimal? _channel_attainment__v;
        public decimal? channel_attainment__v
        {
            get { return _channel_attainment__v; }
            set
            {
                // Decimal equality ignores trailing zeros. With 1.0 stored, assigning 1.00 counts
                // as equal, so the field keeps 1.0 and no notice is raised. Anything that formats
                // the value still shows the old scale.
                if (_channel_attainment__v != value)
                {
                    _channel_attainment__v = value;
                    RaisePropertyChanged("channel_attainment__v");
                }
            }
        }

        private decimal? _channel_interactions_actual__v;
        /// <summary>
        /// Interaction figures are decimal? rather than int?, so fractional values such as 0.5 are
        /// stored exactly as given.
        /// </summary>
        public decimal? channel_interactions_actual__v
        {
            get { return _channel_interactions_actual__v; }
            set
            {
                if (_channel_interactions_actual__v != value)
                {
                    _channel_interactions_actual__v = value;
                    RaisePropertyChanged("channel_interactions_actual__v");
                }
            }
        }

        /// <summary>
        /// Earned and actual are separate stored values. No formula here derives one from the other
        /// or from the goal.
        /// </summary>
        private decimal? _channel_interactions_earned__v;
        public decimal? channel_interactions_earned__v
        {
            get { return _channel_interactions_earned__v; }
            set
            {
                if (_channel_interactions_earned__v != value)
                {
                    _channel_interactions_earned__v = value;
                    RaisePropertyChanged("channel_interactions_earned__v");
                }
            }
        }

        private decimal? _channel_interactions_goal__v;
        public decimal? channel_interactions_goal__v
        {
            get { return _channel_interactions_goal__v; }
            set
            {
                if (_channel_interactions_goal__v != value)
                {
                    _channel_interactions_goal__v = value;
                    RaisePropertyChanged("channel_interactions_goal__v");
                }
            }
        }

        /// <summary>
        /// Status is a free string. No set of allowed values is checked, so any text, including
        /// empty or null, is stored and announced.
        /// </summary>
        private string _channel_status__v;
        public string channel_status__v
        {
            get { return _channel_status__v; }
            set
            {
                if (_channel_status__v != value)
                {
                    _channel_status__v = value;
                    RaisePropertyChanged("channel_status__v");
                }
            }
        }

        /// <summary>
        /// This holds only an identifier string. The setter itself stores it and raises the notice;
        /// it does not load the related cycle channel named by
        /// CYCLE_CHANNEL_TO_PLAN_CHANNEL_RELATION.
        /// </summary>
        private string _cycle_channel__v;
        public string cycle_channel__v
        {
            get { return _cycle_channel__v; }
            set
            {
                if (_cycle_channel__v != value)
                {
                    _cycle_channel__v = value;
                    RaisePropertyChanged("cycle_channel__v");
                }
            }
        }

        /// <summary>
        /// The three __c string properties follow the same compare, write and notify pattern as the
        /// __v ones, with the same case-sensitive comparison.
        /// </summary>
        private string _Cycle_Plan_Name__c;
        public string Cycle_Plan_Name__c
        {
            get { return _Cycle_Plan_Name__c; }
            set
            {
                if (_Cycle_Plan_Name__c != value)
                {
                    _Cycle_Plan_Name__c = value;
                    RaisePropertyChanged("Cycle_Plan_Name__c");
                }
            }
        }

        private string _cycle_plan_target__v;
        public string cycle_plan_target__v
        {
            get { return _cycle_plan_target__v; }
            set
            {
                if (_cycle_plan_target__v != value)
                {
                    _cycle_plan_target__v = value;
                    RaisePropertyChanged("cycle_plan_target__v");
                }
            }
        }

        private string _external_id__v;
        public string external_id__v
        {
            get { return _external_id__v; }
            set
            {
                if (_external_id__v != value)
                {
                    _external_id__v = value;
                    RaisePropertyChanged("external_id__v");
                }
            }
        }

        private DateTime? _last_calculated__v;
        public DateTime? last_calculated__v
        {
            get { return _last_calculated__v; }
            set
            {
                // DateTime? equality compares ticks only and ignores Kind. Assigning the same
                // clock value with Local instead of Utc is treated as unchanged, the old Kind is
                // kept, and no notice is raised.
                if (_last_calculated__v != value)
                {
                    _last_calculated__v = value;
                    RaisePropertyChanged("last_calculated__v");
                }
            }
        }

        /// <summary>
        /// The product_ figures sit beside the channel_ figures with matching types. Nothing here
        /// relates one set to the other, so each must be assigned on its own.
        /// </summary>
        private decimal? _product_attainment__v;
        public decimal? product_attainment__v
        {
            get { return _product_attainment__v; }
            set
            {
                if (_product_attainment__v != value)
                {
                    _product_attainment__v = value;
                    RaisePropertyChanged("product_attainment__v");
                }
            }
        }

        private decimal? _product_interactions_earned__v;
        public decimal? product_interactions_earned__v
        {
            get { return _product_interactions_earned__v; }
            set
            {
                if (_product_interactions_earned__v != value)
                {
                    _product_interactions_earned__v = value;
                    RaisePropertyChanged("product_interactions_earned__v");
                }
            }
        }

        private decimal? _product_interactions_goal__v;
        public decimal? product_interactions_goal__v
        {
            get { return _product_interactions_goal__v; }
            set
            {
                if (_product_interactions_goal__v != value)
                {
                    _product_interactions_goal__v = value;
                    RaisePropertyChanged("product_interactions_goal__v");
                }
            }
        }

        private string _product_status__v;
        public string product_status__v
        {
            get { return _product_status__v; }
            set
            {
                if (_product_status__v != value)
                {
                    _product_status__v = value;
                    RaisePropertyChanged("product_status__v");
                }
            }
        }

        private string _Record_Type_Name__c;
        public string Record_Type_Name__c
        {
            get { return _Record_Type_Name__c; }
            set
            {
                if (_Record_Type_Name__c != value)
                {
                    _Record_Type_Name__c = value;
                    RaisePropertyChanged("Record_Type_Name__c");
                }
            }
        }

        private string _Target_Name__c;
        public string Target_Name__c
        {
            get { return _Target_Name__c; }
            set
            {
                if (_Target_Name__c != value)
                {
                    _Target_Name__c = value;
                    RaisePropertyChanged("Target_Name__c");
                }
            }
        }

        /// <summary>
        /// The team_ block mirrors the user block field for field and type for type. Setting a user
        /// figure never updates its team counterpart, and setting a team figure never touches the
        /// user one.
        /// </summary>
        private int? _team_channel_activity_actual__v;
        public int? team_channel_activity_actual__v
        {
            get { return _team_channel_activity_actual__v; }
            set
            {
                if (_team_channel_activity_actual__v != value)
                {
                    _team_channel_activity_actual__v = value;
                    RaisePropertyChanged("team_channel_activity_actual__v");
                }
            }
        }

        private int? _team_channel_activity_goal__v;
        public int? team_channel_activity_goal__v
        {
            get { return _team_channel_activity_goal__v; }
            set
            {
                if (_team_channel_activity_goal__v != value)
                {
                    _team_channel_activity_goal__v = value;
                    RaisePropertyChanged("team_channel_activity_goal__v");
                }
            }
        }

        private int? _team_channel_activity_max__v;
        public int? team_channel_activity_max__v
        {
            get { return _team_channel_activity_max__v; }
            set
            {
                if (_team_channel_activity_max__v != value)
                {
                    _team_channel_activity_max__v = value;
                    RaisePropertyChanged("team_channel_activity_max__v");
                }
            }
        }

        private int? _team_channel_activity_remaining__v;
        public int? team_channel_activity_remaining__v
        {
            get { return _team_channel_activity_remaining__v; }
            set
            {
                if (_team_channel_activity_remaining__v != value)
                {
                    _team_channel_activity_remaining__v = value;
                    RaisePropertyChanged("team_channel_activity_remaining__v");
                }
            }
        }

        /// <summary>
        /// Team attainment uses the same decimal comparison as the user figure. A value that
        /// differs only in trailing zeros is ignored and keeps the old scale.
        /// </summary>
        private decimal? _team_channel_attainment__v;
        public decimal? team_channel_attainment__v
        {
            get { return _team_channel_attainment__v; }
            set
            {
                if (_team_channel_attainment__v != value)
                {
                    _team_channel_attainment__v = value;
                    RaisePropertyChanged("team_channel_attainment__v");
                }
            }
        }

        private decimal? _team_channel_interactions_actual__v;
        public decimal? team_channel_interactions_actual__v
        {
            get { return _team_channel_interactions_actual__v; }
            set
            {
                if (_team_channel_interactions_actual__v != value)
                {
                    _team_channel_interactions_actual__v = value;
                    RaisePropertyChanged("team_channel_interactions_actual__v");
                }
            }
        }

        private decimal? _team_channel_interactions_earned__v;
        public decimal? team_channel_interactions_earned__v
        {
            get { return _team_channel_interactions_earned__v; }
            set
            {
                if (_team_channel_interactions_earned__v != value)
                {
                    _team_channel_interactions_earned__v = value;
                    RaisePropertyChanged("team_channel_interactions_earned__v");
                }
            }
        }

        /// <summary>
        /// Team interaction goal and team earned are stored independently, like the user pair. A
        /// team goal of 0 with earned 5 is accepted without complaint.
        /// </summary>
        private decimal? _team_channel_interactions_goal__v;
        public decimal? team_channel_interactions_goal__v
        {
            get { return _team_channel_interactions_goal__v; }
            set
            {
                if (_team_channel_interactions_goal__v != value)
                {
                    _team_channel_interactions_goal__v = value;
                    RaisePropertyChanged("team_channel_interactions_goal__v");
                }
            }
        }

        private string _team_channel_status__v;
        public string team_channel_status__v
        {
            get { return _team_channel_status__v; }
            set
            {
                if (_team_channel_status__v != value)
                {
                    _team_channel_status__v = value;
                    RaisePropertyChanged("team_channel_status__v");
                }
            }
        }

        private decimal? _team_product_attainment__v;
        public decimal? team_product_attainment__v
        {
            get { return _team_product_attainment__v; }
            set
            {
                if (_team_product_attainment__v != value)
                {
                    _team_product_attainment__v = value;
                    RaisePropertyChanged("team_product_attainment__v");
                }
            }
        }

        private decimal? _team_product_interactions_earned__v;
        public decimal? team_product_interactions_earned__v
        {
            get { return _team_product_interactions_earned__v; }
            set
            {
                if (_team_product_interactions_earned__v != value)
                {
                    _team_product_interactions_earned__v = value;
                    RaisePropertyChanged("team_product_interactions_earned__v");
                }
            }
        }

        private decimal? _team_product_interactions_goal__v;
        public decimal? team_product_interactions_goal__v
        {
            get { return _team_product_interactions_goal__v; }
            set
            {
                if (_team_product_interactions_goal__v != value)
                {
                    _team_product_interactions_goal__v = value;
                    RaisePropertyChanged("team_product_interactions_goal__v");
                }
            }
        }

        private string _team_product_status__v;
        public string team_product_status__v
        {
            get { return _team_product_status__v; }
            set
            {
                if (_team_product_status__v != value)
                {
                    _team_product_status__v = value;
                    RaisePropertyChanged("team_product_status__v");
                }
            }
        }

        /// <summary>
        /// vexternal_id__v is a separate field from external_id__v; the two are not kept in step.
        /// </summary>
        private string _vexternal_id__v;
        public string vexternal_id__v
        {
            get { return _vexternal_id__v; }
            set
            {
                if (_vexternal_id__v != value)
                {
                    _vexternal_id__v = value;
                    RaisePropertyChanged("vexternal_id__v");
                }
            }
        }


        /// <summary>
        /// Unlike the other setters, the activity date setters raise a change notice on every set,
        /// even when the value is unchanged.
        /// </summary>
        private DateTime? _last_activity_datetime__v;
        public DateTime? last_activity_datetime__v
        {
            get { return _last_activity_datetime__v; }
            set
            {
                // The write happens unconditionally before the notice. Even assigning null over
                // null raises last_activity_datetime__v once per assignment, so listeners must
                // tolerate repeated identical notices.
                _last_activity_datetime__v = value;
                RaisePropertyChanged("last_activity_datetime__v");
            }
        }

        private DateTime? _last_activity_date__v;
        public DateTime? last_activity_date__v
        {
            get { return _last_activity_date__v; }
            set
            {
                // Same unguarded pattern as the date-time setter. An assignment here changes what
                // zvod_last_activity_date__v returns only when last_activity_datetime__v is null.
                _last_activity_date__v = value;
                RaisePropertyChanged("last_activity_date__v");
            }
        }

        /// <summary>
        /// Computed and read-only, with no change notice of its own: a bound view is not told when
        /// either source date changes. It prefers the date-time, cut to midnight of the same day,
        /// and falls back to the date field; for example 14:30 on a day becomes 00:00 that day. It
        /// is null when both are null.
        /// </summary>
        public DateTime? zvod_last_activity_date__v
        {
            get
            {
                // The date-time wins whenever it is set, even if last_activity_date__v holds a
                // later day.
                if (last_activity_datetime__v.HasValue)
                {
                    // Value.Date keeps the Kind and drops only the time of day. A UTC value at
                    // 23:30 stays on that UTC day; it is not converted to local time first, so the
                    // day is the one in the stored Kind.
                    return last_activity_datetime__v.Value.Date;
                }
                // The fallback is returned as stored and is not truncated. If
                // last_activity_date__v holds 09:15 on some day, the result is 09:15 on that day,
                // unlike the date-time path, which always yields midnight.
                return last_activity_date__v;
            }
        }

        private DateTime? _team_last_activity_datetime__v;
        public DateTime? team_last_activity_datetime__v
        {
            get { return _team_last_activity_datetime__v; }
            set
            {
                // Like the user setters, this one has no equality guard, so every assignment
                // produces one team_last_activity_datetime__v notice.
                _team_last_activity_datetime__v = value;
                RaisePropertyChanged("team_last_activity_datetime__v");
            }
        }

        private DateTime? _team_last_activity_date__v;
        public DateTime? team_last_activity_date__v
        {
            get { return _team_last_activity_date__v; }
            set
            {
                // Changing the team date alters the derived team value only while the team
                // date-time is null. With both set, this assignment has no effect on
                // zvod_team_last_activity_date__v.
                _team_last_activity_date__v = value;
                RaisePropertyChanged("team_last_activity_date__v");
            }
        }

        /// <summary>
        /// Team version of the same rule: the team date-time truncated to its date, otherwise the
        /// team date, otherwise null; it also raises no change notice of its own.
        /// </summary>
        public DateTime? zvod_team_last_activity_date__v
        {
            get
            {
                // For example, with a team date-time of 16:45 on one day and a team date two days
                // later, the result is midnight of the earlier day. The date-time path wins
                // regardless of which day is later.
                if (team_last_activity_datetime__v.HasValue)
                {
                    // As on the user side, .Date keeps the Kind. A local value is cut to local
                    // midnight and a UTC value to UTC midnight.
                    return team_last_activity_datetime__v.Value.Date;
                }
                // This getter never reads the user dates. A record with only user activity dates
                // set returns null here, and the team fallback keeps any time part the team date
                // holds.
                return team_last_activity_date__v;
            }
        }
    }
}
