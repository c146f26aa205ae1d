using System.Collections.Concurrent;
using Tortenex.CrmDesktop.VelreVo;

namespace SeltaVo.Sync
{
    public class NitroSyncStats : SyncStats
    {
        public NitroSyncStats()
        {
            // Each new run begins with the insights step marked unsuccessful.
            VInsightsSuccessful = false;
            SyncType = "VDS_vod";
        }
    }
}
