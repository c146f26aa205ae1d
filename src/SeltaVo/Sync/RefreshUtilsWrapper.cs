using SeltaVo.Sync;

namespace SeltaVo.Sync
{
    /// <summary>
    /// Instance form of the static count so it can be injected and replaced through IRefreshUtils.
    /// </summary>
    public class RefreshUtilsWrapper : IRefreshUtils
    {
        // Delegates to the existing static method.
        public int CountPendingChanges() => RefreshUtils.countPendingChanges();
    }
}
