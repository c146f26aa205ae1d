/*
 * Declares operations on user-built presentations. It lists them, fetches one by id, checks
 * whether one is viewable (also within My Presentations), editable or deletable, and checks a name
 * for uniqueness. It also saves and deletes them, counts records, and fetches key messages by id
 * or from shared source. Save and delete report success as a bool.
 */
using System.Collections.Generic;
using MelneDor.Common.Applications.Models;

namespace MelneDor.Common.Applications.Services
{
    public interface ICustomPresentationServiceInner
    {
        void ClearCache();

        bool IsAssemblePresentationsEnabled { get; } // this returns true if the setting is enabled AND custom presentations are enabled in vault(StatusOK)
        bool GetIsPresentationViewable(LogicalPresentation pres);
        bool GetIsPresentationViewableInMyPresentations(LogicalPresentation pres);
        bool GetIsPresentationEditable(LogicalPresentation pres);
        bool GetIsPresentationDeletable(LogicalPresentation pres);
        List<LogicalPresentation> GetPresentations();
        LogicalPresentation GetPresentation(string id);
        bool IsCustomPresentationNameUnique(string presName);
        bool DoesPresentationExist(string id);
        bool SaveCustomPresentation(LogicalPresentation pres, bool onlyPresentation, bool isNew);
        bool DeleteCustomPresentation(string id);

        int GetRecordCount();

        List<LogicalKeyMessage> GetKeyMessages(List<string> keyMessageIds);

        List<LogicalKeyMessage> GetSharedSourceKeyMessages();
    }
}
