/*
 * Describes a display mode: size, refresh rate as a ratio, pixel format, scanline order and
 * scaling.
 */
namespace DXGI;

public struct DXGI_MODE_DESC
{
    public uint Width;

    public uint Height;

    public DXGI_RATIONAL RefreshRate;

    public DXGI_FORMAT Format;

    public DXGI_MODE_SCANLINE_ORDER ScanlineOrdering;

    public DXGI_MODE_SCALING Scaling;
}
