using ReactiveUI;
using System;

namespace Tortenex.CrmDesktop.ViewModels.Controls.Labels
{
    /// <summary>
    /// One checkbox row in the label picker: it keeps the original selection count against the
    /// number of target presentations, and the current tri-state choice.
    /// </summary>
    public class LabelSelectedVM : ReactiveObject
    {
        #region Fields
        private int _totalCount;
        private int _origSelectedCount;
        private string _labelName;
        private int _presCount;

        private bool? _isSelected;
        #endregion

        #region Getters
        public string LabelName { get { return _labelName; } }

        /*
             * Three possible states to repres label check box
             * True = All presentations have label selected
             * False = All presentations have label unselected
             * Null = Some presentations have label selected, others are unselected
             */
        public bool? IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _isSelected, value);
                // HasChanges and SelectedCount are computed from _isSelected, so change
                // notifications for them are raised here by hand.
                this.RaisePropertyChanged(nameof(HasChanges));
                this.RaisePropertyChanged(nameof(SelectedCount));
            }
        }

        public bool IsTriState
        {
            get { return !_isSelected.HasValue; }
        }

        /// <summary>
        /// Shows the projected count of valid presentations with this label after saving. For
        /// example, presCount 5, 1 of 3 selected and then checked gives 5 + (3 - 1) = 7; unchecked
        /// gives max(5 - 1, 0) = 4.
        /// </summary>
        public string SelectedCount
        {
            get
            {
                if (_isSelected.HasValue)
                {
                    if (_isSelected.Value) // checked
                    {
                        if (_origSelectedCount == _totalCount)
                        {
                            // no extra one
                            return _presCount.ToString();
                        }

                        return (_presCount + (_totalCount - _origSelectedCount)).ToString();
                    }

                    // unchecked
                    if (_origSelectedCount == 0)
                    {
                        return _presCount.ToString();
                    }

                    return Math.Max((_presCount - _origSelectedCount), 0).ToString();
                }

                return _presCount.ToString();
            }
        }


        //return true if user acutally made changes to the state of the label to the selected presentations
        public bool HasChanges
        {
            get
            {
                //if indeterminate or same to the original value, no change is needed
                if (_isSelected.HasValue)
                {
                    // user selects the label, but it is not one of the orginal labels for all.
                    // add it to the selected presentations
                    if (_isSelected.Value && _origSelectedCount < _totalCount)
                    {
                        return true;
                    }

                    // user unselects the lable, but it is one of the orginal labels for all
                    // remove it to the selected presentations
                    if (!_isSelected.Value && _origSelectedCount > 0)
                    {
                        return true;
                    }

                }
                return false;
            }
        }
        #endregion

        #region Constructure
        public LabelSelectedVM(string labelName, int selectedCount, int totalCount, int presCount)
        {
            _labelName = labelName;
            _origSelectedCount = selectedCount;
            _totalCount = totalCount;
            // selectedCount equal to totalCount gives true, 0 gives false, and anything in between
            // gives null (indeterminate).
            if (selectedCount > 0)
            {
                if (totalCount == selectedCount)
                {
                    // If labelName is in the presentation, but the count of the label is equals to the total number of the presentation,
                    // it means that all pressentations have the label
                    _isSelected = true;
                }
                else
                {
                    _isSelected = null;
                }
            }
            else
            {
                // If labelName is not in the presentation, the selected count is 0,
                // it means that all pressentations don't have the label
                _isSelected = false;
            }
            _presCount = presCount;
        }
        #endregion

    }
}
