/*
 * Represents a pixel shader COM object in managed code. It has no methods of its own, and the four
 * device-child methods are redeclared so the interop vtable matches the native one slot for slot.
 */
using System;
using System.Runtime.InteropServices;

namespace Direct2D {
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("ea82e40d-51dc-4f33-93d4-db7c9125ae8c")]
	public interface ID3D11PixelShader : ID3D11DeviceChild
    {
		[PreserveSig]
        new void GetDevice(
		    [Out]
		    out IntPtr ppDevice);
		
		/// <summary>
		/// A failure comes back as an HRESULT value, not an exception.
		/// </summary>
		[PreserveSig]
        new GlobalStructures.HRESULT GetPrivateData(
		    ref Guid guid, ref UInt32 pDataSize,
		    [Out] [MarshalAs(UnmanagedType.LPArray, SizeConst = 0)]
		    out IntPtr pData);

		[PreserveSig]
        new GlobalStructures.HRESULT SetPrivateData(ref Guid guid, UInt32 DataSize, IntPtr pData);

        [PreserveSig]
        new GlobalStructures.HRESULT SetPrivateDataInterface(
	        ref Guid guid,
		    [MarshalAs(UnmanagedType.IUnknown)]
		    IntPtr pData);
    }
}
