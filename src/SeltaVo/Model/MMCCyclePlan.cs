/*
 * Represents one mc_cycle_plan__v record as an SObject carrying dates, day counts, thresholds,
 * attainment figures and status strings for the plan, its products and its team. Every setter
 * follows one pattern: compare with the stored value, store it, then raise a notification named
 * after the property, so an equal assignment produces no event. Nullable numbers and dates use
 * lifted comparison, which treats null as different from any value. No property is derived from
 * another, so related figures stay consistent only if callers set them together. A nested enum
 * lists three status names, and no code here ties it to the string status property.
 */
using System;
using SeltaVo.Model;

namespace SeltaVo.Model
{
    public class MMCCyclePlan : SObject
    {
        /// <summary>
        /// ToString on a member returns its name verbatim, e.g. planned__v gives "planned__v", and
        /// Enum.Parse matches these three names case-sensitively unless ignoreCase is passed.
        /// </summary>
        public enum MCCyclePlanStatus
        {
            completed__v,

            in_progress__v,

            planned__v
        }
        public MMCCyclePlan()
        {
            // The inherited SObjName is set before any property is assigned.
            this.SObjName = "mc_cycle_plan__v";
        }

        #region Properties

        /// <summary>
        /// Null means no start date; the lifted comparison below treats null to a date, a date to
        /// null, or one date to another as changes that notify, while null to null does not.
        /// </summary>
        private DateTime? _start_date__v;
        public DateTime? start_date__v
        {
            get => _start_date__v;
            set
            {
                if (this._start_date__v != value)
                {
                    this._start_date__v = value;
                    this.RaisePropertyChanged("start_date__v");
                }
            }
        }

        /// <summary>
        /// Nothing checks that this falls on or after start_date__v; either date can be set alone
        /// and in any order.
        /// </summary>
        private DateTime? _end_date__v;
        public DateTime? end_date__v
        {
            get => _end_date__v;
            set
            {
                if (this._end_date__v != value)
                {
                    this._end_date__v = value;
                    this.RaisePropertyChanged("end_date__v");
                }
            }
        }

        /// <summary>
        /// Non-nullable, so it starts at 0 and cannot express a missing value; assigning 0 to a
        /// fresh instance raises no event because the value is unchanged.
        /// </summary>
        private decimal _percent_cycle_completed__v;
        public decimal percent_cycle_completed__v
        {
            get => _percent_cycle_completed__v;
            set
            {
                if (_percent_cycle_completed__v != value)
                {
                    _percent_cycle_completed__v = value;
                    this.RaisePropertyChanged("percent_cycle_completed__v");
                }
            }
        }

        /// <summary>
        /// Decimal equality ignores trailing zeros, so changing 1.0 to 1.00 compares equal, raises
        /// nothing and keeps the stored 1.0.
        /// </summary>
        private decimal? _channel_interaction_attainment__v;
        public decimal? channel_interaction_attainment__v
        {
            get => _channel_interaction_attainment__v;
            set
            {
                if (_channel_interaction_attainment__v != value)
                {
                    _channel_interaction_attainment__v = value;
                    this.RaisePropertyChanged("channel_interaction_attainment__v");
                }
            }
        }

        /// <summary>
        /// Earned and goal are stored separately and the attainment above is not computed from
        /// them, so the three channel figures can disagree.
        /// </summary>
        private decimal? _channel_interactions_earned__v;
        public decimal? channel_interactions_earned__v
        {
            get => _channel_interactions_earned__v;
            set
            {
                if (_channel_interactions_earned__v != value)
                {
                    _channel_interactions_earned__v = value;
                    this.RaisePropertyChanged("channel_interactions_earned__v");
                }
            }
        }

        /// <summary>
        /// Null and 0 are different states here: changing null to 0 notifies because lifted !=
        /// finds them unequal.
        /// </summary>
        private decimal? _channel_interactions_goal__v;
        public decimal? channel_interactions_goal__v
        {
            get => _channel_interactions_goal__v;
            set
            {
                if (_channel_interactions_goal__v != value)
                {
                    _channel_interactions_goal__v = value;
                    this.RaisePropertyChanged("channel_interactions_goal__v");
                }
            }
        }

        /// <summary>
        /// String != is ordinal and case-sensitive, so changing "Planned" to "planned" counts as a
        /// change and notifies.
        /// </summary>
        private string _channel_interaction_status__v;
        public string channel_interaction_status__v
        {
            get => _channel_interaction_status__v;
            set
            {
                if (this._channel_interaction_status__v != value)
                {
                    this._channel_interaction_status__v = value;
                    this.RaisePropertyChanged("channel_interaction_status__v");
                }
            }
        }

        /// <summary>
        /// Stored as given; setting it performs no lookup or validation.
        /// </summary>
        private string _cycle__v;
        public string cycle__v
        {
            get => _cycle__v;
            set
            {
                if (this._cycle__v != value)
                {
                    this._cycle__v = value;
                    this.RaisePropertyChanged("cycle__v");
                }
            }
        }

        /// <summary>
        /// Typed as long, unlike the int day counts. The notification literal repeats the property
        /// name with its exact casing, so a rename that leaves the literal behind would notify
        /// under a stale name.
        /// </summary>
        private long _Cycle_Under_Reached_Threshold__c;
        public long Cycle_Under_Reached_Threshold__c
        {
            get => _Cycle_Under_Reached_Threshold__c;
            set
            {
                if (this._Cycle_Under_Reached_Threshold__c != value)
                {
                    this._Cycle_Under_Reached_Threshold__c = value;
                    this.RaisePropertyChanged("Cycle_Under_Reached_Threshold__c");
                }
            }
        }

        /// <summary>
        /// No ordering against Cycle_Under_Reached_Threshold__c is enforced; each threshold is set
        /// independently.
        /// </summary>
        private long _Cycle_Over_Reached_Threshold__c;
        public long Cycle_Over_Reached_Threshold__c
        {
            get => _Cycle_Over_Reached_Threshold__c;
            set
            {
                if (this._Cycle_Over_Reached_Threshold__c != value)
                {
                    this._Cycle_Over_Reached_Threshold__c = value;
                    this.RaisePropertyChanged("Cycle_Over_Reached_Threshold__c");
                }
            }
        }

        /// <summary>
        /// Not recomputed from the dates, e.g. moving end_date__v leaves this at its old value
        /// until a caller sets it.
        /// </summary>
        private int _days_remaining__v;
        public int days_remaining__v
        {
            get => _days_remaining__v;
            set
            {
                if (this._days_remaining__v != value)
                {
                    this._days_remaining__v = value;
                    this.RaisePropertyChanged("days_remaining__v");
                }
            }
        }

        /// <summary>
        /// Defaults to 0, so a ratio of remaining to total days must handle a zero divisor.
        /// </summary>
        private int _days_total__v;
        public int days_total__v
        {
            get => _days_total__v;
            set
            {
                if (this._days_total__v != value)
                {
                    this._days_total__v = value;
                    this.RaisePropertyChanged("days_total__v");
                }
            }
        }

        /// <summary>
        /// Null and empty string are distinct values, so switching between them notifies.
        /// </summary>
        private string _description__v;
        public string description__v
        {
            get => _description__v;
            set
            {
                if (this._description__v != value)
                {
                    this._description__v = value;
                    this.RaisePropertyChanged("description__v");
                }
            }
        }

        /// <summary>
        /// Independent of vexternal_id__v; setting one leaves the other untouched.
        /// </summary>
        private string _external_id__v;
        public string external_id__v
        {
            get => _external_id__v;
            set
            {
                if (this._external_id__v != value)
                {
                    this._external_id__v = value;
                    this.RaisePropertyChanged("external_id__v");
                }
            }
        }

        /// <summary>
        /// DateTime equality compares ticks only, so two values that differ only in Kind count as
        /// equal and raise nothing.
        /// </summary>
        private DateTime? _last_calculated__v;
        public DateTime? last_calculated__v
        {
            get => _last_calculated__v;
            set
            {
                if (this._last_calculated__v != value)
                {
                    this._last_calculated__v = value;
                    this.RaisePropertyChanged("last_calculated__v");
                }
            }
        }

        /// <summary>
        /// Defaults to false. The flag is only stored; no setter in this class checks it before
        /// accepting a change.
        /// </summary>
        private bool _lock__v;
        public bool lock__v
        {
            get => _lock__v;
            set
            {
                if (this._lock__v != value)
                {
                    this._lock__v = value;
                    this.RaisePropertyChanged("lock__v");
                }
            }
        }

        /// <summary>
        /// Product figures follow the same pattern as the channel ones: attainment, earned and goal
        /// are nullable decimals with lifted comparison and are not derived from one another.
        /// </summary>
        private decimal? _product_interaction_attainment__v;
        public decimal? product_interaction_attainment__v
        {
            get => _product_interaction_attainment__v;
            set
            {
                if (this._product_interaction_attainment__v != value)
                {
                    this._product_interaction_attainment__v = value;
                    this.RaisePropertyChanged("product_interaction_attainment__v");
                }
            }
        }

        /// <summary>
        /// Like the channel earned value, null to 0 is a change and notifies.
        /// </summary>
        private decimal? _product_interactions_earned__v;
        public decimal? product_interactions_earned__v
        {
            get => _product_interactions_earned__v;
            set
            {
                if (this._product_interactions_earned__v != value)
                {
                    this._product_interactions_earned__v = value;
                    this.RaisePropertyChanged("product_interactions_earned__v");
                }
            }
        }

        /// <summary>
        /// Stored independently of earned; nothing here keeps earned at or below goal.
        /// </summary>
        private decimal? _product_interactions_goal__v;
        public decimal? product_interactions_goal__v
        {
            get => _product_interactions_goal__v;
            set
            {
                if (this._product_interactions_goal__v != value)
                {
                    this._product_interactions_goal__v = value;
                    this.RaisePropertyChanged("product_interactions_goal__v");
                }
            }
        }

        /// <summary>
        /// Case-sensitive comparison applies, as for the channel status.
        /// </summary>
        private string _product_interaction_status__v;
        public string product_interaction_status__v
        {
            get => _product_interaction_status__v;
            set
            {
                if (this._product_interaction_status__v != value)
                {
                    this._product_interaction_status__v = value;
                    this.RaisePropertyChanged("product_interaction_status__v");
                }
            }
        }

        /// <summary>
        /// Typed as string, not MCCyclePlanStatus, so any text is accepted, including values
        /// outside the enum's three names.
        /// </summary>
        private string _mc_cycle_plan_status__v;

        public string mc_cycle_plan_status__v
        {
            get => _mc_cycle_plan_status__v;
            set
            {
                if (this._mc_cycle_plan_status__v != value)
                {
                    this._mc_cycle_plan_status__v = value;
                    this.RaisePropertyChanged("mc_cycle_plan_status__v");
                }
            }
        }
        
        /// <summary>
        /// Team figures are a third set beside the plan's own channel and product figures; none is
        /// summed from the others in this class.
        /// </summary>
        private decimal? _team_channel_attainment__v;
        public decimal? team_channel_attainment__v
        {
            get => _team_channel_attainment__v;
            set
            {
                if (_team_channel_attainment__v != value)
                {
                    _team_channel_attainment__v = value;
                    this.RaisePropertyChanged("team_channel_attainment__v");
                }
            }
        }

        /// <summary>
        /// Null to a value, or one value to another, notifies; an equal decimal with different
        /// trailing zeros does not.
        /// </summary>
        private decimal? _team_channel_interactions_earned__v;
        public decimal? team_channel_interactions_earned__v
        {
            get => _team_channel_interactions_earned__v;
            set
            {
                if (_team_channel_interactions_earned__v != value)
                {
                    _team_channel_interactions_earned__v = value;
                    this.RaisePropertyChanged("team_channel_interactions_earned__v");
                }
            }
        }

        /// <summary>
        /// Independent of team_channel_interactions_earned__v; no check ties goal to earned.
        /// </summary>
        private decimal? _team_channel_interactions_goal__v;
        public decimal? team_channel_interactions_goal__v
        {
            get => _team_channel_interactions_goal__v;
            set
            {
                if (_team_channel_interactions_goal__v != value)
                {
                    _team_channel_interactions_goal__v = value;
                    this.RaisePropertyChanged("team_channel_interactions_goal__v");
                }
            }
        }

        /// <summary>
        /// Free text compared ordinally; an equal string raises nothing.
        /// </summary>
        private string _team_channel_status__v;
        public string team_channel_status__v
        {
            get => _team_channel_status__v;
            set
            {
                if (this._team_channel_status__v != value)
                {
                    this._team_channel_status__v = value;
                    this.RaisePropertyChanged("team_channel_status__v");
                }
            }
        }

        /// <summary>
        /// The team product figures repeat the team channel pattern with the same null and equality
        /// rules.
        /// </summary>
        private decimal? _team_product_attainment__v;
        public decimal? team_product_attainment__v
        {
            get => _team_product_attainment__v;
            set
            {
                if (_team_product_attainment__v != value)
                {
                    _team_product_attainment__v = value;
                    this.RaisePropertyChanged("team_product_attainment__v");
                }
            }
        }

        private decimal? _team_product_interactions_earned__v;
        public decimal? team_product_interactions_earned__v
        {
            get => _team_product_interactions_earned__v;
            set
            {
                if (_team_product_interactions_earned__v != value)
                {
                    _team_product_interactions_earned__v = value;
                    this.RaisePropertyChanged("team_product_interactions_earned__v");
                }
            }
        }

        private decimal? _team_product_interactions_goal__v;
        public decimal? team_product_interactions_goal__v
        {
            get => _team_product_interactions_goal__v;
            set
            {
                if (_team_product_interactions_goal__v != value)
                {
                    _team_product_interactions_goal__v = value;
                    this.RaisePropertyChanged("team_product_interactions_goal__v");
                }
            }
        }

        /// <summary>
        /// Null and empty string count as different statuses here.
        /// </summary>
        private string _team_product_status__v;
        public string team_product_status__v
        {
            get => _team_product_status__v;
            set
            {
                if (this._team_product_status__v != value)
                {
                    this._team_product_status__v = value;
                    this.RaisePropertyChanged("team_product_status__v");
                }
            }
        }

        /// <summary>
        /// Stored as given with no validation.
        /// </summary>
        private string _territory__v;
        public string territory__v
        {
            get => _territory__v;
            set
            {
                if (this._territory__v != value)
                {
                    this._territory__v = value;
                    this.RaisePropertyChanged("territory__v");
                }
            }
        }
        
        /// <summary>
        /// Separate from external_id__v, and each notifies under its own name.
        /// </summary>
        private string _vexternal_id__v;
        public string vexternal_id__v
        {
            get => _vexternal_id__v;
            set
            {
                if (this._vexternal_id__v != value)
                {
                    this._vexternal_id__v = value;
                    this.RaisePropertyChanged("vexternal_id__v");
                }
            }
        }

        #endregion
    }
}
