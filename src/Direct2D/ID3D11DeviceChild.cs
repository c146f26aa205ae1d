/*
 * Declares the base COM interface that the shader, state, view and resource interfaces in this set
 * extend, with its four methods in vtable order right after IUnknown.
 */
using System;
using System.Runtime.InteropServices;

namespace Direct2D;

[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[Guid("1841e5c8-16b0-489b-bcc8-44cfb0d5deae")]
public interface ID3D11DeviceChild
{
	/// <summary>
	/// The device comes back as a raw pointer, so the runtime does no reference counting on it and
	/// the caller must manage it.
	/// </summary>
	[PreserveSig]
	void GetDevice(
		[Out]
		out IntPtr ppDevice);

    /// <summary>
    /// Returns the raw HRESULT instead of throwing, so callers must test it themselves.
    /// </summary>
    [PreserveSig]
    GlobalStructures.HRESULT GetPrivateData(
	    ref Guid guid, ref UInt32 pDataSize,
	    [Out] [MarshalAs(UnmanagedType.LPArray, SizeConst = 0)]
	    out IntPtr pData);

	[PreserveSig]
    GlobalStructures.HRESULT SetPrivateData(ref Guid guid, UInt32 DataSize, IntPtr pData);

    [PreserveSig]
    GlobalStructures.HRESULT SetPrivateDataInterface(ref Guid guid,
	    [MarshalAs(UnmanagedType.IUnknown)]
	    IntPtr pData);
}
