using CommunityToolkit.Mvvm.Input;

namespace Tortenex.CrmDesktop.ViewModels.Interfaces
{
    /// <summary>
    /// A language choice in a list; SelectCmd receives the item being chosen.
    /// </summary>
    public interface ILanguageInfo
    {
        string Id { get; }
        string DisplayName { get; }
        bool IsChecked { get; set; }
        RelayCommand<ILanguageInfo> SelectCmd { get; }
    }
}
