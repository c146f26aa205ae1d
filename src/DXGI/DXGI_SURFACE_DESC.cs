/*
 * Surface size, pixel format and multisampling settings, as DXGI reports them for a surface.
 */
namespace DXGI;

public struct DXGI_SURFACE_DESC
{
    public uint Width;

    public uint Height;

    public DXGI_FORMAT Format;

    public DXGI_SAMPLE_DESC SampleDesc;
}
