/*
 * Declares managed counterparts of Direct2D enumerations and structures so that values can pass
 * into native Direct2D calls unchanged. Each enum fixes its underlying type to a 32-bit int or
 * uint and gives each member its native numeric value, so casting a member to its underlying type
 * yields exactly the number the native API expects. Structs without a layout attribute use the C#
 * default sequential layout, so their field order is their native field order; the matrix struct
 * instead pins every offset explicitly. The types build on one another, with brush and layer
 * descriptions embedding extend modes, rectangles and matrices declared here or elsewhere.
 */
using System;

namespace Direct2D;

public enum D2D1_DISTANTDIFFUSE_SCALE_MODE: int
{
    D2D1_DISTANTDIFFUSE_SCALE_MODE_NEAREST_NEIGHBOR = 0,
    D2D1_DISTANTDIFFUSE_SCALE_MODE_LINEAR = 1,
    D2D1_DISTANTDIFFUSE_SCALE_MODE_CUBIC = 2,
    D2D1_DISTANTDIFFUSE_SCALE_MODE_MULTI_SAMPLE_LINEAR = 3,
    D2D1_DISTANTDIFFUSE_SCALE_MODE_ANISOTROPIC = 4,
    D2D1_DISTANTDIFFUSE_SCALE_MODE_HIGH_QUALITY_CUBIC = 5,
    /// <summary>
    /// The unchecked cast is needed because 0xFFFFFFFF exceeds int.MaxValue; the cast wraps it to
    /// -1, which keeps the same all-ones 32-bit pattern as the native sentinel that holds the enum
    /// at four bytes.
    /// </summary>
    D2D1_DISTANTDIFFUSE_SCALE_MODE_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public enum D2D1_DISTANTSPECULAR_SCALE_MODE: int
{
    D2D1_DISTANTSPECULAR_SCALE_MODE_NEAREST_NEIGHBOR = 0,
    D2D1_DISTANTSPECULAR_SCALE_MODE_LINEAR = 1,
    D2D1_DISTANTSPECULAR_SCALE_MODE_CUBIC = 2,
    D2D1_DISTANTSPECULAR_SCALE_MODE_MULTI_SAMPLE_LINEAR = 3,
    D2D1_DISTANTSPECULAR_SCALE_MODE_ANISOTROPIC = 4,
    D2D1_DISTANTSPECULAR_SCALE_MODE_HIGH_QUALITY_CUBIC = 5,
    D2D1_DISTANTSPECULAR_SCALE_MODE_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public enum D2D1_DPICOMPENSATION_INTERPOLATION_MODE: int
{
    D2D1_DPICOMPENSATION_INTERPOLATION_MODE_NEAREST_NEIGHBOR = 0,
	D2D1_DPICOMPENSATION_INTERPOLATION_MODE_LINEAR = 1,
	D2D1_DPICOMPENSATION_INTERPOLATION_MODE_CUBIC = 2,
	D2D1_DPICOMPENSATION_INTERPOLATION_MODE_MULTI_SAMPLE_LINEAR = 3,
	D2D1_DPICOMPENSATION_INTERPOLATION_MODE_ANISOTROPIC = 4,
	D2D1_DPICOMPENSATION_INTERPOLATION_MODE_HIGH_QUALITY_CUBIC = 5,
	D2D1_DPICOMPENSATION_INTERPOLATION_MODE_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

/// <summary>
/// Members are property indices of the DPI compensation effect, not flags, so they are used one at
/// a time and must keep their exact native values; the other *_PROP enums below follow the same
/// rule.
/// </summary>
public enum D2D1_DPICOMPENSATION_PROP: int
{
    D2D1_DPICOMPENSATION_PROP_INTERPOLATION_MODE = 0,
	D2D1_DPICOMPENSATION_PROP_BORDER_MODE = 1,
	D2D1_DPICOMPENSATION_PROP_INPUT_DPI = 2,
    D2D1_DPICOMPENSATION_PROP_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

/// <summary>
/// With the default sequential layout, field order is the native field order; moving a field would
/// shift every later field and corrupt data exchanged with Direct2D.
/// </summary>
public struct D2D1_DRAWING_STATE_DESCRIPTION
{
    public D2D1_ANTIALIAS_MODE antialiasMode;
	public D2D1_TEXT_ANTIALIAS_MODE textAntialiasMode;
	public ulong tag1;
	public ulong tag2;
	public D2D1_MATRIX_3X2_F transform;
}

/// <summary>
/// Repeats the five fields of D2D1_DRAWING_STATE_DESCRIPTION in the same order and appends
/// primitiveBlend and unitMode at the end, so the shared prefix lines up in memory with the older
/// struct.
/// </summary>
public struct D2D1_DRAWING_STATE_DESCRIPTION1
{
    D2D1_ANTIALIAS_MODE antialiasMode;
	D2D1_TEXT_ANTIALIAS_MODE textAntialiasMode;
	ulong tag1;
	ulong tag2;
	D2D1_MATRIX_3X2_F transform;
	D2D1_PRIMITIVE_BLEND primitiveBlend;
	D2D1_UNIT_MODE unitMode;
}

/// <summary>
/// Members are bit flags that combine with OR: NO_SNAP | CLIP gives 0x3, and adding
/// ENABLE_COLOR_FONT gives 0x7. NONE (0) leaves a combination unchanged, and FORCE_DWORD has every
/// bit set, so it is only a size sentinel and is never combined.
/// </summary>
public enum D2D1_DRAW_TEXT_OPTIONS: int
{
    D2D1_DRAW_TEXT_OPTIONS_NO_SNAP = 0x00000001,
	D2D1_DRAW_TEXT_OPTIONS_CLIP = 0x00000002,
	D2D1_DRAW_TEXT_OPTIONS_ENABLE_COLOR_FONT = 0x00000004,
	D2D1_DRAW_TEXT_OPTIONS_NONE = 0x00000000,
	D2D1_DRAW_TEXT_OPTIONS_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public enum D2D1_EDGEDETECTION_MODE: int
{
    D2D1_EDGEDETECTION_MODE_SOBEL = 0,
	D2D1_EDGEDETECTION_MODE_PREWITT = 1,
    D2D1_EDGEDETECTION_MODE_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public enum D2D1_EDGEDETECTION_PROP: int
{
    D2D1_EDGEDETECTION_PROP_STRENGTH = 0,
	D2D1_EDGEDETECTION_PROP_BLUR_RADIUS = 1,
	D2D1_EDGEDETECTION_PROP_MODE = 2,
	D2D1_EDGEDETECTION_PROP_OVERLAY_EDGES = 3,
	D2D1_EDGEDETECTION_PROP_ALPHA_MODE = 4,
    D2D1_EDGEDETECTION_PROP_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public struct D2D1_EFFECT_INPUT_DESCRIPTION
{
    public Direct2D.ID2D1Effect effect;
	uint inputIndex;
	D2D1_RECT_F inputRectangle;
}

/// <summary>
/// point is the centre and radiusX, radiusY are half-extents, so radiusX 10 and radiusY 5 describe
/// an ellipse 20 units wide and 10 units tall.
/// </summary>
public struct D2D1_ELLIPSE
{
    public D2D1_POINT_2F point;
	public float radiusX;
	public float radiusY;
}

public enum D2D1_EMBOSS_PROP: int
{
    D2D1_EMBOSS_PROP_HEIGHT = 0,
	D2D1_EMBOSS_PROP_DIRECTION = 1,
    D2D1_EMBOSS_PROP_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public enum D2D1_EXPOSURE_PROP: int
{
    D2D1_EXPOSURE_PROP_EXPOSURE_VALUE = 0,
    D2D1_EXPOSURE_PROP_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public enum D2D1_EXTEND_MODE: int
{
    D2D1_EXTEND_MODE_CLAMP = 0,
	D2D1_EXTEND_MODE_WRAP = 1,
	D2D1_EXTEND_MODE_MIRROR = 2,
    D2D1_EXTEND_MODE_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public struct D2D1_FACTORY_OPTIONS
{
    public D2D1_DEBUG_LEVEL debugLevel;
}

/// <summary>
/// Declared over uint, so FORCE_DWORD can be written as 0xFFFFFFFF directly; the int-based enums
/// need an unchecked cast that stores -1. Both forms have the same 32-bit pattern.
/// </summary>
public enum D2D1_FACTORY_TYPE: uint
{
    D2D1_FACTORY_TYPE_SINGLE_THREADED = 0,
	D2D1_FACTORY_TYPE_MULTI_THREADED = 1,
	D2D1_FACTORY_TYPE_FORCE_DWORD = 0xFFFFFFFF
}

public enum D2D1_FEATURE: uint
{
    D2D1_FEATURE_DOUBLES = 0,
	D2D1_FEATURE_D3D10_X_HARDWARE_OPTIONS = 1,
    D2D1_FEATURE_FORCE_DWORD = 0xFFFFFFFF
}

public struct D2D1_FEATURE_DATA_D3D10_X_HARDWARE_OPTIONS
{
    public bool computeShaders_Plus_RawAndStructuredBuffers_Via_Shader_4_x;
}

public struct D2D1_FEATURE_DATA_DOUBLES
{
    public bool doublePrecisionFloatShaderOps;
}

/// <summary>
/// The non-zero members are fixed native codes rather than a sequence, so they must never be
/// renumbered or compared by order.
/// </summary>
public enum D2D1_FEATURE_LEVEL: int
{
    D2D1_FEATURE_LEVEL_DEFAULT = 0,
	D2D1_FEATURE_LEVEL_9 = 0x9100,
	D2D1_FEATURE_LEVEL_10 = 0xa000,
	D2D1_FEATURE_LEVEL_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public enum D2D1_FIGURE_BEGIN: int
{
    D2D1_FIGURE_BEGIN_FILLED = 0,
	D2D1_FIGURE_BEGIN_HOLLOW = 1,
    D2D1_FIGURE_BEGIN_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public enum D2D1_FIGURE_END: int
{
    D2D1_FIGURE_END_OPEN = 0,
	D2D1_FIGURE_END_CLOSED = 1,
    D2D1_FIGURE_END_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public enum D2D1_FILL_MODE: int
{
    D2D1_FILL_MODE_ALTERNATE = 0,
	D2D1_FILL_MODE_WINDING = 1,
	D2D1_FILL_MODE_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

/// <summary>
/// Values are not contiguous (0, 1, 4, 5, 0x10 and so on), so a filter cannot be used as an array
/// index or reached by incrementing the previous member.
/// </summary>
public enum D2D1_FILTER: uint
{
    D2D1_FILTER_MIN_MAG_MIP_POINT = 0x00000000,
	D2D1_FILTER_MIN_MAG_POINT_MIP_LINEAR = 0x00000001,
	D2D1_FILTER_MIN_POINT_MAG_LINEAR_MIP_POINT = 0x00000004,
	D2D1_FILTER_MIN_POINT_MAG_MIP_LINEAR = 0x00000005,
	D2D1_FILTER_MIN_LINEAR_MAG_MIP_POINT = 0x00000010,
	D2D1_FILTER_MIN_LINEAR_MAG_POINT_MIP_LINEAR = 0x00000011,
	D2D1_FILTER_MIN_MAG_LINEAR_MIP_POINT = 0x00000014,
	D2D1_FILTER_MIN_MAG_MIP_LINEAR = 0x00000015,
	D2D1_FILTER_ANISOTROPIC = 0x00000055,
    D2D1_FILTER_FORCE_DWORD = 0xFFFFFFFF
}

public enum D2D1_FLOOD_PROP: int
{
    D2D1_FLOOD_PROP_COLOR = 0,
    D2D1_FLOOD_PROP_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public enum D2D1_GAMMA: int
{
    D2D1_GAMMA_2_2 = 0,
	D2D1_GAMMA_1_0 = 1,
    D2D1_GAMMA_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

/// <summary>
/// Keeps 0 and 1 in the same positions as D2D1_GAMMA and adds 2, so a cast between the two enums
/// only gives a matching value for 0 and 1.
/// </summary>
public enum D2D1_GAMMA1: int
{
    D2D1_GAMMA1_G22 = 0,
	D2D1_GAMMA1_G10 = 1,
	D2D1_GAMMA1_G2084 = 2,
    D2D1_GAMMA1_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public enum D2D1_GAUSSIANBLUR_OPTIMIZATION: int
{
    D2D1_GAUSSIANBLUR_OPTIMIZATION_SPEED = 0,
	D2D1_GAUSSIANBLUR_OPTIMIZATION_BALANCED = 1,
	D2D1_GAUSSIANBLUR_OPTIMIZATION_QUALITY = 2,
    D2D1_GAUSSIANBLUR_OPTIMIZATION_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public enum D2D1_GAUSSIANBLUR_PROP: int
{
    D2D1_GAUSSIANBLUR_PROP_STANDARD_DEVIATION = 0,
	D2D1_GAUSSIANBLUR_PROP_OPTIMIZATION = 1,
	D2D1_GAUSSIANBLUR_PROP_BORDER_MODE = 2,
    D2D1_GAUSSIANBLUR_PROP_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public enum D2D1_GEOMETRY_SIMPLIFICATION_OPTION: int
{
    D2D1_GEOMETRY_SIMPLIFICATION_OPTION_CUBICS_AND_LINES = 0,
	D2D1_GEOMETRY_SIMPLIFICATION_OPTION_LINES = 1,
    D2D1_GEOMETRY_SIMPLIFICATION_OPTION_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public struct D2D1_GRADIENT_STOP
{
    public float position;
	public D2D1_COLOR_F color;
}

public enum D2D1_HDRTONEMAP_DISPLAY_MODE: int
{
    D2D1_HDRTONEMAP_DISPLAY_MODE_SDR = 0,
	D2D1_HDRTONEMAP_DISPLAY_MODE_HDR = 1,
    D2D1_HDRTONEMAP_DISPLAY_MODE_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public enum D2D1_HDRTONEMAP_PROP: int
{
    D2D1_HDRTONEMAP_PROP_INPUT_MAX_LUMINANCE = 0,
	D2D1_HDRTONEMAP_PROP_OUTPUT_MAX_LUMINANCE = 1,
	D2D1_HDRTONEMAP_PROP_DISPLAY_MODE = 2,
    D2D1_HDRTONEMAP_PROP_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public enum D2D1_HIGHLIGHTSANDSHADOWS_INPUT_GAMMA: int
{
    D2D1_HIGHLIGHTSANDSHADOWS_INPUT_GAMMA_LINEAR = 0,
	D2D1_HIGHLIGHTSANDSHADOWS_INPUT_GAMMA_SRGB = 1,
    D2D1_HIGHLIGHTSANDSHADOWS_INPUT_GAMMA_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public enum D2D1_HIGHLIGHTSANDSHADOWS_PROP: int
{
    D2D1_HIGHLIGHTSANDSHADOWS_PROP_HIGHLIGHTS = 0,
	D2D1_HIGHLIGHTSANDSHADOWS_PROP_SHADOWS = 1,
	D2D1_HIGHLIGHTSANDSHADOWS_PROP_CLARITY = 2,
	D2D1_HIGHLIGHTSANDSHADOWS_PROP_INPUT_GAMMA = 3,
	D2D1_HIGHLIGHTSANDSHADOWS_PROP_MASK_BLUR_RADIUS = 4,
    D2D1_HIGHLIGHTSANDSHADOWS_PROP_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public enum D2D1_HISTOGRAM_PROP: int
{
    D2D1_HISTOGRAM_PROP_NUM_BINS = 0,
	D2D1_HISTOGRAM_PROP_CHANNEL_SELECT = 1,
	D2D1_HISTOGRAM_PROP_HISTOGRAM_OUTPUT = 2,
    D2D1_HISTOGRAM_PROP_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public enum D2D1_HUEROTATION_PROP: int
{
    D2D1_HUEROTATION_PROP_ANGLE = 0,
    D2D1_HUEROTATION_PROP_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public enum D2D1_HUETORGB_INPUT_COLOR_SPACE: int
{
    D2D1_HUETORGB_INPUT_COLOR_SPACE_HUE_SATURATION_VALUE = 0,
	D2D1_HUETORGB_INPUT_COLOR_SPACE_HUE_SATURATION_LIGHTNESS = 1,
    D2D1_HUETORGB_INPUT_COLOR_SPACE_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public enum D2D1_HUETORGB_PROP: int
{
    D2D1_HUETORGB_PROP_INPUT_COLOR_SPACE = 0,
    D2D1_HUETORGB_PROP_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public struct D2D1_HWND_RENDER_TARGET_PROPERTIES
{
    /// <summary>
    /// IntPtr is 4 bytes in a 32-bit process and 8 in a 64-bit one, so the size of this struct and
    /// the offsets of the fields after hwnd depend on process bitness.
    /// </summary>
    public IntPtr hwnd;
	public D2D1_SIZE_U pixelSize;
	public D2D1_PRESENT_OPTIONS presentOptions;
}

public struct D2D1_IMAGE_BRUSH_PROPERTIES
{
    public D2D1_RECT_F sourceRectangle;
	public D2D1_EXTEND_MODE extendModeX;
	public D2D1_EXTEND_MODE extendModeY;
	public D2D1_INTERPOLATION_MODE interpolationMode;
}

public enum D2D1_IMAGE_SOURCE_FROM_DXGI_OPTIONS: int
{
    D2D1_IMAGE_SOURCE_FROM_DXGI_OPTIONS_NONE = 0x00000000,
	D2D1_IMAGE_SOURCE_FROM_DXGI_OPTIONS_LOW_QUALITY_PRIMARY_CONVERSION = 0x00000001,
    D2D1_IMAGE_SOURCE_FROM_DXGI_OPTIONS_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

/// <summary>
/// Flags that combine with OR: RELEASE_SOURCE | CACHE_ON_DEMAND gives 0x3.
/// </summary>
public enum D2D1_IMAGE_SOURCE_LOADING_OPTIONS: int
{
    D2D1_IMAGE_SOURCE_LOADING_OPTIONS_NONE = 0x00000000,
	D2D1_IMAGE_SOURCE_LOADING_OPTIONS_RELEASE_SOURCE = 0x00000001,
	D2D1_IMAGE_SOURCE_LOADING_OPTIONS_CACHE_ON_DEMAND = 0x00000002,
    D2D1_IMAGE_SOURCE_LOADING_OPTIONS_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

/// <summary>
/// The three points form one cubic segment that continues from where the previous segment ended;
/// each point carries its own radius, so stroke width can vary along the segment.
/// </summary>
public struct D2D1_INK_BEZIER_SEGMENT
{
    public D2D1_INK_POINT point1;
	public D2D1_INK_POINT point2;
	public D2D1_INK_POINT point3;
}

public enum D2D1_INK_NIB_SHAPE: int
{
    D2D1_INK_NIB_SHAPE_ROUND = 0,
	D2D1_INK_NIB_SHAPE_SQUARE = 1,
    D2D1_INK_NIB_SHAPE_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public struct D2D1_INK_POINT
{
    public float x;
	public float y;
	public float radius;
}

public struct D2D1_INK_STYLE_PROPERTIES
{
    public D2D1_INK_NIB_SHAPE nibShape;
	public D2D1_MATRIX_3X2_F nibTransform;
}

public struct D2D1_INPUT_DESCRIPTION
{
    public D2D1_FILTER filter;
	public uint levelOfDetailCount;
}

/// <summary>
/// The string field makes this struct non-blittable, so it must go through runtime marshaling and
/// cannot be pinned and passed as raw memory.
/// </summary>
public struct D2D1_INPUT_ELEMENT_DESC
{
    public string semanticName;
	public uint semanticIndex;
	public DXGI.DXGI_FORMAT format;
	public uint inputSlot;
	public uint alignedByteOffset;
}

public enum D2D1_LAYER_OPTIONS: int
{
    D2D1_LAYER_OPTIONS_NONE = 0,
	D2D1_LAYER_OPTIONS_INITIALIZE_FOR_CLEARTYPE = 1,
    D2D1_LAYER_OPTIONS_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

/// <summary>
/// Flags that combine with OR: INITIALIZE_FROM_BACKGROUND | IGNORE_ALPHA gives 0x3.
/// </summary>
public enum D2D1_LAYER_OPTIONS1: int
{
    D2D1_LAYER_OPTIONS1_NONE = 0,
	D2D1_LAYER_OPTIONS1_INITIALIZE_FROM_BACKGROUND = 1,
	D2D1_LAYER_OPTIONS1_IGNORE_ALPHA = 2,
    D2D1_LAYER_OPTIONS1_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public struct D2D1_LAYER_PARAMETERS
{
    public D2D1_RECT_F contentBounds;
	/// <summary>
	/// geometricMask and opacityBrush hold raw native pointers rather than managed references, so
	/// this struct does not keep those objects alive. The caller must keep them alive for as long
	/// as the struct is in use, and the two IntPtr fields make the struct size depend on process
	/// bitness.
	/// </summary>
	public IntPtr geometricMask;
	public D2D1_ANTIALIAS_MODE maskAntialiasMode;
	public D2D1_MATRIX_3X2_F maskTransform;
	public float opacity;
	public IntPtr opacityBrush;
	public D2D1_LAYER_OPTIONS layerOptions;
}

public struct D2D1_LINEAR_GRADIENT_BRUSH_PROPERTIES
{
    public D2D1_POINT_2F startPoint;
	public D2D1_POINT_2F endPoint;
}

public enum D2D1_LINE_JOIN: int
{
    D2D1_LINE_JOIN_MITER = 0,
	D2D1_LINE_JOIN_BEVEL = 1,
	D2D1_LINE_JOIN_ROUND = 2,
	D2D1_LINE_JOIN_MITER_OR_BEVEL = 3,
    D2D1_LINE_JOIN_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public enum D2D1_LOOKUPTABLE3D_PROP: int
{
    D2D1_LOOKUPTABLE3D_PROP_LUT = 0,
	D2D1_LOOKUPTABLE3D_PROP_ALPHA_MODE = 1,
    D2D1_LOOKUPTABLE3D_PROP_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public struct D2D1_MAPPED_RECT
{
    /// <summary>
    /// Byte distance from the start of one row to the start of the next; row y begins at bits + y *
    /// pitch, so pitch 1024 puts row 3 at bits + 3072. Rows should be stepped by pitch, not by
    /// width times pixel size.
    /// </summary>
    public uint pitch;
	public IntPtr bits;
};

/// <summary>
/// Flags that combine with OR: READ | WRITE gives 0x3, and DISCARD (4) occupies a separate bit.
/// </summary>
public enum D2D1_MAP_OPTIONS: int
{
    D2D1_MAP_OPTIONS_NONE = 0,
	D2D1_MAP_OPTIONS_READ = 1,
	D2D1_MAP_OPTIONS_WRITE = 2,
	D2D1_MAP_OPTIONS_DISCARD = 4,
    D2D1_MAP_OPTIONS_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

/// <summary>
/// Six 4-byte floats at offsets 0 to 20 give Size 24. The layout is row-major: _11 and _12 form the
/// first row, _21 and _22 the second, and _31 and _32 the translation row. A point (x, y) maps to
/// (x*_11 + y*_21 + _31, x*_12 + y*_22 + _32), so with _11 = _22 = 1, _31 = 5 and _32 = 7, the
/// point (1, 2) maps to (6, 9).
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Size=24)]
public struct D2D1_MATRIX_3X2_F_STRUCT {
	[System.Runtime.InteropServices.FieldOffset(0)]
	public float _11;
	[System.Runtime.InteropServices.FieldOffset(4)]
	public float _12;
	[System.Runtime.InteropServices.FieldOffset(8)]
	public float _21;
	[System.Runtime.InteropServices.FieldOffset(12)]
	public float _22;
	[System.Runtime.InteropServices.FieldOffset(16)]
	public float _31;
	[System.Runtime.InteropServices.FieldOffset(20)]
	public float _32;
};

public enum D2D1_MORPHOLOGY_MODE: int
{
    D2D1_MORPHOLOGY_MODE_ERODE = 0,
	D2D1_MORPHOLOGY_MODE_DILATE = 1,
    D2D1_MORPHOLOGY_MODE_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public enum D2D1_MORPHOLOGY_PROP: int
{
    D2D1_MORPHOLOGY_PROP_MODE = 0,
	D2D1_MORPHOLOGY_PROP_WIDTH = 1,
	D2D1_MORPHOLOGY_PROP_HEIGHT = 2,
    D2D1_MORPHOLOGY_PROP_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public enum D2D1_OPACITYMETADATA_PROP: int
{
    D2D1_OPACITYMETADATA_PROP_INPUT_OPAQUE_RECT = 0,
    D2D1_OPACITYMETADATA_PROP_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public enum D2D1_OPACITY_MASK_CONTENT: int
{
    D2D1_OPACITY_MASK_CONTENT_GRAPHICS = 0,
	D2D1_OPACITY_MASK_CONTENT_TEXT_NATURAL = 1,
	D2D1_OPACITY_MASK_CONTENT_TEXT_GDI_COMPATIBLE = 2,
    D2D1_OPACITY_MASK_CONTENT_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public enum D2D1_OPACITY_PROP: int
{
    D2D1_OPACITY_PROP_OPACITY = 0,
    D2D1_OPACITY_PROP_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

public enum D2D1_PATCH_EDGE_MODE: int
{
    D2D1_PATCH_EDGE_MODE_ALIASED = 0,
	D2D1_PATCH_EDGE_MODE_ANTIALIASED = 1,
	D2D1_PATCH_EDGE_MODE_ALIASED_INFLATED = 2,
    D2D1_PATCH_EDGE_MODE_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

/// <summary>
/// Flags that combine with OR: FORCE_UNSTROKED | FORCE_ROUND_LINE_JOIN gives 0x3, and NONE (0) sets
/// neither behaviour.
/// </summary>
public enum D2D1_PATH_SEGMENT: int
{
    D2D1_PATH_SEGMENT_NONE = 0x00000000,
	D2D1_PATH_SEGMENT_FORCE_UNSTROKED = 0x00000001,
	D2D1_PATH_SEGMENT_FORCE_ROUND_LINE_JOIN = 0x00000002,
    D2D1_PATH_SEGMENT_FORCE_DWORD = unchecked((int)0xFFFFFFFF)
}

/// <summary>
/// Pairs a DXGI format with an alpha mode; the two fields are read together, so the same format can
/// be read differently depending on alphaMode.
/// </summary>
public struct D2D1_PIXEL_FORMAT
{
    public DXGI.DXGI_FORMAT format;
    public D2D1_ALPHA_MODE alphaMode;
}
