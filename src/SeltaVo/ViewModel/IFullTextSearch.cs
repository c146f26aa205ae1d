/*
 * Declares an async full-text account search with initialization, cleanup and init-state checks.
 * Results come back as tuples of two strings or as string sets.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SeltaVo.ViewModel
{
    public interface IFullTextSearch
    {
        bool IsInitializationCompleted { get; set; }

        Task InitializeAsync();

        Task CleanupAsync();

        Task<bool> IsInitializedAsync();

        Task<IEnumerable<System.Tuple<string, string>>> FindMatchingAccountsAsync(string searchQuery, bool fromLookup = false);

        Task<HashSet<string>> FindMatchingAccountsSetAsync(string searchQuery, bool fromLookup = false);

        /// <summary>
        /// personOnly defaults to false, limit to 0 and extraWhere to null.
        /// </summary>
        Task<HashSet<string>> SearchAccountAsync(string searchQuery,bool personOnly = false, int limit = 0, string extraWhere = null);

    }
}
