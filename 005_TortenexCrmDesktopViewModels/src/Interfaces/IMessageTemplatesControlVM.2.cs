using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using MelneDor.Common.Applications.Services;
using Tortenex.CrmDesktop.Common.Interfaces;

namespace Tortenex.CrmDesktop.ViewModels.Interfaces
{
    /// <summary>
    /// Drives the template picker shown while sharing; Init must be called with a data service
    /// before the collections hold anything.
    /// </summary>
    public interface IMessageTemplatesControlVM
    {
        string AddMessageLabel { get; }
        string NoMessagesLabel { get; }
        string TryCheckingOtherLanguagesLabel { get; }

        ObservableCollection<IMessageTemplateVM> MessageTemplates { get; }
        IMessageTemplateVM SelectedMessageTemplate { get; set; }
        bool IsLanguageSelectorVisible { get; }
        /// <summary>
        /// True when the default language has no templates, so the view can suggest checking other
        /// languages.
        /// </summary>
        bool IsNoMessagesForDefaultLanguage { get; }
        ObservableCollection<ILanguageInfo> Languages { get; }

        /// <summary>
        /// Supplies the data service that the templates and languages are loaded from.
        /// </summary>
        void Init(IMessageTemplatesDataService dataService);
        void OnClose();
        bool IsClosed { get; set; }
    }
}
