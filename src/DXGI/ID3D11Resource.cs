/*
 * Adds the resource kind and eviction priority to the device-child interface. COM interop builds
 * the vtable only from members declared here, so the inherited methods are redeclared with new, in
 * native order, ahead of the three new ones.
 */
using System;
using System.Runtime.InteropServices;
using GlobalStructures;

namespace DXGI;

[ComImport]
[Guid("dc8e63f3-d12b-4952-b47b-5e45026a862d")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ID3D11Resource : ID3D11DeviceChild
{
    new void GetDevice(out nint ppDevice);

    new HRESULT GetPrivateData(ref Guid guid, ref uint pDataSize, out nint pData);

    new HRESULT SetPrivateData(ref Guid guid, uint DataSize, nint pData);

    new HRESULT SetPrivateDataInterface(ref Guid guid, nint pData);

    void GetType(out D3D11_RESOURCE_DIMENSION pResourceDimension);

    void SetEvictionPriority(uint EvictionPriority);

    uint GetEvictionPriority();
}
