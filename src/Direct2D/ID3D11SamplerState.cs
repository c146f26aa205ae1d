/*
 * Maps the sampler state COM object. The device-child methods are redeclared first and GetDesc
 * comes after them, so interop slot numbers line up with the native vtable.
 */
using System;
using System.Runtime.InteropServices;
using DXGI;

namespace Direct2D;

[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[Guid("da6fea51-564c-4487-9810-f0d0f9b4e3a5")]
public interface ID3D11SamplerState : ID3D11DeviceChild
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
	/// Fills a D3D11_SAMPLER_DESC; as a void call it returns no status.
	/// </summary>
	[PreserveSig]
    void GetDesc(
	    [Out,MarshalAs(UnmanagedType.LPStruct)]
	    out D3D11_SAMPLER_DESC pDesc);
}
