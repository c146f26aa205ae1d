/*
 * Contract for a message template picker view model: read-only labels and visibility flags,
 * settable template, selection and language collections, and the Init and OnClose pair that
 * brackets its use.
 */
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
        string AddMessageLabel { get; }
        string NoMessagesLabel { get; }
        string TryCheckingOtherLanguagesLabel { get; }
        bool IsLanguageSelectorVisible { get; }
        bool IsNoMessagesForDefaultLanguage { get; }

        /// <summary>
        /// Init takes the data service that the templates and languages are drawn from.
        /// </summary>
        public void Init(IMessageTemplatesDataService dataService);
        public void OnClose();

        ObservableCollection<IMessageTemplateVM> MessageTemplates { get; set; }
        IMessageTemplateVM SelectedMessageTemplate { get; set; }
        ObservableCollection<ILanguageInfo> Languages { get; set; }

        bool IsClosed { get; set; }
    }
}
