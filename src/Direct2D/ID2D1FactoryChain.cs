/*
 * Declares the Direct2D factory interfaces from ID2D1Factory through ID2D1Factory5 as COM interop
 * types, so that a factory object can be cast to a higher level and its creation methods called.
 * Each Guid is the IID that such a cast queries for. The declaration order fixes the native vtable
 * slot that each method is called through. The runtime builds a derived interface's vtable only
 * from the members that interface declares itself, so every level repeats its parent's whole list:
 * the six lists hold 14, 24, 25, 26, 27 and 28 slots after IUnknown. ID2D1Factory2 through
 * ID2D1Factory5 each add one CreateDevice overload.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using GlobalStructures;
using WIC;
using DXGI;

namespace Direct2D;

// The ID2D1Factory chain below ID2D1Factory6 (d2d1.h, d2d1_1.h, d2d1_2.h, d2d1_3.h). The slot lists are the ones
// ID2D1Factory6 restates; each interface restates its inherited members with "new" before its own, in native order.

[ComImport]
[Guid("06152247-6f50-465a-9245-118bfd3b6007")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ID2D1Factory
{
    /// <summary>
    /// With InterfaceIsIUnknown the runtime places the first declared member right after
    /// QueryInterface, AddRef and Release. ReloadSystemMetrics is therefore vtable index 3, and
    /// CreateDCRenderTarget at the end is index 16. Inserting or reordering a line here shifts
    /// every later call to the wrong native function.
    /// </summary>
    HRESULT ReloadSystemMetrics();
    HRESULT GetDesktopDpi(out float dpiX, out float dpiY);
    HRESULT CreateRectangleGeometry([In] ref D2D1_RECT_F rectangle, [Out] out ID2D1RectangleGeometry rectangleGeometry);
    HRESULT CreateRoundedRectangleGeometry([In] D2D1_ROUNDED_RECT roundedRectangle, [Out] out ID2D1RoundedRectangleGeometry roundedRectangleGeometry);
    HRESULT CreateEllipseGeometry([In] ref D2D1_ELLIPSE ellipse, [Out] out ID2D1EllipseGeometry ellipseGeometry);
    HRESULT CreateGeometryGroup([In] D2D1_FILL_MODE fillMode, [In] ID2D1Geometry geometries, [In] uint geometriesCount, [Out] out ID2D1GeometryGroup geometryGroup);
    HRESULT CreateTransformedGeometry([In] ID2D1Geometry sourceGeometry, [In] D2D1_MATRIX_3X2_F transform, [Out] out ID2D1TransformedGeometry transformedGeometry);
    HRESULT CreatePathGeometry([Out] out ID2D1PathGeometry pathGeometry);
    /// <summary>
    /// The dash array is marshalled as a pointer to its first element and carries no length, so
    /// dashesCount must equal the number of entries, e.g. new float[] { 4, 2 } with 2; leave both
    /// at their defaults (null, 0) when there are no custom dashes. This slot returns the stroke
    /// style object itself, so the runtime turns a failing native result into an exception instead
    /// of handing back a code.
    /// </summary>
    ID2D1StrokeStyle CreateStrokeStyle([In] D2D1_STROKE_STYLE_PROPERTIES strokeStyleProperties, [In, MarshalAs(UnmanagedType.LPArray)] float[]? dashes = null, [In] uint dashesCount = 0);
    HRESULT CreateDrawingStateBlock([In] D2D1_DRAWING_STATE_DESCRIPTION drawingStateDescription, [In] IDWriteRenderingParams textRenderingParams, [Out] out ID2D1DrawingStateBlock drawingStateBlock);
    HRESULT CreateWicBitmapRenderTarget([In] IWICBitmap target, [In] D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [Out] out ID2D1RenderTarget renderTarget);
    /// <summary>
    /// Both property structs go by reference, so the native side receives pointers to the caller's
    /// copies. Their managed layouts must match the native structs field for field.
    /// </summary>
    HRESULT CreateHwndRenderTarget([In] ref D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [In] ref D2D1_HWND_RENDER_TARGET_PROPERTIES hwndRenderTargetProperties, [Out] out ID2D1HwndRenderTarget hwndRenderTarget);
    /// <summary>
    /// dxgiSurface is a raw interface pointer held in an nint and passed through without
    /// marshalling, so the caller keeps the object it points to alive across the call.
    /// </summary>
    HRESULT CreateDxgiSurfaceRenderTarget([In] nint dxgiSurface, [In] ref D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [In, Out] ref ID2D1RenderTarget renderTarget);
    /// <summary>
    /// Index 16, the last slot of ID2D1Factory; ID2D1Factory1 places its own members right after
    /// it.
    /// </summary>
    HRESULT CreateDCRenderTarget([In] ref D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [In, Out] ref ID2D1DCRenderTarget dcRenderTarget);
}

/// <summary>
/// Casting a factory wrapper to this type makes the runtime query the native object for this Guid.
/// Where the object lacks the interface, the cast throws InvalidCastException, so as or is can
/// probe which level is supported.
/// </summary>
[ComImport]
[Guid("bb12d362-daee-4b9a-aa1d-14ba401cfa1f")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ID2D1Factory1 : ID2D1Factory
{
    /// <summary>
    /// The 14 restated slots keep indices 3 to 16 in this interface's own vtable, so a call through
    /// an ID2D1Factory1 reference reaches the same native functions as a call through ID2D1Factory.
    /// Without them, CreateDevice would move down to index 3.
    /// </summary>
    new HRESULT ReloadSystemMetrics();
    new HRESULT GetDesktopDpi(out float dpiX, out float dpiY);
    new HRESULT CreateRectangleGeometry([In] ref D2D1_RECT_F rectangle, [Out] out ID2D1RectangleGeometry rectangleGeometry);
    new HRESULT CreateRoundedRectangleGeometry([In] D2D1_ROUNDED_RECT roundedRectangle, [Out] out ID2D1RoundedRectangleGeometry roundedRectangleGeometry);
    new HRESULT CreateEllipseGeometry([In] ref D2D1_ELLIPSE ellipse, [Out] out ID2D1EllipseGeometry ellipseGeometry);
    new HRESULT CreateGeometryGroup([In] D2D1_FILL_MODE fillMode, [In] ID2D1Geometry geometries, [In] uint geometriesCount, [Out] out ID2D1GeometryGroup geometryGroup);
    new HRESULT CreateTransformedGeometry([In] ID2D1Geometry sourceGeometry, [In] D2D1_MATRIX_3X2_F transform, [Out] out ID2D1TransformedGeometry transformedGeometry);
    new HRESULT CreatePathGeometry([Out] out ID2D1PathGeometry pathGeometry);
    /// <summary>
    /// Restatements copy the base signature exactly, optional defaults included. If a parameter
    /// type drifted, this line would still occupy this slot but would marshal its arguments
    /// differently from the base declaration.
    /// </summary>
    new ID2D1StrokeStyle CreateStrokeStyle([In] D2D1_STROKE_STYLE_PROPERTIES strokeStyleProperties, [In, MarshalAs(UnmanagedType.LPArray)] float[]? dashes = null, [In] uint dashesCount = 0);
    new HRESULT CreateDrawingStateBlock([In] D2D1_DRAWING_STATE_DESCRIPTION drawingStateDescription, [In] IDWriteRenderingParams textRenderingParams, [Out] out ID2D1DrawingStateBlock drawingStateBlock);
    new HRESULT CreateWicBitmapRenderTarget([In] IWICBitmap target, [In] D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [Out] out ID2D1RenderTarget renderTarget);
    new HRESULT CreateHwndRenderTarget([In] ref D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [In] ref D2D1_HWND_RENDER_TARGET_PROPERTIES hwndRenderTargetProperties, [Out] out ID2D1HwndRenderTarget hwndRenderTarget);
    new HRESULT CreateDxgiSurfaceRenderTarget([In] nint dxgiSurface, [In] ref D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [In, Out] ref ID2D1RenderTarget renderTarget);
    new HRESULT CreateDCRenderTarget([In] ref D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [In, Out] ref ID2D1DCRenderTarget dcRenderTarget);
    /// <summary>
    /// The first member of its own, at index 17, after the 3 IUnknown slots and 14 restated ones.
    /// The DXGI device goes in as an interface pointer and the Direct2D device comes back through
    /// the out parameter.
    /// </summary>
    HRESULT CreateDevice([In] IDXGIDevice dxgiDevice, [Out] out ID2D1Device d2dDevice);
    /// <summary>
    /// Shares its name with the inherited CreateStrokeStyle. C# tells the two apart by the
    /// properties type (D2D1_STROKE_STYLE_PROPERTIES1 here) and the extra out parameter, and each
    /// still calls its own slot, this one index 18. Here dashes has no default, so callers pass
    /// null and 0 explicitly when they have no dashes.
    /// </summary>
    HRESULT CreateStrokeStyle([In] D2D1_STROKE_STYLE_PROPERTIES1 strokeStyleProperties, [In, MarshalAs(UnmanagedType.LPArray)] float[]? dashes, [In] uint dashesCount, [Out] out ID2D1StrokeStyle1 strokeStyle);
    /// <summary>
    /// Overloaded only by the type of the out parameter, so the declared type of the variable
    /// passed as out picks the slot. For example, out ID2D1PathGeometry1 reaches index 19, while
    /// out ID2D1PathGeometry reaches the restated index 10.
    /// </summary>
    HRESULT CreatePathGeometry([Out] out ID2D1PathGeometry1 pathGeometry);
    /// <summary>
    /// Chosen over the restated index 12 by the D2D1_DRAWING_STATE_DESCRIPTION1 argument and the
    /// ID2D1DrawingStateBlock1 out type; this is index 20.
    /// </summary>
    HRESULT CreateDrawingStateBlock([In] D2D1_DRAWING_STATE_DESCRIPTION1 drawingStateDescription, [In] IDWriteRenderingParams textRenderingParams, [Out] out ID2D1DrawingStateBlock1 drawingStateBlock);
    /// <summary>
    /// The stream is nullable at this boundary; a null reference reaches the native call as a null
    /// interface pointer.
    /// </summary>
    HRESULT CreateGdiMetafile([In] IStream? metafileStream, [Out] out ID2D1GdiMetafile metafile);
    /// <summary>
    /// bindings and effectFactory travel as raw pointers in nint, and bindingsCount tells the
    /// native side how many binding entries to read. The runtime neither marshals nor pins anything
    /// behind those pointers, so the caller owns that memory and keeps it valid for the call.
    /// </summary>
    HRESULT RegisterEffectFromStream([In] ref Guid classId, [In] System.Runtime.InteropServices.ComTypes.IStream propertyXml, [In] nint bindings, [In] uint bindingsCount, [In] nint effectFactory);
    /// <summary>
    /// Takes the same arguments as the stream form, but the XML is a string that the marshaller
    /// copies to a null-terminated UTF-16 buffer for the duration of the call.
    /// </summary>
    HRESULT RegisterEffectFromString([In] ref Guid classId, [In, MarshalAs(UnmanagedType.LPWStr)] string propertyXml, [In] nint bindings, [In] uint bindingsCount, [In] nint effectFactory);
    /// <summary>
    /// The class id goes by reference, that is, as a pointer to the caller's Guid.
    /// </summary>
    HRESULT UnregisterEffect([In] ref Guid classId);
    /// <summary>
    /// The caller allocates effects and passes its length as effectsCount; SizeParamIndex = 1 names
    /// that parameter (zero-based) as the element count the marshaller uses. Two separate counts
    /// come back, so comparing effectsReturned with effectsRegistered shows whether the array was
    /// large enough, e.g. an array of 8 against 12 registered effects.
    /// </summary>
    HRESULT GetRegisteredEffects([Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Guid[] effects, [In] uint effectsCount, out uint effectsReturned, out uint effectsRegistered);
    /// <summary>
    /// Index 26, the last of ID2D1Factory1's own slots, so ID2D1Factory2's first own member follows
    /// at 27.
    /// </summary>
    HRESULT GetEffectProperties([In] ref Guid effectId, [Out] out ID2D1Properties properties);
}

/// <summary>
/// Adds one slot. The 24 restatements that follow copy ID2D1Factory1's list in order, including the
/// CreateStrokeStyle, CreatePathGeometry and CreateDrawingStateBlock pairs, each at its original
/// index.
/// </summary>
[ComImport]
[Guid("94f81a73-9212-4376-9c58-b16a3a0d3992")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ID2D1Factory2 : ID2D1Factory1
{
    /// <summary>
    /// Index 3 again: each restated line sits at the same index it had in ID2D1Factory1, which is
    /// what lets a call through an ID2D1Factory2 reference reach the same native method.
    /// </summary>
    new HRESULT ReloadSystemMetrics();
    new HRESULT GetDesktopDpi(out float dpiX, out float dpiY);
    new HRESULT CreateRectangleGeometry([In] ref D2D1_RECT_F rectangle, [Out] out ID2D1RectangleGeometry rectangleGeometry);
    new HRESULT CreateRoundedRectangleGeometry([In] D2D1_ROUNDED_RECT roundedRectangle, [Out] out ID2D1RoundedRectangleGeometry roundedRectangleGeometry);
    new HRESULT CreateEllipseGeometry([In] ref D2D1_ELLIPSE ellipse, [Out] out ID2D1EllipseGeometry ellipseGeometry);
    new HRESULT CreateGeometryGroup([In] D2D1_FILL_MODE fillMode, [In] ID2D1Geometry geometries, [In] uint geometriesCount, [Out] out ID2D1GeometryGroup geometryGroup);
    new HRESULT CreateTransformedGeometry([In] ID2D1Geometry sourceGeometry, [In] D2D1_MATRIX_3X2_F transform, [Out] out ID2D1TransformedGeometry transformedGeometry);
    new HRESULT CreatePathGeometry([Out] out ID2D1PathGeometry pathGeometry);
    new ID2D1StrokeStyle CreateStrokeStyle([In] D2D1_STROKE_STYLE_PROPERTIES strokeStyleProperties, [In, MarshalAs(UnmanagedType.LPArray)] float[]? dashes = null, [In] uint dashesCount = 0);
    new HRESULT CreateDrawingStateBlock([In] D2D1_DRAWING_STATE_DESCRIPTION drawingStateDescription, [In] IDWriteRenderingParams textRenderingParams, [Out] out ID2D1DrawingStateBlock drawingStateBlock);
    new HRESULT CreateWicBitmapRenderTarget([In] IWICBitmap target, [In] D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [Out] out ID2D1RenderTarget renderTarget);
    new HRESULT CreateHwndRenderTarget([In] ref D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [In] ref D2D1_HWND_RENDER_TARGET_PROPERTIES hwndRenderTargetProperties, [Out] out ID2D1HwndRenderTarget hwndRenderTarget);
    new HRESULT CreateDxgiSurfaceRenderTarget([In] nint dxgiSurface, [In] ref D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [In, Out] ref ID2D1RenderTarget renderTarget);
    new HRESULT CreateDCRenderTarget([In] ref D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [In, Out] ref ID2D1DCRenderTarget dcRenderTarget);
    /// <summary>
    /// The restated CreateDevice stays at index 17. It and the new overload below differ only in
    /// the out type, so the declared device type of the variable decides which slot a call uses.
    /// </summary>
    new HRESULT CreateDevice([In] IDXGIDevice dxgiDevice, [Out] out ID2D1Device d2dDevice);
    new HRESULT CreateStrokeStyle([In] D2D1_STROKE_STYLE_PROPERTIES1 strokeStyleProperties, [In, MarshalAs(UnmanagedType.LPArray)] float[]? dashes, [In] uint dashesCount, [Out] out ID2D1StrokeStyle1 strokeStyle);
    new HRESULT CreatePathGeometry([Out] out ID2D1PathGeometry1 pathGeometry);
    new HRESULT CreateDrawingStateBlock([In] D2D1_DRAWING_STATE_DESCRIPTION1 drawingStateDescription, [In] IDWriteRenderingParams textRenderingParams, [Out] out ID2D1DrawingStateBlock1 drawingStateBlock);
    new HRESULT CreateGdiMetafile([In] IStream? metafileStream, [Out] out ID2D1GdiMetafile metafile);
    new HRESULT RegisterEffectFromStream([In] ref Guid classId, [In] System.Runtime.InteropServices.ComTypes.IStream propertyXml, [In] nint bindings, [In] uint bindingsCount, [In] nint effectFactory);
    new HRESULT RegisterEffectFromString([In] ref Guid classId, [In, MarshalAs(UnmanagedType.LPWStr)] string propertyXml, [In] nint bindings, [In] uint bindingsCount, [In] nint effectFactory);
    new HRESULT UnregisterEffect([In] ref Guid classId);
    new HRESULT GetRegisteredEffects([Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Guid[] effects, [In] uint effectsCount, out uint effectsReturned, out uint effectsRegistered);
    new HRESULT GetEffectProperties([In] ref Guid effectId, [Out] out ID2D1Properties properties);
    /// <summary>
    /// Index 27. Passing out ID2D1Device1 selects this slot; passing out ID2D1Device resolves to
    /// the restated index 17 and yields the older device interface.
    /// </summary>
    HRESULT CreateDevice([In] IDXGIDevice dxgiDevice, [Out] out ID2D1Device1 d2dDevice1);
}

/// <summary>
/// The same pattern one level up: 25 restated slots, then index 28.
/// </summary>
[ComImport]
[Guid("0869759f-4f00-413f-b03e-2bda45404d0f")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ID2D1Factory3 : ID2D1Factory2
{
    new HRESULT ReloadSystemMetrics();
    new HRESULT GetDesktopDpi(out float dpiX, out float dpiY);
    new HRESULT CreateRectangleGeometry([In] ref D2D1_RECT_F rectangle, [Out] out ID2D1RectangleGeometry rectangleGeometry);
    new HRESULT CreateRoundedRectangleGeometry([In] D2D1_ROUNDED_RECT roundedRectangle, [Out] out ID2D1RoundedRectangleGeometry roundedRectangleGeometry);
    new HRESULT CreateEllipseGeometry([In] ref D2D1_ELLIPSE ellipse, [Out] out ID2D1EllipseGeometry ellipseGeometry);
    new HRESULT CreateGeometryGroup([In] D2D1_FILL_MODE fillMode, [In] ID2D1Geometry geometries, [In] uint geometriesCount, [Out] out ID2D1GeometryGroup geometryGroup);
    new HRESULT CreateTransformedGeometry([In] ID2D1Geometry sourceGeometry, [In] D2D1_MATRIX_3X2_F transform, [Out] out ID2D1TransformedGeometry transformedGeometry);
    new HRESULT CreatePathGeometry([Out] out ID2D1PathGeometry pathGeometry);
    new ID2D1StrokeStyle CreateStrokeStyle([In] D2D1_STROKE_STYLE_PROPERTIES strokeStyleProperties, [In, MarshalAs(UnmanagedType.LPArray)] float[]? dashes = null, [In] uint dashesCount = 0);
    new HRESULT CreateDrawingStateBlock([In] D2D1_DRAWING_STATE_DESCRIPTION drawingStateDescription, [In] IDWriteRenderingParams textRenderingParams, [Out] out ID2D1DrawingStateBlock drawingStateBlock);
    new HRESULT CreateWicBitmapRenderTarget([In] IWICBitmap target, [In] D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [Out] out ID2D1RenderTarget renderTarget);
    new HRESULT CreateHwndRenderTarget([In] ref D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [In] ref D2D1_HWND_RENDER_TARGET_PROPERTIES hwndRenderTargetProperties, [Out] out ID2D1HwndRenderTarget hwndRenderTarget);
    new HRESULT CreateDxgiSurfaceRenderTarget([In] nint dxgiSurface, [In] ref D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [In, Out] ref ID2D1RenderTarget renderTarget);
    new HRESULT CreateDCRenderTarget([In] ref D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [In, Out] ref ID2D1DCRenderTarget dcRenderTarget);
    new HRESULT CreateDevice([In] IDXGIDevice dxgiDevice, [Out] out ID2D1Device d2dDevice);
    new HRESULT CreateStrokeStyle([In] D2D1_STROKE_STYLE_PROPERTIES1 strokeStyleProperties, [In, MarshalAs(UnmanagedType.LPArray)] float[]? dashes, [In] uint dashesCount, [Out] out ID2D1StrokeStyle1 strokeStyle);
    new HRESULT CreatePathGeometry([Out] out ID2D1PathGeometry1 pathGeometry);
    new HRESULT CreateDrawingStateBlock([In] D2D1_DRAWING_STATE_DESCRIPTION1 drawingStateDescription, [In] IDWriteRenderingParams textRenderingParams, [Out] out ID2D1DrawingStateBlock1 drawingStateBlock);
    new HRESULT CreateGdiMetafile([In] IStream? metafileStream, [Out] out ID2D1GdiMetafile metafile);
    new HRESULT RegisterEffectFromStream([In] ref Guid classId, [In] System.Runtime.InteropServices.ComTypes.IStream propertyXml, [In] nint bindings, [In] uint bindingsCount, [In] nint effectFactory);
    new HRESULT RegisterEffectFromString([In] ref Guid classId, [In, MarshalAs(UnmanagedType.LPWStr)] string propertyXml, [In] nint bindings, [In] uint bindingsCount, [In] nint effectFactory);
    new HRESULT UnregisterEffect([In] ref Guid classId);
    new HRESULT GetRegisteredEffects([Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Guid[] effects, [In] uint effectsCount, out uint effectsReturned, out uint effectsRegistered);
    new HRESULT GetEffectProperties([In] ref Guid effectId, [Out] out ID2D1Properties properties);
    /// <summary>
    /// The previous level's CreateDevice overload keeps index 27 here. This interface now carries
    /// three CreateDevice overloads, told apart by their out types.
    /// </summary>
    new HRESULT CreateDevice([In] IDXGIDevice dxgiDevice, [Out] out ID2D1Device1 d2dDevice1);
    /// <summary>
    /// Index 28, reached with out ID2D1Device2.
    /// </summary>
    HRESULT CreateDevice([In] IDXGIDevice dxgiDevice, [Out] out ID2D1Device2 d2dDevice2);
}

/// <summary>
/// A cast to this type succeeds only where the native factory answers QueryInterface for this Guid.
/// 26 restated slots precede its one own slot.
/// </summary>
[ComImport]
[Guid("bd4ec2d2-0662-4bee-ba8e-6f29f032e096")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ID2D1Factory4 : ID2D1Factory3
{
    new HRESULT ReloadSystemMetrics();
    new HRESULT GetDesktopDpi(out float dpiX, out float dpiY);
    new HRESULT CreateRectangleGeometry([In] ref D2D1_RECT_F rectangle, [Out] out ID2D1RectangleGeometry rectangleGeometry);
    new HRESULT CreateRoundedRectangleGeometry([In] D2D1_ROUNDED_RECT roundedRectangle, [Out] out ID2D1RoundedRectangleGeometry roundedRectangleGeometry);
    new HRESULT CreateEllipseGeometry([In] ref D2D1_ELLIPSE ellipse, [Out] out ID2D1EllipseGeometry ellipseGeometry);
    new HRESULT CreateGeometryGroup([In] D2D1_FILL_MODE fillMode, [In] ID2D1Geometry geometries, [In] uint geometriesCount, [Out] out ID2D1GeometryGroup geometryGroup);
    new HRESULT CreateTransformedGeometry([In] ID2D1Geometry sourceGeometry, [In] D2D1_MATRIX_3X2_F transform, [Out] out ID2D1TransformedGeometry transformedGeometry);
    new HRESULT CreatePathGeometry([Out] out ID2D1PathGeometry pathGeometry);
    new ID2D1StrokeStyle CreateStrokeStyle([In] D2D1_STROKE_STYLE_PROPERTIES strokeStyleProperties, [In, MarshalAs(UnmanagedType.LPArray)] float[]? dashes = null, [In] uint dashesCount = 0);
    new HRESULT CreateDrawingStateBlock([In] D2D1_DRAWING_STATE_DESCRIPTION drawingStateDescription, [In] IDWriteRenderingParams textRenderingParams, [Out] out ID2D1DrawingStateBlock drawingStateBlock);
    new HRESULT CreateWicBitmapRenderTarget([In] IWICBitmap target, [In] D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [Out] out ID2D1RenderTarget renderTarget);
    new HRESULT CreateHwndRenderTarget([In] ref D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [In] ref D2D1_HWND_RENDER_TARGET_PROPERTIES hwndRenderTargetProperties, [Out] out ID2D1HwndRenderTarget hwndRenderTarget);
    new HRESULT CreateDxgiSurfaceRenderTarget([In] nint dxgiSurface, [In] ref D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [In, Out] ref ID2D1RenderTarget renderTarget);
    new HRESULT CreateDCRenderTarget([In] ref D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [In, Out] ref ID2D1DCRenderTarget dcRenderTarget);
    new HRESULT CreateDevice([In] IDXGIDevice dxgiDevice, [Out] out ID2D1Device d2dDevice);
    new HRESULT CreateStrokeStyle([In] D2D1_STROKE_STYLE_PROPERTIES1 strokeStyleProperties, [In, MarshalAs(UnmanagedType.LPArray)] float[]? dashes, [In] uint dashesCount, [Out] out ID2D1StrokeStyle1 strokeStyle);
    new HRESULT CreatePathGeometry([Out] out ID2D1PathGeometry1 pathGeometry);
    new HRESULT CreateDrawingStateBlock([In] D2D1_DRAWING_STATE_DESCRIPTION1 drawingStateDescription, [In] IDWriteRenderingParams textRenderingParams, [Out] out ID2D1DrawingStateBlock1 drawingStateBlock);
    new HRESULT CreateGdiMetafile([In] IStream? metafileStream, [Out] out ID2D1GdiMetafile metafile);
    new HRESULT RegisterEffectFromStream([In] ref Guid classId, [In] System.Runtime.InteropServices.ComTypes.IStream propertyXml, [In] nint bindings, [In] uint bindingsCount, [In] nint effectFactory);
    new HRESULT RegisterEffectFromString([In] ref Guid classId, [In, MarshalAs(UnmanagedType.LPWStr)] string propertyXml, [In] nint bindings, [In] uint bindingsCount, [In] nint effectFactory);
    new HRESULT UnregisterEffect([In] ref Guid classId);
    new HRESULT GetRegisteredEffects([Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Guid[] effects, [In] uint effectsCount, out uint effectsReturned, out uint effectsRegistered);
    new HRESULT GetEffectProperties([In] ref Guid effectId, [Out] out ID2D1Properties properties);
    new HRESULT CreateDevice([In] IDXGIDevice dxgiDevice, [Out] out ID2D1Device1 d2dDevice1);
    /// <summary>
    /// Restated from ID2D1Factory3 at index 28. The CreateDevice overloads keep the order of the
    /// levels that introduced them.
    /// </summary>
    new HRESULT CreateDevice([In] IDXGIDevice dxgiDevice, [Out] out ID2D1Device2 d2dDevice2);
    /// <summary>
    /// Index 29, reached with out ID2D1Device3.
    /// </summary>
    HRESULT CreateDevice([In] IDXGIDevice dxgiDevice, [Out] out ID2D1Device3 d2dDevice3);
}

/// <summary>
/// The last level of the chain: 27 restated slots, then index 30, so this interface's vtable spans
/// indices 0 to 30.
/// </summary>
[ComImport]
[Guid("c4349994-838e-4b0f-8cab-44997d9eeacc")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ID2D1Factory5 : ID2D1Factory4
{
    new HRESULT ReloadSystemMetrics();
    new HRESULT GetDesktopDpi(out float dpiX, out float dpiY);
    new HRESULT CreateRectangleGeometry([In] ref D2D1_RECT_F rectangle, [Out] out ID2D1RectangleGeometry rectangleGeometry);
    new HRESULT CreateRoundedRectangleGeometry([In] D2D1_ROUNDED_RECT roundedRectangle, [Out] out ID2D1RoundedRectangleGeometry roundedRectangleGeometry);
    new HRESULT CreateEllipseGeometry([In] ref D2D1_ELLIPSE ellipse, [Out] out ID2D1EllipseGeometry ellipseGeometry);
    new HRESULT CreateGeometryGroup([In] D2D1_FILL_MODE fillMode, [In] ID2D1Geometry geometries, [In] uint geometriesCount, [Out] out ID2D1GeometryGroup geometryGroup);
    new HRESULT CreateTransformedGeometry([In] ID2D1Geometry sourceGeometry, [In] D2D1_MATRIX_3X2_F transform, [Out] out ID2D1TransformedGeometry transformedGeometry);
    new HRESULT CreatePathGeometry([Out] out ID2D1PathGeometry pathGeometry);
    new ID2D1StrokeStyle CreateStrokeStyle([In] D2D1_STROKE_STYLE_PROPERTIES strokeStyleProperties, [In, MarshalAs(UnmanagedType.LPArray)] float[]? dashes = null, [In] uint dashesCount = 0);
    new HRESULT CreateDrawingStateBlock([In] D2D1_DRAWING_STATE_DESCRIPTION drawingStateDescription, [In] IDWriteRenderingParams textRenderingParams, [Out] out ID2D1DrawingStateBlock drawingStateBlock);
    new HRESULT CreateWicBitmapRenderTarget([In] IWICBitmap target, [In] D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [Out] out ID2D1RenderTarget renderTarget);
    new HRESULT CreateHwndRenderTarget([In] ref D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [In] ref D2D1_HWND_RENDER_TARGET_PROPERTIES hwndRenderTargetProperties, [Out] out ID2D1HwndRenderTarget hwndRenderTarget);
    new HRESULT CreateDxgiSurfaceRenderTarget([In] nint dxgiSurface, [In] ref D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [In, Out] ref ID2D1RenderTarget renderTarget);
    new HRESULT CreateDCRenderTarget([In] ref D2D1_RENDER_TARGET_PROPERTIES renderTargetProperties, [In, Out] ref ID2D1DCRenderTarget dcRenderTarget);
    /// <summary>
    /// Through an ID2D1Factory5 reference all five CreateDevice overloads are visible. For example,
    /// CreateDevice(dxgiDevice, out ID2D1Device3 d) binds to the restated index 29, not to the new
    /// slot at 30.
    /// </summary>
    new HRESULT CreateDevice([In] IDXGIDevice dxgiDevice, [Out] out ID2D1Device d2dDevice);
    new HRESULT CreateStrokeStyle([In] D2D1_STROKE_STYLE_PROPERTIES1 strokeStyleProperties, [In, MarshalAs(UnmanagedType.LPArray)] float[]? dashes, [In] uint dashesCount, [Out] out ID2D1StrokeStyle1 strokeStyle);
    new HRESULT CreatePathGeometry([Out] out ID2D1PathGeometry1 pathGeometry);
    new HRESULT CreateDrawingStateBlock([In] D2D1_DRAWING_STATE_DESCRIPTION1 drawingStateDescription, [In] IDWriteRenderingParams textRenderingParams, [Out] out ID2D1DrawingStateBlock1 drawingStateBlock);
    new HRESULT CreateGdiMetafile([In] IStream? metafileStream, [Out] out ID2D1GdiMetafile metafile);
    new HRESULT RegisterEffectFromStream([In] ref Guid classId, [In] System.Runtime.InteropServices.ComTypes.IStream propertyXml, [In] nint bindings, [In] uint bindingsCount, [In] nint effectFactory);
    new HRESULT RegisterEffectFromString([In] ref Guid classId, [In, MarshalAs(UnmanagedType.LPWStr)] string propertyXml, [In] nint bindings, [In] uint bindingsCount, [In] nint effectFactory);
    new HRESULT UnregisterEffect([In] ref Guid classId);
    new HRESULT GetRegisteredEffects([Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Guid[] effects, [In] uint effectsCount, out uint effectsReturned, out uint effectsRegistered);
    new HRESULT GetEffectProperties([In] ref Guid effectId, [Out] out ID2D1Properties properties);
    new HRESULT CreateDevice([In] IDXGIDevice dxgiDevice, [Out] out ID2D1Device1 d2dDevice1);
    new HRESULT CreateDevice([In] IDXGIDevice dxgiDevice, [Out] out ID2D1Device2 d2dDevice2);
    new HRESULT CreateDevice([In] IDXGIDevice dxgiDevice, [Out] out ID2D1Device3 d2dDevice3);
    /// <summary>
    /// Index 30, the highest slot declared in this chain, reached with out ID2D1Device4.
    /// </summary>
    HRESULT CreateDevice([In] IDXGIDevice dxgiDevice, [Out] out ID2D1Device4 d2dDevice4);
}
