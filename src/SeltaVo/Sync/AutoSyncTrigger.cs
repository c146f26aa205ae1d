/*
 * Implements IAutoSyncTrigger by forwarding to RealTimeSyncUtils.TriggerAutoSend.
 */
namespace SeltaVo.Sync
{
    public class AutoSyncTrigger : IAutoSyncTrigger
    {
        public void TriggerAutoSend()
        {
            RealTimeSyncUtils.TriggerAutoSend();
        }
    }
}
