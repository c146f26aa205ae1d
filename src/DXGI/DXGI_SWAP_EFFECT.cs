/*
 * Swap effects; no member has value 2, so the flip models are 3 and 4, matching the native
 * numbering.
 */
namespace DXGI;

public enum DXGI_SWAP_EFFECT
{
    DXGI_SWAP_EFFECT_DISCARD            = 0,
    DXGI_SWAP_EFFECT_SEQUENTIAL         = 1,
    DXGI_SWAP_EFFECT_FLIP_SEQUENTIAL    = 3,
    DXGI_SWAP_EFFECT_FLIP_DISCARD       = 4
}
