/*
 * Holds one budget record as nullable text and date properties, each assigned through the base
 * class's SetProperty. The nested Names constants let lookups and filters refer to the object and
 * its fields without repeating string literals. No property here depends on another, so they can
 * be set in any order.
 */
using System.Linq.Expressions;

namespace SeltaVo.Model.EM
{
    /// <summary>
    /// Budget record; all fields are nullable and start null.
    /// </summary>
    public class MEMBudget : MEMObject
    {
        /// <summary>
        /// API names (object and fields) as the lookups and filters write them.
        /// </summary>
        public static class Names
        {
            /// <summary>
            /// em_budget names the object itself, while the others name its fields;
            /// em_budget_status__v, start_date__v and end_date__v have no constant here.
            /// </summary>
            public const string em_budget = "em_budget__v";
            public const string budget_identifier = "budget_identifier__v";
            public const string estimated_remaining = "estimated_remaining__v";
            public const string product = "product__v";
            public const string territory = "territory__v";
        }

        #region Budget

        private string? _budget_identifier__v;
        public string? budget_identifier__v
        {
            get => _budget_identifier__v;
            set => base.SetProperty(ref _budget_identifier__v, value);
        }

        /// <summary>
        /// Kept as text, so no arithmetic is done on it here.
        /// </summary>
        private string? _estimated_remaining__v;
        public string? estimated_remaining__v
        {
            get => _estimated_remaining__v;
            set => base.SetProperty(ref _estimated_remaining__v, value);
        }

        private string? _product__v;
        public string? product__v
        {
            get => _product__v;
            set => base.SetProperty(ref _product__v, value);
        }

        private string? _territory__v;
        public string? territory__v
        {
            get => _territory__v;
            set => base.SetProperty(ref _territory__v, value);
        }

        /// <summary>
        /// Status is free text; nothing here checks it against a list of allowed values.
        /// </summary>
        private string? _em_budget_status__v;
        public string? em_budget_status__v
        {
            get => _em_budget_status__v;
            set => base.SetProperty(ref _em_budget_status__v, value);
        }

        /// <summary>
        /// Start and end are independent, so nothing here keeps start before end, and either may
        /// stay null.
        /// </summary>
        private DateTime? _start_date__v;
        public DateTime? start_date__v
        {
            get => _start_date__v;
            set => base.SetProperty(ref _start_date__v, value);
        }

        private DateTime? _end_date__v;
        public DateTime? end_date__v
        {
            get => _end_date__v;
            set => base.SetProperty(ref _end_date__v, value);
        }
        #endregion
    }
}
