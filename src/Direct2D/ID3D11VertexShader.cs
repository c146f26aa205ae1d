/*
 * Exposes a vertex shader COM object with only the device-child methods. They are redeclared
 * because interop interfaces do not take slots from their base.
 */
using System;
using System.Runtime.InteropServices;

namespace Direct2D;

[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[Guid("3b301d64-d678-4289-8897-22f8928b72f3")]
public interface ID3D11VertexShader : ID3D11DeviceChild
{
	[PreserveSig]
	new void GetDevice(
		[Out]
		out IntPtr ppDevice);

	/// <summary>
	/// PreserveSig hands back the raw HRESULT, and the caller must check it for a failure code.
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
