/*
 * Describes a selector chip: label, optional avatar, optional remove command and whether removal
 * is allowed.
 */
using Microsoft.UI.Xaml.Media;
using CommunityToolkit.Mvvm.Input;

namespace SeltaVo.ViewModel.EM;

public interface IEMRecordSelectorChip
{
    string Label { get; }
    ImageSource? Avatar { get; }
    IRelayCommand? RemoveCommand { get; }
    bool RemoveCommandCanExecute { get; }

    /// <summary>
    /// Default member, so chips sort by their label unless an implementer supplies its own SortKey.
    /// </summary>
    public string SortKey => Label;
}
