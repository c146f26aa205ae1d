using System.ComponentModel;
using Metadata.SeltaVo.Metadata.VaultObject;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Services;
using Tortenex.CrmDesktop.Common.Enums;
using System.Collections.ObjectModel;

namespace Tortenex.CrmDesktop.ViewModels.Interfaces
{
    public interface IMessageTemplatesControlVM
    {
        public void Init(IMessageTemplatesDataService dataService);
        public void OnClose();

        /// <summary>
        /// The setters exist on the interface, but the implementation fills the existing
        /// collections in place, so consumers bound to them keep seeing updates.
        /// </summary>
        ObservableCollection<IMessageTemplateVM> MessageTemplates { get; set; }
        IMessageTemplateVM SelectedMessageTemplate { get; set; }
        ObservableCollection<ILanguageInfo> Languages { get; set; }

        bool IsClosed { get; set; }
    }

    /// <summary>
    /// PropertyChanged is declared here so a toggled IsChecked reaches views that see only the
    /// interface.
    /// </summary>
    public interface ILanguageInfo
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public bool IsChecked { get; set; }
        public CommunityToolkit.Mvvm.Input.RelayCommand<ILanguageInfo>? SelectCmd { get; set; }
        event PropertyChangedEventHandler? PropertyChanged;
    }
}
