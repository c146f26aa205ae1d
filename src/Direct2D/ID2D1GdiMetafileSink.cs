/*
 * A callback interface implemented by managed code and passed to Stream; each record arrives as a
 * type, a native data pointer and its size.
 */
using System.Runtime.InteropServices;
using GlobalStructures;

namespace Direct2D;

[ComImport]
[Guid("82237326-8111-4f7c-bcf4-b5c1175564fe")]
[InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
public interface ID2D1GdiMetafileSink
{
    HRESULT ProcessRecord(uint recordType, nint recordData, uint recordDataSize);
}
