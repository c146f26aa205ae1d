/*
 * Bindable pivot tab: setting Header, IsSelected or the hosted ViewModel raises a change
 * notification by name, even when the value is unchanged.
 */
using SeltaVo.ViewModel;

namespace SeltaVo.ViewModel
{
    public class VMTortenexPivotItem : TortenexObservableObject, IVMTortenexPivotITem
    {
        private bool _isSelected;
        private string _header;
        private TortenexObservableObject _viewModel;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        public string Header
        {
            get { return _header; }
            set
            {
                _header = value;
                RaisePropertyChanged("Header");
            }
        }
        /// <summary>
        /// This is the tab's content view model; swapping it notifies bindings that display the
        /// content.
        /// </summary>
        public TortenexObservableObject ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                RaisePropertyChanged("ViewModel");
            }
        }
    }
}
