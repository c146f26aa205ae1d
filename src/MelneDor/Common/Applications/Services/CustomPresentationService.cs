/*
 * Loads CLM presentations, their slides and key messages from the main local database and builds
 * LogicalPresentation objects from them. It also saves user-built presentations back through a
 * data service that writes the slides as embedded children. Each load records the loaded
 * presentation and slide ids in two per-instance caches. A later save looks a record up in those
 * caches: a cached record is prepared as an edit and an uncached one as an insert, so a
 * presentation should be loaded before it is saved as a change. The assemble and delete feature
 * flags are worked out lazily from a setting and object and field metadata, and they are kept
 * until ClearCache resets them. Every successful save ends by triggering an automatic send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services.Models;
using MelneDor.Common.Applications.Services.Sync;
using MelneDor.Common.Applications.Services.Utils;
using MelneDor.Common.Wrappers;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Sync;
using Tortenex.CrmDesktop.Common.Features;
using MelneDor.Common.Applications.Models.Events;
using Tortenex.CrmDesktop.Common.Events;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Common.Models;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace MelneDor.Common.Applications.Services
{
    /// <summary>
    /// All caches and flags live on the instance, so the insert-or-edit decision only sees records
    /// loaded through this same instance.
    /// </summary>
    public class CustomPresentationService : ICustomPresentationServiceInner
    {
        private readonly ISettingsService _settingService;

        private IDataBaseService _databaseService;

        private IMetadataProvider _metadata;

        private IDataBaseUtils _databaseUtils;

        private ILogWrapper _logger;

        /// <summary>
        /// Presentations keyed by Id, filled by UpdateCache. An entry here is what makes
        /// PrepareSObjectForSave treat a record as an edit. Entries are only added or replaced in
        /// this code, never removed, and ClearCache does not empty this dictionary.
        /// </summary>
        private Dictionary<string, SObjectInfo> _presCache;

        /// <summary>
        /// Same role as _presCache, but for presentation slides.
        /// </summary>
        private Dictionary<string, SObjectInfo> _slideCache;

        /// <summary>
        /// Null means not yet computed. The IsAssemblePresentationsEnabled getter fills it on first
        /// use, and ClearCache sets it back to null.
        /// </summary>
        private bool? _isAssemblePresentationsEnabled = null;

        private bool? _isDeletePresentationsEnabled = null;

        public CustomPresentationService(
            IDataBaseService databaseService,
            ISettingsService settingsService,
            IMetadataProvider metadata,
            IDataBaseUtils databaseUtils,
            ILogWrapper logger)
        {
            _databaseService = databaseService;
            _settingService = settingsService;
            _metadata = metadata;
            _databaseUtils = databaseUtils;
            _logger = logger;
            _presCache = new Dictionary<string, SObjectInfo>();
            _slideCache = new Dictionary<string, SObjectInfo>();
        }

        public bool DoesPresentationExist(string id)
        {
            // A blank id returns false without querying. Otherwise the id matches either the
            // server id or the mobile id.
            return !string.IsNullOrWhiteSpace(id)
                && _databaseService.CreateCommand(_databaseService.MainDbConn, "SELECT EXISTS(SELECT 1 FROM clm_presentation__v WHERE id = ? OR mobile_id__v = ?)", id, id).ExecuteScalar<bool>();
        }

        public List<LogicalPresentation> GetPresentations()
        {
            var allPresentations = new List<LogicalPresentation>();

            var activePresTable = "ActivePresentations";
            var activeSlideTable = "ActiveSlides";
            var keyMessageTable = "key_message__v";

            // All three tables must exist. If any is missing, the result is an empty list, and the
            // cache update that follows has nothing to add.
            if (_databaseService.DoesTableExist(_databaseService.MainDbConn, activePresTable)
                && _databaseService.DoesTableExist(_databaseService.MainDbConn, activeSlideTable)
                && _databaseService.DoesTableExist(_databaseService.MainDbConn, keyMessageTable)
            )
            {
                // Picks presentations that are in the active table, flagged IsNew_vod = 'true', or
                // that have a non-blank UploadTimeStamp.
                var subTableQuery = $"id IN (SELECT id FROM {activePresTable}) OR IsNew_vod = 'true' OR (UploadTimeStamp IS NOT NULL AND TRIM(UploadTimeStamp) != '')";
                // Picks slides whose parent reference equals either the id or the mobile_id__v of
                // a presentation picked by the same three conditions. This lets slides match a
                // presentation under either key.
                var presTableQuery = $"clm_presentation__v IN (SELECT id FROM clm_presentation__v where id IN (SELECT id FROM {activePresTable}) OR IsNew_vod = 'true' OR (UploadTimeStamp IS NOT NULL AND TRIM(UploadTimeStamp) != '') UNION SELECT mobile_id__v FROM clm_presentation__v where id IN (SELECT id FROM {activePresTable}) OR IsNew_vod = 'true' OR (UploadTimeStamp IS NOT NULL AND TRIM(UploadTimeStamp) != ''))";
                // Picks the key messages referenced by the slides found through that same
                // id-or-mobile-id set.
                var keyMessageQuery = $"id IN (SELECT key_message__v FROM clm_presentation_slide__v where clm_presentation__v IN (SELECT Id FROM clm_presentation__v where id IN (SELECT id FROM {activePresTable}) OR IsNew_vod = 'true' OR (UploadTimeStamp IS NOT NULL AND TRIM(UploadTimeStamp) != '') UNION SELECT mobile_id__V FROM clm_presentation__v where id IN (SELECT id FROM {activePresTable}) OR IsNew_vod = 'true' OR (UploadTimeStamp IS NOT NULL AND TRIM(UploadTimeStamp) != '')))";

                var pres = DataServiceUtils.GetObjectsByQuery("clm_presentation__v", subTableQuery).Cast<MCLMPresentation>().ToList();
                // Slides are grouped by their parent reference, so a group's key can be either a
                // presentation id or a mobile id.
                var subPres = DataServiceUtils.GetObjectsByQuery("clm_presentation_slide__v", presTableQuery).Cast<MCLMPresentationSlide>().GroupBy(x => x.clm_presentation__v).ToDictionary(x => x.Key, x => x.ToList());
                var keyMessages = DataServiceUtils.GetObjectsByQuery("key_message__v", keyMessageQuery).Cast<MKeyMessage>().ToDictionary(x => x.id);

                // If any of the three result sets is empty, no presentation is returned at all.
                if (pres?.Count > 0 && subPres?.Count > 0 && keyMessages?.Count > 0)
                {
                    foreach (var presentation in pres)
                    {
                        subPres.TryGetValue(presentation.id, out var presSlides);
                        List<MCLMPresentationSlide> moSubPres = null;
                        // The mobile-id group is looked up only when it differs from the id, so
                        // the same slide group is never concatenated twice.
                        if (!string.IsNullOrWhiteSpace(presentation.mobile_id__v) && presentation.mobile_id__v != presentation.id)
                        {
                            subPres.TryGetValue(presentation.mobile_id__v, out moSubPres);
                        }

                        // Joins slides found under the id with slides found under the mobile id.
                        // For example, 2 slides plus 1 slide gives a list of 3. The result stays
                        // null when neither lookup found anything, and such a presentation is
                        // skipped.
                        var slides = presSlides != null || moSubPres != null
                            ? (presSlides ?? Enumerable.Empty<MCLMPresentationSlide>())
                                .Concat(moSubPres ?? Enumerable.Empty<MCLMPresentationSlide>())
                                .ToList()
                            : null;

                        if (slides != null)
                        {
                            var presKeyMessages = new List<MKeyMessage>();
                            foreach (var slide in slides)
                            {
                                // One key message is added per matched slide. Two slides sharing a
                                // key message add it twice, which keeps the count comparable with
                                // slides.Count below.
                                if (slide.key_message__v != null && keyMessages.TryGetValue(slide.key_message__v, out var km))
                                {
                                    presKeyMessages.Add(km);
                                }
                            }

                            // A presentation is left out if any slide's key message is missing
                            // from the loaded set, so a partly synced presentation never shows. A
                            // slide with a null key_message__v counts as missing.
                            if (slides.Count == presKeyMessages.Count)
                            {
                                allPresentations.Add(new LogicalPresentation(presentation, slides, presKeyMessages));
                            }
                        }
                    }
                }
            }

            // Records every returned presentation and its slides, so later saves of them are
            // prepared as edits.
            UpdatePresentationsCache(allPresentations);
            return allPresentations ?? new List<LogicalPresentation>();
        }

        public List<LogicalKeyMessage> GetSharedSourceKeyMessages()
        {
            var keyMessages = new List<LogicalKeyMessage>();
            // When the SharedSourceKeyMessages table is absent, the result is an empty list.
            if (_databaseService.DoesTableExist(_databaseService.MainDbConn, "SharedSourceKeyMessages"))
            {
                var items = _databaseService.Query<MKeyMessage>(_databaseService.MainDbConn, "SELECT * FROM SharedSourceKeyMessages");
                foreach (var item in items)
                {
                    keyMessages.Add(new LogicalKeyMessage(item));
                }
            }

            return keyMessages;
        }

        public List<LogicalKeyMessage> GetKeyMessages(List<string> keyMessageIds)
        {
            var logicalKeyMessages = new List<LogicalKeyMessage>();
            var keyMessagesString = StringUtils.ToCommaSeperated(keyMessageIds);
            // The helper's output is placed straight after IN, so it has to form the whole
            // parenthesised list on its own.
            var keyMessages = DataServiceUtils.GetObjectsByQuery("key_message__v", $"id IN {keyMessagesString}").Cast<MKeyMessage>();

            var keyMessageList = keyMessages.ToList();

            foreach (var item in keyMessageList)
            {
                logicalKeyMessages.Add(new LogicalKeyMessage(item));
            }

            return logicalKeyMessages;
        }

        public LogicalPresentation GetPresentation(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return null;
            }

            // The id may be either the server id or the mobile id. If several rows match, only the
            // first is used.
            var presList = _databaseService.CreateCommand(_databaseService.MainDbConn, "SELECT * FROM clm_presentation__v WHERE id = ? OR mobile_id__v = ?", id, id).ExecuteQuery<MCLMPresentation>();
            var pres = presList?.FirstOrDefault();
            if (pres == null)
            {
                return null;
            }

            // Slides can point at the presentation by its id or its mobile id, so the query can
            // match both.
            var slideQuery = "SELECT * FROM clm_presentation_slide__v WHERE clm_presentation__v = ? ";
            var slideArgs = new List<object> { pres.id };
            // The mobile-id alternative and its argument are added only when IsSomething(true)
            // holds for the mobile id.
            if (pres.mobile_id__v.IsSomething(true))
            {
                slideQuery += " OR clm_presentation__v = ?";
                slideArgs.Add(pres.mobile_id__v);
            }
            var slidesList = _databaseService.CreateCommand(_databaseService.MainDbConn, slideQuery, slideArgs.ToArray()).ExecuteQuery<MCLMPresentationSlide>();

            var slideList = slidesList?.ToList();
            if (slideList == null || slideList.Count == 0)
            {
                return null;
            }

            // Slides with empty key message references are dropped here. For example, slides
            // referencing A, A, "" and B give [A, B].
            var keyMessages = slideList
                .Select(x => x.key_message__v)
                .Where(n => !string.IsNullOrEmpty(n))
                .Distinct()
                .ToList();
            // A presentation with no key message references returns null.
            if (keyMessages.Count == 0)
            {
                return null;
            }

            // Builds one placeholder per id. For example, two ids give "IN (?,?)".
            var keyMessagesQuery = "SELECT * from key_message__v WHERE id IN (" + string.Join(",", keyMessages.Select(_ => "?")) + ")";
            var kmList = _databaseService.CreateCommand(_databaseService.MainDbConn, keyMessagesQuery, keyMessages.Cast<object>().ToArray()).ExecuteQuery<MKeyMessage>();

            var kmItemList = kmList?.ToList();
            // Every distinct key message must be found in the table; if one is missing, the whole
            // presentation is null. Here, unlike GetPresentations, slides without a key message do
            // not block the result.
            if (kmItemList == null || keyMessages.Count != kmItemList.Count)
            {
                return null;
            }

            var logPres = new LogicalPresentation(pres, slideList, kmItemList);
            // Caches this presentation and its slides, so a save after this call is prepared as an
            // edit.
            UpdatePresentationsCache(new List<LogicalPresentation> { logPres });
            return logPres;
        }

        public bool IsCustomPresentationNameUnique(string presName)
        {
            // The name match is case-insensitive and ignores deleted and expired presentations. A
            // blank name counts as not unique.
            return !string.IsNullOrWhiteSpace(presName)
                && !_databaseService.CreateCommand(_databaseService.MainDbConn, "SELECT EXISTS(SELECT 1 FROM clm_presentation__v WHERE UPPER(name__v) = UPPER(?) AND IsDeleted != 'true' AND clm_presentation_status__v != 'expired__v')", presName).ExecuteScalar<bool>();
        }

        public bool SaveCustomPresentation(LogicalPresentation pres, bool onlyPresentation, bool isNew)
        {
            // Splits the logical presentation into the presentation record and its slide records.
            pres.ToClmVod(out var presVod, out var presSlideVod);

            // A blank owner is filled with the current session's user id.
            if (string.IsNullOrWhiteSpace(presVod.ownerid__v))
            {
                presVod.ownerid__v = ServiceLocator.Current.GetInstance<SessionContextProvider>()?.AuthContext.VaultUserId;
            }

            // With onlyPresentation set, no slides are passed. The save still sends the slide
            // relationship, but with an empty child list.
            var retVal = onlyPresentation ? SaveCustomPresentation(presVod, null) : SaveCustomPresentation(presVod, presSlideVod);

            return retVal;
        }

        /// <summary>
        /// Returns false only for a null presentation. Otherwise it returns true after Save, and
        /// any exception from Save propagates to the caller.
        /// </summary>
        private bool SaveCustomPresentation(MCLMPresentation pres, IList<MCLMPresentationSlide> slides)
        {
            if (pres == null)
            {
                return false;
            }

            // This is an upsert, so ensure that we can assign both embedded slides and the pres...
            var fields = MobileTransactionBuilder.PRES_FIELD_LIST.ToHashSet();

            // Ensure we send this even if it is not already in the FLS
            fields.Add("allow_remote_clm__v");

            // The instance is set up for the presentation object and restricted to the chosen
            // field set.
            var presDataService = DataServiceFactory.GetInstance("clm_presentation__v");
            presDataService.ObjectName = "clm_presentation__v";
            presDataService.SelectFields = fields;

            var slideDataService = DataServiceFactory.GetInstance("clm_presentation_slide__v");
            slideDataService.ObjectName = "clm_presentation_slide__v";
            slideDataService.SelectFields = MobileTransactionBuilder.SLIDE_FIELD_LIST.ToHashSet();

            var childRelationshipName = "clm_presentation_slide__vr";
            // Registers the slide service under the relationship name, so Save can write the
            // slides together with their parent.
            presDataService.AddChild(childRelationshipName, slideDataService);

            var slideEntries = new List<SObject>();
            // Replaces any earlier list under this relationship, so only the slides passed in are
            // saved.
            pres.Children[childRelationshipName] = slideEntries;
            if (slides != null && slides.Count > 0)
            {
                foreach (var slide in slides)
                {
                    // Each slide gets its own insert-or-edit preparation from the slide cache.
                    PrepareSObjectForSave(slide);
                    slideEntries.Add(slide);
                }
            }

            PrepareSObjectForSave(pres);
            // Only the named child relationship is included in this save.
            presDataService.Save(pres, new HashSet<string> { childRelationshipName });

            ServiceLocator.Current.GetInstance<IAutoSyncTrigger>().TriggerAutoSend();

            return true;
        }

        /// <summary>
        /// Stamps the record's modified date, then picks the operation. A deleted record that is
        /// not cached returns early. A deleted record that is cached becomes MarkDelete and gets no
        /// further preparation. A live record that is cached is prepared as an edit (true); a live
        /// record that is not cached is prepared as an insert (false).
        /// </summary>
        private void PrepareSObjectForSave(SObject sObj)
        {
            // This stamp happens before the operation check, so even a deleted record that returns
            // early gets the new date.
            SetUploadState(sObj, false);

            Dictionary<string, SObjectInfo> cache = null;

            // Only presentations and slides have caches. Any other type finds no entry and is
            // treated as an insert, or skipped if it is deleted.
            if (sObj is MCLMPresentation)
            {
                cache = _presCache;
            }
            else if (sObj is MCLMPresentationSlide)
            {
                cache = _slideCache;
            }

            SObjectInfo entry = null;
            if (cache != null)
            {
                cache.TryGetValue(sObj.id, out entry);
            }

            var isDeleted = sObj.IsDeleted;
            var opType = OpType.None;
            if (isDeleted)
            {
                if (entry == null)
                {
                    return;
                }

                opType = OpType.MarkDelete;
            }
            else
            {
                // Check if the record is new, there's no chance to have deleted record copied from metadata for new record
                opType = entry != null ? OpType.Edit : OpType.Insert;
            }

            switch (opType)
            {
                case OpType.Insert:
                    sObj.PrepareSObjectForSave(false);
                    break;
                case OpType.Edit:
                    sObj.PrepareSObjectForSave(true);
                    break;
                case OpType.MarkDelete:
                    break;
                default:
                    _logger.Error($"Could not infer the DB save operation type for {sObj}");
                    break;
            }
        }

        /// <summary>
        /// A record that is not uploaded gets the current UTC time plus 1000 years, which compares
        /// later than any real timestamp. An uploaded record gets the current UTC time.
        /// </summary>
        private static void SetUploadState(SObject sObj, bool isUploaded)
        {
            var toDate = DateTime.UtcNow;
            if (!isUploaded)
            {
                toDate = toDate.AddYears(1000);
            }

            sObj.modified_date__v = toDate;
        }

        /// <summary>
        /// Sums the row counts of the presentation, slide and key message tables.
        /// </summary>
        public int GetRecordCount()
        {
            var returnValue = 0;
            // If a query throws, counts already added are kept. For example, 5 presentations
            // followed by a failing slide count returns 5. The exception itself is not logged.
            try
            {
                returnValue += _databaseService.QueryScalar<int>(_databaseService.MainDbConn, "SELECT COUNT() FROM clm_presentation__v");
                returnValue += _databaseService.QueryScalar<int>(_databaseService.MainDbConn, "SELECT COUNT() FROM clm_presentation_slide__v");
                returnValue += _databaseService.QueryScalar<int>(_databaseService.MainDbConn, "SELECT COUNT() FROM key_message__v");
            }
            catch (Exception)
            {
                _logger.Error($"Error getting  record count");
            }
            return returnValue;
        }

        public bool DeleteCustomPresentation(string presId)
        {
            // Loading through GetPresentation puts the record in the cache, so the save below is
            // prepared as an edit.
            var lPres = GetPresentation(presId);
            // Only custom presentations that are not already expired or deleted can be removed.
            if (lPres == null || !lPres.IsCustom || lPres.IsExpired || lPres.IsDeleted)
            {
                return false;
            }

            // Removal is done by setting the status to expired, and only the presentation record
            // is saved, without its slides.
            lPres.Status = "expired__v";
            return SaveCustomPresentation(lPres, true, false);
        }

        public bool IsAssemblePresentationsEnabled
        {
            get
            {
                if (_isAssemblePresentationsEnabled == null)
                {
                    // Don't calculate things that require treatment DB, if the treatment DB is not yet available
                    if (string.IsNullOrWhiteSpace(ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>().UserIdentifier))
                    {
                        // Returns false without storing it, so later calls try again once a user
                        // identifier is available.
                        return false;
                    }

                    _isAssemblePresentationsEnabled = GetIsAssemblePresentationsEnabled();
                }

                return _isAssemblePresentationsEnabled.Value;
            }
        }

        private bool GetIsAssemblePresentationsEnabled()
        {
            // The feature is on only when this setting is neither "1" nor "2", both objects are
            // creatable, and the three listed fields are both editable and creatable.
            var customPresentationMode = _settingService.GetSetting("enhanced_sub_presentations__v", "multichannel_settings__v");
            if (customPresentationMode != "1" && customPresentationMode != "2" &&
                            IsCreatable("clm_presentation__v") &&
                            IsCreatable("clm_presentation_slide__v") &&
                            CheckFLS("clm_presentation__v", "mobile_id__v") &&
                            CheckFLS("clm_presentation__v", "type__v") &&
                            CheckFLS("clm_presentation_slide__v", "mobile_id__v"))
            {
                return true;
            }

            return false;
        }

        public bool IsDeletePresentationsEnabled
        {
            get
            {
                if (_isDeletePresentationsEnabled == null)
                {
                    // Requires assembling to be enabled plus edit rights on the status field. A
                    // false that comes from the assemble getter's early identifier check is stored
                    // here too, and stays until ClearCache.
                    _isDeletePresentationsEnabled = IsAssemblePresentationsEnabled && CheckFLS("clm_presentation__v", "clm_presentation_status__v");
                }

                return _isDeletePresentationsEnabled.Value;
            }
        }

        private bool IsCreatable(string objName)
        {
            var result = _metadata.GetDescribeObjectResult(objName);
            // Objects without describe metadata count as not creatable.
            return result != null && result.Creatable;
        }

        private bool CheckFLS(string objName, string fieldName)
        {
            var fieldDefn = _metadata.GetFieldDefn(objName, fieldName);
            // A field without metadata fails the check. A field passes only if it is both editable
            // and creatable.
            return fieldDefn != null && fieldDefn.Editable && fieldDefn.Creatable;
        }

        private void UpdatePresentationsCache(List<LogicalPresentation> presentations)
        {
            UpdateCache(presentations, _presCache);
            // Slides from all the given presentations are flattened into one list for the slide
            // cache.
            var presentationSlides = presentations.SelectMany(x => x.PresentationSlides).ToList();
            UpdateSlidesCache(presentationSlides);
        }

        private void UpdateSlidesCache(List<LogicalPresentationSlide> slides)
        {
            UpdateCache(slides, _slideCache);
        }

        /// <summary>
        /// Ids not yet cached are always added, so they can later be told apart from new records.
        /// Cached ids are replaced only when the record is new, deleted or changed.
        /// </summary>
        private void UpdateCache<T>(List<T> records, Dictionary<string, SObjectInfo> cache) where T : ISObjectInfo
        {
            var i = records.GetEnumerator();
            while (i.MoveNext())
            {
                var record = i.Current;
                if (cache.TryGetValue(record.Id, out var cacheEntry))
                {
                    //Only update entries that are new, deleted, or possibly changed
                    if (record.IsNew || record.IsDeleted || record.IsChanged)
                    {
                        cache[record.Id] = new SObjectInfo(record);
                    }
                }
                else
                {
                    //Cache the entry even if we are not checking whether it is new ,deleted or possibly changed
                    //to allow distinguishing new items and cache edits
                    cache[record.Id] = new SObjectInfo(record);
                }
            }
        }
        /// <summary>
        /// The result depends only on the feature flag, so it is the same for every presentation
        /// passed in.
        /// </summary>
        public bool GetIsPresentationEditable(LogicalPresentation pres)
        {
            return IsAssemblePresentationsEnabled;
        }

        public bool GetIsPresentationDeletable(LogicalPresentation pres)
        {
            return IsDeletePresentationsEnabled;
        }

        /// <summary>
        /// Resets only the two lazy flags. Both record caches keep their entries.
        /// </summary>
        public void ClearCache()
        {
            _isAssemblePresentationsEnabled = null;
            _isDeletePresentationsEnabled = null; 
        }

        public bool GetIsPresentationViewable(LogicalPresentation pres)
        {
            // Hidden presentations are never viewable. Non-custom presentations are viewable to
            // everyone, and custom ones only when their owner is the current session user.
            return !pres.IsHidden && (!(pres.IsCustom) ||
                                    pres.OwnerId == ServiceLocator.Current.GetInstance<SessionContextProvider>()?.AuthContext.VaultUserId);
        }

        public bool GetIsPresentationViewableInMyPresentations(LogicalPresentation pres)
        {
            // A null presentation returns false before any other check runs.
            return pres != null && IsAssemblePresentationsEnabled && GetIsPresentationViewable(pres) && pres.IsCustom;
        }

        /// <summary>
        /// Stores only the id and mobile id of a record. A null source leaves both fields null.
        /// </summary>
        private class SObjectInfo
        {
            private string _id;
            private string _mobileId;

            public SObjectInfo(ISObjectInfo sObj)
            {
                if (sObj != null)
                {
                    _id = sObj.Id;
                    _mobileId = sObj.MobileId;
                }
            }

            public string Id { get { return _id; } }

            public string MobileId { get { return _mobileId; } }
        }

        /// <summary>
        /// None is only the starting value; each path through PrepareSObjectForSave either returns
        /// early or sets one of the other three values.
        /// </summary>
        private enum OpType
        {
            None = 0,
            Insert = 1,
            Edit = 2,
            MarkDelete = 3
        }
    }
}
