/*
 * COM interop view of a display adapter: it enumerates outputs, reads the adapter description and
 * asks whether an interface is supported. The four IDXGIObject methods come first, in native slot
 * order, because the interop vtable uses only members declared here.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using GlobalStructures;

namespace DXGI;

[ComImport]
[Guid("2411e7e1-12ac-4ccf-bd14-9798e8534dc0")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IDXGIAdapter : IDXGIObject
{
    new HRESULT SetPrivateData(ref Guid Name, uint DataSize, nint pData);

    new HRESULT SetPrivateDataInterface(ref Guid Name, nint pUnknown);

    new HRESULT GetPrivateData(ref Guid Name, ref uint pDataSize, out nint pData);

    new HRESULT GetParent(ref Guid riid, out nint ppParent);

    /// <summary>
    /// PreserveSig returns the HRESULT instead of throwing, so a loop over increasing Output
    /// indices can stop when DXGI reports no output at that index.
    /// </summary>
    [PreserveSig]
    HRESULT EnumOutputs([In] uint Output, ref IDXGIOutput ppOutput);

    HRESULT GetDesc(out DXGI_ADAPTER_DESC pDesc);

    HRESULT CheckInterfaceSupport([In] ref Guid InterfaceName, out LARGE_INTEGER pUMDVersion);
}
