/*
 * Maps the rasterizer state COM object. After the redeclared device-child methods comes GetDesc,
 * the single method this interface adds.
 */
using System;
using System.Runtime.InteropServices;
using DXGI;

namespace Direct2D;

[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[Guid("9bb4ab81-ab1a-4d8f-b506-fc04200b6ee7")]
public interface ID3D11RasterizerState : ID3D11DeviceChild
{
	/// <summary>
	/// This is redeclared so the slot keeps its base position.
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
    
	/// <summary>
	/// There is no return value, so the filled D3D11_RASTERIZER_DESC is the only result.
	/// </summary>
	[PreserveSig]
    void GetDesc(
	    [Out,MarshalAs(UnmanagedType.LPStruct)]
	    out D3D11_RASTERIZER_DESC pDesc);
}
