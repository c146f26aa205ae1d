/*
 * COM interop view of a Direct3D 11 object owned by a device: it fetches the device and attaches
 * or reads private data tagged by GUID. The methods follow the native vtable order after IUnknown,
 * so they must not be reordered.
 */
using System;
using System.Runtime.InteropServices;
using GlobalStructures;

namespace DXGI;

[ComImport]
[Guid("1841e5c8-16b0-489b-bcc8-44cfb0d5deae")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ID3D11DeviceChild
{
    void GetDevice(out nint ppDevice);

    HRESULT GetPrivateData(ref Guid guid, ref uint pDataSize, out nint pData);

    HRESULT SetPrivateData(ref Guid guid, uint DataSize, nint pData);

    HRESULT SetPrivateDataInterface(ref Guid guid, nint pData);
}
