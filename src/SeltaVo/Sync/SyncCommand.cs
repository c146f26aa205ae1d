/*
 * The values are explicit, 0 through 5, so default(SyncCommand) is Incremental.
 */
namespace SeltaVo.Sync
{
    public enum SyncCommand
    {
        Incremental = 0,
        FirstRefresh = 1,
        FullRefresh = 2,
        NetworkSearch = 3,
        MiniSync = 4,
        NitroRefresh = 5        
    }
}
