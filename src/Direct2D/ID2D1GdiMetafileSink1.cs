/*
 * Adds a second ProcessRecord that also carries flags. The base overload is redeclared first so it
 * keeps the first slot, and the flagged version follows it.
 */
using System.Runtime.InteropServices;
using GlobalStructures;

namespace Direct2D;

[ComImport]
[Guid("fd0ecb6b-91e6-411e-8655-395e760f91b4")]
[InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
public interface ID2D1GdiMetafileSink1 :
    ID2D1GdiMetafileSink
{
    new HRESULT ProcessRecord(uint recordType, nint recordData, uint recordDataSize);
    HRESULT ProcessRecord(uint recordType, nint recordData, uint recordDataSize, uint flags);
}
