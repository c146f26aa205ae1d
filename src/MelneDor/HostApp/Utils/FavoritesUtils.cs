using System;
using System.Collections.Generic;
using System.Linq;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using CommonServiceLocator;

namespace MelneDor.HostApp.Utils;

/// <summary>
/// Keeps an in-memory copy of the synced favorites and reloads it from the store after every insert
/// or delete.
/// </summary>
public class FavoritesUtils : IFavoritesUtils
{
    private readonly IContentPreferenceService _contentPreferenceService;

    private readonly IDataBaseService _dataBaseService;

    private readonly ILogWrapper _logger;

    /// <summary>
    /// Null means not loaded yet or the last load failed; it is replaced only under
    /// _favoritesDataLock.
    /// </summary>
    private List<content_preference__v> _favoritesData;

    private readonly object _favoritesDataLock = new object();

    public FavoritesUtils(IDataBaseService dataBaseService, ILogWrapper logger, IContentPreferenceService contentPreferenceService)
    {
        _dataBaseService = dataBaseService;
        _logger = logger;
        _contentPreferenceService = contentPreferenceService;
    }

    /// <inheritdoc/>
    public bool IsFavoritesEnabled => _contentPreferenceService.IsFavoritesEnabled;

    private bool LoadFavoritesIfNotLoaded()
    {
        lock (_favoritesDataLock)
        {
            // Short-circuits, so the store is queried only while the cache is still null.
            return _favoritesData != null || LoadFavorites();
        }
    }

    /// <summary>
    /// Get all the favorites synced from the server
    /// </summary>
    /// <returns>all the favorites synced from the server</returns>
    private List<content_preference__v> GetSyncedFavorites()
    {
        return _contentPreferenceService.GetContentPreferences(
            _dataBaseService.MainDbConn,
            _contentPreferenceService.FavoritesRecordTypeId, null);
    }

    private bool LoadFavorites()
    {
        try
        {
            var myFavs = GetSyncedFavorites();
            var mergedData = new List<content_preference__v>();

            // A null result from the service counts as a successful load with no favorites.
            if (myFavs != null) mergedData.AddRange(myFavs);

            // Assigned only after the query returned, so readers never see a half-filled list from
            // this load.
            _favoritesData = mergedData;

            return true;
        }
        catch (Exception ex)
        {
            // Cleared so that a failing query leaves the cache null and the next access
            // retries the load.
            _favoritesData = null;
            _logger.Error(ex);
            return false;
        }
    }

    private content_preference__v GetFavorite(string presId)
    {
        // Several records can match one id; the most recently modified one decides, e.g. an older
        // live record and a newer deleted one give "not a favorite".
        return GetFavorites(presId).OrderByDescending(x => x.ContentPreferenceLastModifiedDate).FirstOrDefault();
    }

    private List<content_preference__v> GetFavorites(string presId)
    {
        if (string.IsNullOrWhiteSpace(presId) || !LoadFavoritesIfNotLoaded())
        {
            // Sanity check.
            return [];
        }

        // Copied to a local because UpdateFavoritesCache can swap the field once the lock is
        // released.
        var favoritesData = _favoritesData;
        if (favoritesData == null)
        {
            return [];
        }

        var clmConfigService = ServiceLocator.Current.GetInstance<IClmConfigService>();

        // if desktop clm using documents model, then this method should also find favs that were only saved using clm_presentation__v
        // and it should make these queries backwards compatible, that is it should match favs that were set using clm_presentation__v and vexternal_id
        if (clmConfigService.IsClmDocumentModelEnabled())
        {
            // need to fetch the document to get values of document_id, vexternal_id and presentation from it
            var doc = (MDocument)DataServiceUtils.GetObjectFromId("documents", presId, null);
            // An id with no matching document yields no favorites rather than an error.
            if (doc == null)
            {
                return [];
            }

            // A record matches on any of the three keys; empty external or document ids are
            // skipped so records with those fields unset do not all match.
            return favoritesData
                .Where(x => 
                    ((!string.IsNullOrEmpty(doc.vexternal_id__v) && x.presentation_vexternal_id__v == doc.vexternal_id__v) ||
                    x.preference_document__v == presId ||
                    (!string.IsNullOrEmpty(doc.document_id) && x.preference_document_unbound__v == doc.document_id))
                )
                .ToList();
        }
        else
        {
            // presentation model, need to look for favs that use clm_presentation, this is faster to do in memory than with an extra db call
            return favoritesData.Where(x => x.clm_presentation__v == presId).ToList();
        }
    }
    
    /// <summary>
    /// Returns the tortenex external id (if available), the version id and the document id (if available)
    /// of the presentation from the document object.
    /// </summary>
    /// <param name="presentationId">Presentation Id (actually presentations.id) or major version id (which is document.id)</param>
    /// <returns>Tuple of tortenex external id (or null), version id and document id (or null)</returns>
    private (string externalId, string versionId, string documentId) GetDocumentStampData(string presentationId)
    {
        // Returns all nulls when the document is missing or has no external id.
        var doc = (MDocument)DataServiceUtils.GetObjectFromId("documents", presentationId, null);

        // vet the external id as well, documents might not have one if they're iRep mock documents, which don't support favorites
        if (doc == null || string.IsNullOrEmpty(doc.vexternal_id__v)) return (null, null, null);
            
        return (doc.vexternal_id__v, doc.version_id, doc.document_id);
    }

    /// <inheritdoc cref="IFavoritesUtils" />
    public bool UnFavorite(string presId)
    {
        // A blank id returns false without touching the store.
        return !string.IsNullOrWhiteSpace(presId) && UnFavoriteAll([presId]);
    }

    /// <inheritdoc cref="IFavoritesUtils" />
    public bool AddFavoriteAll(IEnumerable<string> presIds)
    {
        try
        {
            // A null sequence fails, while an empty one succeeds with nothing written.
            if (presIds == null) return false;

            var clmConfigService = ServiceLocator.Current.GetInstance<IClmConfigService>();
            var isClmDocModelEnabled = clmConfigService.IsClmDocumentModelEnabled();
            
            // Blank ids are dropped; the external id is stamped in both models so older and newer
            // records can be matched.
            var newFavorites = presIds
                .Where(id => !string.IsNullOrWhiteSpace(id))
                .Select(id =>
                {
                    // get the persisted content preference, fetches all of (id, vexternal_id, document_id)
                    var pres = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICustomPresentationService>().GetPresentation(id);
                    
                    var newFavorite = new content_preference__v
                    {
                        object_type__v = _contentPreferenceService.FavoritesRecordTypeId,
                        clm_presentation__v = id,
                        
                        // also sets the vexternal_id, need this dual setting as there is no way to
                        // get from the db all favorites that match a desktop presentation (which can have both or either field set),
                        // based on the passed in desktop presentation id. using clm_prsentation__v won't match favs that use
                        // vexternal_id and only vexternal_ids will match favs that use clm_presentation__v for filtering purposes
                        presentation_vexternal_id__v = pres?.TortenexExternalId,
                    };
                    
                    // In the document model the record is keyed by document ids, and
                    // clm_presentation__v is left null.
                    if (isClmDocModelEnabled)
                    {
                        // also sets the document id
                        newFavorite.preference_document__v = pres?.Id;
                        newFavorite.preference_document_unbound__v = pres?.DocumentId;
                        
                        // don't set the clm_presentation__v field when using documents model, this cannot work going forwards
                        newFavorite.clm_presentation__v = null;
                    }
                    
                    return newFavorite;
                })
                .ToList();

            // Skips the insert and the cache reload when every id was blank.
            if (!newFavorites.Any()) return true; // Nothing to add.

            _contentPreferenceService.InsertContentPreferences(newFavorites);
            // Rebuilds the whole cache so later lookups see the inserted records.
            UpdateFavoritesCache();

            return true;
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            return false;
        }
    }

    /// <inheritdoc cref="IFavoritesUtils" />
    public bool UnFavoriteAll(IEnumerable<string> presIds)
    {
        try
        {
            if (presIds == null) return false;

            // Deletion works only against the cached records, so a failed load aborts before any
            // delete.
            if (!LoadFavoritesIfNotLoaded()) return false;

            // One record can match several ids; distinct by reference sends each cached instance
            // to the delete once.
            var itemsToDelete = presIds
                .SelectMany(GetFavorites)
                .Distinct(ReferenceEqualityComparer.Instance)
                .Cast<content_preference__v>()
                .ToList();
            if (!itemsToDelete.Any()) return true; // Nothing to delete.

            _contentPreferenceService.DeleteContentPreferences(itemsToDelete);
            // The cache is reloaded instead of edited, so it always mirrors the store after the
            // delete.
            UpdateFavoritesCache();

            return true;
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            return false;
        }
    }

    /// <inheritdoc cref="FavoritesUtils" />
    public bool AddFavorite(string presId)
    {
        return !string.IsNullOrWhiteSpace(presId) && AddFavoriteAll([presId]);
    }

    /// <inheritdoc cref="IFavoritesUtils" />
    public bool IsFavorite(string presId)
    {
        var fav = GetFavorite(presId);
        // A record that is present but marked deleted does not count as a favorite.
        return fav != null && !fav.IsDeleted;
    }

    /// <inheritdoc cref="IFavoritesUtils" />
    public void UpdateFavoritesCache()
    {
        lock (_favoritesDataLock)
        {
            LoadFavorites();
        }
    }
}
