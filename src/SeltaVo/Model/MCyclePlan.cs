/*
 * Holds a cycle plan's date range, planned and actual call counts, attainment figures, territory
 * and status as bindable properties. Each property pairs with one private backing field and writes
 * only through SetProperty, so no value is derived or checked here. No state is shared with other
 * records and no call order is needed.
 */
using System;

namespace SeltaVo.Model
{
    /// <summary>
    /// Cycle plan summary; setters go through SetProperty, which handles change notification.
    /// </summary>
    public class MCyclePlan : SObject
    {      
        private DateTime? _start_date__v;
        private DateTime? _end_date__v;
        private long _planned_calls__v;
        private long _actual_calls__v;
        private long _attainment_difference__v;
        /// <summary>
        /// Expected and actual attainment are doubles, while the difference between them is stored
        /// as a whole number.
        /// </summary>
        private double _expected_attainment__v;
        private double _attainment__v;
        private string _territory__v;
        private string _cycle_plan_status__v;

        /// <summary>
        /// Runs the base constructor first, then sets the record type name on every new instance.
        /// </summary>
        public MCyclePlan() : base() { SObjName = "cycle_plan__v"; }

        /// <summary>
        /// Both dates are nullable, and nothing here checks that the end date follows the start
        /// date.
        /// </summary>
        public DateTime? start_date__v
        {
            get => _start_date__v;
            set => SetProperty(ref _start_date__v, value);
        }

        public DateTime? end_date__v
        {
            get => _end_date__v;
            set => SetProperty(ref _end_date__v, value);
        }

        /// <summary>
        /// Call counts default to zero and accept any long value, including negatives.
        /// </summary>
        public long planned_calls__v
        {
            get => _planned_calls__v;
            set => SetProperty(ref _planned_calls__v, value);
        }

        public long actual_calls__v
        {
            get => _actual_calls__v;
            set => SetProperty(ref _actual_calls__v, value);
        }

        /// <summary>
        /// Stored as assigned; it is not recomputed when expected_attainment__v or attainment__v
        /// change.
        /// </summary>
        public long attainment_difference__v
        {
            get => _attainment_difference__v;
            set => SetProperty(ref _attainment_difference__v, value);
        }

        public double expected_attainment__v
        {
            get => _expected_attainment__v;
            set => SetProperty(ref _expected_attainment__v, value);
        }

        public double attainment__v
        {
            get => _attainment__v;
            set => SetProperty(ref _attainment__v, value);
        }

        public string territory__v
        {
            get => _territory__v;
            set => SetProperty(ref _territory__v, value);
        }

        public string cycle_plan_status__v
        {
            get => _cycle_plan_status__v;
            set => SetProperty(ref _cycle_plan_status__v, value);
        }
    }
}
