/*
 * Presets the base sync statistics with a fixed sync type and an unsuccessful insights flag.
 */
using System.Collections.Concurrent;

namespace SeltaVo.Sync
{
    public class NitroSyncStats : SyncStats
    {
        public NitroSyncStats()
        {
            VInsightsSuccessful = false;
            SyncType = "VDS_vod";
        }
    }
}
