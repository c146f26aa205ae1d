/*
 * Declares the COM interface through which managed code calls the Direct2D factory to create
 * geometries, stroke styles, render targets, devices and metafiles, and to register custom
 * effects. The interface is marked ComImport and IUnknown-based, so each call is dispatched by its
 * position in the native vtable. For that reason every inherited method is declared again with
 * new, in the same order as the native interface. Adding, removing or reordering a line would
 * shift the later slots and call the wrong native method.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using GlobalStructures;
using WIC;
using DXGI;

namespace Direct2D;

[ComImport]
[Guid("f9976f46-f642-44c1-97ca-da32ea2a2635")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ID2D1Factory6 :
    ID2D1Factory5
{
    new HRESULT ReloadSystemMetrics();
    new HRESULT GetDesktopDpi(out float dpiX, out float dpiY);
    new HRESULT CreateRectangleGeometry([In] ref D2D1_RECT_F rectangle, [Out] out ID2D1RectangleGeometry rectangleGeometry);
    new HRESULT CreateRoundedRectangleGeometry([In] D2D1_ROUNDED_RECT roundedRectangle, [Out] out ID2D1RoundedRectangleGeometry roundedRectangleGeometry);
    new HRESULT CreateEllipseGeometry([In] ref D2D1_ELLIPSE ellipse, [Out] out ID2D1EllipseGeometry ellipseGeometry);
    new HRESULT CreateGeometryGroup([In] D2D1_FILL_MODE fillMode, [In] ID2D1Geometry geometries, [In] uint geometriesCount, [Out] out ID2D1GeometryGroup geometryGroup);
    new HRESULT CreateTransformedGeometry([In] ID2D1Geometry sourceGeometry, [In] D2D1_MATRIX_3X2_F transform, [Out] out ID2D1TransformedGeometry transformedGeometry);
    new HRESULT CreatePathGeometry([Out] out ID2D1PathGeometry pathGeometry);
    /// <summary>
    /// Unlike its neighbours, this overload returns the stroke style itself. The runtime's COM
    /// signature conversion treats the native out parameter as the result and turns a failing
    /// status into an exception. Omitting dashes passes a null pointer with a count of zero.
    /// </summary>
    new ID2D1StrokeStyle CreateStrokeStyle([In] D2D1_STROKE_STYLE_PROPERTIES strokeStyleProperties, [In, MarshalAs(UnmanagedType.LPArray)] float[]? dashes = null, [In] uint dashesCount = 0);
    new HRESULT CreateDrawingStateBlock([In] D2D1_DRAWING_STATE_DESCRIPTION drawingStateDescription, [In] IDWriteRenderingParams textRenderingParams, [Out] out ID2D1DrawingStateBlock drawingStateBlock);
    new HRESULT CreateWicBitmapRenderTarget([In] IWICBitmap target, [In] D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [Out] out ID2D1RenderTarget renderTarget);
    new HRESULT CreateHwndRenderTarget([In] ref D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [In] ref D2D1_HWND_RENDER_TARGET_PROPERTIES hwndRenderTargetProperties, [Out] out ID2D1HwndRenderTarget hwndRenderTarget);
    /// <summary>
    /// dxgiSurface is a raw native pointer with no marshalling, so the caller must keep its own
    /// reference to the surface alive while the call runs.
    /// </summary>
    new HRESULT CreateDxgiSurfaceRenderTarget([In] nint dxgiSurface, [In] ref D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [In, Out] ref ID2D1RenderTarget renderTarget);
    new HRESULT CreateDCRenderTarget([In] ref D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [In, Out] ref ID2D1DCRenderTarget dcRenderTarget);
    new HRESULT CreateDevice([In] IDXGIDevice dxgiDevice, [Out] out ID2D1Device d2dDevice);
    new HRESULT CreateStrokeStyle([In] D2D1_STROKE_STYLE_PROPERTIES1 strokeStyleProperties, [In, MarshalAs(UnmanagedType.LPArray)] float[]? dashes, [In] uint dashesCount, [Out] out ID2D1StrokeStyle1 strokeStyle);
    new HRESULT CreatePathGeometry([Out] out ID2D1PathGeometry1 pathGeometry);
    new HRESULT CreateDrawingStateBlock([In] D2D1_DRAWING_STATE_DESCRIPTION1 drawingStateDescription, [In] IDWriteRenderingParams textRenderingParams, [Out] out ID2D1DrawingStateBlock1 drawingStateBlock);
    new HRESULT CreateGdiMetafile([In] IStream? metafileStream, [Out] out ID2D1GdiMetafile metafile);
    /// <summary>
    /// bindings and effectFactory are passed as raw pointers, untouched by the marshaller, and
    /// bindingsCount must match the number of entries that bindings points to.
    /// </summary>
    new HRESULT RegisterEffectFromStream([In] ref Guid classId, [In] IStream propertyXml, [In] nint bindings, [In] uint bindingsCount, [In] nint effectFactory);
    new HRESULT RegisterEffectFromString([In] ref Guid classId, [In, MarshalAs(UnmanagedType.LPWStr)] string propertyXml, [In] nint bindings, [In] uint bindingsCount, [In] nint effectFactory);
    new HRESULT UnregisterEffect([In] ref Guid classId);
    /// <summary>
    /// SizeParamIndex = 1 ties the array's marshalled length to effectsCount, so the array must
    /// hold at least that many entries; effectsReturned reports how many were actually filled.
    /// </summary>
    new HRESULT GetRegisteredEffects([Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Guid[]? effects, [In] uint effectsCount, [Out] out uint effectsReturned, [Out] out uint effectsRegistered);
    new HRESULT GetEffectProperties([In] ref Guid effectId, [Out] out nint properties);
    /// <summary>
    /// These CreateDevice overloads differ only in the type of the out parameter, and C# picks one
    /// by the variable passed. Each overload is bound to its own vtable slot by its position in
    /// this list.
    /// </summary>
    new HRESULT CreateDevice([In] IDXGIDevice dxgiDevice, [Out] out ID2D1Device1 d2dDevice1);
    new HRESULT CreateDevice([In] IDXGIDevice dxgiDevice, [Out] out ID2D1Device2 d2dDevice2);
    new HRESULT CreateDevice([In] IDXGIDevice dxgiDevice, [Out] out ID2D1Device3 d2dDevice3);
    new HRESULT CreateDevice([In] IDXGIDevice dxgiDevice, [Out] out ID2D1Device4 d2dDevice4);
    new HRESULT CreateDevice([In] IDXGIDevice dxgiDevice, [Out] out ID2D1Device5 d2dDevice5);
}
