/*
 * Maps an unordered access view COM object over ID3D11View. The base methods through GetResource
 * are repeated in order, so the added GetDesc lands in the slot that follows.
 */
using System;
using System.Runtime.InteropServices;
using DXGI;

namespace Direct2D;

[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[Guid("28acf509-7f5c-48f6-8611-f316010a6380")]
public interface ID3D11UnorderedAccessView : ID3D11View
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
	/// Without this redeclaration, GetDesc would take this slot and call the wrong native method.
	/// </summary>
	[PreserveSig]
    new void GetResource(
		[Out][MarshalAs(UnmanagedType.Interface)]
		out ID3D11Resource ppResource);

	[PreserveSig]
    void GetDesc(
	    [Out,MarshalAs(UnmanagedType.LPStruct)]
	    out D3D11_UNORDERED_ACCESS_VIEW_DESC pDesc);
}
