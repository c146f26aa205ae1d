/*
 * Wraps a Direct2D GDI metafile resource: Stream replays its records into a caller-supplied sink,
 * and GetBounds reports the metafile's extent.
 */
using System.Runtime.InteropServices;
using GlobalStructures;

namespace Direct2D;

[ComImport]
[Guid("2f543dc3-cfc1-4211-864f-cfd91c6f3395")]
[InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
public interface ID2D1GdiMetafile :
    ID2D1Resource
{
    new void GetFactory(out ID2D1Factory factory);
    HRESULT Stream([In] ID2D1GdiMetafileSink sink);
    HRESULT GetBounds([Out] out D2D1_RECT_F bounds);
}
