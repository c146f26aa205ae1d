/*
 * Lets GDI draw into a Direct2D render target: GetDC hands out a device context handle, and
 * ReleaseDC is called afterwards with the updated rectangle.
 */
using System.Runtime.InteropServices;
using GlobalStructures;

namespace Direct2D;

[ComImport]
[Guid("e0db51c3-6f77-4bae-b3d5-e47509b35838")]
[InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
public interface ID2D1GdiInteropRenderTarget
{
    HRESULT GetDC([In] D2D1_DC_INITIALIZE_MODE mode, [Out] out nint hdc);
    HRESULT ReleaseDC([In] ref RECT update);
}
