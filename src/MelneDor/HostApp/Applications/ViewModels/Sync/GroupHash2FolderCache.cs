/*
 * Holds a thread-safe, size-bounded map from group hash keys to folder names, reachable only
 * through the explicit IGroupHash2FolderCache members.
 */
using BitFaster.Caching.Lru;

namespace MelneDor.HostApp.Applications.ViewModels.Sync
{
    public class GroupHash2FolderCache: IGroupHash2FolderCache
    {
        private ConcurrentLru<string, string> _groupHash2FolderNameCache;

        public GroupHash2FolderCache()
        {
            // ConcurrentLru keeps roughly 10000 entries and evicts the least recently used one,
            // and Add overwrites any existing key.
            _groupHash2FolderNameCache = new ConcurrentLru<string, string>(10000);
        }

        void IGroupHash2FolderCache.Clear()
        {
            _groupHash2FolderNameCache.Clear();
        }
        void IGroupHash2FolderCache.Add(string groupHash, string folder)
        {
            _groupHash2FolderNameCache.AddOrUpdate(groupHash, folder);
        }
        bool IGroupHash2FolderCache.TryGetValue(string groupHash, out string folder)
        {
            return _groupHash2FolderNameCache.TryGet(groupHash, out folder);
        }
    }
}
