/*
 * Fullscreen mode settings for a swap chain: refresh ratio, scanline order, scaling and windowed
 * flag.
 */
namespace DXGI;

public struct DXGI_SWAP_CHAIN_FULLSCREEN_DESC
{
    public DXGI_RATIONAL RefreshRate;

    public DXGI_MODE_SCANLINE_ORDER ScanlineOrdering;

    public DXGI_MODE_SCALING Scaling;

    public bool Windowed;
}
