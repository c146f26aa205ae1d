/*
 * Declares Windows Imaging Component COM interfaces so the runtime can call native objects through
 * them. Each interface is found by its GUID through QueryInterface and called by vtable slot, so
 * member order and signatures must match the native layout.
 */
using System;
using System.Runtime.InteropServices;

// Windows Imaging Component interfaces (wincodec.h) that the Direct2D declarations of this part pass along.
namespace WIC
{
    [ComImport]
    [Guid("00000120-a8f2-4877-ba0a-fd2b6645fb94")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWICBitmapSource
    {
        /// <summary>
        /// PreserveSig returns the HRESULT instead of turning failures into exceptions, so every
        /// caller must check the value itself.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT GetSize(out uint puiWidth, out uint puiHeight);
        [PreserveSig]
        GlobalStructures.HRESULT GetPixelFormat(out Guid pPixelFormat);
        [PreserveSig]
        GlobalStructures.HRESULT GetResolution(out double pDpiX, out double pDpiY);
        [PreserveSig]
        GlobalStructures.HRESULT CopyPalette(IntPtr pIPalette);
        [PreserveSig]
        GlobalStructures.HRESULT CopyPixels(IntPtr prc, uint cbStride, uint cbBufferSize, IntPtr pbBuffer);
    }

    [ComImport]
    [Guid("00000121-a8f2-4877-ba0a-fd2b6645fb94")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWICBitmap : IWICBitmapSource
    {
        /// <summary>
        /// COM interop does not put base-interface methods into a derived interface's vtable. The
        /// five IWICBitmapSource methods are therefore declared again with new, first and in the
        /// same order, ahead of the bitmap's own three.
        /// </summary>
        [PreserveSig]
        new GlobalStructures.HRESULT GetSize(out uint puiWidth, out uint puiHeight);
        [PreserveSig]
        new GlobalStructures.HRESULT GetPixelFormat(out Guid pPixelFormat);
        [PreserveSig]
        new GlobalStructures.HRESULT GetResolution(out double pDpiX, out double pDpiY);
        [PreserveSig]
        new GlobalStructures.HRESULT CopyPalette(IntPtr pIPalette);
        [PreserveSig]
        new GlobalStructures.HRESULT CopyPixels(IntPtr prc, uint cbStride, uint cbBufferSize, IntPtr pbBuffer);
        /// <summary>
        /// ppILock comes back as a raw COM pointer holding a reference that the caller must
        /// release.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT Lock(IntPtr prcLock, uint flags, out IntPtr ppILock);
        [PreserveSig]
        GlobalStructures.HRESULT SetPalette(IntPtr pIPalette);
        [PreserveSig]
        GlobalStructures.HRESULT SetResolution(double dpiX, double dpiY);
    }

    [ComImport]
    [Guid("3c613a02-34b2-44ea-9a7c-45aea9c6fd6d")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWICColorContext
    {
        [PreserveSig]
        GlobalStructures.HRESULT InitializeFromFilename([MarshalAs(UnmanagedType.LPWStr)] string wzFilename);
        /// <summary>
        /// SizeParamIndex = 1 names cbBufferSize as the array's length for the marshaller.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT InitializeFromMemory([In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] pbBuffer, uint cbBufferSize);
        [PreserveSig]
        GlobalStructures.HRESULT InitializeFromExifColorSpace(uint value);
        /// <summary>
        /// GetType(out uint) differs from object.GetType() by its parameter, so both coexist.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT GetType(out uint pType);
        [PreserveSig]
        GlobalStructures.HRESULT GetProfileBytes(uint cbBuffer, IntPtr pbBuffer, out uint pcbActual);
        [PreserveSig]
        GlobalStructures.HRESULT GetExifColorSpace(out uint pValue);
    }

    [ComImport]
    [Guid("ec5ec8a9-c395-4314-9c77-54d7a935ff70")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWICImagingFactory
    {
        // Declared without members: the program only hands the factory on to Direct2D. A member added here must
        // follow the native vtable order of wincodec.h.
    }
}
