/*
 * Exposes a geometry shader object to managed code with no members of its own. It redeclares the
 * four inherited device-child slots because interop interfaces start their vtable after IUnknown.
 */
using System;
using System.Runtime.InteropServices;

namespace Direct2D;

[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[Guid("38325b96-effb-4022-ba02-2e795b70275c")]
public interface ID3D11GeometryShader : ID3D11DeviceChild
{
	/// <summary>
	/// Keep this order, because reordering these declarations shifts which native slot each call
	/// invokes.
	/// </summary>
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
}
