/*
 * Declares a selection flag and a relay command for related-list items.
 */
using CommunityToolkit.Mvvm.Input;

namespace SeltaVo.ViewModel.Interfaces
{
    public interface IRelatedListSelectable
    {
        bool IsRLSelected { get; set; }
        RelayCommand RLItemSelectedCommand { get; }
    }
}
