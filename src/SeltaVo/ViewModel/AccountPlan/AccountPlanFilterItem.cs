namespace SeltaVo.ViewModel.AccountPlan
{
    /// <summary>
    /// Filter option for account plans. Key holds the field name, for example filter1__c, and
    /// FilterValue holds the value to match.
    /// </summary>
    public class AccountPlanFilterItem : TortenexObservableObject
    {
        public string Key { get; set; }
        public string FilterValue { get; set; }
        private bool _selected;
        public bool Selected
        {
            get { return _selected; }
            set
            {
                // Raises the change event even when the value is the same.
                _selected = value;
                RaisePropertyChanged("Selected");
            }
        }

        /// <summary>
        /// A representation of a single 'filter option'  Used initially for account plan, to filter by fields with names like 'filter1__c, 'filter1_fiscal__c', etc
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public AccountPlanFilterItem(string name, string value)
        {
            Key = name;
            FilterValue = value;
            // New options start selected, so nothing is filtered out until the user deselects an
            // option.
            _selected = true;
        }

        public AccountPlanFilterItem()
        {
        }
    }
}
