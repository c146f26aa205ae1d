/*
 * Declares plain value structs that describe Direct2D geometry, brushes, render targets, SVG
 * attributes and image sources, with fields typed by the enums above and by point and rectangle
 * structs. They carry no methods; C# lays out struct fields sequentially by default, so each
 * struct's declaration order is its memory order and must not be changed. A default instance has
 * every field zeroed, so each enum field reads as its value-0 member.
 */
using System;

namespace Direct2D
{
    public struct D2D1_POINT_DESCRIPTION
    {
        public D2D1_POINT_2F point;

        public D2D1_POINT_2F unitTangentVector;

        public uint endSegment;

        public uint endFigure;

        public float lengthToEndSegment;
    }
    /// <summary>
    /// Both coordinates are unsigned, so subtracting a larger one wraps in unchecked code, e.g. 2u
    /// - 3u gives 4294967295.
    /// </summary>
    public struct D2D1_POINT_2U
    {
        public uint x;

        public uint y;
    }
    public struct D2D1_PRINT_CONTROL_PROPERTIES
    {
        public D2D1_PRINT_FONT_SUBSET_MODE fontSubset;
        float rasterDPI;
        D2D1_COLOR_SPACE colorSpace;
    }

    public struct D2D1_PROPERTY_BINDING
    {
        public string propertyName;
        public PD2D1_PROPERTY_SET_FUNCTION setFunction;
        public PD2D1_PROPERTY_GET_FUNCTION getFunction;
    }
    public struct D2D1_QUADRATIC_BEZIER_SEGMENT
    {
        public D2D1_POINT_2F point1;

        public D2D1_POINT_2F point2;
    }
    public struct D2D1_RADIAL_GRADIENT_BRUSH_PROPERTIES
    {
        public D2D1_POINT_2F center;

        public D2D1_POINT_2F gradientOriginOffset;

        public float radiusX;

        public float radiusY;
    }
    /// <summary>
    /// A default instance has type DEFAULT, usage NONE and every other field zeroed, including dpiX
    /// and dpiY at 0.0f.
    /// </summary>
    public struct D2D1_RENDER_TARGET_PROPERTIES
    {
        public D2D1_RENDER_TARGET_TYPE type;

        public D2D1_PIXEL_FORMAT pixelFormat;

        public float dpiX;

        public float dpiY;

        public D2D1_RENDER_TARGET_USAGE usage;

        public D2D1_FEATURE_LEVEL minLevel;
    }
    /// <summary>
    /// extents and extendModes are nint, so the struct's size and the offsets of the fields after
    /// extents differ between 32- and 64-bit processes.
    /// </summary>
    public struct D2D1_RESOURCE_TEXTURE_PROPERTIES
    {
        public nint extents;

        public uint dimensions;

        public D2D1_BUFFER_PRECISION bufferPrecision;

        public D2D1_CHANNEL_DEPTH channelDepth;

        public D2D1_FILTER filter;

        public nint extendModes;
    }

    public struct D2D1_ROUNDED_RECT
    {
        public D2D1_RECT_F rect;

        public float radiusX;

        public float radiusY;
    }
    public struct D2D1_SIMPLE_COLOR_PROFILE
    {
        public D2D1_POINT_2F redPrimary;

        public D2D1_POINT_2F greenPrimary;

        public D2D1_POINT_2F bluePrimary;

        public D2D1_POINT_2F whitePointXZ;

        public D2D1_GAMMA1 gamma;
    }
    public struct D2D1_STROKE_STYLE_PROPERTIES1
    {
        D2D1_CAP_STYLE startCap;
        D2D1_CAP_STYLE endCap;
        D2D1_CAP_STYLE dashCap;
        D2D1_LINE_JOIN lineJoin;
        float miterLimit;
        D2D1_DASH_STYLE dashStyle;
        float dashOffset;
        D2D1_STROKE_TRANSFORM_TYPE transformType;
    }
    public struct D2D1_SVG_LENGTH
    {
        public float value;

        public D2D1_SVG_LENGTH_UNITS units;
    }
    public struct D2D1_SVG_PRESERVE_ASPECT_RATIO
    {
        public bool defer;

        public D2D1_SVG_ASPECT_ALIGN align;

        public D2D1_SVG_ASPECT_SCALING meetOrSlice;
    }
    public struct D2D1_SVG_VIEWBOX
    {
        public float x;

        public float y;

        public float width;

        public float height;
    }
    public struct D2D1_TRANSFORMED_IMAGE_SOURCE_PROPERTIES
    {
        public D2D1_ORIENTATION orientation;

        public float scaleX;

        public float scaleY;

        public D2D1_INTERPOLATION_MODE interpolationMode;

        public D2D1_TRANSFORMED_IMAGE_SOURCE_OPTIONS options;
    }
    public struct D2D1_TRIANGLE
    {
        public D2D1_POINT_2F point1;

        public D2D1_POINT_2F point2;

        public D2D1_POINT_2F point3;
    }
}
