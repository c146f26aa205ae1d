
/*
 * Three parameterless void operations on a data feed, whose effects show only as side effects.
 */
namespace SeltaVo.Sync
{
    public interface IAutoSyncDownloadManager
    {
        void InitializeDataFeed();
        void ShutdownDataFeed();
        void PurgeDataFeedTables();
    }
}
