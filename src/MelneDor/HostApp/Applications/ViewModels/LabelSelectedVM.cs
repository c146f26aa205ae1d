/*
 * Tri-state selection for one label across a set of items, showing how many presentations would
 * carry the label after the change. The constructor derives the starting state from how many items
 * already have the label. Later settings of IsSelected feed SelectedCount and HasChanges, which
 * compare the new state with the original counts.
 */
using ReactiveUI;

namespace MelneDor.HostApp.Applications.ViewModels
{
    public class LabelSelectedVM : ReactiveObject
    {
        private int _totalCount;
        private int _origSelectedCount;
        private string _labelName;
        private int _presCount;
        private bool? _isSelected;

        public LabelSelectedVM(string labelName, int selectedCount, int totalCount, int presCount)
        {
            _labelName = labelName;
            _origSelectedCount = selectedCount;
            _totalCount = totalCount;
            if (selectedCount > 0)
            {
                // When some but not all items have the label, the state is indeterminate: 3 of 5
                // gives null, while 5 of 5 gives true.
                _isSelected = (totalCount == selectedCount ? true : null); //Partial selected
            }
            else
            {
                _isSelected = false;
            }

            _presCount = presCount;
        }

        public string LabelName => _labelName;

        public bool? IsSelected
        {
            get { return _isSelected; }
            set
            {
                // HasChanges and SelectedCount are derived from _isSelected, so they are raised on
                // every set.
                this.RaiseAndSetIfChanged(ref _isSelected, value);

                this.RaisePropertyChanged(nameof(HasChanges));
                this.RaisePropertyChanged(nameof(SelectedCount));
            }
        }
        public bool IsTriState => !_isSelected.HasValue;

        public string SelectedCount
        {
            get
            {
                if (_isSelected.HasValue)
                {
                    if (_isSelected.Value == true)
                    {
                        if (_origSelectedCount == _totalCount)
                        {
                            return _presCount.ToString();
                        }
                        // Checking adds the items that lacked the label: presCount 10, total 5 and
                        // original 3 give 10 + 2 = 12.
                        return (_presCount + (_totalCount - _origSelectedCount)).ToString();
                    }
                    else
                    {
                        if (_origSelectedCount == 0)
                        {
                            return _presCount.ToString();
                        }
                        // Unchecking removes the items that had it. Example: 10 - 3 = 7.
                        return (_presCount - _origSelectedCount).ToString();
                    }
                }
                else
                {
                    // The indeterminate state leaves the count as it was.
                    return _presCount.ToString();
                }
            }
        }

        public bool HasChanges
        {
            get
            {
                // The indeterminate state never counts as a change, and a checked state is a
                // change only if some items lacked the label.
                if (_isSelected.HasValue)
                {
                    if (_isSelected.Value == true && _origSelectedCount < _totalCount)
                    {
                        return true;
                    }
                    if (_isSelected.Value == false && _origSelectedCount > 0)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }
}
