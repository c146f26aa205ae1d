/*
 * How listening for object sync ended: cancelled or finished.
 */
namespace SeltaVo.Service
{
    public enum ObjectSyncListenerResult
    {
        Cancelled,
        Finished
    }
}
