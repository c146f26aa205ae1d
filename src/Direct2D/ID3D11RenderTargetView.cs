/*
 * Maps a render target view COM object on top of ID3D11View. The base methods, ending with
 * GetResource, come first so that GetDesc occupies the slot after them.
 */
using System;
using System.Runtime.InteropServices;
using DXGI;

namespace Direct2D;

[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[Guid("dfdba067-0b8d-4865-875b-d7b4516cc164")]
public interface ID3D11RenderTargetView : ID3D11View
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
    /// Hands back the underlying resource as a runtime-wrapped ID3D11Resource rather than as a raw
    /// pointer.
    /// </summary>
    [PreserveSig]
	new void GetResource(
		[Out][MarshalAs(UnmanagedType.Interface)]
		out ID3D11Resource ppResource);

	[PreserveSig]
    void GetDesc(
	    [Out,MarshalAs(UnmanagedType.LPStruct)]
	    out D3D11_RENDER_TARGET_VIEW_DESC pDesc);
}
