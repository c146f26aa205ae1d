using CommunityToolkit.Mvvm.ComponentModel;

namespace SeltaVo.ViewModel.EM
{
    /// <summary>
    /// Filter item represents the boolean value of filter
    /// </summary>
    public partial class EMBooleanFilterItem(string name, bool matchValue) : ObservableObject, IEMRecordFilter
    {
        /// <summary>
        /// Only this flag is observable; Name and MatchValue are fixed at construction, so a
        /// selection change is the only notification the strategy base reacts to.
        /// </summary>
        [ObservableProperty]
        private bool _isSelected;

        public string Name { get; } = name;
        public bool MatchValue { get; } = matchValue;
        public bool IsEnabled { get => true; }// boolean filter items aways enabled

        /// <summary>
        /// Clears the selection; the owning strategy then raises FilterChanged if it is listening.
        /// </summary>
        public void Reset() => IsSelected = false;
    }
}
