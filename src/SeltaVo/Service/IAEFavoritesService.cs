/*
 * Favorites are entries inside a bookmark: load the bookmark for an object type, build an entry
 * from four ids, check or toggle it, then save the bookmark; MaxBookmarks is a settable limit.
 */
using SeltaVo.Model;

namespace SeltaVo.Service
{
    public interface IAEFavoritesService
    {
        int MaxBookmarks { get; set; }

        bool IsFavoritesEnabled();

        MBookmark LoadFavoritesBookmark(string objectTypeApiName);

        bool IsFavorited(string filterCriteriaEntry, MBookmark bookmark);

        string BuildEntry(
            string vaultInstance,
            string vaultDocumentId,
            string productId,
            string detailGroupId);

        MBookmark ToggleFavorite(string filterCriteriaEntry, MBookmark bookmark, string objectTypeApiName);

        void SaveBookmark(MBookmark bookmark);
    }
}
