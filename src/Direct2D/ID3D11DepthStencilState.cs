/*
 * Maps the depth-stencil state COM object. COM interop does not carry a base interface's slots
 * into a derived one, so the four device-child methods are redeclared with new to come before
 * GetDesc.
 */
using System;
using System.Runtime.InteropServices;
using DXGI;

namespace Direct2D;

[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[Guid("03823efb-8d8f-4e1c-9aa2-f64bb2cbfdf1")]
public interface ID3D11DepthStencilState : ID3D11DeviceChild
{
    [PreserveSig]
    new void GetDevice(
        [Out]
        out IntPtr ppDevice);
    
    [PreserveSig]
    new GlobalStructures.HRESULT GetPrivateData(
	    ref Guid guid, ref UInt32 pDataSize,
	    [Out] [MarshalAs(UnmanagedType.LPArray, SizeConst = 0)]
	    out IntPtr pData);

	[PreserveSig]
    new GlobalStructures.HRESULT SetPrivateData(ref Guid guid, UInt32 DataSize, IntPtr pData);

    [PreserveSig]
    new GlobalStructures.HRESULT SetPrivateDataInterface(ref Guid guid,
	    [MarshalAs(UnmanagedType.IUnknown)]
	    IntPtr pData);

    /// <summary>
    /// This is the first slot after the inherited ones, and it fills a D3D11_DEPTH_STENCIL_DESC
    /// from the native object.
    /// </summary>
    [PreserveSig]
    void GetDesc(
        [Out,MarshalAs(UnmanagedType.LPStruct)]
        out D3D11_DEPTH_STENCIL_DESC pDesc);
}
