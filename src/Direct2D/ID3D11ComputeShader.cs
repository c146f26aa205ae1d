/*
 * Gives managed code a COM view of a compute shader object. It adds no methods of its own, so its
 * vtable is just the four device-child slots, redeclared here in their base order.
 */
using System;
using System.Runtime.InteropServices;

namespace Direct2D;

[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[Guid("4f5b196e-c2bd-495e-bd01-1fded38e4969")]
public interface ID3D11ComputeShader : ID3D11DeviceChild
{
    /// <summary>
    /// Interop assigns slots by declaration order, so these must stay first and in this sequence.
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
