using CommunityToolkit.Mvvm.Input;

namespace Tortenex.CrmDesktop.ViewModels.Interfaces
{
    /// <summary>
    /// A language choice in a list; SelectCmd receives the item being chosen. PropertyChanged is
    /// declared here so a toggled IsChecked reaches views that see only the interface.
    /// (IMessageTemplatesControlVM.cs declared this interface a second time, with the setters and
    /// the event; that fuller copy is this one.)
    /// </summary>
    public interface ILanguageInfo
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public bool IsChecked { get; set; }
        public RelayCommand<ILanguageInfo>? SelectCmd { get; set; }
        event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
    }
}
