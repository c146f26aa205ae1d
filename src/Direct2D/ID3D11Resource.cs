/*
 * Base COM interface for resources such as textures. It redeclares the device-child methods and
 * then adds GetType and the eviction-priority pair, which ID3D11Texture2D repeats in the same
 * order.
 */
using System;
using System.Runtime.InteropServices;
using DXGI;

namespace Direct2D;

[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[Guid("dc8e63f3-d12b-4952-b47b-5e45026a862d")]
public interface ID3D11Resource : ID3D11DeviceChild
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
	/// This is unrelated to object.GetType, and its out parameter gives it a distinct signature.
	/// </summary>
	[PreserveSig]
    void GetType(
	    [Out]
	    out D3D11_RESOURCE_DIMENSION pResourceDimension);

	/// <summary>
	/// The priority travels as a plain UInt32, and neither this call nor GetEvictionPriority
	/// returns a status.
	/// </summary>
	[PreserveSig]
    void SetEvictionPriority(UInt32 EvictionPriority);

	[PreserveSig]
    UInt32 GetEvictionPriority();
}
