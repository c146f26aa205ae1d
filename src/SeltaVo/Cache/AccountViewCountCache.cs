using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.Cache
{
    /// <summary>
    /// Counts are keyed by the (territory, view) pair, so the same view id keeps a separate count
    /// in each territory.
    /// </summary>
    public class AccountViewCountCache : IAccountViewCountCache
    {
        /// <summary>
        /// Whitespace-only view ids also return false.
        /// </summary>
        public bool ContainsKey(string territoryKey, string viewId)
        {
            //Patient List - View More - VMobile C# and Universal
            //If viewId is null or empty returns false
            if (viewId.IsNothing(considerWhiteSpaceNothing: true))
                return false;

            return _viewCountDict.ContainsKey((territoryKey, viewId));
        }

        public int? GetViewCount(string territoryKey, string viewId)
        {
            // Blank view ids are never stored, so looking one up yields null.
            if (_viewCountDict.TryGetValue((territoryKey, viewId), out var result))
                return result;

            return null;
        }

        /// <summary>
        /// Whitespace-only view ids are skipped too. A repeated key overwrites the stored count.
        /// </summary>
        public void SetViewCount(string territoryKey, string viewId, int viewCount)
        {
            //Patient List - View More - VMobile C# and Universal
            //If viewId is null or empty does not add key-value to dictionary
            if (viewId.IsSomething(considerWhiteSpaceNothing: true))
                _viewCountDict[((territoryKey), viewId)] = viewCount;
        }

        public void Clear()
        {
            // Swaps in a new dictionary instead of emptying the old one. IsEmpty is true
            // afterwards.
            _viewCountDict = new Dictionary<(string territoryKey, string viewId), int>();
        }


        public bool IsEmpty => _viewCountDict.Count == 0;


        private Dictionary<(string territoryKey, string viewId), int> _viewCountDict = new Dictionary<(string territoryKey, string viewId), int>();
    }
}
