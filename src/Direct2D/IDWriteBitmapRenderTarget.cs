/*
 * Declares the DirectWrite bitmap render target COM interface, which extends no other managed
 * interface, so its slots begin right after IUnknown in the order listed here. Every method is
 * marked PreserveSig, so callers get native return values and HRESULTs directly, with no
 * exceptions.
 */
using System;
using System.Runtime.InteropServices;
using GlobalStructures;

namespace Direct2D;

[ComImport]
[Guid("5e5a32a3-8dff-4773-9ff6-0696eab77267")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IDWriteBitmapRenderTarget
{
    /// <summary>
    /// Writes the bounding rectangle of the drawn glyphs into blackBoxRect; check the HRESULT
    /// before relying on it.
    /// </summary>
    [PreserveSig]
    HRESULT DrawGlyphRun(
        float baselineOriginX,
        float baselineOriginY,
        DWRITE_MEASURING_MODE measuringMode,
        [In] DWRITE_GLYPH_RUN glyphRun,
        IDWriteRenderingParams renderingParams,
        int textColor,
        out RECT blackBoxRect
    );

    /// <summary>
    /// GetMemoryDC and GetPixelsPerDip return their values directly rather than an HRESULT,
    /// so both keep their native signatures.
    /// </summary>
    [PreserveSig]
    IntPtr GetMemoryDC();

    [PreserveSig]
    float GetPixelsPerDip();

    [PreserveSig]
    HRESULT SetPixelsPerDip(float pixelsPerDip);

    [PreserveSig]
    HRESULT GetCurrentTransform([Out] out DWRITE_MATRIX transform);

    [PreserveSig]
    HRESULT SetCurrentTransform([In] DWRITE_MATRIX transform);

    [PreserveSig]
    HRESULT GetSize(
        out SIZE size
    );

    [PreserveSig]
    HRESULT Resize(int width, int height);
}
