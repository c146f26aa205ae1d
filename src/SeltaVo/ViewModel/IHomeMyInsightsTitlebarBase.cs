/*
 * Title bar contract offering a sync command and the app name label.
 */
using CommunityToolkit.Mvvm.Input;

namespace SeltaVo.ViewModel;

public interface IHomeMyInsightsTitlebarBase
{
    RelayCommand SyncCommand { get; }
    
    string AppNameLabel { get; }
}
