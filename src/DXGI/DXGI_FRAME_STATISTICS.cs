/*
 * Present and refresh counters from DXGI, with sync times as LARGE_INTEGER; field order mirrors
 * the native struct for marshaling.
 */
using GlobalStructures;

namespace DXGI;

public struct DXGI_FRAME_STATISTICS
{
    public uint PresentCount;

    public uint PresentRefreshCount;

    public uint SyncRefreshCount;

    public LARGE_INTEGER SyncQPCTime;

    public LARGE_INTEGER SyncGPUTime;
}
