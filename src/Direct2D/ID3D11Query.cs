/*
 * Maps a query COM object. The device-child methods and GetDataSize are redeclared from its base
 * chain so that GetDesc follows them in the slot native code expects.
 */
using System;
using System.Runtime.InteropServices;
using DXGI;

namespace Direct2D;

[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[Guid("d6c00747-87b7-425e-b84d-44d108560afd")]
public interface ID3D11Query : ID3D11Asynchronous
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
    
	[PreserveSig]
	new UInt32 GetDataSize();

	/// <summary>
	/// Writes the query's description into a D3D11_QUERY_DESC. Nothing is returned, so there is no
	/// status to check.
	/// </summary>
	[PreserveSig]
    new void GetDesc(
	    [Out] [MarshalAs(UnmanagedType.LPStruct)]
	    out D3D11_QUERY_DESC pDesc);
}
