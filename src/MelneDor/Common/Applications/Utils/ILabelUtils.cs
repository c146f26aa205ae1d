/*
 * Manages presentation labels. It lists all labels or those of one presentation, adds, renames,
 * updates and deletes labels, and attaches or removes them for one or many presentations. It also
 * validates label names and ids, persists label changes, and clears its cache.
 */
using System.Collections.Generic;
using MelneDor.Common.Applications.Models;

namespace MelneDor.Common.Applications.Utils
{
    public interface ILabelUtils
    {
        bool IsLabelsEnabled { get; }

        IEnumerable<ClmPresentationLabel> GetAllPresentationLabels();

        IEnumerable<ClmPresentationLabel> GetPresentationLabels(string presentationId, string mobileId);

        void AddLabel(string labelName);

        void AddLabelToPresentation(string labelName, string presId);

        /// <summary>
        /// Both flags default to true. Callers doing batch work can pass false to skip the
        /// background sync or the database write for this call.
        /// </summary>
        void AddLabelToPresentations(string labelName, List<string> presIds, bool syncUpData= true, bool saveToDb = true);

        void RemoveLabelFromPresentation(string labelName, string presId);

        void RemoveLabelFromPresentations(string labelName, List<string> presIds, bool syncUpData = true, bool saveToDb = true);

        bool IsLabelExisting(string labelName);

        bool IsNewLabelValid(string newLabel);

        void SavePresentationLabelChangesInDB(string presId, List<string> removedLabels);

        void SaveNewLabelInDB(string labelName);

        /// <summary>
        /// Of the label writes declared here, only the rename reports success as a bool.
        /// </summary>
        bool RenameLabelInDB(string labelName, string newLabelName);

        void DeleteLabel(string labelName);

        void ClearCache();

        void RemoveAllLabelsFromDB(string presentationId);

        bool IsMobileIdFormat(string id);

        /// <summary>
        /// The set has a setter, so callers can replace it as a whole.
        /// </summary>
        HashSet<string> ValidPresentationIds { get; set; }

        void UpdateLabel(string labelName);

        /// <summary>
        /// Fires a background sync of the content_preference__v table so that newly added or
        /// modified labels are uploaded to Vault without blocking the caller.
        /// </summary>
        void SyncUpData();

        void FlushStagedLabels(Models.LogicalPresentation pres);
    }
}
