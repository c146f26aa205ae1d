/*
 * Maps a predicate COM object, which extends ID3D11Query without adding methods. It repeats the
 * whole inherited chain (device-child methods, GetDataSize, then GetDesc) in order so each call
 * reaches the right native slot.
 */
using System;
using System.Runtime.InteropServices;
using DXGI;

namespace Direct2D;

[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[Guid("9eb576dd-9f77-4d86-81aa-8bab5fe490e2")]
public interface ID3D11Predicate : ID3D11Query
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
	/// The size is returned as a plain value, and PreserveSig keeps that native signature instead
	/// of expecting an HRESULT.
	/// </summary>
	[PreserveSig]
    new UInt32 GetDataSize();

	[PreserveSig]
    new void GetDesc(
	    [Out] [MarshalAs(UnmanagedType.LPStruct)]
	    out D3D11_QUERY_DESC pDesc);
}
