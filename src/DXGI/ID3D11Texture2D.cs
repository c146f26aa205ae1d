/*
 * COM interop view of a 2D texture. The inherited device-child and resource methods are redeclared
 * in native slot order, because the interop vtable is built only from members declared in this
 * interface.
 */
using System;
using System.Runtime.InteropServices;
using GlobalStructures;

namespace DXGI;

[ComImport]
[Guid("6f15aaf2-d208-4e89-9ab4-489535d34f9c")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ID3D11Texture2D : ID3D11Resource
{
    new void GetDevice(out nint ppDevice);

    new HRESULT GetPrivateData(ref Guid guid, ref uint pDataSize, out nint pData);

    new HRESULT SetPrivateData(ref Guid guid, uint DataSize, nint pData);

    new HRESULT SetPrivateDataInterface(ref Guid guid, nint pData);

    new void GetType(out D3D11_RESOURCE_DIMENSION pResourceDimension);

    new void SetEvictionPriority(uint EvictionPriority);

    new uint GetEvictionPriority();

    /// <summary>
    /// This is the only slot the interface adds, so it must stay after every redeclared method; it
    /// fills in the texture's description.
    /// </summary>
    void GetDesc(out D3D11_TEXTURE2D_DESC pDesc);
}
