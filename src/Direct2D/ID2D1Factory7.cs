/*
 * Declares a COM interface that extends Factory6 by one slot, a CreateDevice overload whose out
 * value is ID2D1Device6. Every inherited method is listed again with new, in Factory6's order, so
 * the managed vtable lines up with the native one. Because the interface carries its own Guid,
 * casting a runtime COM object to it queries for that identifier, and the cast fails if the native
 * factory lacks it.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using GlobalStructures;
using WIC;
using DXGI;

namespace Direct2D;

/// <summary>
/// Extends Factory6 with one new slot; the redeclared members must mirror Factory6's order exactly.
/// </summary>
[ComImport]
[Guid("bdc2bdd3-b96c-4de6-bdf7-99d4745454de")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ID2D1Factory7 :
    ID2D1Factory6
{
    /// <summary>
    /// Same ordering rule as the base: each redeclared member occupies the slot at its position, so
    /// reordering misroutes calls.
    /// </summary>
    new HRESULT ReloadSystemMetrics();
    /// <summary>
    /// Both axes come back through out parameters in one call; the HRESULT shows whether they were
    /// filled.
    /// </summary>
    new HRESULT GetDesktopDpi(out float dpiX, out float dpiY);
    /// <summary>
    /// Passing the rectangle by ref hands native code a pointer to the caller's struct instead of a
    /// copy.
    /// </summary>
    new HRESULT CreateRectangleGeometry([In] ref D2D1_RECT_F rectangle, [Out] out ID2D1RectangleGeometry rectangleGeometry);
    new HRESULT CreateRoundedRectangleGeometry([In] D2D1_ROUNDED_RECT roundedRectangle, [Out] out ID2D1RoundedRectangleGeometry roundedRectangleGeometry);
    /// <summary>
    /// The ellipse also goes by ref, so the callee reads it through a pointer.
    /// </summary>
    new HRESULT CreateEllipseGeometry([In] ref D2D1_ELLIPSE ellipse, [Out] out ID2D1EllipseGeometry ellipseGeometry);
    new HRESULT CreateGeometryGroup([In] D2D1_FILL_MODE fillMode, [In] ID2D1Geometry geometries, [In] uint geometriesCount, [Out] out ID2D1GeometryGroup geometryGroup);
    new HRESULT CreateTransformedGeometry([In] ID2D1Geometry sourceGeometry, [In] D2D1_MATRIX_3X2_F transform, [Out] out ID2D1TransformedGeometry transformedGeometry);
    new HRESULT CreatePathGeometry([Out] out ID2D1PathGeometry pathGeometry);
    /// <summary>
    /// This slot returns the stroke style instead of an HRESULT; when dashes is null, dashesCount
    /// should stay 0 to match.
    /// </summary>
    new ID2D1StrokeStyle CreateStrokeStyle([In] D2D1_STROKE_STYLE_PROPERTIES strokeStyleProperties, [In, MarshalAs(UnmanagedType.LPArray)] float[]? dashes = null, [In] uint dashesCount = 0);
    new HRESULT CreateDrawingStateBlock([In] D2D1_DRAWING_STATE_DESCRIPTION drawingStateDescription, [In] IDWriteRenderingParams textRenderingParams, [Out] out ID2D1DrawingStateBlock drawingStateBlock);
    new HRESULT CreateWicBitmapRenderTarget([In] IWICBitmap target, [In] D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [Out] out ID2D1RenderTarget renderTarget);
    new HRESULT CreateHwndRenderTarget([In] ref D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [In] ref D2D1_HWND_RENDER_TARGET_PROPERTIES hwndRenderTargetProperties, [Out] out ID2D1HwndRenderTarget hwndRenderTarget);
    /// <summary>
    /// The ref renderTarget lets the caller pass a variable that the native side overwrites with
    /// the created target.
    /// </summary>
    new HRESULT CreateDxgiSurfaceRenderTarget([In] nint dxgiSurface, [In] ref D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [In, Out] ref ID2D1RenderTarget renderTarget);
    new HRESULT CreateDCRenderTarget([In] ref D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [In, Out] ref ID2D1DCRenderTarget dcRenderTarget);
    /// <summary>
    /// This is the first of six inherited CreateDevice overloads, each differing only in the out
    /// interface type.
    /// </summary>
    new HRESULT CreateDevice([In] IDXGIDevice dxgiDevice, [Out] out ID2D1Device d2dDevice);
    /// <summary>
    /// The dashes array is marshalled as a pointer to its first element, so dashesCount must give
    /// its length. A null array pairs with a count of 0.
    /// </summary>
    new HRESULT CreateStrokeStyle([In] D2D1_STROKE_STYLE_PROPERTIES1 strokeStyleProperties, [In, MarshalAs(UnmanagedType.LPArray)] float[]? dashes, [In] uint dashesCount, [Out] out ID2D1StrokeStyle1 strokeStyle);
    new HRESULT CreatePathGeometry([Out] out ID2D1PathGeometry1 pathGeometry);
    new HRESULT CreateDrawingStateBlock([In] D2D1_DRAWING_STATE_DESCRIPTION1 drawingStateDescription, [In] IDWriteRenderingParams textRenderingParams, [Out] out ID2D1DrawingStateBlock1 drawingStateBlock);
    /// <summary>
    /// A null stream is marshalled as a null pointer.
    /// </summary>
    new HRESULT CreateGdiMetafile([In] IStream? metafileStream, [Out] out ID2D1GdiMetafile metafile);
    /// <summary>
    /// The caller supplies the bindings and effectFactory values as raw native pointers, and
    /// bindingsCount tells the callee how many binding entries to read.
    /// </summary>
    new HRESULT RegisterEffectFromStream([In] ref System.Guid classId, [In] IStream propertyXml, [In] nint bindings, [In] uint bindingsCount, [In] nint effectFactory);
    new HRESULT RegisterEffectFromString([In] ref System.Guid classId, [In, MarshalAs(UnmanagedType.LPWStr)] string propertyXml, [In] nint bindings, [In] uint bindingsCount, [In] nint effectFactory);
    new HRESULT UnregisterEffect([In] ref System.Guid classId);
    /// <summary>
    /// effectsReturned reports how many entries were written, and effectsRegistered reports the
    /// total registered, which can exceed effectsCount.
    /// </summary>
    new HRESULT GetRegisteredEffects([Out, MarshalAs(UnmanagedType.LPArray)] System.Guid[]? effects, [In] uint effectsCount, out uint effectsReturned, out uint effectsRegistered);
    /// <summary>
    /// The properties value is a raw interface pointer. By COM convention the caller owns the
    /// reference and must release it.
    /// </summary>
    new HRESULT GetEffectProperties([In] ref System.Guid effectId, [Out] out nint properties);
    /// <summary>
    /// These overloads continue the CreateDevice chain, each one a slot after the last.
    /// </summary>
    new HRESULT CreateDevice([In] IDXGIDevice dxgiDevice, [Out] out ID2D1Device1 d2dDevice1);
    new HRESULT CreateDevice([In] IDXGIDevice dxgiDevice, [Out] out ID2D1Device2 d2dDevice2);
    new HRESULT CreateDevice([In] IDXGIDevice dxgiDevice, [Out] out ID2D1Device3 d2dDevice3);
    new HRESULT CreateDevice([In] IDXGIDevice dxgiDevice, [Out] out ID2D1Device4 d2dDevice4);
    new HRESULT CreateDevice([In] IDXGIDevice dxgiDevice, [Out] out ID2D1Device5 d2dDevice5);
    /// <summary>
    /// The only member new to this interface; it must stay last so it lands after every inherited
    /// slot.
    /// </summary>
    HRESULT CreateDevice([In] IDXGIDevice dxgiDevice, [Out] out ID2D1Device6 d2dDevice6);
}
