/*
 * Residency states for resources; numbering starts at 1, so zero matches no member.
 */
namespace DXGI;

public enum DXGI_RESIDENCY
{
    DXGI_RESIDENCY_FULLY_RESIDENT               = 1,
    DXGI_RESIDENCY_RESIDENT_IN_SHARED_MEMORY    = 2,
    DXGI_RESIDENCY_EVICTED_TO_DISK              = 3
}
