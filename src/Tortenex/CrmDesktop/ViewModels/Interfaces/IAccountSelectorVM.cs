/*
 * Contract for a view model that lists accounts. Init takes the presentations' share properties,
 * and both Init and SelectAccount return a Task. The view binds the search text, the commands and
 * the selected account, and two events ask it to focus the first account or the search bar.
 * OnClose and CleanUp end its use.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Services;

namespace Tortenex.CrmDesktop.ViewModels.Interfaces
{
    public interface IAccountSelectorVM
    {
        ObservableCollection<ISendPresentationAccountVM> Accounts { get; }
        ISendPresentationAccountVM SelectedAccount { get; set; }

        string SearchText { get; set; }
        bool IsRecentsVisible { get; }
        bool IsSelectEnabled { get; }
        string SelectAccountLabel { get; }
        string CancelLabel { get; }

        Task Init(List<IShareProperties> presProps);
        Task SelectAccount();

        ICommand SelectCommand { get; }
        ICommand CancelCommand { get; }
        ICommand SearchAccountsCommand { get; }
        ICommand ClearSearchCommand { get; }

        event EventHandler FocusFirstAccount;
        event EventHandler FocusSearchBar;

        void OnClose();
        void CleanUp();
    }
}
