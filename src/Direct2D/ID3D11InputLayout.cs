/*
 * Wraps an input layout COM object that has only the inherited device-child methods. A cast from
 * another COM object uses the Guid attribute to query for this interface.
 */
using System;
using System.Runtime.InteropServices;

namespace Direct2D {
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("e4819ddc-4cf0-4025-bd26-5de82a3e07b7")]
    public interface ID3D11InputLayout : ID3D11DeviceChild
    {
		/// <summary>
		/// These are redeclared with new, in base order, so the slot positions stay aligned with
		/// the native layout.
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
}
