namespace SeltaVo.ViewModel.EM;

/// <summary>
/// Data context of EMRecordItemLookUpView: the record item chosen in its lookup list, which the
/// view scrolls into sight when the list loads.
/// </summary>
public class EMRecordItemLookupViewModel : TortenexObservableObject
{
    private object _selectedRecordItem;

    public object SelectedRecordItem
    {
        get => _selectedRecordItem;
        set => SetProperty(ref _selectedRecordItem, value);
    }
}
