/*
 * Favorites keyed by presentation id: check whether the feature is on, query, add or remove single
 * ids or batches, and refresh a cache.
 */
using System.Collections.Generic;

namespace MelneDor.HostApp.Utils
{
    public interface IFavoritesUtils
    {
        bool IsFavoritesEnabled { get; }
        bool IsFavorite(string presId);
        bool AddFavorite(string presId);
        bool UnFavorite(string presId);
        /// <summary>
        /// Batch calls return a single bool for the whole set of ids, not one per id.
        /// </summary>
        bool UnFavoriteAll(IEnumerable<string> presIds);
        bool AddFavoriteAll(IEnumerable<string> presIds);
        void UpdateFavoritesCache();
    }
}
