/*
 * Multisampling settings: the sample count per pixel and a quality level; a count of 1 means no
 * multisampling.
 */
namespace DXGI;

public struct DXGI_SAMPLE_DESC
{
    public uint Count;

    public uint Quality;
}
