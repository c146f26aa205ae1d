/*
 * A data object whose SObjName is "mc_cycle_plan_summary__v", with one backing field per property.
 * Each setter stores the value and raises a change notification only when the new value differs
 * from the stored one. FieldsToNotClone adds the status field to the base class's exclusions.
 * Non-nullable decimals start at 0, while the nullable attainment values and the timestamp start
 * as null.
 */
using System;
using System.Collections.Generic;

namespace SeltaVo.Model.MCCP
{
    public class MMCCyclePlanSummary : SObject
    {
        private decimal _percent_all_goals__v;

        private decimal? _attainment__v;

        private string _cycle_channel__v;

        private string _cycle_plan__v;

        private string _detail_group__v;

        private decimal _interactions_earned__v;

        private decimal _interactions_goal__v;

        private DateTime? _last_calculated__v;

        private string _product__v;

        private string _mc_cycle_plan_summary_status__v;

        private string _summary_for__v;

        private decimal? _team_attainment__v;

        private decimal _team_interactions_earned__v;

        private string _team_status__v;

        private string _tortenex_external_id__v;

        public MMCCyclePlanSummary()
        {
            // Fixes the object name on construction; the property setters never change it.
            SObjName = "mc_cycle_plan_summary__v";
        }

        public decimal percent_all_goals__v
        {
            get { return _percent_all_goals__v; }
            set
            {
                // Assigning the value already held, such as 0.5 over 0.5, raises no notification.
                if (_percent_all_goals__v != value)
                {
                    _percent_all_goals__v = value;
                    RaisePropertyChanged(nameof(percent_all_goals__v));
                }
            }
        }

        public decimal? attainment__v
        {
            get { return _attainment__v; }
            set
            {
                // Lifted comparison: null over null is equal and raises nothing, but 0 over null
                // differs and raises a notification.
                if (_attainment__v != value)
                {
                    _attainment__v = value;
                    RaisePropertyChanged(nameof(attainment__v));
                }
            }
        }

        public string cycle_channel__v
        {
            get { return _cycle_channel__v; }
            set
            {
                // String != compares text, so a separate string with the same characters raises no
                // notification.
                if (_cycle_channel__v != value)
                {
                    _cycle_channel__v = value;
                    RaisePropertyChanged(nameof(cycle_channel__v));
                }
            }
        }

        public string cycle_plan__v
        {
            get { return _cycle_plan__v; }
            set
            {
                if (_cycle_plan__v != value)
                {
                    _cycle_plan__v = value;
                    RaisePropertyChanged(nameof(cycle_plan__v));
                }
            }
        }

        public string detail_group__v
        {
            get { return _detail_group__v; }
            set
            {
                if (_detail_group__v != value)
                {
                    _detail_group__v = value;
                    RaisePropertyChanged(nameof(detail_group__v));
                }
            }
        }

        public decimal interactions_earned__v
        {
            get { return _interactions_earned__v; }
            set
            {
                if (_interactions_earned__v != value)
                {
                    _interactions_earned__v = value;
                    RaisePropertyChanged(nameof(interactions_earned__v));
                }
            }
        }

        public decimal interactions_goal__v
        {
            get { return _interactions_goal__v; }
            set
            {
                if (_interactions_goal__v != value)
                {
                    _interactions_goal__v = value;
                    RaisePropertyChanged(nameof(interactions_goal__v));
                }
            }
        }

        public DateTime? last_calculated__v
        {
            get { return _last_calculated__v; }
            set
            {
                // Null and any date differ, so clearing a set timestamp raises a notification.
                if (_last_calculated__v != value)
                {
                    _last_calculated__v = value;
                    RaisePropertyChanged(nameof(last_calculated__v));
                }
            }
        }

        public string product__v
        {
            get { return _product__v; }
            set
            {
                if (_product__v != value)
                {
                    _product__v = value;
                    RaisePropertyChanged(nameof(product__v));
                }
            }
        }

        public string mc_cycle_plan_summary_status__v
        {
            get { return _mc_cycle_plan_summary_status__v; }
            set
            {
                if (_mc_cycle_plan_summary_status__v != value)
                {
                    _mc_cycle_plan_summary_status__v = value;
                    RaisePropertyChanged(nameof(mc_cycle_plan_summary_status__v));
                }
            }
        }

        public string summary_for__v
        {
            get { return _summary_for__v; }
            set
            {
                if (_summary_for__v != value)
                {
                    _summary_for__v = value;
                    RaisePropertyChanged(nameof(summary_for__v));
                }
            }
        }

        public decimal? team_attainment__v
        {
            get { return _team_attainment__v; }
            set
            {
                // Same null handling as attainment__v: only a real change in value or in null-ness
                // raises a notification.
                if (_team_attainment__v != value)
                {
                    _team_attainment__v = value;
                    RaisePropertyChanged(nameof(team_attainment__v));
                }
            }
        }

        public decimal team_interactions_earned__v
        {
            get { return _team_interactions_earned__v; }
            set
            {
                if (_team_interactions_earned__v != value)
                {
                    _team_interactions_earned__v = value;
                    RaisePropertyChanged(nameof(team_interactions_earned__v));
                }
            }
        }

        public string team_status__v
        {
            get { return _team_status__v; }
            set
            {
                if (_team_status__v != value)
                {
                    _team_status__v = value;
                    RaisePropertyChanged(nameof(team_status__v));
                }
            }
        }

        public string tortenex_external_id__v
        {
            get { return _tortenex_external_id__v; }
            set
            {
                if (_tortenex_external_id__v != value)
                {
                    _tortenex_external_id__v = value;
                    RaisePropertyChanged(nameof(tortenex_external_id__v));
                }
            }
        }


        /// <summary>
        /// The field is named by a literal rather than nameof, so renaming the property means
        /// updating this string by hand.
        /// </summary>
        public override HashSet<string> FieldsToNotClone
        {
            get
            {
                // Extends the base class's set instead of starting a new one, so the base
                // exclusions still apply.
                var fields = base.FieldsToNotClone;
                fields.Add("mc_cycle_plan_summary_status__v");
                return fields;
            }
        }
    }
}
