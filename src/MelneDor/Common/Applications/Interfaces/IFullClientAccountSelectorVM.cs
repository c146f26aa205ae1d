/*
 * An account picker view model. Init takes key messages, and FilterAccounts takes a set of account
 * ids. It holds a single SelectedAccount and a SelectedAccounts collection, alongside
 * IsMultiSelect, ShowCancel and a label selection.
 */
using System.Collections.ObjectModel;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;

namespace MelneDor.Common.Applications.Interfaces
{
    public interface IFullClientAccountSelectorVM
    {
        Task Init(IList<LogicalKeyMessage> keyMessages);
        AccountLabelSelection AccountLabelSelection { get; set; }
        bool IsMultiSelect { get; set; }
        ObservableCollection<ISendPresentationAccountVM> SelectedAccounts { get; }
        ISendPresentationAccountVM SelectedAccount { get; set; }

        void FilterAccounts(HashSet<string> accountIds);
        bool ShowCancel { get; set; }
    }
}
