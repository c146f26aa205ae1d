/*
 * Base COM interface for the view types here. It repeats the device-child methods and adds
 * GetResource, which each derived view redeclares before its own GetDesc.
 */
using System;
using System.Runtime.InteropServices;

namespace Direct2D;

[ComImport]
[Guid("839d1216-bb2e-412b-b7f4-a9dbebe08ed1")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ID3D11View : ID3D11DeviceChild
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
	/// The resource comes back wrapped by the runtime as an ID3D11Resource.
	/// </summary>
	[PreserveSig]
    new void GetResource(
		[Out][MarshalAs(UnmanagedType.Interface)]
		out ID3D11Resource ppResource);
}
