/*
 * Represents one mc_cycle_plan_target__v record as an SObject with channel, product and team
 * figures, statuses, names and child-account fields. Unlike MMCCyclePlan, every setter here stores
 * the value and raises a change notification unconditionally, so assigning the current value again
 * still fires an event. Two read-only properties gate child-account handling: a static one checks
 * a settings switch and the existence of four fields in the object's metadata, and an instance one
 * also requires a non-empty location__v.
 */
using System;
using SeltaVo.Model;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Settings;

namespace SeltaVo.Model
{
    public class MMCCyclePlanTarget : SObject
    {
        public MMCCyclePlanTarget()
        {
            // The inherited object name uses the same literal that IsChildAccountSupported passes
            // to its field checks, so the two must change together.
            this.SObjName = "mc_cycle_plan_target__v";
        }

        #region Properties
        /// <summary>
        /// No setter in this class has an equality check, so loading a record raises one
        /// notification per assignment even when nothing changes.
        /// </summary>
        private string _cycle_Plan;
        public string cycle_plan__v
        {
            get => _cycle_Plan;
            set
            {
                _cycle_Plan = value;
                this.RaisePropertyChanged("cycle_plan__v");
            }
        }

        /// <summary>
        /// Nullable: null means not set and is distinct from 0.
        /// </summary>
        private decimal? _channel_Attainment;
        public decimal? channel_attainment__v
        {
            get => _channel_Attainment;
            set
            {
                _channel_Attainment = value;
                this.RaisePropertyChanged("channel_attainment__v");
            }
        }

        /// <summary>
        /// Stored as given; this property does not update channel_interactions_remaining__v.
        /// </summary>
        private decimal? _channel_Interactions_Actual;
        public decimal? channel_interactions_actual__v
        {
            get => _channel_Interactions_Actual;
            set
            {
                _channel_Interactions_Actual = value;
                this.RaisePropertyChanged("channel_interactions_actual__v");
            }
        }

        private decimal? _channel_Interactions_Earned;
        public decimal? channel_interactions_earned__v
        {
            get => _channel_Interactions_Earned;
            set
            {
                _channel_Interactions_Earned = value;
                this.RaisePropertyChanged("channel_interactions_earned__v");
            }
        }

        private decimal? _channel_Interactions_Goal;
        public decimal? channel_interactions_goal__v
        {
            get => _channel_Interactions_Goal;
            set
            {
                _channel_Interactions_Goal = value;
                this.RaisePropertyChanged("channel_interactions_goal__v");
            }
        }

        /// <summary>
        /// Max and remaining are plain decimals that default to 0 rather than null, unlike the
        /// nullable figures around them.
        /// </summary>
        private decimal _channel_Interactions_Max;
        public decimal channel_interactions_max__v
        {
            get => _channel_Interactions_Max;
            set
            {
                _channel_Interactions_Max = value;
                this.RaisePropertyChanged("channel_interactions_max__v");
            }
        }

        /// <summary>
        /// Not computed from max and actual; it holds whatever was last assigned, e.g. max 10 and
        /// actual 4 do not produce 6 by themselves.
        /// </summary>
        private decimal _channel_Interactions_Remaining;
        public decimal channel_interactions_remaining__v
        {
            get => _channel_Interactions_Remaining;
            set
            {
                _channel_Interactions_Remaining = value;
                this.RaisePropertyChanged("channel_interactions_remaining__v");
            }
        }

        /// <summary>
        /// Independent of vexternal_id__v; each is set on its own.
        /// </summary>
        private string _external_Id;
        public string external_id__v
        {
            get => _external_Id;
            set
            {
                _external_Id = value;
                this.RaisePropertyChanged("external_id__v");
            }
        }

        /// <summary>
        /// Assigning the same timestamp again still notifies.
        /// </summary>
        private DateTime? _last_Calculated;
        public DateTime? last_calculated__v
        {
            get => _last_Calculated;
            set
            {
                _last_Calculated = value;
                this.RaisePropertyChanged("last_calculated__v");
            }
        }

        /// <summary>
        /// The product figures are nullable and independent; attainment is not derived from earned
        /// and goal here.
        /// </summary>
        private decimal? _product_Attainment;
        public decimal? product_attainment__v
        {
            get => _product_Attainment;
            set
            {
                _product_Attainment = value;
                this.RaisePropertyChanged("product_attainment__v");
            }
        }

        private decimal? _product_Interactions_Earned;
        public decimal? product_interactions_earned__v
        {
            get => _product_Interactions_Earned;
            set
            {
                _product_Interactions_Earned = value;
                this.RaisePropertyChanged("product_interactions_earned__v");
            }
        }

        private decimal? _product_Interactions_Goal;
        public decimal? product_interactions_goal__v
        {
            get => _product_Interactions_Goal;
            set
            {
                _product_Interactions_Goal = value;
                this.RaisePropertyChanged("product_interactions_goal__v");
            }
        }

        /// <summary>
        /// Free text with no validation; any string, null included, is accepted.
        /// </summary>
        private string _mc_cycle_plan_target_status__v;
        public string mc_cycle_plan_target_status__v
        {
            get => _mc_cycle_plan_target_status__v;
            set
            {
                _mc_cycle_plan_target_status__v = value;
                this.RaisePropertyChanged("mc_cycle_plan_target_status__v");
            }
        }

        private string _target;
        public string target__v
        {
            get => _target;
            set
            {
                _target = value;
                this.RaisePropertyChanged("target__v");
            }
        }

        private string _vexternal_Id;
        public string vexternal_id__v
        {
            get => _vexternal_Id;
            set
            {
                _vexternal_Id = value;
                this.RaisePropertyChanged("vexternal_id__v");
            }
        }

        /// <summary>
        /// Channel and product statuses are separate strings that are set independently.
        /// </summary>
        private string _channel_Status;
        public string channel_status__v
        {
            get => _channel_Status;
            set
            {
                _channel_Status = value;
                this.RaisePropertyChanged("channel_status__v");
            }
        }

        private string _product_Status;
        public string product_status__v
        {
            get => _product_Status;
            set
            {
                _product_Status = value;
                this.RaisePropertyChanged("product_status__v");
            }
        }

        /// <summary>
        /// Stored values, not resolved from cycle_plan__v; they change only when assigned.
        /// </summary>
        private string _cycle_Plan_Name;
        public string Cycle_Plan_Name__c
        {
            get => _cycle_Plan_Name;
            set
            {
                _cycle_Plan_Name = value;
                this.RaisePropertyChanged("Cycle_Plan_Name__c");
            }
        }

        /// <summary>
        /// Likewise not looked up from target__v.
        /// </summary>
        private string _target_Name;
        public string Target_Name__c
        {
            get => _target_Name;
            set
            {
                _target_Name = value;
                this.RaisePropertyChanged("Target_Name__c");
            }
        }

        /// <summary>
        /// Team figures are kept separately from the target's own figures and none is summed from
        /// them here.
        /// </summary>
        private decimal? _team_Channel_Attainment;
        public decimal? team_channel_attainment__v
        {
            get => _team_Channel_Attainment;
            set
            {
                _team_Channel_Attainment = value;
                this.RaisePropertyChanged("team_channel_attainment__v");
            }
        }

        private decimal? _team_Channel_Interactions_Actual;
        public decimal? team_channel_interactions_actual__v
        {
            get => _team_Channel_Interactions_Actual;
            set
            {
                _team_Channel_Interactions_Actual = value;
                this.RaisePropertyChanged("team_channel_interactions_actual__v");
            }
        }

        private decimal? _team_Channel_Interactions_Earned;
        public decimal? team_channel_interactions_earned__v
        {
            get => _team_Channel_Interactions_Earned;
            set
            {
                _team_Channel_Interactions_Earned = value;
                this.RaisePropertyChanged("team_channel_interactions_earned__v");
            }
        }

        private decimal? _team_Channel_Interactions_Goal;
        public decimal? team_channel_interactions_goal__v
        {
            get => _team_Channel_Interactions_Goal;
            set
            {
                _team_Channel_Interactions_Goal = value;
                this.RaisePropertyChanged("team_channel_interactions_goal__v");
            }
        }

        /// <summary>
        /// Non-nullable like channel_interactions_max__v, so it defaults to 0.
        /// </summary>
        private decimal _team_Channel_Interactions_Max;
        public decimal team_channel_interactions_max__v
        {
            get => _team_Channel_Interactions_Max;
            set
            {
                _team_Channel_Interactions_Max = value;
                this.RaisePropertyChanged("team_channel_interactions_max__v");
            }
        }

        /// <summary>
        /// Not derived from team max or actual; it holds only what was assigned.
        /// </summary>
        private decimal _team_Channel_Interactions_Remaining;
        public decimal team_channel_interactions_remaining__v
        {
            get => _team_Channel_Interactions_Remaining;
            set
            {
                _team_Channel_Interactions_Remaining = value;
                this.RaisePropertyChanged("team_channel_interactions_remaining__v");
            }
        }

        private string _team_Channel_Status;
        public string team_channel_status__v
        {
            get => _team_Channel_Status;
            set
            {
                _team_Channel_Status = value;
                this.RaisePropertyChanged("team_channel_status__v");
            }
        }

        private decimal? _team_Product_Attainment;
        public decimal? team_product_attainment__v
        {
            get => _team_Product_Attainment;
            set
            {
                _team_Product_Attainment = value;
                this.RaisePropertyChanged("team_product_attainment__v");
            }
        }

        private decimal? _team_Product_Interactions_Earned;
        public decimal? team_product_interactions_earned__v
        {
            get => _team_Product_Interactions_Earned;
            set
            {
                _team_Product_Interactions_Earned = value;
                this.RaisePropertyChanged("team_product_interactions_earned__v");
            }
        }

        private decimal? _team_Product_Interactions_Goal;
        public decimal? team_product_interactions_goal__v
        {
            get => _team_Product_Interactions_Goal;
            set
            {
                _team_Product_Interactions_Goal = value;
                this.RaisePropertyChanged("team_product_interactions_goal__v");
            }
        }

        private string _team_Product_Status;
        public string team_product_status__v
        {
            get => _team_Product_Status;
            set
            {
                _team_Product_Status = value;
                this.RaisePropertyChanged("team_product_status__v");
            }
        }

        /// <summary>
        /// This and the three fields below are the ones IsChildAccountSupported requires in
        /// metadata; the properties themselves can be read and written whether or not those fields
        /// exist.
        /// </summary>
        private string _child_Account;
        public string child_account__v
        {
            get => _child_Account;
            set
            {
                _child_Account = value;
                this.RaisePropertyChanged("child_account__v");
            }
        }

        /// <summary>
        /// IsChildAccount reads this value. With support on, changing it from empty to non-empty
        /// flips IsChildAccount to true, but only location__v is notified, not IsChildAccount.
        /// </summary>
        private string _location;
        public string location__v
        {
            get => _location;
            set
            {
                _location = value;
                this.RaisePropertyChanged("location__v");
            }
        }

        private string _parent_Child_Name;
        public string parent_child_name__v
        {
            get => _parent_Child_Name;
            set
            {
                _parent_Child_Name = value;
                this.RaisePropertyChanged("parent_child_name__v");
            }
        }

        private string _furigana_vod;
        public string furigana__v
        {
            get => _furigana_vod;
            set
            {
                _furigana_vod = value;
                this.RaisePropertyChanged("furigana__v");
            }
        }

        /// <summary>
        /// Static, so it answers for the whole type, and it is re-evaluated on every read: each
        /// read resolves IMetadataProvider through the common service locator, which must be
        /// configured first.
        /// </summary>
        public static bool IsChildAccountSupported
        {
            get
            {
                var metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

                // && short-circuits left to right: with the setting off, no metadata lookup runs,
                // and with it on, the first missing field stops the checks. All four must exist,
                // e.g. three present and furigana__v missing gives false.
                if (TortenexSettings.EnableChildAccount &&
                    metadataProvider.DoesFieldExist("mc_cycle_plan_target__v", "child_account__v") &&
                    metadataProvider.DoesFieldExist("mc_cycle_plan_target__v", "location__v") &&
                    metadataProvider.DoesFieldExist("mc_cycle_plan_target__v", "parent_child_name__v") &&
                    metadataProvider.DoesFieldExist("mc_cycle_plan_target__v", "furigana__v"))
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsChildAccount
        {
            get
            {
                // True only when support holds and location__v is neither null nor empty, e.g. an
                // empty location gives false even with support on. Each read repeats the static
                // check, including its service lookup.
                return IsChildAccountSupported && !string.IsNullOrEmpty(location__v);
            }
        }
        #endregion
    }

}
