/*
 * Gamma ramp passed to native code: scale, offset, then a fixed 1025-entry curve marshaled inline.
 */
using System.Runtime.InteropServices;

namespace DXGI;

public struct DXGI_GAMMA_CONTROL
{
    public DXGI_RGB Scale;

    public DXGI_RGB Offset;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1025)]
    private DXGI_RGB[] GammaCurve;
}
