/*
 * Receives the figures of a path geometry: a figure opens with BeginFigure, takes segments through
 * the Add methods and ends with EndFigure, and Close finishes the sink. The first seven methods
 * repeat the simplified sink in its order, so the single-segment, quadratic and arc methods follow
 * them.
 */
using System.Runtime.InteropServices;
using GlobalStructures;

namespace Direct2D;

[ComImport]
[Guid("2cd9069f-12e2-11dc-9fed-001143a055f9")]
[InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
public interface ID2D1GeometrySink :
    ID2D1SimplifiedGeometrySink
{
    new HRESULT SetFillMode(D2D1_FILL_MODE fillMode);
    new HRESULT SetSegmentFlags(D2D1_PATH_SEGMENT vertexFlags);
    new HRESULT BeginFigure([In] ref D2D1_POINT_2F startPoint, [In] D2D1_FIGURE_BEGIN figureBegin);
    /// <summary>
    /// pointsCount must not exceed the array length, because only a pointer to the first element is
    /// passed.
    /// </summary>
    new HRESULT AddLines([In, MarshalAs(UnmanagedType.LPArray)] D2D1_POINT_2F[] points, uint pointsCount);
    new HRESULT AddBeziers(D2D1_BEZIER_SEGMENT beziers, uint beziersCount);
    new HRESULT EndFigure([In] D2D1_FIGURE_END figureEnd);
    new HRESULT Close();
    HRESULT AddLine([In] ref D2D1_POINT_2F point);
    HRESULT AddBezier([In] D2D1_BEZIER_SEGMENT bezier);
    HRESULT AddQuadraticBezier([In] D2D1_QUADRATIC_BEZIER_SEGMENT bezier);
    HRESULT AddQuadraticBeziers([In] D2D1_QUADRATIC_BEZIER_SEGMENT beziers, [In] int beziersCount);
    HRESULT AddArc([In] D2D1_ARC_SEGMENT arc);
}
