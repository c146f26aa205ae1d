/*
 * Extends the adapter interface with GetDesc1. Every earlier method is redeclared with new in the
 * same order as in IDXGIAdapter, so each keeps its native vtable slot and PreserveSig behavior.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using GlobalStructures;

namespace DXGI;

[ComImport]
[Guid("29038f61-3839-4626-91fd-086879011a05")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IDXGIAdapter1 : IDXGIAdapter
{
    new HRESULT SetPrivateData(ref Guid Name, uint DataSize, nint pData);

    new HRESULT SetPrivateDataInterface(ref Guid Name, nint pUnknown);

    new HRESULT GetPrivateData(ref Guid Name, ref uint pDataSize, out nint pData);

    new HRESULT GetParent(ref Guid riid, out nint ppParent);

    [PreserveSig]
    new HRESULT EnumOutputs([In] uint Output, ref IDXGIOutput ppOutput);

    new HRESULT GetDesc(out DXGI_ADAPTER_DESC pDesc);

    new HRESULT CheckInterfaceSupport([In] ref Guid InterfaceName, out LARGE_INTEGER pUMDVersion);

    /// <summary>
    /// This is the only new slot. Its description adds adapter flags to the basic one.
    /// </summary>
    HRESULT GetDesc1(out DXGI_ADAPTER_DESC1 pDesc);
}
