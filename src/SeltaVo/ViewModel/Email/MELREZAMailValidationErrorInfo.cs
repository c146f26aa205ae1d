/*
 * Keeps an account name with change notification, together with a list of validation error
 * messages that raises its own collection-change events.
 */
using System.Collections.ObjectModel;

namespace SeltaVo.ViewModel.Email;
public class MELREZAMailValidationErrorInfo : TortenexObservableObject
{
    private string _accountName;
    
    public string AccountName
    {
        get => _accountName;
        set => SetProperty(ref _accountName, value);
    }
    
    public ObservableCollection<string> ValidationErrors { get; } = new ObservableCollection<string>();
}
