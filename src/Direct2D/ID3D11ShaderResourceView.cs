/*
 * Maps a shader resource view COM object that extends ID3D11View. It repeats the device-child
 * methods and GetResource in base order, and its own GetDesc follows in the next slot.
 */
using System;
using System.Runtime.InteropServices;
using DXGI;

namespace Direct2D;

[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[Guid("b0e06fe0-8192-4e1a-b1ca-36d7414710b2")]
public interface ID3D11ShaderResourceView : ID3D11View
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
    /// The returned resource is an interface wrapped by the runtime, so it is released through the
    /// managed wrapper rather than as a pointer.
    /// </summary>
    [PreserveSig]
    new void GetResource(
        [Out][MarshalAs(UnmanagedType.Interface)]
        out ID3D11Resource ppResource);

    [PreserveSig]
    void GetDesc(
	    [Out,MarshalAs(UnmanagedType.LPStruct)]
	    out D3D11_SHADER_RESOURCE_VIEW_DESC pDesc);
}
