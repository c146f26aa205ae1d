/*
 * Each public property wraps a private backing field and, when set, calls RaisePropertyChanged
 * from SObject with its own name taken by nameof. The members up to vexternal_id__v compare before
 * storing and notify only on a real change, while the members from
 * GroupedProductChannelDiplayHeader on store and notify on every assignment. Two read-only getters
 * build a last activity date from a datetime field and a date field, one pair for the user and one
 * for the team. Those getters raise nothing themselves, and the setters they read from raise only
 * their own names.
 */
using System;

namespace SeltaVo.Model.MCCP
{
    /// <summary>
    /// Bindable model of one product row in a channel cycle plan, holding the user's own figures
    /// and the matching team figures side by side.
    /// </summary>
    public class MMCCyclePlanProduct : SObject
    {
        /// <summary>
        /// Backing fields are read and written only through the property of the matching name.
        /// Writing one directly, for example from a new method in this class, skips
        /// RaisePropertyChanged, so bound controls keep the old value.
        /// </summary>
        private string _channel__v;

        private string _Channel_Cycle_Plan_Name__c;

        private string _Channel_Target_Name__c;

        private string _cycle_plan_channel__v;

        private string _cycle_product__v;

        private int? _detail_priority__v;

        private string _external_id__v;

        private DateTime? _last_calculated__v;

        private string _product_name__v;

        private int? _product_actual_activity__v;

        private int? _product_activity_goal__v;

        private int? _product_activity_max__v;

        private int? _product_activity_remaining__v;

        private decimal? _product_attainment__v;

        private decimal? _product_interactions_actual__v;

        private decimal? _product_interactions_earned__v;

        private decimal? _product_interactions_goal__v;

        private string _product_status__v;

        /// <summary>
        /// The team backing fields use the same types as their product counterparts, int? for
        /// activity counts and decimal? for attainment and interactions, so the same null handling
        /// applies to both groups.
        /// </summary>
        private int? _team_product_actual_activity__v;

        private int? _team_product_activity_goal__v;

        private int? _team_product_activity_max__v;

        private int? _team_product_activity_remaining__v;

        private decimal? _team_product_attainment__v;

        private decimal? _team_product_interactions_actual__v;

        private decimal? _team_product_interactions_earned__v;

        private decimal? _team_product_interactions_goal__v;

        private string _team_product_status__v;

        private string _vexternal_id__v;

        /// <summary>
        /// This field and the ones after it back the setters that notify on every assignment,
        /// unlike the fields above.
        /// </summary>
        private string _GroupedProductChannelDiplayHeader;

        private string _detail_group__v;

        private string _product__v;

        private string _cycle_channel__v;

        private string _channel_object__v;

        private string _cycle_plan_target__v;

        /// <summary>
        /// These two user fields and the two team fields below are the only inputs of the computed
        /// zvod_ getters; neither getter caches its result, so each read recomputes it from the
        /// current field values.
        /// </summary>
        private DateTime? _last_activity_datetime__v;

        private DateTime? _last_activity_date__v;

        private DateTime? _team_last_activity_datetime__v;

        private DateTime? _team_last_activity_date__v;


        /// <summary>
        /// A public parameterless constructor together with the SObject base meets the SObject,
        /// new() constraint that GlobalAccountsDataProvider&lt;T&gt; places on its T, and it means
        /// SObjName is set even when an instance is built with new T().
        /// </summary>
        public MMCCyclePlanProduct()
        {
            // SObjName ties this model to its record type name; other code may look types up by
            // it, so keep it exact.
            SObjName = "mc_cycle_plan_product__v";
        }

        public string channel__v
        {
            get { return _channel__v; }
            // The comparison uses the old field value before it is overwritten, so the order of
            // test, store and notify must stay as it is for the change check to mean anything.
            set
            {
                // Setters in this first group raise PropertyChanged only when the value really
                // changes, so redundant assignments during a load do not refresh bound controls.
                if (_channel__v != value)
                {
                    _channel__v = value;
                    // RaisePropertyChanged is called after the field is stored, so a handler that
                    // reads the property during the notification already sees the new value.
                    RaisePropertyChanged(nameof(channel__v));
                }
            }
        }

        public string Channel_Cycle_Plan_Name__c
        {
            get { return _Channel_Cycle_Plan_Name__c; }
            set
            {
                // String != compares contents, not references, so assigning an equal string from
                // another source raises nothing; null to null counts as unchanged, while null to
                // an empty string counts as a change.
                if (_Channel_Cycle_Plan_Name__c != value)
                {
                    _Channel_Cycle_Plan_Name__c = value;
                    RaisePropertyChanged(nameof(Channel_Cycle_Plan_Name__c));
                }
            }
        }

        public string Channel_Target_Name__c
        {
            get { return _Channel_Target_Name__c; }
            set
            {
                if (_Channel_Target_Name__c != value)
                {
                    _Channel_Target_Name__c = value;
                    RaisePropertyChanged(nameof(Channel_Target_Name__c));
                }
            }
        }

        public string cycle_plan_channel__v
        {
            get { return _cycle_plan_channel__v; }
            set
            {
                if (_cycle_plan_channel__v != value)
                {
                    _cycle_plan_channel__v = value;
                    RaisePropertyChanged(nameof(cycle_plan_channel__v));
                }
            }
        }

        public string cycle_product__v
        {
            get { return _cycle_product__v; }
            set
            {
                if (_cycle_product__v != value)
                {
                    _cycle_product__v = value;
                    RaisePropertyChanged(nameof(cycle_product__v));
                }
            }
        }

        /// <summary>
        /// Nullable because a record may carry no priority; a null stays distinct from zero.
        /// </summary>
        public int? detail_priority__v
        {
            get { return _detail_priority__v; }
            set
            {
                // Nullable int != is lifted: null against 0 counts as a change and raises, while 3
                // against 3 does not, so clearing a priority to null still notifies bindings.
                if (_detail_priority__v != value)
                {
                    _detail_priority__v = value;
                    RaisePropertyChanged(nameof(detail_priority__v));
                }
            }
        }

        public string external_id__v
        {
            get { return _external_id__v; }
            set
            {
                if (_external_id__v != value)
                {
                    _external_id__v = value;
                    RaisePropertyChanged(nameof(external_id__v));
                }
            }
        }

        public DateTime? last_calculated__v
        {
            get { return _last_calculated__v; }
            set
            {
                // DateTime? equality compares ticks only and ignores Kind, so assigning the same
                // tick value with a different Kind counts as unchanged: the field keeps the old
                // Kind and nothing is raised.
                if (_last_calculated__v != value)
                {
                    _last_calculated__v = value;
                    RaisePropertyChanged(nameof(last_calculated__v));
                }
            }
        }

        public string product_name__v
        {
            get { return _product_name__v; }
            set
            {
                if (_product_name__v != value)
                {
                    _product_name__v = value;
                    RaisePropertyChanged(nameof(product_name__v));
                }
            }
        }

        /// <summary>
        /// Activity counts are nullable ints, so a missing figure differs from a true zero and
        /// callers must handle null before doing arithmetic.
        /// </summary>
        public int? product_actual_activity__v
        {
            get { return _product_actual_activity__v; }
            set
            {
                if (_product_actual_activity__v != value)
                {
                    _product_actual_activity__v = value;
                    RaisePropertyChanged(nameof(product_actual_activity__v));
                }
            }
        }

        public int? product_activity_goal__v
        {
            get { return _product_activity_goal__v; }
            set
            {
                if (_product_activity_goal__v != value)
                {
                    _product_activity_goal__v = value;
                    RaisePropertyChanged(nameof(product_activity_goal__v));
                }
            }
        }

        public int? product_activity_max__v
        {
            get { return _product_activity_max__v; }
            set
            {
                if (_product_activity_max__v != value)
                {
                    _product_activity_max__v = value;
                    RaisePropertyChanged(nameof(product_activity_max__v));
                }
            }
        }

        public int? product_activity_remaining__v
        {
            get { return _product_activity_remaining__v; }
            set
            {
                if (_product_activity_remaining__v != value)
                {
                    _product_activity_remaining__v = value;
                    RaisePropertyChanged(nameof(product_activity_remaining__v));
                }
            }
        }

        /// <summary>
        /// Attainment and interaction values are nullable decimals; a null means no value and
        /// should not be shown as zero.
        /// </summary>
        public decimal? product_attainment__v
        {
            get { return _product_attainment__v; }
            set
            {
                // Decimal equality ignores scale: 1.0m and 1.00m are equal, so assigning 1.00m
                // over 1.0m keeps the stored 1.0m and raises nothing, and a display that shows
                // trailing zeros will not change.
                if (_product_attainment__v != value)
                {
                    _product_attainment__v = value;
                    RaisePropertyChanged(nameof(product_attainment__v));
                }
            }
        }

        public decimal? product_interactions_actual__v
        {
            get { return _product_interactions_actual__v; }
            set
            {
                if (_product_interactions_actual__v != value)
                {
                    _product_interactions_actual__v = value;
                    RaisePropertyChanged(nameof(product_interactions_actual__v));
                }
            }
        }

        public decimal? product_interactions_earned__v
        {
            get { return _product_interactions_earned__v; }
            set
            {
                if (_product_interactions_earned__v != value)
                {
                    _product_interactions_earned__v = value;
                    RaisePropertyChanged(nameof(product_interactions_earned__v));
                }
            }
        }

        public decimal? product_interactions_goal__v
        {
            get { return _product_interactions_goal__v; }
            set
            {
                if (_product_interactions_goal__v != value)
                {
                    _product_interactions_goal__v = value;
                    RaisePropertyChanged(nameof(product_interactions_goal__v));
                }
            }
        }

        public string product_status__v
        {
            get { return _product_status__v; }
            set
            {
                // Status strings are compared the same way as the other strings, case-sensitively,
                // so assigning a value that differs only in letter case stores it and raises a
                // change.
                if (_product_status__v != value)
                {
                    _product_status__v = value;
                    RaisePropertyChanged(nameof(product_status__v));
                }
            }
        }

        /// <summary>
        /// The team_ members repeat the product_ members for the team level; keep both groups in
        /// step when adding a field.
        /// </summary>
        public int? team_product_actual_activity__v
        {
            get { return _team_product_actual_activity__v; }
            set
            {
                if (_team_product_actual_activity__v != value)
                {
                    // Team setters follow the same test, store and notify pattern as the product
                    // setters, so a team figure that is set to its current value raises nothing.
                    _team_product_actual_activity__v = value;
                    RaisePropertyChanged(nameof(team_product_actual_activity__v));
                }
            }
        }

        public int? team_product_activity_goal__v
        {
            get { return _team_product_activity_goal__v; }
            set
            {
                if (_team_product_activity_goal__v != value)
                {
                    _team_product_activity_goal__v = value;
                    RaisePropertyChanged(nameof(team_product_activity_goal__v));
                }
            }
        }

        public int? team_product_activity_max__v
        {
            get { return _team_product_activity_max__v; }
            set
            {
                if (_team_product_activity_max__v != value)
                {
                    _team_product_activity_max__v = value;
                    RaisePropertyChanged(nameof(team_product_activity_max__v));
                }
            }
        }

        public int? team_product_activity_remaining__v
        {
            get { return _team_product_activity_remaining__v; }
            set
            {
                if (_team_product_activity_remaining__v != value)
                {
                    _team_product_activity_remaining__v = value;
                    RaisePropertyChanged(nameof(team_product_activity_remaining__v));
                }
            }
        }

        public decimal? team_product_attainment__v
        {
            get { return _team_product_attainment__v; }
            set
            {
                if (_team_product_attainment__v != value)
                {
                    _team_product_attainment__v = value;
                    RaisePropertyChanged(nameof(team_product_attainment__v));
                }
            }
        }

        public decimal? team_product_interactions_actual__v
        {
            get { return _team_product_interactions_actual__v; }
            set
            {
                if (_team_product_interactions_actual__v != value)
                {
                    _team_product_interactions_actual__v = value;
                    RaisePropertyChanged(nameof(team_product_interactions_actual__v));
                }
            }
        }

        public decimal? team_product_interactions_earned__v
        {
            get { return _team_product_interactions_earned__v; }
            set
            {
                if (_team_product_interactions_earned__v != value)
                {
                    _team_product_interactions_earned__v = value;
                    RaisePropertyChanged(nameof(team_product_interactions_earned__v));
                }
            }
        }

        public decimal? team_product_interactions_goal__v
        {
            get { return _team_product_interactions_goal__v; }
            set
            {
                if (_team_product_interactions_goal__v != value)
                {
                    _team_product_interactions_goal__v = value;
                    RaisePropertyChanged(nameof(team_product_interactions_goal__v));
                }
            }
        }

        public string team_product_status__v
        {
            get { return _team_product_status__v; }
            set
            {
                if (_team_product_status__v != value)
                {
                    _team_product_status__v = value;
                    RaisePropertyChanged(nameof(team_product_status__v));
                }
            }
        }

        public string vexternal_id__v
        {
            get { return _vexternal_id__v; }
            set
            {
                // vexternal_id__v is the last member whose setter checks for a change; any new
                // member added below this point falls into the group that notifies on every
                // assignment unless it is written otherwise.
                if (_vexternal_id__v != value)
                {
                    _vexternal_id__v = value;
                    RaisePropertyChanged(nameof(vexternal_id__v));
                }
            }
        }

        /// <summary>
        /// From here on the setters raise PropertyChanged on every assignment, even when the value
        /// is unchanged, so bindings refresh each time.
        /// </summary>
        public string GroupedProductChannelDiplayHeader
        {
            get { return _GroupedProductChannelDiplayHeader; }
            // Assigning the same header text twice stores it twice and raises PropertyChanged
            // twice, so handlers on this property must cope with repeated notifications carrying
            // no new value.
            set { _GroupedProductChannelDiplayHeader = value; RaisePropertyChanged(nameof(GroupedProductChannelDiplayHeader)); }
        }

        public string detail_group__v
        {
            get { return _detail_group__v; }
            // Like the header, this notifies even when the value is unchanged, so reloading a row
            // with identical data still refreshes any control bound to it.
            set { _detail_group__v = value; RaisePropertyChanged(nameof(detail_group__v)); }
        }

        public string product__v
        {
            get { return _product__v; }
            set { _product__v = value; RaisePropertyChanged(nameof(product__v)); }
        }

        public string cycle_channel__v
        {
            get { return _cycle_channel__v; }
            set { _cycle_channel__v = value; RaisePropertyChanged(nameof(cycle_channel__v)); }
        }

        public string channel_object__v
        {
            get { return _channel_object__v; }
            set { _channel_object__v = value; RaisePropertyChanged(nameof(channel_object__v)); }
        }

        // The channel's place in the plan's channel order, which the target grid sorts its column sets
        // by; RepoMCCP.GetMCCPProducts does not select it, so it is null there.
        public string channel_sequence__v { get; set; }

        public string cycle_plan_target__v
        {
            get { return _cycle_plan_target__v; }
            set { _cycle_plan_target__v = value; RaisePropertyChanged(nameof(cycle_plan_target__v)); }
        }

        public DateTime? last_activity_datetime__v
        {
            get { return _last_activity_datetime__v; }
            // Only last_activity_datetime__v is named here; a binding to
            // zvod_last_activity_date__v gets no notice from this setter and shows a fresh value
            // only when it reads the getter again.
            set { _last_activity_datetime__v = value; RaisePropertyChanged(nameof(last_activity_datetime__v)); }
        }

        public DateTime? last_activity_date__v
        {
            get { return _last_activity_date__v; }
            set { _last_activity_date__v = value; RaisePropertyChanged(nameof(last_activity_date__v)); }      
        }

        /// <summary>
        /// Read-only last activity date: the date part of the datetime when present, otherwise the
        /// date-only field. Example: datetime 2:30 PM on a day with a date field set to the day
        /// before returns the later day at midnight. Null only when both are null.
        /// </summary>
        public DateTime? zvod_last_activity_date__v
        {
            get
            {
                // The datetime is checked first so its date takes precedence over the separate
                // date field.
                if (last_activity_datetime__v.HasValue)
                    return last_activity_datetime__v.Value.Date;
                // The date-only field is returned exactly as stored, without .Date, so any time
                // part it carries passes through unchanged in this fallback case.
                return last_activity_date__v;
            }
        }

        public DateTime? team_last_activity_datetime__v
        {
            get { return _team_last_activity_datetime__v; }
            // As with the user fields, this raises only its own name and not
            // zvod_team_last_activity_date__v, which depends on it.
            set { _team_last_activity_datetime__v = value; RaisePropertyChanged(nameof(team_last_activity_datetime__v)); }
        }

        public DateTime? team_last_activity_date__v
        {
            get { return _team_last_activity_date__v; }
            set { _team_last_activity_date__v = value; RaisePropertyChanged(nameof(team_last_activity_date__v)); }
        }

        /// <summary>
        /// The same fallback as zvod_last_activity_date__v, applied to the team fields.
        /// </summary>
        public DateTime? zvod_team_last_activity_date__v
        {
            get
            {
                // .Date drops the time of day and keeps Kind, so a team datetime of 11:45 PM on
                // some day yields that same day at midnight with the original Kind.
                if (team_last_activity_datetime__v.HasValue)
                    return team_last_activity_datetime__v.Value.Date;
                // Returned as stored when the team datetime is null; the result is null only when
                // both team fields are null.
                return team_last_activity_date__v;
            }
        }
    }
}
