/*
 * Holds one selectable activity filter. Changing IsChecked raises a notification and then runs
 * CheckedAction, while ClearFilter resets the flag and notifies without running the callback.
 * CleanUp releases the callback.
 */
using System;

namespace SeltaVo.ViewModel.HomePage
{
    public class VMActivityFilter : TortenexObservableObject
    {
        public virtual string ActivityName { get; set; }
        private bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    RaisePropertyChanged(nameof(IsChecked));
                    CheckedAction?.Invoke();
                }
            }
        }
        public void ClearFilter()
        {
            _isChecked = false;
            RaisePropertyChanged(nameof(IsChecked));
        }
        public void CleanUp()
        {
            CheckedAction = null;
        }
        public Action CheckedAction { get; set; }
    }
}
