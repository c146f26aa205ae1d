/*
 * Settings for creating a swap chain: buffer mode, multisampling, usage, count, target window
 * handle, windowed flag, swap effect and flags.
 */
namespace DXGI;

public struct DXGI_SWAP_CHAIN_DESC
{
    public DXGI_MODE_DESC BufferDesc;

    public DXGI_SAMPLE_DESC SampleDesc;

    public uint BufferUsage;

    public uint BufferCount;

    public nint OutputWindow;

    public bool Windowed;

    public DXGI_SWAP_EFFECT SwapEffect;

    public uint Flags;
}
