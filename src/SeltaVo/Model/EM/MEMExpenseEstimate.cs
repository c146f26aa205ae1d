
/*
 * Models an expense estimate that links an event, an event budget, an event speaker and an expense
 * type, and uses expense_type_name__v as its display name.
 */
namespace SeltaVo.Model.EM
{
    public class MEMExpenseEstimate : MEMObject
    {
        /// <summary>
        /// API names (object and fields) as the lookups and filters write them.
        /// </summary>
        public static class Names
        {
            public const string expense_type_name = "expense_type_name__v";
        }

        /// <summary>
        /// Because _expense_type_name__v starts null, the preferred display name is null until it
        /// is set, not empty as in most sibling models.
        /// </summary>
        protected override string PreferredDisplayName => expense_type_name__v;

        public string expense_type_name__v
        {
            get { return _expense_type_name__v; }
            set { SetProperty(ref _expense_type_name__v, value); }
        }

        public string event__v
        {
            get { return _event__v; }
            set { SetProperty(ref _event__v, value); }
        }

        public string event_budget__v
        {
            get { return _event_budget__v; }
            set { SetProperty(ref _event_budget__v, value); }
        }

        public string event_speaker__v
        {
            get { return _event_speaker__v; }
            set { SetProperty(ref _event_speaker__v, value); }
        }

        public string expense_type__v
        {
            get { return _expense_type__v; }
            set { SetProperty(ref _expense_type__v, value); }
        }

        /// <summary>
        /// Explicitly null, unlike the other fields here, which start empty.
        /// </summary>
        private string _expense_type_name__v = null;
        private string _event__v = string.Empty;
        private string _event_budget__v = string.Empty;
        private string _event_speaker__v = string.Empty;
        private string _expense_type__v = string.Empty;
    }
}
