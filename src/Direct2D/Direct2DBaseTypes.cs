/*
 * Declares the value types, enums, callback delegates and one native entry point that the Direct2D
 * and Direct3D 11 interop signatures in this namespace use. Every struct and class has sequential
 * layout, so the marshaller copies fields by position, and reordering a field changes what native
 * code reads. Enum values are positional too: each member must keep its native number, and the
 * FORCE_DWORD members mirror the native 32-bit sentinel, which the int base type already enforces.
 * D3D11CreateDevice is the only function: it hands back a COM device pointer that the caller owns
 * and queries for further interfaces.
 */
using System;
using System.Runtime.InteropServices;
using DXGI;

// Base Direct2D types (d2d1.h, d2d1_1.h, d2d1effectauthor.h, dcommon.h) that the interop declarations of this folder
// build on. Value types keep the native layout. D2D1_COLOR_F and the matrices are classes, as the interfaces here pass
// them by reference (a pointer to the native struct); D2D1_COLOR_F_STRUCT and D2D1_MATRIX_3X2_F_STRUCT are their
// by-value twins for arrays.
namespace Direct2D
{
    /// <summary>
    /// Two 32-bit floats in x, y order, 8 bytes in all; sixteen of these lie back to back at the
    /// start of D2D1_GRADIENT_MESH_PATCH.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct D2D1_POINT_2F
    {
        public float x;
        public float y;

        public D2D1_POINT_2F(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    /// <summary>
    /// Has no constructor, so new D2D1_POINT_2L() is (0, 0).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct D2D1_POINT_2L
    {
        public int x;
        public int y;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct D2D1_SIZE_F
    {
        public float width;
        public float height;

        public D2D1_SIZE_F(float width, float height)
        {
            this.width = width;
            this.height = height;
        }
    }

    /// <summary>
    /// Unsigned, so a size cannot be negative; casting a negative int wraps, for example (uint)-1
    /// becomes 4294967295.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct D2D1_SIZE_U
    {
        public uint width;
        public uint height;

        public D2D1_SIZE_U(uint width, uint height)
        {
            this.width = width;
            this.height = height;
        }
    }

    /// <summary>
    /// Stores edges, not an origin and size: a 10 by 20 rectangle placed at (5, 5) is (5, 5, 15,
    /// 25).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct D2D1_RECT_F
    {
        public float left;
        public float top;
        public float right;
        public float bottom;

        public D2D1_RECT_F(float left, float top, float right, float bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct D2D1_RECT_L
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct D2D1_RECT_U
    {
        public uint left;
        public uint top;
        public uint right;
        public uint bottom;
    }

    /// <summary>
    /// Its four channels are laid out like D2D1_COLOR_F_STRUCT, 16 bytes, so both types map to the
    /// same native memory.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class D2D1_COLOR_F
    {
        public float r;
        public float g;
        public float b;
        public float a;

        /// <summary>
        /// Leaves all four channels at 0, which is transparent black.
        /// </summary>
        public D2D1_COLOR_F()
        {
        }

        public D2D1_COLOR_F(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    /// <summary>
    /// Has the same 16 bytes per element as the class form, so an array of n colors is 16 * n
    /// contiguous bytes; D2D1_GRADIENT_MESH_PATCH embeds it because a class field would not be
    /// stored inline.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct D2D1_COLOR_F_STRUCT
    {
        public float r;
        public float g;
        public float b;
        public float a;
    }

    /// <summary>
    /// A point (x, y) maps to (x*_11 + y*_21 + _31, x*_12 + y*_22 + _32); a translation by (10, 20)
    /// is (1, 0, 0, 1, 10, 20) and sends (2, 3) to (12, 23).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class D2D1_MATRIX_3X2_F
    {
        public float _11;
        public float _12;
        public float _21;
        public float _22;
        public float _31;
        public float _32;

        /// <summary>
        /// Gives an all-zero matrix, not the identity (1, 0, 0, 1, 0, 0); callers wanting no
        /// transform must set _11 and _22 to 1.
        /// </summary>
        public D2D1_MATRIX_3X2_F()
        {
        }

        public D2D1_MATRIX_3X2_F(float m11, float m12, float m21, float m22, float m31, float m32)
        {
            _11 = m11;
            _12 = m12;
            _21 = m21;
            _22 = m22;
            _31 = m31;
            _32 = m32;
        }
    }

    /// <summary>
    /// Sixteen floats, 64 bytes, stored row by row in _11 to _44 order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class D2D1_MATRIX_4X4_F
    {
        public float _11, _12, _13, _14;
        public float _21, _22, _23, _24;
        public float _31, _32, _33, _34;
        public float _41, _42, _43, _44;
    }

    /// <summary>
    /// Only D2D1_DASH_STYLE_CUSTOM makes Direct2D use a dash array given alongside this struct; the
    /// other styles ignore one.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct D2D1_STROKE_STYLE_PROPERTIES
    {
        public D2D1_CAP_STYLE startCap;
        public D2D1_CAP_STYLE endCap;
        public D2D1_CAP_STYLE dashCap;
        public D2D1_LINE_JOIN lineJoin;
        public float miterLimit;
        public D2D1_DASH_STYLE dashStyle;
        public float dashOffset;
    }

    /// <summary>
    /// The two interface fields are marshalled as COM pointers, so this struct is not blittable and
    /// the marshaller builds a native copy per call; a null geometricMask or opacityBrush becomes a
    /// null pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct D2D1_LAYER_PARAMETERS1
    {
        public D2D1_RECT_F contentBounds;
        [MarshalAs(UnmanagedType.Interface)]
        public ID2D1Geometry geometricMask;
        public D2D1_ANTIALIAS_MODE maskAntialiasMode;
        /// <summary>
        /// Uses the by-value matrix twin so the six floats sit inline, as the native struct
        /// expects, rather than as a reference.
        /// </summary>
        public D2D1_MATRIX_3X2_F_STRUCT maskTransform;
        public float opacity;
        [MarshalAs(UnmanagedType.Interface)]
        public ID2D1Brush opacityBrush;
        public D2D1_LAYER_OPTIONS1 layerOptions;
    }

    /// <summary>
    /// The sixteen points form a 4 by 4 grid named point(row)(column); colors exist only at the
    /// four corners 00, 03, 30 and 33.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct D2D1_GRADIENT_MESH_PATCH
    {
        public D2D1_POINT_2F point00;
        public D2D1_POINT_2F point01;
        public D2D1_POINT_2F point02;
        public D2D1_POINT_2F point03;
        public D2D1_POINT_2F point10;
        public D2D1_POINT_2F point11;
        public D2D1_POINT_2F point12;
        public D2D1_POINT_2F point13;
        public D2D1_POINT_2F point20;
        public D2D1_POINT_2F point21;
        public D2D1_POINT_2F point22;
        public D2D1_POINT_2F point23;
        public D2D1_POINT_2F point30;
        public D2D1_POINT_2F point31;
        public D2D1_POINT_2F point32;
        public D2D1_POINT_2F point33;
        public D2D1_COLOR_F_STRUCT color00;
        public D2D1_COLOR_F_STRUCT color03;
        public D2D1_COLOR_F_STRUCT color30;
        public D2D1_COLOR_F_STRUCT color33;
        public D2D1_PATCH_EDGE_MODE topEdgeMode;
        public D2D1_PATCH_EDGE_MODE leftEdgeMode;
        public D2D1_PATCH_EDGE_MODE bottomEdgeMode;
        public D2D1_PATCH_EDGE_MODE rightEdgeMode;
    }

    /// <summary>
    /// Selects vertices startVertex through startVertex + vertexCount - 1, for example 10 and 6
    /// cover 10 to 15.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct D2D1_VERTEX_RANGE
    {
        public uint startVertex;
        public uint vertexCount;
    }

    /// <summary>
    /// data is a raw pointer that is not pinned or copied here; the memory must stay valid for the
    /// native call that reads byteWidth bytes from it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct D2D1_VERTEX_BUFFER_PROPERTIES
    {
        public uint inputCount;
        public D2D1_VERTEX_USAGE usage;
        public IntPtr data;
        public uint byteWidth;
    }

    public enum D2D1_VERTEX_USAGE
    {
        D2D1_VERTEX_USAGE_STATIC = 0,
        D2D1_VERTEX_USAGE_DYNAMIC = 1,
        /// <summary>
        /// unchecked((int)0xffffffff) is -1, the int form of the native all-ones sentinel.
        /// </summary>
        D2D1_VERTEX_USAGE_FORCE_DWORD = unchecked((int)0xffffffff)
    }

    /// <summary>
    /// Values combine with |, for example DO_NOT_CLEAR | ASSUME_NO_OVERLAP is 5; FORCE_DWORD has
    /// every bit set, so ORing it in yields -1.
    /// </summary>
    [Flags]
    public enum D2D1_VERTEX_OPTIONS
    {
        D2D1_VERTEX_OPTIONS_NONE = 0,
        D2D1_VERTEX_OPTIONS_DO_NOT_CLEAR = 1,
        D2D1_VERTEX_OPTIONS_USE_DEPTH_BUFFER = 2,
        D2D1_VERTEX_OPTIONS_ASSUME_NO_OVERLAP = 4,
        D2D1_VERTEX_OPTIONS_FORCE_DWORD = unchecked((int)0xffffffff)
    }

    public enum D2D1_INTERPOLATION_MODE
    {
        D2D1_INTERPOLATION_MODE_NEAREST_NEIGHBOR = 0,
        D2D1_INTERPOLATION_MODE_LINEAR = 1,
        D2D1_INTERPOLATION_MODE_CUBIC = 2,
        D2D1_INTERPOLATION_MODE_MULTI_SAMPLE_LINEAR = 3,
        D2D1_INTERPOLATION_MODE_ANISOTROPIC = 4,
        D2D1_INTERPOLATION_MODE_HIGH_QUALITY_CUBIC = 5,
        D2D1_INTERPOLATION_MODE_FORCE_DWORD = unchecked((int)0xffffffff)
    }

    public enum D2D1_COMPOSITE_MODE
    {
        D2D1_COMPOSITE_MODE_SOURCE_OVER = 0,
        D2D1_COMPOSITE_MODE_DESTINATION_OVER = 1,
        D2D1_COMPOSITE_MODE_SOURCE_IN = 2,
        D2D1_COMPOSITE_MODE_DESTINATION_IN = 3,
        D2D1_COMPOSITE_MODE_SOURCE_OUT = 4,
        D2D1_COMPOSITE_MODE_DESTINATION_OUT = 5,
        D2D1_COMPOSITE_MODE_SOURCE_ATOP = 6,
        D2D1_COMPOSITE_MODE_DESTINATION_ATOP = 7,
        D2D1_COMPOSITE_MODE_XOR = 8,
        D2D1_COMPOSITE_MODE_PLUS = 9,
        D2D1_COMPOSITE_MODE_SOURCE_COPY = 10,
        D2D1_COMPOSITE_MODE_BOUNDED_SOURCE_COPY = 11,
        D2D1_COMPOSITE_MODE_MASK_INVERT = 12,
        D2D1_COMPOSITE_MODE_FORCE_DWORD = unchecked((int)0xffffffff)
    }

    /// <summary>
    /// The numbering follows the native header one to one, so inserting or reordering members would
    /// change the value native code sees.
    /// </summary>
    public enum D2D1_BLEND_MODE
    {
        D2D1_BLEND_MODE_MULTIPLY = 0,
        D2D1_BLEND_MODE_SCREEN = 1,
        D2D1_BLEND_MODE_DARKEN = 2,
        D2D1_BLEND_MODE_LIGHTEN = 3,
        D2D1_BLEND_MODE_DISSOLVE = 4,
        D2D1_BLEND_MODE_COLOR_BURN = 5,
        D2D1_BLEND_MODE_LINEAR_BURN = 6,
        D2D1_BLEND_MODE_DARKER_COLOR = 7,
        D2D1_BLEND_MODE_LIGHTER_COLOR = 8,
        D2D1_BLEND_MODE_COLOR_DODGE = 9,
        D2D1_BLEND_MODE_LINEAR_DODGE = 10,
        D2D1_BLEND_MODE_OVERLAY = 11,
        D2D1_BLEND_MODE_SOFT_LIGHT = 12,
        D2D1_BLEND_MODE_HARD_LIGHT = 13,
        D2D1_BLEND_MODE_VIVID_LIGHT = 14,
        D2D1_BLEND_MODE_LINEAR_LIGHT = 15,
        D2D1_BLEND_MODE_PIN_LIGHT = 16,
        D2D1_BLEND_MODE_HARD_MIX = 17,
        D2D1_BLEND_MODE_DIFFERENCE = 18,
        D2D1_BLEND_MODE_EXCLUSION = 19,
        D2D1_BLEND_MODE_HUE = 20,
        D2D1_BLEND_MODE_SATURATION = 21,
        D2D1_BLEND_MODE_COLOR = 22,
        D2D1_BLEND_MODE_LUMINOSITY = 23,
        D2D1_BLEND_MODE_SUBTRACT = 24,
        D2D1_BLEND_MODE_DIVISION = 25,
        D2D1_BLEND_MODE_FORCE_DWORD = unchecked((int)0xffffffff)
    }

    /// <summary>
    /// Chooses whether sizes and coordinates are read as device-independent pixels or as physical
    /// pixels.
    /// </summary>
    public enum D2D1_UNIT_MODE
    {
        D2D1_UNIT_MODE_DIPS = 0,
        D2D1_UNIT_MODE_PIXELS = 1,
        D2D1_UNIT_MODE_FORCE_DWORD = unchecked((int)0xffffffff)
    }

    public enum D2D1_DASH_STYLE
    {
        D2D1_DASH_STYLE_SOLID = 0,
        D2D1_DASH_STYLE_DASH = 1,
        D2D1_DASH_STYLE_DOT = 2,
        D2D1_DASH_STYLE_DASH_DOT = 3,
        D2D1_DASH_STYLE_DASH_DOT_DOT = 4,
        D2D1_DASH_STYLE_CUSTOM = 5,
        D2D1_DASH_STYLE_FORCE_DWORD = unchecked((int)0xffffffff)
    }

    /// <summary>
    /// Starts at 1, so default(D2D1_ORIENTATION), which is 0, matches no named member.
    /// </summary>
    public enum D2D1_ORIENTATION
    {
        D2D1_ORIENTATION_DEFAULT = 1,
        D2D1_ORIENTATION_FLIP_HORIZONTAL = 2,
        D2D1_ORIENTATION_ROTATE_CLOCKWISE180 = 3,
        D2D1_ORIENTATION_ROTATE_CLOCKWISE180_FLIP_HORIZONTAL = 4,
        D2D1_ORIENTATION_ROTATE_CLOCKWISE90_FLIP_HORIZONTAL = 5,
        D2D1_ORIENTATION_ROTATE_CLOCKWISE270 = 6,
        D2D1_ORIENTATION_ROTATE_CLOCKWISE270_FLIP_HORIZONTAL = 7,
        D2D1_ORIENTATION_ROTATE_CLOCKWISE90 = 8,
        D2D1_ORIENTATION_FORCE_DWORD = unchecked((int)0xffffffff)
    }

    /// <summary>
    /// Sets an effect property from its raw bytes (d2d1effectauthor.h).
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate GlobalStructures.HRESULT PD2D1_PROPERTY_SET_FUNCTION(IntPtr effect, IntPtr data, uint dataSize);

    /// <summary>
    /// Reads an effect property into the given buffer; actualSize may be null (d2d1effectauthor.h).
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate GlobalStructures.HRESULT PD2D1_PROPERTY_GET_FUNCTION(IntPtr effect, IntPtr data, uint dataSize, out uint actualSize);

    /// <summary>
    /// Holds only native declarations and keeps no state.
    /// </summary>
    public static class D2DTools
    {
        /// <summary>
        /// Creates a Direct3D 11 device and its immediate context (d3d11.h). The device comes back as a raw
        /// IUnknown pointer so that callers can query it for the DXGI interfaces they need.
        /// </summary>
        [DllImport("D3D11.dll", CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern GlobalStructures.HRESULT D3D11CreateDevice(
            IDXGIAdapter pAdapter,
            DXGITools.D3D_DRIVER_TYPE DriverType,
            IntPtr Software,
            uint Flags,
            [In, MarshalAs(UnmanagedType.LPArray)] int[] pFeatureLevels,
            uint FeatureLevels,
            uint SDKVersion,
            out IntPtr ppDevice,
            out DXGITools.D3D_FEATURE_LEVEL pFeatureLevel,
            out ID3D11DeviceContext ppImmediateContext);
    }

    /// <summary>
    /// Bits combine with |, for example BGRA_SUPPORT | DEBUG is 0x22; since D3D11CreateDevice takes
    /// Flags as uint, the combined value is cast to uint.
    /// </summary>
    [Flags]
    public enum D3D11_CREATE_DEVICE_FLAG : uint
    {
        D3D11_CREATE_DEVICE_SINGLETHREADED = 0x1,
        D3D11_CREATE_DEVICE_DEBUG = 0x2,
        D3D11_CREATE_DEVICE_SWITCH_TO_REF = 0x4,
        D3D11_CREATE_DEVICE_PREVENT_INTERNAL_THREADING_OPTIMIZATIONS = 0x8,
        D3D11_CREATE_DEVICE_BGRA_SUPPORT = 0x20,
        D3D11_CREATE_DEVICE_DEBUGGABLE = 0x40,
        D3D11_CREATE_DEVICE_PREVENT_ALTERING_LAYER_SETTINGS_FROM_REGISTRY = 0x80,
        D3D11_CREATE_DEVICE_DISABLE_GPU_TIMEOUT = 0x100,
        D3D11_CREATE_DEVICE_VIDEO_SUPPORT = 0x800
    }

    /// <summary>
    /// Cast to uint for the SDKVersion argument of D3D11CreateDevice.
    /// </summary>
    public enum D3D11_SDK_VERSION : uint
    {
        D3D11_SDK_VERSION = 7
    }
}

namespace Direct2D
{
    /// <summary>
    /// UNKNOWN is 0, so an unset field of this type reads as unknown rather than as any real
    /// relation.
    /// </summary>
    public enum D2D1_GEOMETRY_RELATION
    {
        D2D1_GEOMETRY_RELATION_UNKNOWN = 0,
        D2D1_GEOMETRY_RELATION_DISJOINT = 1,
        D2D1_GEOMETRY_RELATION_IS_CONTAINED = 2,
        D2D1_GEOMETRY_RELATION_CONTAINS = 3,
        D2D1_GEOMETRY_RELATION_OVERLAP = 4,
        D2D1_GEOMETRY_RELATION_FORCE_DWORD = unchecked((int)0xffffffff)
    }
}
