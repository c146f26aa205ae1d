/*
 * Maps a 2D texture COM object. Interop does not inherit ID3D11Resource's slots, so it repeats the
 * device-child methods and the resource methods in order, then adds GetDesc for the texture's
 * description.
 */
using System;
using System.Runtime.InteropServices;
using DXGI;

namespace Direct2D;

[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[Guid("6f15aaf2-d208-4e89-9ab4-489535d34f9c")]
public interface ID3D11Texture2D : ID3D11Resource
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
	/// This is redeclared with new to hold the same slot as in ID3D11Resource; dropping it would
	/// shift GetDesc onto the wrong native method.
	/// </summary>
	[PreserveSig]
    new void GetType(
	    [Out]
	    out D3D11_RESOURCE_DIMENSION pResourceDimension);

	[PreserveSig]
    new void SetEvictionPriority(UInt32 EvictionPriority);

	[PreserveSig]
    new UInt32 GetEvictionPriority();

	[PreserveSig]
    void GetDesc(
	    [Out,MarshalAs(UnmanagedType.LPStruct)]
	    out D3D11_TEXTURE2D_DESC pDesc);
}
