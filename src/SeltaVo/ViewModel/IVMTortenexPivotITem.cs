/*
 * A pivot item's selection state, header text and attached view model.
 */
using CommunityToolkit.Mvvm.Input;

namespace SeltaVo.ViewModel;

public interface IVMTortenexPivotITem
{
    bool IsSelected { get; set; }
    
    string Header { get; set; }
    
    TortenexObservableObject ViewModel { get; set; }
}
