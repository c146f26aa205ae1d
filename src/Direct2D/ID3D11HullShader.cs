/*
 * Gives a hull shader COM object a managed type. The body repeats the device-child methods so that
 * calls through this interface reach the same native slots as calls through the base.
 */
using System;
using System.Runtime.InteropServices;

namespace Direct2D;

[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[Guid("8e5c6061-628a-4c8e-8264-bbe45cb3d5dd")]
public interface ID3D11HullShader : ID3D11DeviceChild
{
	[PreserveSig]
    new void GetDevice(
	    [Out]
	    out IntPtr ppDevice);
	
	/// <summary>
	/// PreserveSig stops the HRESULT from being turned into an exception, so callers must check it.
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
