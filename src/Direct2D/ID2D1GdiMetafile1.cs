/*
 * Extends the metafile interface with its recorded DPI and source bounds; the three inherited
 * methods are repeated first, in base order, so the vtable slots stay aligned.
 */
using System.Runtime.InteropServices;
using GlobalStructures;

namespace Direct2D;

[ComImport]
[Guid("2e69f9e8-dd3f-4bf9-95ba-c04f49d788df")]
[InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
public interface ID2D1GdiMetafile1 :
    ID2D1GdiMetafile
{
    new void GetFactory(out ID2D1Factory factory);
    new HRESULT Stream(ID2D1GdiMetafileSink sink);
    new HRESULT GetBounds(out D2D1_RECT_F bounds);
    HRESULT GetDpi(out float dpiX, out float dpiY);
    HRESULT GetSourceBounds(out D2D1_RECT_F bounds);
}
