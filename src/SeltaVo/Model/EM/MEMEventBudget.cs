/*
 * Models a budget attached to an event. Each field keeps its API name and sets through the base
 * SetProperty.
 */
using System.Linq.Expressions;

namespace SeltaVo.Model.EM
{
    public class MEMEventBudget : MEMObject
    {
        /// <summary>
        /// API names (object and fields) as the lookups and filters write them.
        /// </summary>
        public static class Names
        {
            /// <summary>
            /// These values equal the property names budget__v and budget_name__v on this class.
            /// </summary>
            public const string budget = "budget__v";
            public const string budget_name = "budget_name__v";
        }

        #region Event Budget

        /// <summary>
        /// No field here has an initializer, so the event, the budget and the name all start null.
        /// </summary>
        private string _event__v;
        public string event__v
        {
            get => _event__v;
            set => base.SetProperty(ref _event__v, value);
        }

        private string _budget__v;
        public string budget__v
        {
            get => _budget__v;
            set => base.SetProperty(ref _budget__v, value);
        }

        private string _budget_name__v;
        public string budget_name__v
        {
            get => _budget_name__v;
            set => base.SetProperty(ref _budget_name__v, value);
        }

        /// <summary>
        /// The display name comes from budget_name__v, so it is null until that field is set.
        /// </summary>
        protected override string PreferredDisplayName => this.budget_name__v;

        #endregion
    }
}
