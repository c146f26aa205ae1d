/*
 * Maps the depth-stencil view COM object, which extends ID3D11View. The device-child methods and
 * then GetResource are redeclared in base order, so GetDesc lands in the slot right after them.
 */
using System;
using System.Runtime.InteropServices;
using DXGI;

namespace Direct2D;

[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[Guid("9fdac92a-1876-48c3-afad-25b94f84a9b6")]
public interface ID3D11DepthStencilView : ID3D11View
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
    /// The result is marshaled as an interface, so the runtime wraps it in a managed object instead
    /// of handing back a pointer.
    /// </summary>
    [PreserveSig]
	new void GetResource(
		[Out][MarshalAs(UnmanagedType.Interface)]
		out ID3D11Resource ppResource);

	[PreserveSig]
	void GetDesc(
		[Out][MarshalAs(UnmanagedType.LPStruct)]
		out D3D11_DEPTH_STENCIL_VIEW_DESC pDesc);
}
