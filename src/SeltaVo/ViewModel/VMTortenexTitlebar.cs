/*
 * Title bar view model whose back command leaves the parent view model's page, either to that
 * parent's ReturnState or by plain back navigation.
 */
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Service;
using SeltaVo.ViewModel;

namespace SeltaVo.ViewModel
{
    public class VMTortenexTitlebar : TortenexObservableObject
    {
        private TortenexObservableObject _parentVM;
        private RelayCommand _gobackCommand;

        public TortenexObservableObject ParentVM
        {
            get { return _parentVM; }
            set
            {
                _parentVM = value;
                RaisePropertyChanged("ParentVM");
            }
        }

        public RelayCommand GobackCommand
        {
            // The command is created on first read and reused after that.
            get { return _gobackCommand ?? (_gobackCommand = new RelayCommand(OnGobackCommand)); }
        }

        private void OnGobackCommand()
        {
            // Navigate to return state of ParentVM, or call GoBack() if there is none.
            var vm = ParentVM as VMBase;
            if (vm?.ReturnState != null)
            {
                CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>().NavigateTo(vm.ReturnState);
                // After navigating to the return state, the whole history is cleared when the
                // parent has a ParentCallReport parameter; otherwise History.PopRaw is called
                // instead.
                if (vm.Parameters.ContainsKey("ParentCallReport"))
                {
                    CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>().ClearHistory();
                }
                else
                {
                    CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>().History.PopRaw();
                }
            }
            else
            {
                // A parent that is not a VMBase, or that has no ReturnState, falls back to GoBack.
                CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>().GoBack();
            }
        }
    }
}
