/*
 * Lets a domain shader object be held and queried through COM. It only repeats the device-child
 * methods, which keeps its vtable identical to the base.
 */
using System;
using System.Runtime.InteropServices;

namespace Direct2D;

[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[Guid("f582c508-0f36-490c-9977-31eece268cfa")]
public interface ID3D11DomainShader : ID3D11DeviceChild
{
	[PreserveSig]
    new void GetDevice(
	    [Out]
	    out IntPtr ppDevice);

	/// <summary>
	/// PreserveSig returns each HRESULT as-is, so a failure does not raise an exception.
	/// </summary>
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
}
