/*
 * Holds one account's call figures within a cycle plan: actual, planned, scheduled and remaining
 * counts plus attainment. Each setter compares the new value with its backing field and raises a
 * notice named after the property only on a difference. For example, setting remaining__v to 5
 * twice gives one notice, while setting 5 then 6 gives two.
 */
using SQLite;
using SeltaVo.Common;

namespace SeltaVo.Model
{
    /// <summary>
    /// Per-account target in a cycle plan; each setter raises a notice only when the value actually
    /// changes.
    /// </summary>
    public class MCyclePlanTarget : SObject
    {      
        private string _cycle_plan_account__v;
        private long _actual_calls__v;
        private long _remaining__v;
        private long _remaining_schedule__v;
        private long _planned_calls__v;
        private long _scheduled_calls__v;
        /// <summary>
        /// Attainment here is a whole number, unlike the double on MCyclePlan.
        /// </summary>
        private long _attainment__v;

        /// <summary>
        /// Runs the base constructor, then sets the record type name.
        /// </summary>
        public MCyclePlanTarget() : base() { SObjName = "cycle_plan_target__v"; }
         
        /// <summary>
        /// String inequality compares text, so an equal string from another source raises no
        /// notice, but null and empty count as different.
        /// </summary>
        public string cycle_plan_account__v
        {
            get => _cycle_plan_account__v;
            set { if (_cycle_plan_account__v != value) { _cycle_plan_account__v = value; RaisePropertyChanged("cycle_plan_account__v"); } }
        }

        public long actual_calls__v
        {
            get => _actual_calls__v;
            set { if (_actual_calls__v != value) { _actual_calls__v = value; RaisePropertyChanged("actual_calls__v"); } }
        }

        /// <summary>
        /// Remaining counts are stored independently; nothing here derives them from planned,
        /// actual or scheduled calls, so they change only when assigned.
        /// </summary>
        public long remaining__v
        {
            get => _remaining__v;
            set { if (_remaining__v != value) { _remaining__v = value; RaisePropertyChanged("remaining__v"); } }
        }

        public long remaining_schedule__v
        {
            get => _remaining_schedule__v;
            set { if (_remaining_schedule__v != value) { _remaining_schedule__v = value; RaisePropertyChanged("remaining_schedule__v"); } }
        }

        public long planned_calls__v
        {
            get => _planned_calls__v;
            set { if (_planned_calls__v != value) { _planned_calls__v = value; RaisePropertyChanged("planned_calls__v"); } }
        }

        public long scheduled_calls__v
        {
            get => _scheduled_calls__v;
            set { if (_scheduled_calls__v != value) { _scheduled_calls__v = value; RaisePropertyChanged("scheduled_calls__v"); } }
        }

        /// <summary>
        /// The notice name must match the property name exactly, or bound views will miss the
        /// change after a rename.
        /// </summary>
        public long attainment__v
        {
            get => _attainment__v;
            set { if (_attainment__v != value) { _attainment__v = value; RaisePropertyChanged("attainment__v"); } }
        }
    }
}
