using CommonServiceLocator;
using CommunityToolkit.Mvvm.Messaging;
using Metadata.SeltaVo.Metadata.VaultObject;
using SQLite;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications.Services.Utils;
using MelneDor.Common.Wrappers;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;

namespace MelneDor.HostApp.Applications.Services
{
    public class ContentPreferenceService : IContentPreferenceService
    {
        /// <summary>
        /// A lightweight class that stores information about a local favorites(preferences) record.
        /// </summary>
        /// <param name="UploadDBItem">A favorite item from the UploadDB.</param>
        /// <param name="MainDBItem">A favorite item from the MainDB that corresponds to the UploadDBItem record.</param>
        public class RecoverItem
        {
            public content_preference__v UploadDBItem { get; set; }
            public content_preference__v MainDBItem { get; set; }

            public RecoverItem(content_preference__v uploadDBItem, content_preference__v mainDBItem)
            {
                this.UploadDBItem = uploadDBItem;
                this.MainDBItem = mainDBItem;
            }
        }

        private readonly IMetadataProvider _metadata;
        private readonly IDataBaseService _dataBaseService;
        private readonly ILogWrapper _logger;
        private readonly ITortenexOptionsManager _optionsManager;

        #region Cached Values

        private string _labelsRecordTypeId;
        private string _favoritesRecordTypeId;
        private string _hiddenSlideRecordTypeId;
        private bool? _isFavoritesEnabled;
        private bool? _isLabelsEnabled;
        private bool? _isHideSlidesEnabled;

        #endregion

        /// <summary>
        /// Constructor for the Content Preferences service.
        /// </summary>
        public ContentPreferenceService(IMetadataProvider metadata,
                                        IDataBaseService dataBaseService,
                                        ILogWrapper logger,
                                        ITortenexOptionsManager optionsManager)
        {
            _metadata = metadata;
            _dataBaseService = dataBaseService;
            _logger = logger;
            _optionsManager = optionsManager;
        }

        /// <inheritdoc />
        public string LabelsRecordTypeId =>
            _labelsRecordTypeId ??= _metadata
                .GetObjectTypeByApiName("clm_presentation_label__v", "content_preference__v")?.id;

        /// <inheritdoc />
        public string FavoritesRecordTypeId =>
            _favoritesRecordTypeId ??= _metadata
                .GetObjectTypeByApiName("clm_presentation_favorite__v", "content_preference__v")?.id;

        /// <inheritdoc />
        public string HiddenSlideRecordTypeId =>
            _hiddenSlideRecordTypeId ??=  _metadata
                .GetObjectTypeByApiName("clm_hidden_slide__v", "content_preference__v")?.id;

        /// <inheritdoc />
        public bool IsFavoritesEnabled
        {
            get
            {
                // A false result stays cached until ClearCache. A null result is not cached, so
                // the check runs again on the next read.
                _isFavoritesEnabled ??= IsFavoritesFeatureEnabled();
                return _isFavoritesEnabled ?? false;
            }
        }

        /// <inheritdoc />
        public bool IsLabelsEnabled
        {
            get
            {
                _isLabelsEnabled ??= IsLabelsFeatureEnabled();
                return _isLabelsEnabled ?? false;
            }
        }
        
        public bool IsHideSlidesEnabled
        {
            get
            {
                _isHideSlidesEnabled ??= IsHideSlidesFeatureEnabled();
                return _isHideSlidesEnabled ?? false;
            }
        }

        /// <summary>
        /// Check to determine if the Favorites feature is enabled or not based on the related
        /// metadata supporting this feature.
        /// </summary>
        /// <returns>True if all required metadata is present, false otherwise.</returns>
        private bool? IsFavoritesFeatureEnabled()
        {
            var describeResult =
                _metadata.GetDescribeObjectResult("content_preference__v", null);

            // Null means no describe result, taken here as offline. The null is stored in the
            // cache and read as false by the property, but the ??= check calls this again on each
            // read until a result arrives.
            if (describeResult == null)
            {
                // Null so user is offline: We know the feature is enabled, so display the menu
                // item, but users can't favorite documents until they come online.
                return null;
            }

            if (describeResult is
                {
                    Creatable: true, Editable: true, Deletable: true,
                    Fields: not null
                } &&
                // We only need to check the fields that define favorites for now, so only do that.
                describeResult.Fields.FirstOrDefault(f => f.Name == "clm_presentation__v") is
                {
                    Creatable: true, Editable: true
                } &&
                describeResult.Fields.FirstOrDefault(f => f.Name == "external_id__v") is
                {
                    Creatable: true, Editable: true
                })
            {
                // Metadata may allow writes but the feature is still off when the favorite record
                // type id can't be resolved.
                return !string.IsNullOrWhiteSpace(FavoritesRecordTypeId);
            }

            return false;
        }

        /// <summary>
        /// Check to determine if the Labels feature is enabled or not based on the related
        /// metadata supporting this feature.
        /// </summary>
        /// <returns>True if all required metadata is present, false otherwise.</returns>
        private bool? IsLabelsFeatureEnabled()
        {
            var describeResult =
                _metadata.GetDescribeObjectResult("content_preference__v", null);

            if (describeResult == null)
            {
                // Null so user is offline. Don't display the label menu.
                return null;
            }

            if (describeResult is { Creatable: true, Editable: true, Deletable: true, Fields: not null } &&
                // We only need to check the fields that define labels for now, so only do that.
                describeResult.Fields.FirstOrDefault(f => f.Name == "clm_presentation__v") is
                {
                    Creatable: true, Editable: true
                } &&
                describeResult.Fields.FirstOrDefault(f => f.Name == "label__v") is
                {
                    Creatable: true, Editable: true
                } &&
                describeResult.Fields.FirstOrDefault(f => f.Name == "external_id__v") is
                {
                    Creatable: true, Editable: true
                })
            {
                return !string.IsNullOrWhiteSpace(LabelsRecordTypeId);
            }

            return false;
        }
        
        /// <summary>
        /// Check to determine if the HideSlide feature is enabled or not based on the related
        /// metadata supporting this feature.
        /// </summary>
        /// <returns>True if all required metadata is present, false otherwise.</returns>
        private bool? IsHideSlidesFeatureEnabled()
        {
            // We require the CLM Document Model to be enabled for this feature to work.
            if (!ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled())
            {
                return false;
            }
            
            var describeResult = _metadata.GetDescribeObjectResult("content_preference__v", null);

            if (describeResult == null)
            {
                return null;
            }
            
            if (describeResult is { Creatable: true, Editable: true, Deletable: true, Fields: not null } &&
                IsFieldWritable(describeResult.Fields, "clm_presentation__v") &&
                IsFieldWritable(describeResult.Fields, "external_id__v") &&
                IsFieldWritable(describeResult.Fields, "hidden_slide_unbound__v"))
            {
                // Besides the shared fields this needs hidden_slide_unbound__v to be writable and
                // a resolvable hidden slide record type.
                return !string.IsNullOrWhiteSpace(HiddenSlideRecordTypeId);
            }
            
            return false;
        }
        
        private bool IsFieldWritable(Field[] fields, string fieldName)
        {
            // A null array skips this check and ends with a null field, so both null and empty
            // return false.
            if (fields?.Length == 0)
            {
                return false;
            }
            
            var field = fields?.FirstOrDefault(f => f.Name == fieldName);
            return field is { Creatable: true, Editable: true };
        }

        public bool SetupContentPreferenceTable()
        {
            try
            {
                // Does the table exist?
                if (_dataBaseService.DoesTableExist(_dataBaseService.MainDbConn, "content_preference__v"))
                {
                    return true;
                }

                // Ok, we need to build it.
                var describeResult = _metadata.GetDescribeObjectResult("content_preference__v");
                if (describeResult == null)
                {
                    _logger.Error("Create table failed. Metadata doesn't exist for object content_preference__v.", false);
                    return false;
                }

                // Create our table.
                var dataBaseUtils = ServiceLocator.Current.GetInstance<IDataBaseUtils>();
                dataBaseUtils.CreateTable("content_preference__v", describeResult, _dataBaseService.MainDbConn);
                
                // Make sure the table has the 'DeleteSynced_vod' column.
                var columnNames = dataBaseUtils.GetTableColumnNames(_dataBaseService.MainDbConn, "content_preference__v");
                // CreateTable builds columns from the describe result, which has no
                // DeleteSynced_vod, so the column is added here.
                if (!columnNames.Contains("DeleteSynced_vod"))
                {
                    _dataBaseService.ExecuteNonQuery(_dataBaseService.MainDbConn, 
                        "ALTER TABLE content_preference__v ADD COLUMN DeleteSynced_vod TEXT");
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                return false;
            }

            return true;
        }

        /// <inheritdoc />
        public void ClearCache()
        {
            // Pointless to do cache anymore for favorites or labels due to differing online/offline
            // and setting differences so just clear this out everywhere.
            _isFavoritesEnabled = null;
            _isLabelsEnabled = null;
            _isHideSlidesEnabled = null;
            _labelsRecordTypeId = null;
            _favoritesRecordTypeId = null;
            _hiddenSlideRecordTypeId = null;
        }

        public bool DeleteContentPreference(content_preference__v contentPreference)
        {
            if (contentPreference is null)
            {
                return false;
            }

            return DeleteContentPreferences([contentPreference]);
        }

        public bool DeleteContentPreferences(ICollection<content_preference__v> contentPreferences)
        {
            try
            {
                // A null or empty collection counts as success, and the table is not set up and no
                // sync is triggered.
                if (contentPreferences == null || !contentPreferences.Any())
                {
                    return true;
                }

                // Ensure we have the necessary table to store this data.
                if (!SetupContentPreferenceTable())
                {
                    _logger.Error("DeleteContentPreferences failed. Table doesn't exist content_preference__v.", false);
                    return false;
                }

                // Records are marked deleted, not removed, and change and new flags are cleared so
                // the save treats them as deletions. The caller's objects are changed in place.
                foreach (var contentPreference in contentPreferences)
                {
                    SObject so = contentPreference;
                    so.IsChanged_vod = false;
                    so.IsNew_vod = false;
                    so.IsDeleted = true;
                }

                var dataService = DataServiceFactory.GetInstance("content_preference__v");
                dataService.ObjectName = "content_preference__v";

                List<SObject> saves = [.. contentPreferences.Cast<SObject>()];

                // This can fail in goofy cases.
                const int maxRetries = 3;
                // At most three save attempts, sleeping 100 ms and then 200 ms between them, with
                // no sleep after the last. A save that still fails returns false, and no sync is
                // triggered.
                for (var x = 0; x < maxRetries; x++)
                {
                    if (dataService.Save(saves))
                    {
                        break;
                    }

                    if (x < maxRetries - 1)
                    {
                        Thread.Sleep(100 * (x + 1));
                    }
                    else
                    {
                        return false;
                    }
                }
                
                ServiceLocator.Current.GetInstance<SeltaVo.Sync.IAutoSyncTrigger>().TriggerAutoSend();

                return true;
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                return false;
            }
        }

        public bool InsertContentPreference(content_preference__v contentPreference)
        {
            if (contentPreference is null)
            {
                return false;
            }

            return InsertContentPreferences([contentPreference]);
        }

        public bool InsertContentPreferences(ICollection<content_preference__v> contentPreferences)
        {
            try
            {
                if (contentPreferences == null || !contentPreferences.Any())
                {
                    return true;
                }

                // Ensure we have the necessary table to store this data.
                if (!SetupContentPreferenceTable())
                {
                    _logger.Error("InsertContentPreferences failed. Table doesn't exist content_preference__v.", false);
                    return false;
                }

                var metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
                var describeResult =
                    metadataProvider.GetDescribeObjectResult("content_preference__v");

                var dataService = DataServiceFactory.GetInstance("content_preference__v");
                dataService.ObjectName = "content_preference__v";

                // Populate the select fields that we need to properly save.
                dataService.SelectFields = describeResult.Fields.Select(x => x.Name).ToHashSet();

                // Explicitly save this read-only field as well.
                dataService.ReadOnlyFieldsToSave.Add("preference_document__v");
                
                foreach (var contentPreference in contentPreferences)
                {
                    contentPreference.PrepareSObjectForSave();
                }

                List<SObject> saves = [.. contentPreferences.Cast<SObject>()];

                // This can fail in goofy cases.
                const int maxRetries = 3;
                // Same retry rule as the delete path: up to three attempts with 100 ms and 200 ms
                // pauses. The result is false, with no sync, when every attempt fails.
                for (var x = 0; x < maxRetries; x++)
                {
                    if (dataService.Save(saves))
                    {
                        break;
                    }

                    if (x < maxRetries - 1)
                    {
                        Thread.Sleep(100 * (x + 1));
                    }
                    else
                    {
                        return false;
                    }
                }
                
                ServiceLocator.Current.GetInstance<SeltaVo.Sync.IAutoSyncTrigger>().TriggerAutoSend();
                
                return true;
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                return false;
            }
        }

        public List<content_preference__v> GetContentPreferences(SQLiteConnectionWithLock conn,
            string recordType,
            string whereClause = null,
            params object[] args)
        {
            try
            {
                // Null, not an empty list, means the table is missing or the query threw, so
                // callers must check for null.
                if (!_dataBaseService.DoesTableExist(conn, "content_preference__v"))
                {
                    return null;
                }

                // The record type is always the first parameter, and any args follow it, so
                // placeholders in whereClause line up after it. Args are ignored when whereClause
                // is empty.
                var query = "SELECT * FROM content_preference__v WHERE object_type__v == ?";
                List<object> parameters = [recordType];

                if (!string.IsNullOrWhiteSpace(whereClause))
                {
                    query += $" AND ({whereClause})";
                    if (args != null)
                    {
                        parameters.AddRange(args);
                    }
                }

                return _dataBaseService.Query<content_preference__v>(conn, query, [.. parameters])?.ToList();
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                return null;
            }
        }

        /// <summary>
        /// Splits upload records into ids to remove from the upload database and deleted upload
        /// records that may be reactivated against an active main record. Main items with no upload
        /// counterpart are never reported.
        /// </summary>
        private void DetectItemsToDeleteAndRecoverableItems(List<content_preference__v> mainItems, List<content_preference__v> uploadItems,
            out List<string> idsToRemove, out List<RecoverItem> recoverItems)
        {
            List<string> result = []; // Ids that we should remove from the UploadDB.
            List<RecoverItem> recovery = []; // Favorites items we should reactivate in the UploadDB.

            // Create a lookup on all local items that will allow us to check for active duplicates.
            var lookup = mainItems.ToLookup(
                x => new
                {
                    x.object_type__v, x.ownerid__v,
                    SlideViewExternalId = x.clm_presentation__v ?? string.Empty, 
                    Label = x.label__v ?? string.Empty
                });

            foreach (var uploadItem in uploadItems)
            {
                // Only the first main record with this key is compared; any further duplicates in
                // mainItems are ignored.
                var matching = lookup[
                    new
                    {
                        uploadItem.object_type__v, uploadItem.ownerid__v,
                        SlideViewExternalId = uploadItem.clm_presentation__v ?? string.Empty, 
                        Label = uploadItem.label__v ?? string.Empty
                    }
                ].FirstOrDefault();

                if (uploadItem.IsDeleted)
                {
                    // A deleted upload record is dropped when the main record is active and
                    // strictly newer. At equal or newer upload time it is recovered instead.
                    if (matching != null && !matching.IsDeleted &&
                        matching.ContentPreferenceLastModifiedDate > uploadItem.ContentPreferenceLastModifiedDate)
                    {
                        // the record is active in mainDB, but inactive in upload - so delete the uploadDB one
                        result.Add(uploadItem.id);
                        continue;
                    }

                    if (matching != null && !matching.IsDeleted)
                    {
                        // the record is active in mainDB and inactive in upload, but the upload one is not
                        // older, so it can be recovered
                        recovery.Add(new RecoverItem(uploadItem, matching));
                        continue;
                    }

                    // just remove the deleted item from the upload database
                    result.Add(uploadItem.id);
                    continue;
                }

                // the item is not deleted, if there no main item to match, we can't do anything, ignore
                if (matching == null || matching.IsDeleted)
                {
                    continue;
                }

                // both records are active but need to confirm that they're actually the same,
                // because we only want one record per xid field.
                if (uploadItem.id != matching.id && uploadItem.mobile_id__v != matching.mobile_id__v)
                {
                    if (matching.ContentPreferenceLastModifiedDate > uploadItem.ContentPreferenceLastModifiedDate)
                    {
                        // the mainDB one is newer, so remove the uploadDB one.
                        result.Add(uploadItem.id);
                    }
                    else
                    {
                        // the 2 records actually aren't the same; only one record per xid field is kept.
                        result.Add(uploadItem.id);
                    }

                    continue;
                }

                // the 2 records are the same
                if ((uploadItem.id == matching.id || uploadItem.mobile_id__v == matching.mobile_id__v) &&
                    matching.ContentPreferenceLastModifiedDate > uploadItem.ContentPreferenceLastModifiedDate)
                {
                    // if the main version is newer, remove the upload one
                    result.Add(uploadItem.id);
                }
            }

            idsToRemove = result;
            recoverItems = recovery;
        }
        
        /// <summary>
        /// Retrieves all favorites and label records in the local MainDB and if they previously had a different presentation ID, 
        /// links them to the new records appropriately. 
        /// </summary>
        public void MigrateContentPreferencesToDocumentModel()
        {
            try
            {
                // Can't do this until the CLM Document Model is enabled.
                if (!ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled())
                {
                    return;
                }

                // STEP 1: Get the favorites in the local MainDB
                
                // Note: The "documents" table is updated by this point.
                var dataService = DataServiceFactory.GetInstance("content_preference__v");
                dataService.ObjectName = "content_preference__v";
                dataService.SelectFields = new HashSet<string>
                {
                    "id",
                    "clm_presentation__v",
                    "presentation_vexternal_id__v",
                    "preference_document__v",
                    "preference_document_unbound__v"
                };
                // Find preference records that have requisite fields for an update to populate the doc fields.
                dataService.WhereClause = "length(clm_presentation__v) > 0 " +
                                          "AND length(presentation_vexternal_id__v) > 0";
                dataService.ResultType = typeof(content_preference__v);
                dataService.Execute(true);

                var sObjects = dataService.GetSObjects();
                var favorites = sObjects?.Cast<content_preference__v>().ToList();
                // No records to migrate: nothing is saved and no sync is triggered.
                if (favorites == null || !favorites.Any())
                {
                    return;
                }
                
                // STEP 2: Rebind the relevant record fields to the appropriate slide view IDs
                
                // Initial fetch of all relevant values from documents. This assumes that the external ids
                // are not being changed. This *mostly* shouldn't happen so we'll live with it for now.
                var externalIds = favorites
                    .Where(x => !string.IsNullOrEmpty(x.presentation_vexternal_id__v))
                    .Select(x => x.presentation_vexternal_id__v)
                    .Select(x => x.ToLower())
                    .GroupBy(x => x) // This is a trick to de-duplicate data.
                    .Select(g => g.First())
                    .ToList();
                
                // Needed to access a hash instead of linear search.
                var mappings = new Dictionary<string, (string ExternalId, string VersionId, string DocumentId)>(
                    StringComparer.OrdinalIgnoreCase);
                
                foreach(var externalId in externalIds)
                {
                    // One query per distinct external id; single quotes are doubled so an id
                    // containing a quote stays inside the SQL string literal. Only documents
                    // listed in ActiveDocuments are considered, and the first match wins; an id
                    // with no match gets no mapping.
                    var documents = DataServiceUtils.GetObjectsByQuery("documents",
                        new HashSet<string> { "id", "version_id", "document_id", "vexternal_id__v" }, 
                        "id IN (SELECT id FROM ActiveDocuments) " +
                        $"AND vexternal_id__v = '{externalId.Replace("'", "''")}'",
                        null);
                    var document = documents.Cast<MDocument>().FirstOrDefault();
                    if (document != null)
                        mappings[externalId] = (ExternalId: externalId, VersionId: document.version_id, DocumentId: document.document_id);
                }
                
                // Collect records that need rebinding
                var recordsToUpdate = new List<SObject>();
                foreach (var favorite in favorites)
                {
                    // Keys come from favorites already filtered to a non-empty external id, and
                    // the lookup ignores case, so lowercasing the keys still matches each record's
                    // original casing. A record whose id found no active document is left as it
                    // is, so a later run can still rebind it.
                    if (mappings.TryGetValue(favorite.presentation_vexternal_id__v, out var mapping))
                    {
                        favorite.preference_document__v = mapping.VersionId;
                        favorite.preference_document_unbound__v = mapping.DocumentId;
                        
                        // Clearing the old presentation reference means a later run's where
                        // clause, which needs a non-empty clm_presentation__v, no longer selects
                        // this record, so it is rebound only once.
                        favorite.clm_presentation__v = null;
                        recordsToUpdate.Add(favorite);
                    }
                }
                
                if (!recordsToUpdate.Any())
                {
                    return;
                }
                
                // Update just these fields that we need.
                var updateService = DataServiceFactory.GetInstance("content_preference__v");
                updateService.ObjectName = "content_preference__v";
                updateService.SelectFields = new HashSet<string>
                {
                    "preference_document__v",
                    "preference_document_unbound__v",
                    "clm_presentation__v"
                };
            
                // Only the three rebound fields are saved, and sync runs only when the save
                // succeeds. No retry is made here.
                if (updateService.Save(recordsToUpdate))
                {
                    ServiceLocator.Current.GetInstance<SeltaVo.Sync.IAutoSyncTrigger>().TriggerAutoSend();
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
        }
    }
}
