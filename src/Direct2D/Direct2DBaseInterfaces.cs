/*
 * Declares the COM interop views through which managed code calls native Direct2D bitmaps,
 * brushes, geometries, ink, print control and effect-authoring objects, plus a DirectWrite
 * rendering-parameters interface and its rendering-mode enum. The runtime binds each declared
 * method to a vtable slot by its position, so member order, count and signatures must follow the
 * native headers exactly. Methods marked PreserveSig return the native result untouched and leave
 * checking it to the caller. Count getters pair with fill methods: the count sizes the array or
 * buffer that the fill call writes into.
 */
using System;
using System.Runtime.InteropServices;
using DXGI;
using WIC;

// Direct2D interfaces (d2d1.h, d2d1_1.h, d2d1_2.h, d2d1_3.h, d2d1effectauthor.h) that the interop declarations of this
// folder name. As elsewhere here, each interface restates its inherited members with "new" first, because a ComImport
// interface lays out only its own members after IUnknown.
namespace Direct2D
{
    /// <summary>
    /// Root of the resource hierarchy. With InterfaceIsIUnknown the runtime puts QueryInterface,
    /// AddRef and Release in the first three slots, so GetFactory is slot four here and in every
    /// interface that derives from this one. The Guid must be the exact native interface
    /// identifier, because casting a wrapper to this type issues QueryInterface with it.
    /// </summary>
    [ComImport]
    [Guid("2cd90691-12e2-11dc-9fed-001143a055f9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1Resource
    {
        /// <summary>
        /// The out parameter arrives as a runtime-callable wrapper that holds its own reference,
        /// released when the garbage collector collects the wrapper or when
        /// Marshal.ReleaseComObject is called.
        /// </summary>
        void GetFactory(out ID2D1Factory factory);
    }

    /// <summary>
    /// Opacity and transform are state on the brush object itself, so changing them affects every
    /// later draw that uses the same brush.
    /// </summary>
    [ComImport]
    [Guid("2cd906a8-12e2-11dc-9fed-001143a055f9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1Brush : ID2D1Resource
    {
        new void GetFactory(out ID2D1Factory factory);
        void SetOpacity(float opacity);
        void SetTransform(D2D1_MATRIX_3X2_F transform);
        /// <summary>
        /// PreserveSig is needed here because the native method hands back the float itself rather
        /// than a status code. Without it the runtime would read the float's bits as an HRESULT and
        /// give the caller no value.
        /// </summary>
        [PreserveSig]
        float GetOpacity();
        void GetTransform(out D2D1_MATRIX_3X2_F transform);
    }

    /// <summary>
    /// Declared on top of ID2D1Image and restating only GetFactory before its own slots, which
    /// shows that ID2D1Image adds no slot of its own to the layout.
    /// </summary>
    [ComImport]
    [Guid("a2296057-ea42-4099-983b-539fb6505426")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1Bitmap : ID2D1Image
    {
        new void GetFactory(out ID2D1Factory factory);
        /// <summary>
        /// GetSize reports device-independent pixels and GetPixelSize reports real pixels. They
        /// differ by dpi / 96: a bitmap 200 pixels wide at 192 dpi reports 100 from GetSize.
        /// </summary>
        D2D1_SIZE_F GetSize();
        D2D1_SIZE_U GetPixelSize();
        D2D1_PIXEL_FORMAT GetPixelFormat();
        void GetDpi(out float dpiX, out float dpiY);
        /// <summary>
        /// destPoint and srcRect go by ref, so native code receives pointers to them. A ref cannot
        /// carry null, so a copy of the whole source still needs a rectangle that spans the full
        /// source bitmap.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT CopyFromBitmap(ref D2D1_POINT_2U destPoint, ID2D1Bitmap bitmap, ref D2D1_RECT_U srcRect);
        [PreserveSig]
        GlobalStructures.HRESULT CopyFromRenderTarget(ref D2D1_POINT_2U destPoint, ID2D1RenderTarget renderTarget, ref D2D1_RECT_U srcRect);
        /// <summary>
        /// pitch is the byte distance between the starts of consecutive source rows. For 100 pixels
        /// of 4-byte pixels with no padding it is 400. srcData must point to memory covering every
        /// row of dstRect at that pitch.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT CopyFromMemory(ref D2D1_RECT_U dstRect, IntPtr srcData, uint pitch);
    }

    /// <summary>
    /// Extends ID2D1Bitmap. Its first eight declarations repeat the base slots in base order, so
    /// GetColorContext lands on the first slot after the inherited ones.
    /// </summary>
    [ComImport]
    [Guid("a898a84c-3873-4588-b08b-ebbf978df041")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1Bitmap1 : ID2D1Bitmap
    {
        new void GetFactory(out ID2D1Factory factory);
        new D2D1_SIZE_F GetSize();
        new D2D1_SIZE_U GetPixelSize();
        new D2D1_PIXEL_FORMAT GetPixelFormat();
        new void GetDpi(out float dpiX, out float dpiY);
        [PreserveSig]
        new GlobalStructures.HRESULT CopyFromBitmap(ref D2D1_POINT_2U destPoint, ID2D1Bitmap bitmap, ref D2D1_RECT_U srcRect);
        [PreserveSig]
        new GlobalStructures.HRESULT CopyFromRenderTarget(ref D2D1_POINT_2U destPoint, ID2D1RenderTarget renderTarget, ref D2D1_RECT_U srcRect);
        [PreserveSig]
        new GlobalStructures.HRESULT CopyFromMemory(ref D2D1_RECT_U dstRect, IntPtr srcData, uint pitch);
        /// <summary>
        /// The color context arrives as a wrapper. It is an ID2D1Resource itself, so GetFactory on
        /// it reaches the same kind of factory as the bitmap.
        /// </summary>
        void GetColorContext(out ID2D1ColorContext colorContext);
        D2D1_BITMAP_OPTIONS GetOptions();
        /// <summary>
        /// The surface comes back as a raw pointer, not a wrapper, so no runtime reference counting
        /// applies to it. The COM rule that out interface pointers carry a reference leaves the
        /// caller to call Marshal.Release on it once done.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT GetSurface(out IntPtr dxgiSurface);
        /// <summary>
        /// The HRESULT must be checked before the mapped rectangle is read. Rows in mapped memory
        /// are stepped by the returned pitch, not by width times bytes per pixel. Each successful
        /// Map pairs with one Unmap before the bitmap is used again.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT Map(D2D1_MAP_OPTIONS options, out D2D1_MAPPED_RECT mappedRect);
        [PreserveSig]
        GlobalStructures.HRESULT Unmap();
    }

    [ComImport]
    [Guid("2cd9069d-12e2-11dc-9fed-001143a055f9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1StrokeStyle : ID2D1Resource
    {
        new void GetFactory(out ID2D1Factory factory);
        D2D1_CAP_STYLE GetStartCap();
        D2D1_CAP_STYLE GetEndCap();
        D2D1_CAP_STYLE GetDashCap();
        float GetMiterLimit();
        D2D1_LINE_JOIN GetLineJoin();
        float GetDashOffset();
        D2D1_DASH_STYLE GetDashStyle();
        /// <summary>
        /// Count half of a count/fill pair. Its result sets the length of the array handed to
        /// GetDashes.
        /// </summary>
        uint GetDashesCount();
        /// <summary>
        /// SizeParamIndex = 1 tells the marshaller that dashesCount gives the array's length when
        /// copying results back. If GetDashesCount returns 4, the caller allocates float[4] and
        /// passes 4.
        /// </summary>
        void GetDashes([Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] float[] dashes, uint dashesCount);
    }

    /// <summary>
    /// Extends ID2D1StrokeStyle. After the base's ten slots, GetStrokeTransformType is the only new
    /// slot.
    /// </summary>
    [ComImport]
    [Guid("10a72a66-e91c-43f4-993f-ddf4b82b0b4a")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1StrokeStyle1 : ID2D1StrokeStyle
    {
        new void GetFactory(out ID2D1Factory factory);
        new D2D1_CAP_STYLE GetStartCap();
        new D2D1_CAP_STYLE GetEndCap();
        new D2D1_CAP_STYLE GetDashCap();
        new float GetMiterLimit();
        new D2D1_LINE_JOIN GetLineJoin();
        new float GetDashOffset();
        new D2D1_DASH_STYLE GetDashStyle();
        new uint GetDashesCount();
        new void GetDashes([Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] float[] dashes, uint dashesCount);
        D2D1_STROKE_TRANSFORM_TYPE GetStrokeTransformType();
    }

    /// <summary>
    /// Every query on this interface is PreserveSig, so a failure comes back as a returned HRESULT
    /// rather than an exception. The out values are meaningful only when that HRESULT reports
    /// success.
    /// </summary>
    [ComImport]
    [Guid("2cd906a1-12e2-11dc-9fed-001143a055f9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1Geometry : ID2D1Resource
    {
        new void GetFactory(out ID2D1Factory factory);
        /// <summary>
        /// worldTransform is passed by value, so the native side works on a copy of the matrix.
        /// GetBounds reports the axis-aligned box of the geometry after that transform is applied.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT GetBounds(D2D1_MATRIX_3X2_F worldTransform, out D2D1_RECT_F bounds);
        /// <summary>
        /// Unlike GetBounds, these bounds include the stroke: a stroke width of 4 widens the box by
        /// roughly 2 on each side, before miter and cap effects from strokeStyle.
        /// flatteningTolerance sets how closely curves are approximated by lines.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT GetWidenedBounds(float strokeWidth, ID2D1StrokeStyle strokeStyle, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out D2D1_RECT_F bounds);
        /// <summary>
        /// UnmanagedType.Bool marshals a 4-byte Win32 BOOL, where any nonzero value becomes true.
        /// This matches the native BOOL out parameter and not a one-byte bool.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT StrokeContainsPoint(D2D1_POINT_2F point, float strokeWidth, ID2D1StrokeStyle strokeStyle, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, [MarshalAs(UnmanagedType.Bool)] out bool contains);
        [PreserveSig]
        GlobalStructures.HRESULT FillContainsPoint(D2D1_POINT_2F point, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, [MarshalAs(UnmanagedType.Bool)] out bool contains);
        [PreserveSig]
        GlobalStructures.HRESULT CompareWithGeometry(ID2D1Geometry inputGeometry, D2D1_MATRIX_3X2_F inputGeometryTransform, float flatteningTolerance, out D2D1_GEOMETRY_RELATION relation);
        /// <summary>
        /// Simplify, CombineWithGeometry, Outline and Widen produce no geometry object. They write
        /// figures into a sink the caller supplies, such as the sink returned by
        /// ID2D1PathGeometry.Open, which turns the result into a new path geometry.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT Simplify(D2D1_GEOMETRY_SIMPLIFICATION_OPTION simplificationOption, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        /// <summary>
        /// Tessellate writes triangles into a tessellation sink; ID2D1Mesh.Open is one source of
        /// such a sink, which fills a mesh.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT Tessellate(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1TessellationSink tessellationSink);
        [PreserveSig]
        GlobalStructures.HRESULT CombineWithGeometry(ID2D1Geometry inputGeometry, D2D1_COMBINE_MODE combineMode, D2D1_MATRIX_3X2_F inputGeometryTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        [PreserveSig]
        GlobalStructures.HRESULT Outline(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        [PreserveSig]
        GlobalStructures.HRESULT ComputeArea(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out float area);
        [PreserveSig]
        GlobalStructures.HRESULT ComputeLength(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out float length);
        /// <summary>
        /// length is measured along the geometry from its start after worldTransform is applied.
        /// unitTangentVector gives the direction of travel at the returned point, with length 1.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT ComputePointAtLength(float length, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out D2D1_POINT_2F point, out D2D1_POINT_2F unitTangentVector);
        [PreserveSig]
        GlobalStructures.HRESULT Widen(float strokeWidth, ID2D1StrokeStyle strokeStyle, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
    }

    /// <summary>
    /// Layout is the fourteen slots of ID2D1Geometry (GetFactory plus thirteen queries) restated in
    /// order, followed by GetRect.
    /// </summary>
    [ComImport]
    [Guid("2cd906a2-12e2-11dc-9fed-001143a055f9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1RectangleGeometry : ID2D1Geometry
    {
        new void GetFactory(out ID2D1Factory factory);
        [PreserveSig]
        new GlobalStructures.HRESULT GetBounds(D2D1_MATRIX_3X2_F worldTransform, out D2D1_RECT_F bounds);
        [PreserveSig]
        new GlobalStructures.HRESULT GetWidenedBounds(float strokeWidth, ID2D1StrokeStyle strokeStyle, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out D2D1_RECT_F bounds);
        [PreserveSig]
        new GlobalStructures.HRESULT StrokeContainsPoint(D2D1_POINT_2F point, float strokeWidth, ID2D1StrokeStyle strokeStyle, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, [MarshalAs(UnmanagedType.Bool)] out bool contains);
        [PreserveSig]
        new GlobalStructures.HRESULT FillContainsPoint(D2D1_POINT_2F point, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, [MarshalAs(UnmanagedType.Bool)] out bool contains);
        [PreserveSig]
        new GlobalStructures.HRESULT CompareWithGeometry(ID2D1Geometry inputGeometry, D2D1_MATRIX_3X2_F inputGeometryTransform, float flatteningTolerance, out D2D1_GEOMETRY_RELATION relation);
        [PreserveSig]
        new GlobalStructures.HRESULT Simplify(D2D1_GEOMETRY_SIMPLIFICATION_OPTION simplificationOption, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        [PreserveSig]
        new GlobalStructures.HRESULT Tessellate(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1TessellationSink tessellationSink);
        [PreserveSig]
        new GlobalStructures.HRESULT CombineWithGeometry(ID2D1Geometry inputGeometry, D2D1_COMBINE_MODE combineMode, D2D1_MATRIX_3X2_F inputGeometryTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        [PreserveSig]
        new GlobalStructures.HRESULT Outline(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        [PreserveSig]
        new GlobalStructures.HRESULT ComputeArea(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out float area);
        [PreserveSig]
        new GlobalStructures.HRESULT ComputeLength(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out float length);
        [PreserveSig]
        new GlobalStructures.HRESULT ComputePointAtLength(float length, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out D2D1_POINT_2F point, out D2D1_POINT_2F unitTangentVector);
        [PreserveSig]
        new GlobalStructures.HRESULT Widen(float strokeWidth, ID2D1StrokeStyle strokeStyle, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        /// <summary>
        /// Returns the rectangle the geometry was created from, before any world transform.
        /// </summary>
        void GetRect(out D2D1_RECT_F rect);
    }

    /// <summary>
    /// Same fourteen-slot prefix as the rectangle geometry; only the final getter differs.
    /// </summary>
    [ComImport]
    [Guid("2cd906a3-12e2-11dc-9fed-001143a055f9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1RoundedRectangleGeometry : ID2D1Geometry
    {
        new void GetFactory(out ID2D1Factory factory);
        [PreserveSig]
        new GlobalStructures.HRESULT GetBounds(D2D1_MATRIX_3X2_F worldTransform, out D2D1_RECT_F bounds);
        [PreserveSig]
        new GlobalStructures.HRESULT GetWidenedBounds(float strokeWidth, ID2D1StrokeStyle strokeStyle, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out D2D1_RECT_F bounds);
        [PreserveSig]
        new GlobalStructures.HRESULT StrokeContainsPoint(D2D1_POINT_2F point, float strokeWidth, ID2D1StrokeStyle strokeStyle, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, [MarshalAs(UnmanagedType.Bool)] out bool contains);
        [PreserveSig]
        new GlobalStructures.HRESULT FillContainsPoint(D2D1_POINT_2F point, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, [MarshalAs(UnmanagedType.Bool)] out bool contains);
        [PreserveSig]
        new GlobalStructures.HRESULT CompareWithGeometry(ID2D1Geometry inputGeometry, D2D1_MATRIX_3X2_F inputGeometryTransform, float flatteningTolerance, out D2D1_GEOMETRY_RELATION relation);
        [PreserveSig]
        new GlobalStructures.HRESULT Simplify(D2D1_GEOMETRY_SIMPLIFICATION_OPTION simplificationOption, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        [PreserveSig]
        new GlobalStructures.HRESULT Tessellate(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1TessellationSink tessellationSink);
        [PreserveSig]
        new GlobalStructures.HRESULT CombineWithGeometry(ID2D1Geometry inputGeometry, D2D1_COMBINE_MODE combineMode, D2D1_MATRIX_3X2_F inputGeometryTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        [PreserveSig]
        new GlobalStructures.HRESULT Outline(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        [PreserveSig]
        new GlobalStructures.HRESULT ComputeArea(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out float area);
        [PreserveSig]
        new GlobalStructures.HRESULT ComputeLength(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out float length);
        [PreserveSig]
        new GlobalStructures.HRESULT ComputePointAtLength(float length, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out D2D1_POINT_2F point, out D2D1_POINT_2F unitTangentVector);
        [PreserveSig]
        new GlobalStructures.HRESULT Widen(float strokeWidth, ID2D1StrokeStyle strokeStyle, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        /// <summary>
        /// Returns the rectangle and its corner radii as stored in the geometry.
        /// </summary>
        void GetRoundedRect(out D2D1_ROUNDED_RECT roundedRect);
    }

    /// <summary>
    /// Same fourteen-slot prefix; GetEllipse follows as the fifteenth declared slot.
    /// </summary>
    [ComImport]
    [Guid("2cd906a4-12e2-11dc-9fed-001143a055f9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1EllipseGeometry : ID2D1Geometry
    {
        new void GetFactory(out ID2D1Factory factory);
        [PreserveSig]
        new GlobalStructures.HRESULT GetBounds(D2D1_MATRIX_3X2_F worldTransform, out D2D1_RECT_F bounds);
        [PreserveSig]
        new GlobalStructures.HRESULT GetWidenedBounds(float strokeWidth, ID2D1StrokeStyle strokeStyle, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out D2D1_RECT_F bounds);
        [PreserveSig]
        new GlobalStructures.HRESULT StrokeContainsPoint(D2D1_POINT_2F point, float strokeWidth, ID2D1StrokeStyle strokeStyle, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, [MarshalAs(UnmanagedType.Bool)] out bool contains);
        [PreserveSig]
        new GlobalStructures.HRESULT FillContainsPoint(D2D1_POINT_2F point, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, [MarshalAs(UnmanagedType.Bool)] out bool contains);
        [PreserveSig]
        new GlobalStructures.HRESULT CompareWithGeometry(ID2D1Geometry inputGeometry, D2D1_MATRIX_3X2_F inputGeometryTransform, float flatteningTolerance, out D2D1_GEOMETRY_RELATION relation);
        [PreserveSig]
        new GlobalStructures.HRESULT Simplify(D2D1_GEOMETRY_SIMPLIFICATION_OPTION simplificationOption, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        [PreserveSig]
        new GlobalStructures.HRESULT Tessellate(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1TessellationSink tessellationSink);
        [PreserveSig]
        new GlobalStructures.HRESULT CombineWithGeometry(ID2D1Geometry inputGeometry, D2D1_COMBINE_MODE combineMode, D2D1_MATRIX_3X2_F inputGeometryTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        [PreserveSig]
        new GlobalStructures.HRESULT Outline(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        [PreserveSig]
        new GlobalStructures.HRESULT ComputeArea(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out float area);
        [PreserveSig]
        new GlobalStructures.HRESULT ComputeLength(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out float length);
        [PreserveSig]
        new GlobalStructures.HRESULT ComputePointAtLength(float length, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out D2D1_POINT_2F point, out D2D1_POINT_2F unitTangentVector);
        [PreserveSig]
        new GlobalStructures.HRESULT Widen(float strokeWidth, ID2D1StrokeStyle strokeStyle, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        void GetEllipse(out D2D1_ELLIPSE ellipse);
    }

    /// <summary>
    /// A geometry built from several source geometries combined under one fill mode. Its three own
    /// slots follow the fourteen inherited ones.
    /// </summary>
    [ComImport]
    [Guid("2cd906a6-12e2-11dc-9fed-001143a055f9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1GeometryGroup : ID2D1Geometry
    {
        new void GetFactory(out ID2D1Factory factory);
        [PreserveSig]
        new GlobalStructures.HRESULT GetBounds(D2D1_MATRIX_3X2_F worldTransform, out D2D1_RECT_F bounds);
        [PreserveSig]
        new GlobalStructures.HRESULT GetWidenedBounds(float strokeWidth, ID2D1StrokeStyle strokeStyle, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out D2D1_RECT_F bounds);
        [PreserveSig]
        new GlobalStructures.HRESULT StrokeContainsPoint(D2D1_POINT_2F point, float strokeWidth, ID2D1StrokeStyle strokeStyle, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, [MarshalAs(UnmanagedType.Bool)] out bool contains);
        [PreserveSig]
        new GlobalStructures.HRESULT FillContainsPoint(D2D1_POINT_2F point, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, [MarshalAs(UnmanagedType.Bool)] out bool contains);
        [PreserveSig]
        new GlobalStructures.HRESULT CompareWithGeometry(ID2D1Geometry inputGeometry, D2D1_MATRIX_3X2_F inputGeometryTransform, float flatteningTolerance, out D2D1_GEOMETRY_RELATION relation);
        [PreserveSig]
        new GlobalStructures.HRESULT Simplify(D2D1_GEOMETRY_SIMPLIFICATION_OPTION simplificationOption, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        [PreserveSig]
        new GlobalStructures.HRESULT Tessellate(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1TessellationSink tessellationSink);
        [PreserveSig]
        new GlobalStructures.HRESULT CombineWithGeometry(ID2D1Geometry inputGeometry, D2D1_COMBINE_MODE combineMode, D2D1_MATRIX_3X2_F inputGeometryTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        [PreserveSig]
        new GlobalStructures.HRESULT Outline(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        [PreserveSig]
        new GlobalStructures.HRESULT ComputeArea(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out float area);
        [PreserveSig]
        new GlobalStructures.HRESULT ComputeLength(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out float length);
        [PreserveSig]
        new GlobalStructures.HRESULT ComputePointAtLength(float length, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out D2D1_POINT_2F point, out D2D1_POINT_2F unitTangentVector);
        [PreserveSig]
        new GlobalStructures.HRESULT Widen(float strokeWidth, ID2D1StrokeStyle strokeStyle, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        D2D1_FILL_MODE GetFillMode();
        /// <summary>
        /// Count half of a count/fill pair. Allocate an ID2D1Geometry array of this length before
        /// calling GetSourceGeometries.
        /// </summary>
        uint GetSourceGeometryCount();
        /// <summary>
        /// SizeParamIndex = 1 ties the array length to geometriesCount. Each element returned is a
        /// separate wrapper holding its own reference to a source geometry.
        /// </summary>
        void GetSourceGeometries([Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] ID2D1Geometry[] geometries, uint geometriesCount);
    }

    /// <summary>
    /// Wraps one source geometry with a fixed matrix. Its two own getters follow the inherited
    /// fourteen slots in this order.
    /// </summary>
    [ComImport]
    [Guid("2cd906bb-12e2-11dc-9fed-001143a055f9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1TransformedGeometry : ID2D1Geometry
    {
        new void GetFactory(out ID2D1Factory factory);
        [PreserveSig]
        new GlobalStructures.HRESULT GetBounds(D2D1_MATRIX_3X2_F worldTransform, out D2D1_RECT_F bounds);
        [PreserveSig]
        new GlobalStructures.HRESULT GetWidenedBounds(float strokeWidth, ID2D1StrokeStyle strokeStyle, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out D2D1_RECT_F bounds);
        [PreserveSig]
        new GlobalStructures.HRESULT StrokeContainsPoint(D2D1_POINT_2F point, float strokeWidth, ID2D1StrokeStyle strokeStyle, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, [MarshalAs(UnmanagedType.Bool)] out bool contains);
        [PreserveSig]
        new GlobalStructures.HRESULT FillContainsPoint(D2D1_POINT_2F point, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, [MarshalAs(UnmanagedType.Bool)] out bool contains);
        [PreserveSig]
        new GlobalStructures.HRESULT CompareWithGeometry(ID2D1Geometry inputGeometry, D2D1_MATRIX_3X2_F inputGeometryTransform, float flatteningTolerance, out D2D1_GEOMETRY_RELATION relation);
        [PreserveSig]
        new GlobalStructures.HRESULT Simplify(D2D1_GEOMETRY_SIMPLIFICATION_OPTION simplificationOption, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        [PreserveSig]
        new GlobalStructures.HRESULT Tessellate(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1TessellationSink tessellationSink);
        [PreserveSig]
        new GlobalStructures.HRESULT CombineWithGeometry(ID2D1Geometry inputGeometry, D2D1_COMBINE_MODE combineMode, D2D1_MATRIX_3X2_F inputGeometryTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        [PreserveSig]
        new GlobalStructures.HRESULT Outline(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        [PreserveSig]
        new GlobalStructures.HRESULT ComputeArea(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out float area);
        [PreserveSig]
        new GlobalStructures.HRESULT ComputeLength(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out float length);
        [PreserveSig]
        new GlobalStructures.HRESULT ComputePointAtLength(float length, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out D2D1_POINT_2F point, out D2D1_POINT_2F unitTangentVector);
        [PreserveSig]
        new GlobalStructures.HRESULT Widen(float strokeWidth, ID2D1StrokeStyle strokeStyle, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        void GetSourceGeometry(out ID2D1Geometry sourceGeometry);
        /// <summary>
        /// This GetTransform is the transformed geometry's own slot and is distinct from
        /// ID2D1Brush.GetTransform, even though the two share a signature.
        /// </summary>
        void GetTransform(out D2D1_MATRIX_3X2_F transform);
    }

    /// <summary>
    /// Path geometry: the four PreserveSig members after the inherited fourteen write or read its
    /// figures.
    /// </summary>
    [ComImport]
    [Guid("2cd906a5-12e2-11dc-9fed-001143a055f9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1PathGeometry : ID2D1Geometry
    {
        new void GetFactory(out ID2D1Factory factory);
        [PreserveSig]
        new GlobalStructures.HRESULT GetBounds(D2D1_MATRIX_3X2_F worldTransform, out D2D1_RECT_F bounds);
        [PreserveSig]
        new GlobalStructures.HRESULT GetWidenedBounds(float strokeWidth, ID2D1StrokeStyle strokeStyle, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out D2D1_RECT_F bounds);
        [PreserveSig]
        new GlobalStructures.HRESULT StrokeContainsPoint(D2D1_POINT_2F point, float strokeWidth, ID2D1StrokeStyle strokeStyle, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, [MarshalAs(UnmanagedType.Bool)] out bool contains);
        [PreserveSig]
        new GlobalStructures.HRESULT FillContainsPoint(D2D1_POINT_2F point, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, [MarshalAs(UnmanagedType.Bool)] out bool contains);
        [PreserveSig]
        new GlobalStructures.HRESULT CompareWithGeometry(ID2D1Geometry inputGeometry, D2D1_MATRIX_3X2_F inputGeometryTransform, float flatteningTolerance, out D2D1_GEOMETRY_RELATION relation);
        [PreserveSig]
        new GlobalStructures.HRESULT Simplify(D2D1_GEOMETRY_SIMPLIFICATION_OPTION simplificationOption, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        [PreserveSig]
        new GlobalStructures.HRESULT Tessellate(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1TessellationSink tessellationSink);
        [PreserveSig]
        new GlobalStructures.HRESULT CombineWithGeometry(ID2D1Geometry inputGeometry, D2D1_COMBINE_MODE combineMode, D2D1_MATRIX_3X2_F inputGeometryTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        [PreserveSig]
        new GlobalStructures.HRESULT Outline(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        [PreserveSig]
        new GlobalStructures.HRESULT ComputeArea(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out float area);
        [PreserveSig]
        new GlobalStructures.HRESULT ComputeLength(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out float length);
        [PreserveSig]
        new GlobalStructures.HRESULT ComputePointAtLength(float length, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out D2D1_POINT_2F point, out D2D1_POINT_2F unitTangentVector);
        [PreserveSig]
        new GlobalStructures.HRESULT Widen(float strokeWidth, ID2D1StrokeStyle strokeStyle, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        /// <summary>
        /// Returns the sink through which figures are written into this path. It is also the kind
        /// of sink that Simplify, Widen, Outline and CombineWithGeometry on another geometry can
        /// write into.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT Open(out ID2D1GeometrySink geometrySink);
        /// <summary>
        /// Replays this path's stored figures into another caller-supplied sink, for example to
        /// copy a finished path into a newly opened one.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT Stream(ID2D1GeometrySink geometrySink);
        /// <summary>
        /// Both counts come back through out parameters. They are valid only when the returned
        /// HRESULT is a success.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT GetSegmentCount(out uint count);
        [PreserveSig]
        GlobalStructures.HRESULT GetFigureCount(out uint count);
    }

    /// <summary>
    /// Extends ID2D1PathGeometry. The eighteen inherited slots are restated, then one new slot is
    /// added.
    /// </summary>
    [ComImport]
    [Guid("62baa2d2-ab54-41b7-b872-787e0106a421")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1PathGeometry1 : ID2D1PathGeometry
    {
        new void GetFactory(out ID2D1Factory factory);
        [PreserveSig]
        new GlobalStructures.HRESULT GetBounds(D2D1_MATRIX_3X2_F worldTransform, out D2D1_RECT_F bounds);
        [PreserveSig]
        new GlobalStructures.HRESULT GetWidenedBounds(float strokeWidth, ID2D1StrokeStyle strokeStyle, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out D2D1_RECT_F bounds);
        [PreserveSig]
        new GlobalStructures.HRESULT StrokeContainsPoint(D2D1_POINT_2F point, float strokeWidth, ID2D1StrokeStyle strokeStyle, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, [MarshalAs(UnmanagedType.Bool)] out bool contains);
        [PreserveSig]
        new GlobalStructures.HRESULT FillContainsPoint(D2D1_POINT_2F point, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, [MarshalAs(UnmanagedType.Bool)] out bool contains);
        [PreserveSig]
        new GlobalStructures.HRESULT CompareWithGeometry(ID2D1Geometry inputGeometry, D2D1_MATRIX_3X2_F inputGeometryTransform, float flatteningTolerance, out D2D1_GEOMETRY_RELATION relation);
        [PreserveSig]
        new GlobalStructures.HRESULT Simplify(D2D1_GEOMETRY_SIMPLIFICATION_OPTION simplificationOption, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        [PreserveSig]
        new GlobalStructures.HRESULT Tessellate(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1TessellationSink tessellationSink);
        [PreserveSig]
        new GlobalStructures.HRESULT CombineWithGeometry(ID2D1Geometry inputGeometry, D2D1_COMBINE_MODE combineMode, D2D1_MATRIX_3X2_F inputGeometryTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        [PreserveSig]
        new GlobalStructures.HRESULT Outline(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        [PreserveSig]
        new GlobalStructures.HRESULT ComputeArea(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out float area);
        [PreserveSig]
        new GlobalStructures.HRESULT ComputeLength(D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out float length);
        [PreserveSig]
        new GlobalStructures.HRESULT ComputePointAtLength(float length, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out D2D1_POINT_2F point, out D2D1_POINT_2F unitTangentVector);
        [PreserveSig]
        new GlobalStructures.HRESULT Widen(float strokeWidth, ID2D1StrokeStyle strokeStyle, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        [PreserveSig]
        new GlobalStructures.HRESULT Open(out ID2D1GeometrySink geometrySink);
        [PreserveSig]
        new GlobalStructures.HRESULT Stream(ID2D1GeometrySink geometrySink);
        [PreserveSig]
        new GlobalStructures.HRESULT GetSegmentCount(out uint count);
        [PreserveSig]
        new GlobalStructures.HRESULT GetFigureCount(out uint count);
        /// <summary>
        /// startSegment gives the segment index from which the search along the path begins. Zero
        /// searches the whole path. The result struct describes both the point and the segment and
        /// figure it falls in.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT ComputePointAndSegmentAtLength(float length, uint startSegment, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, out D2D1_POINT_DESCRIPTION pointDescription);
    }

    /// <summary>
    /// Open returns a tessellation sink. Passing that sink to ID2D1Geometry.Tessellate fills this
    /// mesh with the geometry's triangles.
    /// </summary>
    [ComImport]
    [Guid("2cd906c2-12e2-11dc-9fed-001143a055f9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1Mesh : ID2D1Resource
    {
        new void GetFactory(out ID2D1Factory factory);
        [PreserveSig]
        GlobalStructures.HRESULT Open(out ID2D1TessellationSink tessellationSink);
    }

    /// <summary>
    /// A layer holds only a size beyond its resource slot.
    /// </summary>
    [ComImport]
    [Guid("2cd9069b-12e2-11dc-9fed-001143a055f9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1Layer : ID2D1Resource
    {
        new void GetFactory(out ID2D1Factory factory);
        D2D1_SIZE_F GetSize();
    }

    /// <summary>
    /// Holds a snapshot of drawing state: a description struct plus optional text rendering
    /// parameters.
    /// </summary>
    [ComImport]
    [Guid("28506e39-ebf6-46a1-bb47-fd85565ab957")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1DrawingStateBlock : ID2D1Resource
    {
        new void GetFactory(out ID2D1Factory factory);
        void GetDescription(out D2D1_DRAWING_STATE_DESCRIPTION stateDescription);
        /// <summary>
        /// The description goes by ref, so native code reads it through a pointer to the caller's
        /// struct.
        /// </summary>
        void SetDescription(ref D2D1_DRAWING_STATE_DESCRIPTION stateDescription);
        /// <summary>
        /// The default of null lets callers clear the stored text rendering parameters without
        /// passing an argument.
        /// </summary>
        void SetTextRenderingParams(IDWriteRenderingParams textRenderingParams = null);
        void GetTextRenderingParams(out IDWriteRenderingParams textRenderingParams);
    }

    /// <summary>
    /// Wraps a color space and, where one exists, an ICC profile.
    /// </summary>
    [ComImport]
    [Guid("1c4820bb-5771-4518-a581-2fe4dd0ec657")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1ColorContext : ID2D1Resource
    {
        new void GetFactory(out ID2D1Factory factory);
        D2D1_COLOR_SPACE GetColorSpace();
        /// <summary>
        /// Count half of the profile pair. It sizes the byte array passed to GetProfile.
        /// </summary>
        uint GetProfileSize();
        /// <summary>
        /// SizeParamIndex = 1 makes profileSize the array length. If GetProfileSize returns 3144,
        /// pass a byte[3144] and 3144. A smaller buffer makes the returned HRESULT report failure
        /// rather than truncating.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT GetProfile([Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] profile, uint profileSize);
    }

    /// <summary>
    /// The nib shape and nib transform together set how the stroke of an ink object is drawn when
    /// the style is passed to ID2D1Ink methods.
    /// </summary>
    [ComImport]
    [Guid("bae8b344-23fc-4071-8cb5-d05d6f073848")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1InkStyle : ID2D1Resource
    {
        new void GetFactory(out ID2D1Factory factory);
        void SetNibTransform(D2D1_MATRIX_3X2_F transform);
        void GetNibTransform(out D2D1_MATRIX_3X2_F transform);
        void SetNibShape(D2D1_INK_NIB_SHAPE nibShape);
        D2D1_INK_NIB_SHAPE GetNibShape();
    }

    /// <summary>
    /// An ink stroke: a start point followed by an ordered list of Bezier segments that the methods
    /// below append to, trim, overwrite and read back by index.
    /// </summary>
    [ComImport]
    [Guid("b499923b-7029-478f-a8b3-432c7c5f5312")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1Ink : ID2D1Resource
    {
        new void GetFactory(out ID2D1Factory factory);
        void SetStartPoint(ref D2D1_INK_POINT startPoint);
        D2D1_INK_POINT GetStartPoint();
        /// <summary>
        /// SizeParamIndex = 1 ties the input array length to segmentsCount. New segments are
        /// appended after the current last one.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT AddSegments([In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] D2D1_INK_BEZIER_SEGMENT[] segments, uint segmentsCount);
        /// <summary>
        /// Drops segmentsCount segments from the end. With 10 segments, removing 3 leaves indices 0
        /// to 6.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT RemoveSegmentsAtEnd(uint segmentsCount);
        /// <summary>
        /// Overwrites segmentsCount segments starting at index startSegment. SizeParamIndex = 2
        /// points at segmentsCount, the third parameter. Writing 2 at index 5 replaces segments 5
        /// and 6.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT SetSegments(uint startSegment, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] D2D1_INK_BEZIER_SEGMENT[] segments, uint segmentsCount);
        /// <summary>
        /// Replaces only the last segment; the ref passes a pointer to the caller's struct.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT SetSegmentAtEnd(ref D2D1_INK_BEZIER_SEGMENT segment);
        uint GetSegmentCount();
        /// <summary>
        /// Reads segmentsCount segments starting at startSegment into a caller-allocated array.
        /// GetSegmentCount bounds the valid range.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT GetSegments(uint startSegment, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] D2D1_INK_BEZIER_SEGMENT[] segments, uint segmentsCount);
        /// <summary>
        /// Turns the ink, drawn with the given style and transform, into figures in the supplied
        /// sink, in the same way as the geometry streaming methods above.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT StreamAsGeometry(ID2D1InkStyle inkStyle, D2D1_MATRIX_3X2_F worldTransform, float flatteningTolerance, ID2D1SimplifiedGeometrySink geometrySink);
        [PreserveSig]
        GlobalStructures.HRESULT GetBounds(ID2D1InkStyle inkStyle, D2D1_MATRIX_3X2_F worldTransform, out D2D1_RECT_F bounds);
    }

    /// <summary>
    /// Derives only from IUnknown, so AddPage is the first slot after the three IUnknown methods.
    /// </summary>
    [ComImport]
    [Guid("2c1d867d-c290-41c8-ae7e-34a98702e9a5")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1PrintControl
    {
        /// <summary>
        /// Each page is a recorded command list plus a page size. The optional print ticket stream
        /// is passed as the standard COM IStream. tag1 and tag2 are returned for the caller to
        /// inspect.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT AddPage(ID2D1CommandList commandList, D2D1_SIZE_F pageSize, System.Runtime.InteropServices.ComTypes.IStream pagePrintTicketStream, out ulong tag1, out ulong tag2);
        /// <summary>
        /// Ends the print job. Pages are added before Close.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT Close();
    }

    /// <summary>
    /// Besides the restated GetFactory, two own slots follow: Stream and Close.
    /// </summary>
    [ComImport]
    [Guid("b4f34a19-2383-4d76-94f6-ec343657c3dc")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1CommandList : ID2D1Image
    {
        new void GetFactory(out ID2D1Factory factory);
        /// <summary>
        /// The sink is passed as a raw pointer, so the caller must supply a native interface
        /// pointer, for example one obtained with Marshal.GetComInterfaceForObject, and release it
        /// afterwards.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT Stream(IntPtr sink);
        /// <summary>
        /// Closing ends recording on the command list. Only a closed list is passed on, for
        /// instance to ID2D1PrintControl.AddPage.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT Close();
    }

    /// <summary>
    /// After OfferResources, TryReclaimResources reports through resourcesDiscarded whether the
    /// contents were lost while offered. When that flag is true, the caller must regenerate the
    /// image's contents before drawing it.
    /// </summary>
    [ComImport]
    [Guid("c9b664e5-74a1-4378-9ac2-eefc37a3f4d8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1ImageSource : ID2D1Image
    {
        new void GetFactory(out ID2D1Factory factory);
        [PreserveSig]
        GlobalStructures.HRESULT OfferResources();
        [PreserveSig]
        GlobalStructures.HRESULT TryReclaimResources([MarshalAs(UnmanagedType.Bool)] out bool resourcesDiscarded);
    }

    /// <summary>
    /// Derives only from IUnknown. Its four slots are input description, output buffer, caching and
    /// instruction hint, in that order.
    /// </summary>
    [ComImport]
    [Guid("519ae1bd-d19a-420d-b849-364f594776b7")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1RenderInfo
    {
        /// <summary>
        /// inputIndex selects which input of the transform the description applies to. The struct
        /// is passed by value.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT SetInputDescription(uint inputIndex, D2D1_INPUT_DESCRIPTION inputDescription);
        [PreserveSig]
        GlobalStructures.HRESULT SetOutputBuffer(D2D1_BUFFER_PRECISION bufferPrecision, D2D1_CHANNEL_DEPTH channelDepth);
        /// <summary>
        /// UnmanagedType.Bool sends the flag as a 4-byte BOOL.
        /// </summary>
        void SetCached([MarshalAs(UnmanagedType.Bool)] bool isCached);
        void SetInstructionCountHint(uint instructionCount);
    }

    [ComImport]
    [Guid("483473d7-cd46-4f9d-9d3a-3112aa80159d")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1Properties
    {
        /// <summary>
        /// Properties are addressed either by index, from 0 up to GetPropertyCount() - 1, or by
        /// name. GetPropertyIndex converts a name to an index.
        /// </summary>
        uint GetPropertyCount();
        [PreserveSig]
        GlobalStructures.HRESULT GetPropertyName(uint index, [Out, MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder name, uint nameCount);
        uint GetPropertyNameLength(uint index);
        D2D1_PROPERTY_TYPE GetType(uint index);
        uint GetPropertyIndex([MarshalAs(UnmanagedType.LPWStr)] string name);
        /// <summary>
        /// data points to dataSize bytes of unmanaged memory holding a value of the stated type. A
        /// float property needs 4 bytes, written through Marshal.AllocHGlobal or a pinned buffer,
        /// and the memory stays the caller's to free.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT SetValueByName([MarshalAs(UnmanagedType.LPWStr)] string name, D2D1_PROPERTY_TYPE type, IntPtr data, uint dataSize);
        [PreserveSig]
        GlobalStructures.HRESULT SetValue(uint index, D2D1_PROPERTY_TYPE type, IntPtr data, uint dataSize);
        /// <summary>
        /// Reads into caller-owned memory at data. GetValueSize gives the byte count to allocate
        /// beforehand.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT GetValueByName([MarshalAs(UnmanagedType.LPWStr)] string name, D2D1_PROPERTY_TYPE type, IntPtr data, uint dataSize);
        [PreserveSig]
        GlobalStructures.HRESULT GetValue(uint index, D2D1_PROPERTY_TYPE type, IntPtr data, uint dataSize);
        uint GetValueSize(uint index);
        /// <summary>
        /// Returns a nested property set for the property at index, through a wrapper that holds
        /// its own reference.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT GetSubProperties(uint index, out ID2D1Properties subProperties);
    }

    /// <summary>
    /// Derives only from IUnknown, with one slot: Update.
    /// </summary>
    [ComImport]
    [Guid("688d15c3-02b0-438d-b13a-d1b44c32c39a")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1ResourceTexture
    {
        /// <summary>
        /// None of the arrays carry SizeParamIndex, so each is marshaled at its full managed
        /// length, and dimensions tells the native side how many entries to read. The arrays must
        /// not be shorter than dimensions requires. data points to dataCount bytes of caller-owned
        /// memory.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT Update([In, MarshalAs(UnmanagedType.LPArray)] uint[] minimumExtents, [In, MarshalAs(UnmanagedType.LPArray)] uint[] maximimumExtents, [In, MarshalAs(UnmanagedType.LPArray)] uint[] strides, uint dimensions, IntPtr data, uint dataCount);
    }

    /// <summary>
    /// GetInputCount is restated as the single inherited slot ahead of SetOffset and GetOffset.
    /// PreserveSig is there because it returns the count itself rather than a status code.
    /// </summary>
    [ComImport]
    [Guid("3fe6adea-7643-4f53-bd14-a0ce63f24042")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1OffsetTransform : ID2D1TransformNode
    {
        [PreserveSig]
        new uint GetInputCount();
        /// <summary>
        /// The offset is a whole-pixel integer point, so a fractional shift cannot be expressed.
        /// </summary>
        void SetOffset(D2D1_POINT_2L offset);
        D2D1_POINT_2L GetOffset();
    }

    /// <summary>
    /// Same single restated slot as the offset transform, followed by the bounds setter and getter.
    /// </summary>
    [ComImport]
    [Guid("90f732e2-5092-4606-a819-8651970baccd")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1BoundsAdjustmentTransform : ID2D1TransformNode
    {
        [PreserveSig]
        new uint GetInputCount();
        /// <summary>
        /// The rectangle goes by ref in and by out back, using integer pixel coordinates.
        /// </summary>
        void SetOutputBounds(ref D2D1_RECT_L outputBounds);
        void GetOutputBounds(out D2D1_RECT_L outputBounds);
    }

    [ComImport]
    [Guid("4998735c-3a19-473c-9781-656847e3a347")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1BorderTransform : ID2D1ConcreteTransform
    {
        // Declared without members: nothing in the program calls through this interface. A member added here
        // must first restate the whole inherited vtable in native order, as the other interfaces of this folder do.
    }

    [ComImport]
    [Guid("63ac0b32-ba44-450f-8806-7f4ca1ff2f1b")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1BlendTransform : ID2D1ConcreteTransform
    {
        // Declared without members: nothing in the program calls through this interface. A member added here
        // must first restate the whole inherited vtable in native order, as the other interfaces of this folder do.
    }

    [ComImport]
    [Guid("3bab440e-417e-47df-a2e2-bc0be6a00916")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1CommandSink2
    {
        // Declared without members: nothing in the program calls through this interface. A member added here
        // must first restate the whole inherited vtable in native order, as the other interfaces of this folder do.
    }

    /// <summary>
    /// Casting a wrapper to any of these memberless interfaces still runs QueryInterface with its
    /// Guid. A successful cast shows that the native object supports the interface, and the
    /// reference can be passed on even though no method can be called through it.
    /// </summary>
    [ComImport]
    [Guid("2cd90694-12e2-11dc-9fed-001143a055f9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1RenderTarget : ID2D1Resource
    {
        // Declared without members: nothing in the program calls through this interface. A member added here
        // must first restate the whole inherited vtable in native order, as the other interfaces of this folder do.
    }

    [ComImport]
    [Guid("2cd90698-12e2-11dc-9fed-001143a055f9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1HwndRenderTarget : ID2D1RenderTarget
    {
        // Declared without members: nothing in the program calls through this interface. A member added here
        // must first restate the whole inherited vtable in native order, as the other interfaces of this folder do.
    }

    [ComImport]
    [Guid("1c51bc64-de61-46fd-9899-63a5d8f03950")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1DCRenderTarget : ID2D1RenderTarget
    {
        // Declared without members: nothing in the program calls through this interface. A member added here
        // must first restate the whole inherited vtable in native order, as the other interfaces of this folder do.
    }

    /// <summary>
    /// Each numbered device context interface derives from the one before it, so a successful cast
    /// to a higher number also shows support for all lower ones.
    /// </summary>
    [ComImport]
    [Guid("e8f7fe7a-191c-466d-ad95-975678bda998")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1DeviceContext : ID2D1RenderTarget
    {
        // Declared without members: nothing in the program calls through this interface. A member added here
        // must first restate the whole inherited vtable in native order, as the other interfaces of this folder do.
    }

    [ComImport]
    [Guid("d37f57e4-6908-459f-a199-e72f24f79987")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1DeviceContext1 : ID2D1DeviceContext
    {
        // Declared without members: nothing in the program calls through this interface. A member added here
        // must first restate the whole inherited vtable in native order, as the other interfaces of this folder do.
    }

    [ComImport]
    [Guid("394ea6a3-0c34-4321-950b-6ca20f0be6c7")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1DeviceContext2 : ID2D1DeviceContext1
    {
        // Declared without members: nothing in the program calls through this interface. A member added here
        // must first restate the whole inherited vtable in native order, as the other interfaces of this folder do.
    }

    [ComImport]
    [Guid("235a7496-8351-414c-bcd4-6672ab2d8e00")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1DeviceContext3 : ID2D1DeviceContext2
    {
        // Declared without members: nothing in the program calls through this interface. A member added here
        // must first restate the whole inherited vtable in native order, as the other interfaces of this folder do.
    }

    [ComImport]
    [Guid("8c427831-3d90-4476-b647-c4fae349e4db")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1DeviceContext4 : ID2D1DeviceContext3
    {
        // Declared without members: nothing in the program calls through this interface. A member added here
        // must first restate the whole inherited vtable in native order, as the other interfaces of this folder do.
    }

    [ComImport]
    [Guid("7836d248-68cc-4df6-b9e8-de991bf62eb7")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1DeviceContext5 : ID2D1DeviceContext4
    {
        // Declared without members: nothing in the program calls through this interface. A member added here
        // must first restate the whole inherited vtable in native order, as the other interfaces of this folder do.
    }

    [ComImport]
    [Guid("985f7e37-4ed0-4a19-98a3-15b0edfde306")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1DeviceContext6 : ID2D1DeviceContext5
    {
        // Declared without members: nothing in the program calls through this interface. A member added here
        // must first restate the whole inherited vtable in native order, as the other interfaces of this folder do.
    }

    /// <summary>
    /// Declared inside the Direct2D namespace, like the Direct2D interfaces above.
    /// </summary>
    [ComImport]
    [Guid("c0bfa96c-e089-44fb-8eaf-26f8796190da")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID3D11DeviceContext : ID3D11DeviceChild
    {
        // Declared without members: nothing in the program calls through this interface. A member added here
        // must first restate the whole inherited vtable in native order, as the other interfaces of this folder do.
    }

    /// <summary>
    /// Derives only from IUnknown, so GetGamma is the first slot after the three IUnknown methods.
    /// </summary>
    [ComImport]
    [Guid("2f0da53a-2add-47cd-82ee-d9ec34688e75")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDWriteRenderingParams
    {
        /// <summary>
        /// Every getter here is PreserveSig because the native methods return their value directly.
        /// Without it, a float or enum would be read as an HRESULT and the value would be lost.
        /// </summary>
        [PreserveSig]
        float GetGamma();
        [PreserveSig]
        float GetEnhancedContrast();
        [PreserveSig]
        float GetClearTypeLevel();
        [PreserveSig]
        DWRITE_PIXEL_GEOMETRY GetPixelGeometry();
        [PreserveSig]
        DWRITE_RENDERING_MODE GetRenderingMode();
    }

    /// <summary>
    /// Values are the native integer constants and must keep these numbers, because they cross the
    /// interop boundary as plain ints through GetRenderingMode.
    /// </summary>
    public enum DWRITE_RENDERING_MODE
    {
        DWRITE_RENDERING_MODE_DEFAULT = 0,
        DWRITE_RENDERING_MODE_ALIASED = 1,
        DWRITE_RENDERING_MODE_GDI_CLASSIC = 2,
        DWRITE_RENDERING_MODE_GDI_NATURAL = 3,
        DWRITE_RENDERING_MODE_NATURAL = 4,
        DWRITE_RENDERING_MODE_NATURAL_SYMMETRIC = 5,
        DWRITE_RENDERING_MODE_OUTLINE = 6
    }
}
