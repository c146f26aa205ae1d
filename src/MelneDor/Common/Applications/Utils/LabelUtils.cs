/*
 * Keeps presentation labels in two forms: an in-memory list of ClmPresentationLabel objects,
 * loaded lazily from content preference records in the local SQLite database, and those records
 * themselves, one per label without a presentation plus one per label and presentation. Public
 * methods edit the list and persist through InsertLabelsIntoDB, DeleteLabelsFromDB or
 * DeleteAllLabelsFromDB, which save records through a data service and, in most paths, trigger an
 * automatic upload. The CLM document model setting decides whether a record points at a
 * presentation by clm_presentation__v or by document ids. ClearCache drops the list after writes
 * so the next ClmLabels read reloads it, and FlushStagedLabels reconciles a presentation's staged
 * label names with its stored records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using CommonServiceLocator;
using Newtonsoft.Json;
using SQLite;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Utilities;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using SeltaVo.DataModel;
using SeltaVo.DataModel.SQLite;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Sync;

namespace MelneDor.Common.Applications.Utils
{
    public class LabelUtils : ILabelUtils
    {
        private readonly IMetadataProvider _metadata;
        private readonly IDataBaseService _dataBaseService;
        private readonly ILogWrapper _logger;
        private readonly IContentPreferenceService _contentPreferenceService;
        /// <summary>
        /// Cached labels; null means not yet loaded or invalidated by ClearCache, and ClmLabels
        /// reloads it on the next access.
        /// </summary>
        private List<ClmPresentationLabel> _clmLabels;
        private readonly List<string> _removedLabels = new List<string>();
        /// <summary>
        /// Lazy accessor: the first read after construction or ClearCache runs initLabels, which
        /// queries the database. Other members reach the cache only through this property.
        /// </summary>
        protected List<ClmPresentationLabel> ClmLabels
        {
            get
            {
                if (_clmLabels == null)
                {
                    initLabels();
                }
                return _clmLabels;
            }
        }
        /// <summary>
        /// Reflects the content preference service setting; when it is false, FlushStagedLabels
        /// only clears the staged names and the cache.
        /// </summary>
        public bool IsLabelsEnabled => _contentPreferenceService.IsLabelsEnabled;
        public HashSet<string> ValidPresentationIds { get; set; }

        public LabelUtils(IMetadataProvider metadata, IDataBaseService dataBaseService, ILogWrapper logger, IContentPreferenceService contentPreferenceService)
        {
            _metadata = metadata;
            _dataBaseService = dataBaseService;
            _logger = logger;
            _contentPreferenceService = contentPreferenceService;
        }

        /// <summary>
        /// Only nulls the cache; the database is untouched, so in-memory edits that were not
        /// persisted are gone after the next reload.
        /// </summary>
        public void ClearCache()
        {
            _clmLabels = null;
        }

        /// <summary>
        /// Persists a presentation's label state after in-memory edits. Each name in removedLabels
        /// that is still cached gets its remaining presentations written again, then each label
        /// still attached to presId is written. InsertLabelsIntoDB only adds records, and adds the
        /// presentation-less record only when none is stored. The cache is cleared last so the next
        /// read reflects the database.
        /// </summary>
        public void SavePresentationLabelChangesInDB(string presId, List<string> removedLabels)
        {
            foreach (var removedLabel in removedLabels)
            {
                ClmPresentationLabel presLabel = ClmLabels.FirstOrDefault(x => x.Name.Equals(removedLabel));
                if (presLabel != null)
                {
                    InsertLabelsIntoDB(presLabel.Name, presLabel.Presentations);
                }
            }

            // presId is passed as both ids, so mobile id matching applies only when presId itself
            // is longer than the smart id length.
            foreach (var currentLabel in GetPresentationLabels(presId, presId))
            {
                InsertLabelsIntoDB(currentLabel.Name, currentLabel.Presentations);
            }
            
            ClearCache();
        }
        
        private void initLabels()
        {
            _clmLabels = GetClmPresentationLabelsFromDB();
        }

        /// <summary>
        /// Finds labels attached to a presentation. When mobileId has the mobile id format a label
        /// matches by either id, otherwise only by presentationId. If nothing matches and the
        /// document model is on, the active document for the ids is looked up and its id is tried
        /// instead. Any exception yields an empty list, never null.
        /// </summary>
        public IEnumerable<ClmPresentationLabel> GetPresentationLabels(string presentationId, string mobileId)
        {
            try
            {
                var labels = IsMobileIdFormat(mobileId)
                    ? ClmLabels.Where(x => x.Presentations.Contains(presentationId) || x.Presentations.Contains(mobileId)).ToList()
                    : ClmLabels.Where(x => x.Presentations.Contains(presentationId)).ToList();

                if (labels.Count == 0)
                {
                    var clmConfigService = ServiceLocator.Current.GetInstance<IClmConfigService>();
                    if (clmConfigService.IsClmDocumentModelEnabled())
                    {
                        // Example: presentationId "p1" has no labels and the mobile id resolves to
                        // active document "p2"; the labels attached to "p2" are returned.
                        var currentId = GetActivePresentationIdByMobileId(presentationId, mobileId);
                        if (!string.IsNullOrEmpty(currentId) && currentId != presentationId)
                        {
                            labels = ClmLabels.Where(x => x.Presentations.Contains(currentId)).ToList();
                        }
                    }
                }

                return labels;
            }
            catch (Exception)
            {
                return new List<ClmPresentationLabel>();
            }
        }

        /// <summary>
        /// Returns the cache list instance itself, so a caller that casts and modifies it changes
        /// the cache.
        /// </summary>
        public IEnumerable<ClmPresentationLabel> GetAllPresentationLabels()
        {
            return ClmLabels;
        }

        /// <summary>
        /// Adds a label to the cache only; nothing is written to the database. Existence is checked
        /// ignoring case, so "Promo" is not added while "promo" is cached.
        /// </summary>
        public void AddLabel(string labelName)
        {
            if (!IsLabelExisting(labelName))
            {
                ClmLabels.Add(new ClmPresentationLabel(labelName, null));
            }
        }

        /// <summary>
        /// Attaches presId to a cached label in memory only; an id already in the list (exact
        /// match) is not added twice. An empty presId or an unknown label does nothing, and
        /// exceptions are logged rather than thrown.
        /// </summary>
        public void AddLabelToPresentation(string labelName, string presId)
        {
            try
            {
                if (string.IsNullOrEmpty(presId))
                {
                    return;
                }

                if (IsLabelExisting(labelName))
                {
                    ClmPresentationLabel label = ClmLabels.First(x => x.Name.Equals(labelName));
                    if (label != null && !label.Presentations.Any(x => presId.Equals(x)))
                    {
                        label.Presentations.Add(presId);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Applies AddLabelToPresentation to each id, then, unless saveToDb is false, writes the
        /// label and all given ids in one InsertLabelsIntoDB call; syncUpData decides whether that
        /// call triggers an upload.
        /// </summary>
        public void AddLabelToPresentations(string labelName, List<string> presIds, bool syncUpData, bool saveToDb = true)
        {
            try
            {
                foreach (var presId in presIds)
                {
                    AddLabelToPresentation(labelName, presId);
                }

                if (saveToDb)
                {
                    InsertLabelsIntoDB(labelName, presIds, syncUpData);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Removes the label from the cache and marks every stored record for it deleted, which
        /// triggers an upload. A label that is not cached is left alone in the database.
        /// </summary>
        public void DeleteLabel(string labelName)
        {
            if (IsLabelExisting(labelName))
            {
                var itemToRemove = ClmLabels.FirstOrDefault(x => labelName.Equals(x.Name));
                if (itemToRemove != null)
                {
                    ClmLabels.Remove(itemToRemove);
                    DeleteAllLabelsFromDB(labelName);
                }
            }
        }

        /// <summary>
        /// Detaches presId from the label in memory only. First throws when no cached label has
        /// exactly this name, and the catch logs it. The name is recorded in _removedLabels even
        /// when presId was not attached.
        /// </summary>
        public void RemoveLabelFromPresentation(string labelName, string presId)
        {
            try
            {
                if (string.IsNullOrEmpty(presId))
                {
                    return;
                }

                var label = ClmLabels.First(x => x.Name.Equals(labelName));
                if (label != null && label.Presentations.Any(x => presId.Equals(x)))
                {
                    label.Presentations.Remove(presId);
                }

                _removedLabels.Add(labelName);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }
        
        /// <summary>
        /// Detaches each id in memory, then, unless saveToDb is false, marks the matching stored
        /// records deleted through DeleteLabelsFromDB.
        /// </summary>
        public void RemoveLabelFromPresentations(string labelName, List<string> presIds, bool syncUpData, bool saveToDb = true)
        {
            try
            {
                foreach (var presId in presIds)
                {
                    RemoveLabelFromPresentation(labelName, presId);
                }

                if (saveToDb)
                {
                    DeleteLabelsFromDB(labelName, presIds, syncUpData);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Compares with InvariantCultureIgnoreCase, so names differing only in case count as
        /// existing; a null or empty name, or an exception, gives false.
        /// </summary>
        public bool IsLabelExisting(string labelName)
        {
            try
            {
                if (string.IsNullOrEmpty(labelName))
                {
                    return false;
                }
                return ClmLabels.Any(x => string.Compare(labelName, x.Name, StringComparison.InvariantCultureIgnoreCase) == 0);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Trim turns whitespace-only names into empty strings, so they are invalid, as is null.
        /// </summary>
        public bool IsNewLabelValid(string newLabel)
        {
            return !string.IsNullOrEmpty(newLabel?.Trim());
        }

        /// <summary>
        /// Writes the cached label's presentations through InsertLabelsIntoDB, which adds records
        /// and triggers an upload; a name with no exact cached match does nothing.
        /// </summary>
        public void UpdateLabel(string labelName)
        {
            var labelToUpdate = ClmLabels.FirstOrDefault(x => x.Name.Equals(labelName));
            if (labelToUpdate != null)
            {
                InsertLabelsIntoDB(labelToUpdate.Name, labelToUpdate.Presentations);
            }
        }

        /// <summary>
        /// Writes only the presentation-less record for a label that is not cached;
        /// InsertLabelsIntoDB skips even that record when one is already stored. The cache itself
        /// is not updated.
        /// </summary>
        public void SaveNewLabelInDB(string labelName)
        {
            if (!string.IsNullOrEmpty(labelName) && !IsLabelExisting(labelName))
            {
                InsertLabelsIntoDB(labelName, null);
            }
        }

        /// <summary>
        /// Ids longer than ConstantsUtilities.SF_SMARTID_LENGTH count as mobile ids; ids of that
        /// length or shorter, and null or empty ones, do not.
        /// </summary>
        public bool IsMobileIdFormat(string id)
        {
            return !string.IsNullOrEmpty(id) && id.Length > ConstantsUtilities.SF_SMARTID_LENGTH;
        }

        /// <summary>
        /// Detaches every label from the presentation and persists the result.
        /// GetPresentationLabels returns a new list, so removing presentationId from each label's
        /// Presentations inside the loop does not disturb the enumeration.
        /// </summary>
        public void RemoveAllLabelsFromDB(string presentationId)
        {
            var labels = GetPresentationLabels(presentationId, presentationId);
            if (labels != null)
            {
                var labelNames = new List<string>();
                foreach(var label in labels)
                {
                    labelNames.Add(label.Name);
                    RemoveLabelFromPresentation(label.Name, presentationId);
                }

                // The collected names go in as removedLabels so each label's remaining
                // presentations are written back.
                SavePresentationLabelChangesInDB(presentationId, labelNames);
            }
        }
        
        /// <summary>
        /// Reconciles stored records for one presentation with pres.StagedLabelNames, or with its
        /// already stored labels when nothing is staged. Desired labels missing on the current
        /// version are inserted without an upload, records on another version or no longer desired
        /// are marked deleted, and one upload is triggered at the end. Once pres is non-null, the
        /// finally block clears the staged names and the cache even when labels are disabled or an
        /// error is logged.
        /// </summary>
        public void FlushStagedLabels(LogicalPresentation pres)
        {
            if (pres == null) return;
            try
            {
                if (!IsLabelsEnabled || string.IsNullOrEmpty(pres.Id)) return;
                var isDocMode = ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled();
                
                var labelRecords = GetSyncedLabelsFromDB() ?? new List<content_preference__v>();
                var presentationRecords = labelRecords
                    .Where(r => !string.IsNullOrEmpty(r.label__v) && IsLabelRecordForPresentation(r, pres, isDocMode)).ToList();

                // Names compare ignoring case. With no staged names the desired set is the labels
                // already stored, so the pass only moves them onto the current version and drops
                // records on other versions.
                var desiredLabels = new HashSet<string>(
                    pres.StagedLabelNames ?? presentationRecords.Select(r => r.label__v), StringComparer.OrdinalIgnoreCase);

                // In document mode only records on this exact document id are the current version;
                // records matched through the unbound document id belong to other versions.
                // Outside document mode every matched record counts as current.
                var currentVersionRecords = presentationRecords
                    .Where(r => !isDocMode || r.preference_document__v == pres.Id).ToList();
                
                var currentVersionLabels = new HashSet<string>(
                    currentVersionRecords.Select(r => r.label__v), StringComparer.OrdinalIgnoreCase);
                
                foreach (var desiredLabel in desiredLabels.Where(l => !currentVersionLabels.Contains(l)))
                {
                    InsertLabelsIntoDB(desiredLabel, new List<string> { pres.Id }, false);
                }

                // Example: staged {A, B}; stored A and C on pres.Id and A on an older document id.
                // B is inserted, C is deleted as unwanted and the older A as another version,
                // leaving A and B on pres.Id.
                var labelsToDelete = presentationRecords
                    .Where(r => !currentVersionRecords.Contains(r) || !desiredLabels.Contains(r.label__v)).ToList();
                if (labelsToDelete.Count > 0)
                {
                    foreach (var labelRecord in labelsToDelete)
                    {
                        // Deletion is expressed by saving the records back with IsDeleted set.
                        labelRecord.IsDeleted = true;
                    }

                    var metadata = _metadata.GetDescribeObjectResult(CustomObjectNames.Content_Preference);
                    var contentPreferenceDataService = DataServiceFactory.GetInstance(CustomObjectNames.Content_Preference);
                    contentPreferenceDataService.ObjectName = CustomObjectNames.Content_Preference;
                    contentPreferenceDataService.SelectFields = metadata.Fields.Select(x => x.Name).ToHashSet();
                    contentPreferenceDataService.Save(labelsToDelete.Cast<SObject>().ToList());
                }
                SyncUpData();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            finally
            {
                pres.StagedLabelNames = null;
                ClearCache();
            }
        }

        /// <summary>
        /// In document mode a record belongs to the presentation through its document id or, when
        /// set, the unbound document id, which can match records of other versions; otherwise
        /// through clm_presentation__v holding either the presentation id or its mobile id.
        /// </summary>
        private static bool IsLabelRecordForPresentation(content_preference__v record, LogicalPresentation pres, bool isDocMode)
        {
            if (isDocMode)
            {
                return record.preference_document__v == pres.Id ||
                       (!string.IsNullOrEmpty(pres.DocumentId) && record.preference_document_unbound__v == pres.DocumentId);
            }
            return record.clm_presentation__v == pres.Id ||
                   (!string.IsNullOrEmpty(pres.MobileId) && record.clm_presentation__v == pres.MobileId);
        }

        /// <summary>
        /// Builds the cache with one ClmPresentationLabel per distinct label__v. In document mode
        /// each record is resolved to an active document, first by unbound document id and then by
        /// external id; otherwise clm_presentation__v is used directly. Records resolving to no id,
        /// such as the presentation-less one, add nothing, so a label without presentations appears
        /// with an empty list. Returns null on any exception.
        /// </summary>
        private List<ClmPresentationLabel> GetClmPresentationLabelsFromDB()
        {
            try
            {
                var isClmDocumentModelEnabled = ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled();
                var labelsFromDb = new List<ClmPresentationLabel>();
                var labels = GetLabelsFromDB();

                if (labels != null && labels.Any())
                {
                    foreach (var labelRecords in labels.GroupBy(x => x.label__v))
                    {
                        var labelName = labelRecords.Key;

                        var labelToPresIdMap = isClmDocumentModelEnabled
                            ? labelRecords.Select(x => GetPresentationIdByDocumentId(x.preference_document_unbound__v) ?? GetPresentationIdByVexternalId(x.presentation_vexternal_id__v)).Where(id => !string.IsNullOrEmpty(id))
                            : labelRecords.Where(x => !string.IsNullOrEmpty(x.clm_presentation__v)).Select(x => x.clm_presentation__v);

                        // Duplicates are removed ignoring case, keeping the first spelling: ["P1",
                        // "p1", "P2"] becomes ["P1", "P2"].
                        var distinctPresIds = labelToPresIdMap?.ToList().GroupBy(x => x.ToLower()).Select(group => group.First());

                        labelsFromDb.Add(new ClmPresentationLabel(labelName, distinctPresIds?.ToList() ?? new List<string>()));
                    }
                }

                return labelsFromDb;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return null;
            }
        }
        
        /// <summary>
        /// Returns content preference records of the labels record type whose IsDeleted is not
        /// 'true'; null when the table is missing or the query fails.
        /// </summary>
        private List<content_preference__v> GetSyncedLabelsFromDB()
        {
            try
            {
                if (!_dataBaseService.DoesTableExist(_dataBaseService.MainDbConn, CustomObjectNames.Content_Preference))
                {
                    return null;
                }
                // The record type id is placed in a quoted literal, so EscapeSql doubles any
                // single quotes in it.
                string sql = $"SELECT * FROM {CustomObjectNames.Content_Preference} " +
                             $"WHERE {content_preference__v.Fields.Object_Type}" +
                             $" = '{EscapeSql(_contentPreferenceService.LabelsRecordTypeId)}' AND {CoreObjectFields.IsDeleted} != 'true'";
                return _dataBaseService.Query<content_preference__v>(_dataBaseService.MainDbConn, sql).ToList();
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return null;
            }
        }
        

        private List<content_preference__v> GetLabelsFromDB()
        {
            try
            {
                return GetSyncedLabelsFromDB();
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Filters the records to one label by exact, case-sensitive equality; null for an empty
        /// name or when the base query returned null.
        /// </summary>
        private List<content_preference__v> GetLabelsFromDB(string labelName)
        {
            if (string.IsNullOrEmpty(labelName))
            {
                return null;
            }

            try
            {
                var results = GetLabelsFromDB();
                return results?.Where(x => x.label__v == labelName).ToList();
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Decides whether the presentation-less record of a label exists. Records are sorted
        /// newest first and the first with an empty clm_presentation__v is taken; in document mode
        /// per-presentation records also leave that field empty, so they match too. No match gives
        /// false; a match gives true unless it is marked deleted.
        /// </summary>
        private bool DoesLabelExistInDB(string labelName)
        {
            if (string.IsNullOrEmpty(labelName))
            {
                return false;
            }

            try
            {
                var labels = GetLabelsFromDB(labelName);
                if (labels == null || !labels.Any())
                {
                    return false;
                }

                var topLabel = labels.OrderByDescending(x => x.ContentPreferenceLastModifiedDate).FirstOrDefault(x => string.IsNullOrEmpty(x.clm_presentation__v));
                return !topLabel?.IsDeleted ?? false;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Creates records for a label: the presentation-less record only when DoesLabelExistInDB
        /// finds none, then one record per presId, created without looking for stored ones. Returns
        /// false for an empty name, a missing table or an exception; on success it triggers an
        /// upload when syncUpData is true.
        /// </summary>
        private bool InsertLabelsIntoDB(string labelName, IEnumerable<string> presIds, bool syncUpData = true)
        {
            try
            {
                if (string.IsNullOrEmpty(labelName))
                {
                    return false;
                }

                if (!_contentPreferenceService.SetupContentPreferenceTable())
                {
                    _logger.Error($"InsertLabelContentPreferences failed. Label: {labelName}, PresIds: {string.Join(",", presIds)}. Table doesn't exist {CustomObjectNames.Content_Preference}.");
                    return false;
                }

                var doesLabelExistInDB = DoesLabelExistInDB(labelName);

                var clmConfigService = ServiceLocator.Current.GetInstance<IClmConfigService>();
                var isClmDocumentModelEnabled = clmConfigService.IsClmDocumentModelEnabled();

                var labelsToSave = new List<SObject>();
                if (!doesLabelExistInDB)
                {
                    var labelWithoutPres = new content_preference__v
                    {
                        object_type__v = _contentPreferenceService.LabelsRecordTypeId,
                        label__v = labelName
                    };
                    labelWithoutPres.PrepareSObjectForSave();
                    labelsToSave.Add(labelWithoutPres);
                }
                
                if (presIds != null && presIds.Any())
                {
                    foreach (var presId in presIds)
                    {
                        // The presentation is looked up to copy its external id and, in document
                        // mode, its document ids; an unknown id leaves those fields null.
                        var pres = ServiceLocator.Current.GetInstance<ICustomPresentationService>().GetPresentation(presId);
                            
                        var labelWithPres = new content_preference__v
                        {
                            object_type__v = _contentPreferenceService.LabelsRecordTypeId,
                            label__v = labelName,
                            clm_presentation__v = presId,
                            presentation_vexternal_id__v = pres?.TortenexExternalId
                        };

                        // In document mode the record points at the presentation through
                        // preference_document__v and the unbound document id, and
                        // clm_presentation__v is cleared.
                        if (isClmDocumentModelEnabled)
                        {
                            labelWithPres.preference_document__v = pres?.Id;
                            labelWithPres.preference_document_unbound__v = pres?.DocumentId;
                            labelWithPres.clm_presentation__v = null;
                        }

                        labelWithPres.PrepareSObjectForSave();
                        labelsToSave.Add(labelWithPres);
                    }
                }

                var metadata = _metadata.GetDescribeObjectResult(CustomObjectNames.Content_Preference);
                var contentPreferenceDataService = DataServiceFactory.GetInstance(CustomObjectNames.Content_Preference);
                contentPreferenceDataService.ObjectName = CustomObjectNames.Content_Preference;
                contentPreferenceDataService.SelectFields = metadata.Fields.Select(x => x.Name).ToHashSet();
                // Preference_Document is added to ReadOnlyFieldsToSave so the data service
                // includes it in this save.
                contentPreferenceDataService.ReadOnlyFieldsToSave.Add(content_preference__v.Fields.Preference_Document);
                contentPreferenceDataService.Save(labelsToSave);
                
                if (syncUpData)
                {
                    ServiceLocator.Current.GetInstance<IAutoSyncTrigger>().TriggerAutoSend();
                }

                return true;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a single-quoted SQL literal; null stays
        /// null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Maps an unbound document id to the id of its ActiveDocuments row, or null when no row
        /// matches.
        /// </summary>
        private string GetPresentationIdByDocumentId(string documentId)
        {
            if (string.IsNullOrEmpty(documentId)) return null;

            var doc = _dataBaseService.Query<MDocument>(_dataBaseService.MainDbConn,
                $"SELECT * FROM ActiveDocuments WHERE document_id = '{EscapeSql(documentId)}'")?.FirstOrDefault();

            return doc?.id;
        }

        /// <summary>
        /// Queries ActiveDocuments by whichever of the two ids has the mobile id format, duplicates
        /// removed; null when neither qualifies or nothing matches. Example: ("p1", a long mobile
        /// id) queries IN with the mobile id alone.
        /// </summary>
        private string GetActivePresentationIdByMobileId(string presentationId, string mobileId)
        {
            var ids = new[] { presentationId, mobileId }.Where(IsMobileIdFormat).Distinct().ToList();
            if (ids.Count == 0) return null;

            var quoted = string.Join(", ", ids.Select(x => "'" + EscapeSql(x) + "'"));
            var doc = _dataBaseService.Query<MDocument>(_dataBaseService.MainDbConn,
                    $"SELECT * FROM ActiveDocuments WHERE mobile_id__v IN ({quoted})")
                ?.FirstOrDefault();
            return doc?.id;
        }

        /// <summary>
        /// Reads document_id from documents rather than ActiveDocuments, so the row need not be
        /// active.
        /// </summary>
        private string GetDocumentIdByPresentationId(string presId)
        {
            if (string.IsNullOrEmpty(presId))
                return null;
            var doc = _dataBaseService.Query<MDocument>(_dataBaseService.MainDbConn,
                $"SELECT * FROM documents WHERE id = '{EscapeSql(presId)}'")?.FirstOrDefault();
            return doc?.document_id;
        }

        /// <summary>
        /// Only a document that also appears in ActiveDocuments counts, so an external id with no
        /// active row resolves to null.
        /// </summary>
        private string GetPresentationIdByVexternalId(string vexternalId)
        {
            if (string.IsNullOrEmpty(vexternalId))
                return null;

            var doc = _dataBaseService.Query<MDocument>(_dataBaseService.MainDbConn,
                $"SELECT * FROM documents WHERE vexternal_id__v = '{EscapeSql(vexternalId)}' AND id IN (SELECT id FROM ActiveDocuments)")?.FirstOrDefault();
            return doc?.id;
        }

        /// <summary>
        /// Marks a label's records for the given presentations deleted and triggers an upload. An
        /// empty name, an empty presIds list or a label with no stored records returns false.
        /// </summary>
        private bool DeleteLabelsFromDB(string labelName, List<string> presIds, bool syncUpData = true)
        {
            try
            {
                if (string.IsNullOrEmpty(labelName) || (presIds != null && !presIds.Any()))
                {
                    return false;
                }

                var labels = GetLabelsFromDB(labelName);
                if (labels != null && !labels.Any())
                {
                    return false;
                }

                if (!_contentPreferenceService.SetupContentPreferenceTable())
                {
                    _logger.Error($"DeleteLabelContentPreferences failed. Label: {labelName}, PresIds: {string.Join(",", presIds)}. Table doesn't exist {CustomObjectNames.Content_Preference}.");
                    return false;
                }

                var clmConfigService = ServiceLocator.Current.GetInstance<IClmConfigService>();
                var isClmDocumentModelEnabled = clmConfigService.IsClmDocumentModelEnabled();

                var labelsToDelete = new List<SObject>();
                foreach (var presId in presIds)
                {
                    if (isClmDocumentModelEnabled)
                    {
                        // In document mode a presentation's records are matched by its own id or
                        // by the document_id read from documents, so records saved under other
                        // versions of the same document are deleted too.
                        var documentId = GetDocumentIdByPresentationId(presId);
                        // The IsDeleted check also skips records marked in an earlier iteration,
                        // so a record matched by two presIds is added once.
                        var preferencesToDelete = labels.Where(x => !x.IsDeleted && (x.preference_document__v == presId ||
                                           (!string.IsNullOrEmpty(documentId) && x.preference_document_unbound__v == documentId))).ToList();
                        foreach (var pref in preferencesToDelete)
                        {
                            pref.IsDeleted = true;
                            labelsToDelete.Add(pref);
                        }
                    }
                    else
                    {
                        // Outside document mode every matching record per presentation is
                        // deleted.
                        foreach (var toDelete in labels.Where(x => x.clm_presentation__v == presId))
                        {
                            toDelete.IsDeleted = true;
                            labelsToDelete.Add(toDelete);
                        }
                    }
                }
                
                var metadata = _metadata.GetDescribeObjectResult(CustomObjectNames.Content_Preference);
                var contentPreferenceDataService = DataServiceFactory.GetInstance(CustomObjectNames.Content_Preference);
                contentPreferenceDataService.ObjectName = CustomObjectNames.Content_Preference;
                contentPreferenceDataService.SelectFields = metadata.Fields.Select(x => x.Name).ToHashSet();
                contentPreferenceDataService.Save(labelsToDelete);
                
                ServiceLocator.Current.GetInstance<IAutoSyncTrigger>().TriggerAutoSend();

                return true;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return false;
            }
        }
        
        /// <summary>
        /// Renames by copying: the new label is created in memory, the old label's cached
        /// presentations (found ignoring case) are attached to it and written without an upload,
        /// then DeleteLabel drops the old label from the cache and marks its records deleted, which
        /// triggers the upload. Returns false for empty names, a label with no stored records or a
        /// missing table.
        /// </summary>
        public bool RenameLabelInDB(string labelName, string newLabelName)
        {
            try
            {
                var labels = GetLabelsFromDB(labelName);
                if (string.IsNullOrEmpty(labelName) || string.IsNullOrEmpty(newLabelName) || (labels != null && !labels.Any()))
                {
                    return false;
                }

                if (!_contentPreferenceService.SetupContentPreferenceTable())
                {
                    _logger.Error($"RenameLabelContentPreferences {labelName} to {newLabelName} failed. Table doesn't exist {CustomObjectNames.Content_Preference}.");
                    return false;
                }
                
                var label = ClmLabels.FirstOrDefault(x => string.Equals(x.Name, labelName, StringComparison.InvariantCultureIgnoreCase));

                // The new label must be cached before AddLabelToPresentations, because
                // AddLabelToPresentation attaches only to existing labels.
                AddLabel(newLabelName);
                AddLabelToPresentations(newLabelName, label?.Presentations ?? new List<string>(), false);
                DeleteLabel(labelName);
                
                // Clearing here makes the next read rebuild the labels from the database.
                ClearCache();
                
                return true;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Marks every stored record of the label deleted, the presentation-less one included, and
        /// triggers an upload. Returns false for an empty name, a label with no records or a
        /// missing table.
        /// </summary>
        private bool DeleteAllLabelsFromDB(string labelName)
        {
            try
            {
                if (string.IsNullOrEmpty(labelName))
                {
                    return false;
                }

                var labels = GetLabelsFromDB(labelName);
                if (labels != null && !labels.Any())
                {
                    return false;
                }

                if (!_contentPreferenceService.SetupContentPreferenceTable())
                {
                    _logger.Error($"DeleteAllLabelContentPreferences failed. Table doesn't exist {CustomObjectNames.Content_Preference}.");
                    return false;
                }

                var labelsToDelete = new List<SObject>();
                foreach (var labelToDelete in labels)
                {
                    labelToDelete.IsDeleted = true;
                    labelsToDelete.Add(labelToDelete);
                }

                var metadata = _metadata.GetDescribeObjectResult(CustomObjectNames.Content_Preference);
                var contentPreferenceDataService = DataServiceFactory.GetInstance(CustomObjectNames.Content_Preference);
                contentPreferenceDataService.ObjectName = CustomObjectNames.Content_Preference;
                contentPreferenceDataService.SelectFields = metadata.Fields.Select(x => x.Name).ToHashSet();
                contentPreferenceDataService.Save(labelsToDelete);
                
                ServiceLocator.Current.GetInstance<IAutoSyncTrigger>().TriggerAutoSend();

                return true;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Triggers an automatic send without writing anything.
        /// </summary>
        public void SyncUpData()
        {
            ServiceLocator.Current.GetInstance<IAutoSyncTrigger>().TriggerAutoSend();
        }
    }
}
