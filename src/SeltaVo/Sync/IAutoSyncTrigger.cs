/*
 * Declares a single parameterless auto-send trigger.
 */
namespace SeltaVo.Sync
{
    public interface IAutoSyncTrigger
    {
        void TriggerAutoSend();
    }
}
