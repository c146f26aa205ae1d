/*
 * One selectable value inside a filter: its name, raw value, selection flag, undefined marker,
 * select command and an assignable selection-changed delegate.
 */
using CommunityToolkit.Mvvm.Input;

namespace MelneDor.HostApp.Applications.ViewModels
{
    public interface IMediaLibraryFilterValue
    {
        bool IsSelected { get; set; }
        string Name { get; }
        object Value { get; }

        bool IsUndefined { get; }

        MediaLibraryFilterValue.SelectionChangedDelegate SelectionChanged { get; set; }
        RelayCommand SelectCmd { get; }

    }
}
