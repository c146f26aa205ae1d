/*
 * Keeps a user's favourite approved email templates and fragments as a comma-separated list of
 * entries in one bookmark__v record per bookmark object type. IsFavoritesEnabled checks the
 * bookmark metadata. LoadFavoritesBookmark reads the user's oldest bookmark of a given type, and
 * ToggleFavorite adds or removes one entry in memory, creating an unsaved bookmark when none is
 * passed. Both run the list through PurgeStaleEntries, which keeps only entries that match a
 * queried approved document and a product returned by SearchProductData. ToggleFavorite does not
 * save; SaveBookmark writes the record with auto-sync merging switched off for the save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Sync;
using SeltaVo.Sync.AutoSyncMerge;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using MelneDor.Common.Applications.Models;
using SeltaVo.Utils;
using SeltaVo.View.Controls.Email;

namespace SeltaVo.Service
{
    public class AEFavoritesService : IAEFavoritesService
    {
        private readonly IMetadataProvider _metadataProvider;
        private readonly IAutoSyncMergeManager _autoSyncMergeManager;
        private readonly IAutoSyncNavigationHelpers _autoSyncNavigationHelpers;
        /// <summary>
        /// Cap on the number of entries, checked only when ToggleFavorite adds one; removing is
        /// always allowed, and a loaded list already over the cap is kept as is.
        /// </summary>
        public int MaxBookmarks { get; set; } = 100;

        public AEFavoritesService(
            IMetadataProvider metadataProvider,
            IAutoSyncMergeManager autoSyncMergeManager,
            IAutoSyncNavigationHelpers autoSyncNavigationHelpers)
        {
            _metadataProvider = metadataProvider;
            _autoSyncMergeManager = autoSyncMergeManager;
            _autoSyncNavigationHelpers = autoSyncNavigationHelpers;
        }

        /// <summary>
        /// Each failed check returns false at once, so true needs a creatable and editable
        /// bookmark__v, four editable required fields, both date fields present and both favourites
        /// object types defined.
        /// </summary>
        public bool IsFavoritesEnabled()
        {
            var bookmarkObj = _metadataProvider.GetDescribeObjectResult("bookmark__v");
            if (bookmarkObj == null || !bookmarkObj.Creatable || !bookmarkObj.Editable || bookmarkObj.Fields == null)
                return false;

            string[] requiredFields = { "filter_criteria__v", "name__v", "object_type__v", "ownerid__v" };
            foreach (var fieldName in requiredFields)
            {
                var field = bookmarkObj.Fields.FirstOrDefault(x => x.Name == fieldName);
                if (field == null || !field.Editable)
                    return false;
            }

            // The date fields only have to exist, not be editable; created_date__v orders the load
            // query.
            string[] restrictedFields = { "created_date__v", "modified_date__v" };
            if (restrictedFields.Any(fieldName => !bookmarkObj.Fields.Any(x => x.Name == fieldName)))
                return false;

            // Both favourites object types must exist, so defining only the template type still
            // disables the feature.
            return _metadataProvider
                       .GetObjectTypeByApiName("approved_email_template_favorites__v", "bookmark__v") != null
                && _metadataProvider.GetObjectTypeByApiName(
                        "approved_email_fragment_favorites__v", "bookmark__v") != null;
        }

        /// <summary>
        /// Returns null when the object type id is empty or the user owns no bookmark of that type;
        /// with several bookmarks, the ascending created date order and LIMIT 1 pick the oldest.
        /// </summary>
        public MBookmark LoadFavoritesBookmark(string objectTypeApiName)
        {
            var objectTypeId = _metadataProvider.GetObjectTypeIdByApi(objectTypeApiName, "bookmark__v");
            if (string.IsNullOrEmpty(objectTypeId))
                return null;

            var userId = MUser.LoginUser.id;

            var dataService = new DataService
            {
                ObjectName = "bookmark__v",
                SelectFields = new HashSet<string>()
                {
                    "id", "ownerid__v", "object_type__v", "filter_criteria__v", "name__v", "created_date__v"
                },
                WhereClause = 
                    $"ownerid__v = '{userId}' AND object_type__v = '{objectTypeId}' " +
                    $"ORDER BY created_date__v ASC LIMIT 1"
            };

            dataService.Execute(true);

            // A result that is not an MBookmark is treated the same as no result.
            var bookmark = dataService.GetSObjects().FirstOrDefault() as MBookmark;
            if (bookmark == null)
                return null;

            // We need to remove the stale entries
            var entriesBefore = bookmark.filter_criteria__v;
            // The purged string is compared with the loaded one, so the record is written back
            // only when something was removed. Example: "i__d1__p,i__d2__p" where d2 is no longer
            // approved becomes "i__d1__p", differs, and is saved.
            bookmark = PurgeStaleEntries(bookmark, objectTypeApiName);
            if (bookmark.filter_criteria__v != entriesBefore)
                SaveBookmark(bookmark);

            return bookmark;
        }


        /// <summary>
        /// Matching is exact against each trimmed comma-separated piece, so "i__d__p" does not
        /// match a stored "i__d__p__g".
        /// </summary>
        public bool IsFavorited(string filterCriteriaEntry, MBookmark bookmark)
        {
            if (string.IsNullOrEmpty(filterCriteriaEntry) || string.IsNullOrEmpty(bookmark?.filter_criteria__v))
                return false;

            var entries = bookmark.filter_criteria__v.Split(',')
                .Select(e => e.Trim())
                .ToList();

            return entries.Contains(filterCriteriaEntry);
        }

        /// <summary>
        /// Example: ("i1", "d7", "p3", null) gives "i1__d7__p3" and with "g2" gives
        /// "i1__d7__p3__g2". ParseVaultEntry splits on the same "__", so values that contain "__"
        /// would not come back as the same parts.
        /// </summary>
        public string BuildEntry(string vaultInstance, string vaultDocumentId, string productId, string detailGroupId)
        {
            if (!string.IsNullOrEmpty(detailGroupId))
                return $"{vaultInstance}__{vaultDocumentId}__{productId}__{detailGroupId}";
            return $"{vaultInstance}__{vaultDocumentId}__{productId}";
        }
        /// <summary>
        /// Returns the updated bookmark, or null when adding would reach past MaxBookmarks; with
        /// the default of 100 and 100 entries, adding returns null while removing still succeeds.
        /// </summary>
        public MBookmark ToggleFavorite(string filterCriteriaEntry, MBookmark bookmark, string objectTypeApiName)
        {
            // A null bookmark or empty criteria yields an empty list, and blank pieces are
            // dropped.
            var entries = ParseEntries(bookmark?.filter_criteria__v);

            if (entries.Contains(filterCriteriaEntry))
            {
                entries.Remove(filterCriteriaEntry);
            }
            else
            {
                if (entries.Count >= MaxBookmarks)
                    return null;

                entries.Add(filterCriteriaEntry);
            }

            if (bookmark == null)
            {
                var objectTypeId = _metadataProvider.GetObjectTypeIdByApi(objectTypeApiName, "bookmark__v");

                // A new bookmark is owned by the logged-in user and named after the object type
                // and user id, e.g. "approved_email_template_favorites__v__" followed by the id.
                bookmark = new MBookmark
                {
                    object_type__v = objectTypeId,
                    name__v = objectTypeApiName + "__" + MUser.LoginUser.id,
                    ownerid__v = MUser.LoginUser.id
                };

                bookmark.PrepareSObjectForSave();
            }

            bookmark.filter_criteria__v = string.Join(",", entries);
            // The toggled entry goes through the same purge, so adding an entry whose document or
            // product does not qualify leaves it out of the result.
            return PurgeStaleEntries(bookmark, objectTypeApiName);
        }

        public void SaveBookmark(MBookmark bookmark)
        {
            // Merge is off during the save and auto-send; afterwards it is set from
            // CheckCurrentNavMergeStatus, not from its value before the call.
            _autoSyncMergeManager.SetMergeStatus(false);

            var dataService = new DataService()
            {
                ObjectName = "bookmark__v",
                SelectFields = new HashSet<string>()
                {
                    "ownerid__v",
                    "object_type__v",
                    "filter_criteria__v",
                    "name__v"
                }
            };

            dataService.Save(bookmark);

            RealTimeSyncUtils.TriggerAutoSend();
            _autoSyncMergeManager.SetMergeStatus(_autoSyncNavigationHelpers.CheckCurrentNavMergeStatus());
        }

        /// <summary>
        /// Rewrites filter_criteria__v on the same instance and returns it. The bookmark is
        /// returned unchanged when the criteria are empty or the document object type id cannot be
        /// resolved.
        /// </summary>
        private MBookmark PurgeStaleEntries(MBookmark bookmark, string objectTypeApiName)
        {
            if (string.IsNullOrEmpty(bookmark?.filter_criteria__v))
                return bookmark;

            var entryStrings = ParseEntries(bookmark.filter_criteria__v);
            if (entryStrings.Count == 0)
                return bookmark;

            // Entries with fewer than three "__" parts parse to null and are dropped, and kept
            // entries are rebuilt with BuildEntry, so whitespace and malformed pieces vanish from
            // the saved string.
            var vaultEntries = entryStrings.Select(ParseVaultEntry).Where(e => e != null).ToList();
            var distinctVaultInstances = vaultEntries.Select(e => e.VaultInstance).Distinct().ToList();
            // Instances and document ids go into separate IN lists, so the query can return
            // cross-combinations; the per-entry match below narrows them down.
            var distinctVaultDocIds = vaultEntries.Select(e => e.VaultDocId).Distinct().ToList();

            // Which document type to check against (template or fragment) is driven by the caller's bookmark object type
            var documentObjectType = ResolveDocumentObjectType(objectTypeApiName);
            var documentObjectTypeId = _metadataProvider.GetObjectTypeIdByApi(documentObjectType, "approved_document__v");
            if (string.IsNullOrEmpty(documentObjectTypeId))
                return bookmark;

            // Approved email admins also keep staged documents; everyone else keeps only approved
            // ones.
            var allowedStatuses = ApprovedEmailUtils.IsUserApprovedEmailAdmin()
                ? new[] { "approved__v", "staged__v" }
                : new[] { "approved__v" };

            // Example: for an admin this produces "'approved__v','staged__v'".
            var statusesCommaSeparated = string.Join(",", allowedStatuses.Select(s => $"'{s}'"));
            var dataSrv = new DataService();
            dataSrv.ObjectName = "approved_document__v";
            dataSrv.SelectFields = new HashSet<string>()
            {
                "id", "vault_instance_id__v", "vault_document_id__v", "product__v", "detail_group__v"
            };
            // Restricting by object type makes template bookmarks check templates and fragment
            // bookmarks check fragments.
            dataSrv.WhereClause =
                $"vault_instance_id__v IN {StringUtils.ToCommaSeperated(distinctVaultInstances)} " +
                $"AND vault_document_id__v IN {StringUtils.ToCommaSeperated(distinctVaultDocIds)} " +
                $"AND approved_document_status__v IN ({statusesCommaSeparated}) " +
                $"AND object_type__v = '{documentObjectTypeId}'";
            dataSrv.Execute(true);

            var validDocs = dataSrv.GetSObjects().Cast<MApprovedDocument>().ToList();
            var userProducts = new SearchProductData(false, false).GetAllProducts();
            // An entry without a detail group matches a document with any group but only a product
            // with an empty group; an entry with a group needs that group on both. Example:
            // "i__d__p" where product p only comes with group g keeps its document match yet is
            // dropped.
            var validEntries = vaultEntries
                .Where(e =>
                    validDocs.Any(d =>
                        d.vault_instance_id__v == e.VaultInstance &&
                        d.vault_document_id__v == e.VaultDocId &&
                        d.product__v == e.ProductId &&
                        (string.IsNullOrEmpty(e.DetailGroupId) || d.detail_group__v == e.DetailGroupId)) &&
                    userProducts.Any(p =>
                        p.Product.id == e.ProductId &&
                        (e.DetailGroupId == p.GroupId ||
                         (string.IsNullOrEmpty(e.DetailGroupId) && string.IsNullOrEmpty(p.GroupId)))))
                .Select(e => BuildEntry(e.VaultInstance, e.VaultDocId, e.ProductId, e.DetailGroupId))
                .ToList();

            // If no entry qualifies, the criteria become an empty string.
            bookmark.filter_criteria__v = string.Join(",", validEntries);
            return bookmark;
        }
        /// <summary>
        /// Returns a new list on each call, so callers can add and remove without touching the
        /// bookmark.
        /// </summary>
        private static List<string> ParseEntries(string filterCriteria)
        {
            if (string.IsNullOrEmpty(filterCriteria))
                return new List<string>();

            return filterCriteria.Split(',').Select(e => e.Trim()).Where(e => !string.IsNullOrEmpty(e)).ToList();
        }

        private record VaultEntry(string VaultInstance, string VaultDocId, string ProductId, string DetailGroupId);

        private static VaultEntry ParseVaultEntry(string entry)
        {
            // StringSplitOptions.None keeps empty parts, so "i____p" gives "i", "", "p" with an
            // empty document id; parts after the fourth are ignored.
            var parts = entry.Split(new[] { "__" }, StringSplitOptions.None);
            if (parts.Length < 3) return null;
            return new VaultEntry(parts[0], parts[1], parts[2], parts.Length > 3 ? parts[3] : null);
        }

        /// <summary>
        /// Any type other than the template favourites type maps to fragments.
        /// </summary>
        private static string ResolveDocumentObjectType(string bookmarkObjectTypeApiName) =>
            bookmarkObjectTypeApiName == "approved_email_template_favorites__v"
                ? "email_template__v"
                : "email_fragment__v";
    }
}
