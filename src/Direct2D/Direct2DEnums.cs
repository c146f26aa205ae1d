/*
 * Declares the enumerations whose numbers Direct2D reads in place of names: effect property
 * indices, scaling and interpolation modes, SVG attribute and path kinds, and render target, print
 * and present options, several of which are field types of the structs in this namespace. Each
 * enum ends with a FORCE_DWORD member whose 32 bits are all set, written -1 in the int-backed
 * enums and 4294967295u in the uint-backed ones, which is the same bit pattern. No code or state
 * lives here, so the one rule to keep is that every member value stays exactly as written.
 */
namespace Direct2D;

/// <summary>
/// Backed by uint, like D2D1_RENDERING_PRIORITY and the SVG enums, so its FORCE_DWORD is spelled
/// 4294967295u; the enums left at the default int backing write -1 instead, and both kinds take
/// four bytes, so a field of either kind has the same size in a struct.
/// </summary>
public enum D2D1_PIXEL_OPTIONS : uint
{
    D2D1_PIXEL_OPTIONS_NONE = 0u,
    D2D1_PIXEL_OPTIONS_TRIVIAL_SAMPLING = 1u,
    D2D1_PIXEL_OPTIONS_FORCE_DWORD = 4294967295u
}
/// <summary>
/// The four point and spot diffuse and specular scale modes and D2D1_SCALE_INTERPOLATION_MODE give
/// the same six suffixes the same values 0 through 5, so casting between them maps each member to
/// the one with the same suffix, e.g. CUBIC is 2 in each; D2D1_STRAIGHTEN_SCALE_MODE shares the
/// first five but has no value 5.
/// </summary>
public enum D2D1_POINTDIFFUSE_SCALE_MODE
{
    D2D1_POINTDIFFUSE_SCALE_MODE_NEAREST_NEIGHBOR = 0,
    D2D1_POINTDIFFUSE_SCALE_MODE_LINEAR = 1,
    D2D1_POINTDIFFUSE_SCALE_MODE_CUBIC = 2,
    D2D1_POINTDIFFUSE_SCALE_MODE_MULTI_SAMPLE_LINEAR = 3,
    D2D1_POINTDIFFUSE_SCALE_MODE_ANISOTROPIC = 4,
    D2D1_POINTDIFFUSE_SCALE_MODE_HIGH_QUALITY_CUBIC = 5,
    D2D1_POINTDIFFUSE_SCALE_MODE_FORCE_DWORD = -1
}
public enum D2D1_POINTSPECULAR_SCALE_MODE
{
    D2D1_POINTSPECULAR_SCALE_MODE_NEAREST_NEIGHBOR = 0,
    D2D1_POINTSPECULAR_SCALE_MODE_LINEAR = 1,
    D2D1_POINTSPECULAR_SCALE_MODE_CUBIC = 2,
    D2D1_POINTSPECULAR_SCALE_MODE_MULTI_SAMPLE_LINEAR = 3,
    D2D1_POINTSPECULAR_SCALE_MODE_ANISOTROPIC = 4,
    D2D1_POINTSPECULAR_SCALE_MODE_HIGH_QUALITY_CUBIC = 5,
    D2D1_POINTSPECULAR_SCALE_MODE_FORCE_DWORD = -1
}
/// <summary>
/// Like the other _PROP enums, members count up from 0 in declaration order and each value is a
/// positional property index, here 0, 1 and 2 for the red, green and blue counts; inserting a
/// member anywhere but just before FORCE_DWORD would shift the index of every member after it.
/// </summary>
public enum D2D1_POSTERIZE_PROP
{
    D2D1_POSTERIZE_PROP_RED_VALUE_COUNT = 0,
    D2D1_POSTERIZE_PROP_GREEN_VALUE_COUNT = 1,
    D2D1_POSTERIZE_PROP_BLUE_VALUE_COUNT = 2,
    D2D1_POSTERIZE_PROP_FORCE_DWORD = -1
}
/// <summary>Options to use when a Direct2D render target's Present method is called.</summary>
public enum D2D1_PRESENT_OPTIONS
{
    /// <summary>Default option. No options have been specified.</summary>
    D2D1_PRESENT_OPTIONS_NONE = 0x00000000,

    /// <summary>The contents are preserved after Present is called. Choosing this option could reduce performance because on some display drivers it requires the display to be recomposed. Presents are queued until the window is able to update (occluded windows do not update). Direct2D will try to schedule an asynchronous DWM composition to update the window. This option should be used only for applications such as Windows Journal that require the ability to read the window's contents after calling ID2D1RenderTarget::Present.</summary>
    D2D1_PRESENT_OPTIONS_RETAIN_CONTENTS = 0x00000001,

    /// <summary>The result is immediately made visible. Otherwise, present is performed the next time a WM_PAINT message is received. Ignored for non-WM_PAINT usage on Windows 7 and newer operating systems. Choosing this option could reduce performance because on some display drivers it requires the display to be recomposed.</summary>
    D2D1_PRESENT_OPTIONS_IMMEDIATELY = 0x00000002,

    /// <summary>
    /// The two option values 1 and 2 sit in separate bits, so they can be combined as 1 | 2 = 3;
    /// the enum carries no Flags attribute, so that combined value must be built by casting and
    /// prints as the number 3 rather than as member names.
    /// </summary>
    D2D1_PRESENT_OPTIONS_FORCE_DWORD = -1
}
public enum D2D1_PRIMITIVE_BLEND
{
    D2D1_PRIMITIVE_BLEND_SOURCE_OVER = 0,
    D2D1_PRIMITIVE_BLEND_COPY = 1,
    D2D1_PRIMITIVE_BLEND_MIN = 2,
    D2D1_PRIMITIVE_BLEND_ADD = 3,
    D2D1_PRIMITIVE_BLEND_MAX = 4,
    D2D1_PRIMITIVE_BLEND_FORCE_DWORD = -1
}
/// <summary>Describes a font subsetting mode.</summary>
public enum D2D1_PRINT_FONT_SUBSET_MODE
{
    /// <summary>Appropriate subsetting is selected based on the target file type.</summary>
    D2D1_PRINT_FONT_SUBSET_MODE_DEFAULT = 0,

    /// <summary>The font is subset for each page that uses it.</summary>
    D2D1_PRINT_FONT_SUBSET_MODE_EACHPAGE = 1,

    /// <summary>Complete font files are embedded.</summary>
    D2D1_PRINT_FONT_SUBSET_MODE_NONE = 2,

    /// <summary>
    /// DEFAULT is 0, so a D2D1_PRINT_CONTROL_PROPERTIES left at its default value has fontSubset
    /// set to DEFAULT; EACHPAGE and NONE follow as 1 and 2.
    /// </summary>
    D2D1_PRINT_FONT_SUBSET_MODE_FORCE_DWORD = -1
}
/// <summary>
/// The 19 real types run without gaps from UNKNOWN = 0 to COLOR_CONTEXT = 18, so a raw value names
/// one of them exactly when it lies in 0..18; anything else, such as FORCE_DWORD's -1, names no
/// type, and a zeroed value reads as UNKNOWN.
/// </summary>
public enum D2D1_PROPERTY_TYPE
{
    D2D1_PROPERTY_TYPE_UNKNOWN = 0,
    D2D1_PROPERTY_TYPE_STRING = 1,
    D2D1_PROPERTY_TYPE_BOOL = 2,
    D2D1_PROPERTY_TYPE_UINT32 = 3,
    D2D1_PROPERTY_TYPE_INT32 = 4,
    D2D1_PROPERTY_TYPE_FLOAT = 5,
    D2D1_PROPERTY_TYPE_VECTOR2 = 6,
    D2D1_PROPERTY_TYPE_VECTOR3 = 7,
    D2D1_PROPERTY_TYPE_VECTOR4 = 8,
    D2D1_PROPERTY_TYPE_BLOB = 9,
    D2D1_PROPERTY_TYPE_IUNKNOWN = 10,
    D2D1_PROPERTY_TYPE_ENUM = 11,
    D2D1_PROPERTY_TYPE_ARRAY = 12,
    D2D1_PROPERTY_TYPE_CLSID = 13,
    D2D1_PROPERTY_TYPE_MATRIX_3X2 = 14,
    D2D1_PROPERTY_TYPE_MATRIX_4X3 = 15,
    D2D1_PROPERTY_TYPE_MATRIX_4X4 = 16,
    D2D1_PROPERTY_TYPE_MATRIX_5X4 = 17,
    D2D1_PROPERTY_TYPE_COLOR_CONTEXT = 18,
    D2D1_PROPERTY_TYPE_FORCE_DWORD = -1
}
public enum D2D1_RENDERING_PRIORITY : uint
{
    D2D1_RENDERING_PRIORITY_NORMAL = 0u,
    D2D1_RENDERING_PRIORITY_LOW = 1u,
    D2D1_RENDERING_PRIORITY_FORCE_DWORD = 4294967295u
}
public enum D2D1_RENDER_TARGET_TYPE 
{
    /// <summary>Direct2D will select hardware if a hardware driver exists; otherwise, software will be chosen.</summary>
    D2D1_RENDER_TARGET_TYPE_DEFAULT = 0,

    /// <summary>Direct2D will render using the Windows Advanced Rasterization Platform (WARP). WARP provides high-performance software rasterization that is functionally-equivalent to Direct3D 10.1.</summary>
    D2D1_RENDER_TARGET_TYPE_SOFTWARE = 1,

    /// <summary>Direct2D will render using the GPU.</summary>
    D2D1_RENDER_TARGET_TYPE_HARDWARE = 2,

    D2D1_RENDER_TARGET_TYPE_FORCE_DWORD = -1
}
/// <summary>
/// NONE is 0 and the two usages are the separate bits 1 and 2, so they can be joined as 3 by a
/// cast; as with the present options, no Flags attribute is declared.
/// </summary>
public enum D2D1_RENDER_TARGET_USAGE
{
    D2D1_RENDER_TARGET_USAGE_NONE = 0,
    D2D1_RENDER_TARGET_USAGE_FORCE_BITMAP_REMOTING = 1,
    D2D1_RENDER_TARGET_USAGE_GDI_COMPATIBLE = 2,
    D2D1_RENDER_TARGET_USAGE_FORCE_DWORD = -1
}
public enum D2D1_RGBTOHUE_OUTPUT_COLOR_SPACE
{
    D2D1_RGBTOHUE_OUTPUT_COLOR_SPACE_HUE_SATURATION_VALUE = 0,
    D2D1_RGBTOHUE_OUTPUT_COLOR_SPACE_HUE_SATURATION_LIGHTNESS = 1,
    D2D1_RGBTOHUE_OUTPUT_COLOR_SPACE_FORCE_DWORD = -1
}
public enum D2D1_RGBTOHUE_PROP
{
    D2D1_RGBTOHUE_PROP_OUTPUT_COLOR_SPACE = 0,
    D2D1_RGBTOHUE_PROP_FORCE_DWORD = -1
}
public enum D2D1_SATURATION_PROP
{
    D2D1_SATURATION_PROP_SATURATION = 0,
    D2D1_SATURATION_PROP_FORCE_DWORD = -1
}
public enum D2D1_SCALE_INTERPOLATION_MODE
{
    D2D1_SCALE_INTERPOLATION_MODE_NEAREST_NEIGHBOR = 0,
    D2D1_SCALE_INTERPOLATION_MODE_LINEAR = 1,
    D2D1_SCALE_INTERPOLATION_MODE_CUBIC = 2,
    D2D1_SCALE_INTERPOLATION_MODE_MULTI_SAMPLE_LINEAR = 3,
    D2D1_SCALE_INTERPOLATION_MODE_ANISOTROPIC = 4,
    D2D1_SCALE_INTERPOLATION_MODE_HIGH_QUALITY_CUBIC = 5,
    D2D1_SCALE_INTERPOLATION_MODE_FORCE_DWORD = -1
}
/// <summary>
/// The five indices 0 through 4 address scale, center point, interpolation mode, border mode and
/// sharpness in that order; INTERPOLATION_MODE here is index 2, which has no tie to
/// D2D1_SCALE_INTERPOLATION_MODE, where 2 means CUBIC.
/// </summary>
public enum D2D1_SCALE_PROP
{
    D2D1_SCALE_PROP_SCALE = 0,
    D2D1_SCALE_PROP_CENTER_POINT = 1,
    D2D1_SCALE_PROP_INTERPOLATION_MODE = 2,
    D2D1_SCALE_PROP_BORDER_MODE = 3,
    D2D1_SCALE_PROP_SHARPNESS = 4,
    D2D1_SCALE_PROP_FORCE_DWORD = -1
}
public enum D2D1_SEPIA_PROP
{
    D2D1_SEPIA_PROP_INTENSITY = 0,
    D2D1_SEPIA_PROP_ALPHA_MODE = 1,
    D2D1_SEPIA_PROP_FORCE_DWORD = -1
}
/// <summary>
/// SPEED is 0, so a zeroed value picks speed; BALANCED and QUALITY follow as 1 and 2.
/// </summary>
public enum D2D1_SHADOW_OPTIMIZATION
{
    D2D1_SHADOW_OPTIMIZATION_SPEED = 0,
    D2D1_SHADOW_OPTIMIZATION_BALANCED = 1,
    D2D1_SHADOW_OPTIMIZATION_QUALITY = 2,
    D2D1_SHADOW_OPTIMIZATION_FORCE_DWORD = -1
}
public enum D2D1_SHADOW_PROP
{
    D2D1_SHADOW_PROP_BLUR_STANDARD_DEVIATION = 0,
    D2D1_SHADOW_PROP_COLOR = 1,
    D2D1_SHADOW_PROP_OPTIMIZATION = 2,
    D2D1_SHADOW_PROP_FORCE_DWORD = -1
}
public enum D2D1_SHARPEN_PROP
{
    D2D1_SHARPEN_PROP_SHARPNESS = 0,
    D2D1_SHARPEN_PROP_THRESHOLD = 1,
    D2D1_SHARPEN_PROP_FORCE_DWORD = -1
}
public enum D2D1_SPOTDIFFUSE_SCALE_MODE
{
    D2D1_SPOTDIFFUSE_SCALE_MODE_NEAREST_NEIGHBOR = 0,
    D2D1_SPOTDIFFUSE_SCALE_MODE_LINEAR = 1,
    D2D1_SPOTDIFFUSE_SCALE_MODE_CUBIC = 2,
    D2D1_SPOTDIFFUSE_SCALE_MODE_MULTI_SAMPLE_LINEAR = 3,
    D2D1_SPOTDIFFUSE_SCALE_MODE_ANISOTROPIC = 4,
    D2D1_SPOTDIFFUSE_SCALE_MODE_HIGH_QUALITY_CUBIC = 5,
    D2D1_SPOTDIFFUSE_SCALE_MODE_FORCE_DWORD = -1
}
public enum D2D1_SPOTSPECULAR_SCALE_MODE
{
    D2D1_SPOTSPECULAR_SCALE_MODE_NEAREST_NEIGHBOR = 0,
    D2D1_SPOTSPECULAR_SCALE_MODE_LINEAR = 1,
    D2D1_SPOTSPECULAR_SCALE_MODE_CUBIC = 2,
    D2D1_SPOTSPECULAR_SCALE_MODE_MULTI_SAMPLE_LINEAR = 3,
    D2D1_SPOTSPECULAR_SCALE_MODE_ANISOTROPIC = 4,
    D2D1_SPOTSPECULAR_SCALE_MODE_HIGH_QUALITY_CUBIC = 5,
    D2D1_SPOTSPECULAR_SCALE_MODE_FORCE_DWORD = -1
}
public enum D2D1_SPRITE_OPTIONS 
{
    D2D1_SPRITE_OPTIONS_NONE = 0,
    D2D1_SPRITE_OPTIONS_CLAMP_TO_SOURCE_RECTANGLE = 1,
    D2D1_SPRITE_OPTIONS_FORCE_DWORD = -1
}
public enum D2D1_STRAIGHTEN_PROP
{
    D2D1_STRAIGHTEN_PROP_ANGLE = 0,
    D2D1_STRAIGHTEN_PROP_MAINTAIN_SIZE = 1,
    D2D1_STRAIGHTEN_PROP_SCALE_MODE = 2,
    D2D1_STRAIGHTEN_PROP_FORCE_DWORD = -1
}
/// <summary>
/// Stops at ANISOTROPIC = 4; a value of 5 cast from one of the other scale-mode enums, where it
/// means HIGH_QUALITY_CUBIC, names no member here.
/// </summary>
public enum D2D1_STRAIGHTEN_SCALE_MODE
{
    D2D1_STRAIGHTEN_SCALE_MODE_NEAREST_NEIGHBOR = 0,
    D2D1_STRAIGHTEN_SCALE_MODE_LINEAR = 1,
    D2D1_STRAIGHTEN_SCALE_MODE_CUBIC = 2,
    D2D1_STRAIGHTEN_SCALE_MODE_MULTI_SAMPLE_LINEAR = 3,
    D2D1_STRAIGHTEN_SCALE_MODE_ANISOTROPIC = 4,
    D2D1_STRAIGHTEN_SCALE_MODE_FORCE_DWORD = -1
}
public enum D2D1_SWEEP_DIRECTION
{
    D2D1_SWEEP_DIRECTION_COUNTER_CLOCKWISE = 0,
    D2D1_SWEEP_DIRECTION_CLOCKWISE = 1,
    D2D1_SWEEP_DIRECTION_FORCE_DWORD = -1
}
public enum D2D1_TEMPERATUREANDTINT_PROP
{
    D2D1_TEMPERATUREANDTINT_PROP_TEMPERATURE = 0,
    D2D1_TEMPERATUREANDTINT_PROP_TINT = 1,
    D2D1_TEMPERATUREANDTINT_PROP_FORCE_DWORD = -1
}

public enum D2D1_TEXT_ANTIALIAS_MODE
{
    D2D1_TEXT_ANTIALIAS_MODE_DEFAULT = 0,
    D2D1_TEXT_ANTIALIAS_MODE_CLEARTYPE = 1,
    D2D1_TEXT_ANTIALIAS_MODE_GRAYSCALE = 2,
    D2D1_TEXT_ANTIALIAS_MODE_ALIASED = 3,
    D2D1_TEXT_ANTIALIAS_MODE_FORCE_DWORD = -1
}
public enum D2D1_TILE_PROP
{
    D2D1_TILE_PROP_RECT = 0,
    D2D1_TILE_PROP_FORCE_DWORD = -1
}
public enum D2D1_TINT_PROP
{
    D2D1_TINT_PROP_COLOR = 0,
    D2D1_TINT_PROP_CLAMP_OUTPUT = 1,
    D2D1_TINT_PROP_FORCE_DWORD = -1
}
public enum D2D1_TRANSFORMED_IMAGE_SOURCE_OPTIONS
{
    D2D1_TRANSFORMED_IMAGE_SOURCE_OPTIONS_NONE = 0,
    D2D1_TRANSFORMED_IMAGE_SOURCE_OPTIONS_DISABLE_DPI_SCALE = 1,
    D2D1_TRANSFORMED_IMAGE_SOURCE_OPTIONS_FORCE_DWORD = -1
}
/// <summary>
/// Values 1 through 9 lay out a three-by-three grid: with MIN, MID and MAX counted as 0, 1 and 2,
/// value - 1 equals 3 times the Y position plus the X position, e.g. X_MAX_Y_MID is 3 * 1 + 2 + 1 =
/// 6; NONE is 0 and lies outside the grid.
/// </summary>
public enum D2D1_SVG_ASPECT_ALIGN : uint
{
    D2D1_SVG_ASPECT_ALIGN_NONE = 0u,
    D2D1_SVG_ASPECT_ALIGN_X_MIN_Y_MIN = 1u,
    D2D1_SVG_ASPECT_ALIGN_X_MID_Y_MIN = 2u,
    D2D1_SVG_ASPECT_ALIGN_X_MAX_Y_MIN = 3u,
    D2D1_SVG_ASPECT_ALIGN_X_MIN_Y_MID = 4u,
    D2D1_SVG_ASPECT_ALIGN_X_MID_Y_MID = 5u,
    D2D1_SVG_ASPECT_ALIGN_X_MAX_Y_MID = 6u,
    D2D1_SVG_ASPECT_ALIGN_X_MIN_Y_MAX = 7u,
    D2D1_SVG_ASPECT_ALIGN_X_MID_Y_MAX = 8u,
    D2D1_SVG_ASPECT_ALIGN_X_MAX_Y_MAX = 9u,
    D2D1_SVG_ASPECT_ALIGN_FORCE_DWORD = 4294967295u
}
/// <summary>
/// MEET is 0, so a zeroed D2D1_SVG_PRESERVE_ASPECT_RATIO gets meet scaling together with NONE
/// alignment and defer false.
/// </summary>
public enum D2D1_SVG_ASPECT_SCALING : uint
{
    D2D1_SVG_ASPECT_SCALING_MEET = 0u,
    D2D1_SVG_ASPECT_SCALING_SLICE = 1u,
    D2D1_SVG_ASPECT_SCALING_FORCE_DWORD = 4294967295u
}
public enum D2D1_SVG_ATTRIBUTE_POD_TYPE : uint
{
    D2D1_SVG_ATTRIBUTE_POD_TYPE_FLOAT = 0u,
    D2D1_SVG_ATTRIBUTE_POD_TYPE_COLOR = 1u,
    D2D1_SVG_ATTRIBUTE_POD_TYPE_FILL_MODE = 2u,
    D2D1_SVG_ATTRIBUTE_POD_TYPE_DISPLAY = 3u,
    D2D1_SVG_ATTRIBUTE_POD_TYPE_OVERFLOW = 4u,
    D2D1_SVG_ATTRIBUTE_POD_TYPE_LINE_CAP = 5u,
    D2D1_SVG_ATTRIBUTE_POD_TYPE_LINE_JOIN = 6u,
    D2D1_SVG_ATTRIBUTE_POD_TYPE_VISIBILITY = 7u,
    D2D1_SVG_ATTRIBUTE_POD_TYPE_MATRIX = 8u,
    D2D1_SVG_ATTRIBUTE_POD_TYPE_UNIT_TYPE = 9u,
    D2D1_SVG_ATTRIBUTE_POD_TYPE_EXTEND_MODE = 10u,
    D2D1_SVG_ATTRIBUTE_POD_TYPE_PRESERVE_ASPECT_RATIO = 11u,
    D2D1_SVG_ATTRIBUTE_POD_TYPE_VIEWBOX = 12u,
    D2D1_SVG_ATTRIBUTE_POD_TYPE_LENGTH = 13u,
    D2D1_SVG_ATTRIBUTE_POD_TYPE_FORCE_DWORD = 4294967295u
}
public enum D2D1_SVG_ATTRIBUTE_STRING_TYPE : uint
{
    D2D1_SVG_ATTRIBUTE_STRING_TYPE_SVG = 0u,
    D2D1_SVG_ATTRIBUTE_STRING_TYPE_ID = 1u,
    D2D1_SVG_ATTRIBUTE_STRING_TYPE_FORCE_DWORD = 4294967295u
}
public enum D2D1_SVG_DISPLAY : uint
{
    D2D1_SVG_DISPLAY_INLINE = 0u,
    D2D1_SVG_DISPLAY_NONE = 1u,
    D2D1_SVG_DISPLAY_FORCE_DWORD = 4294967295u
}
public enum D2D1_SVG_LENGTH_UNITS : uint
{
    D2D1_SVG_LENGTH_UNITS_NUMBER = 0u,
    D2D1_SVG_LENGTH_UNITS_PERCENTAGE = 1u,
    D2D1_SVG_LENGTH_UNITS_FORCE_DWORD = 4294967295u
}
public enum D2D1_SVG_LINE_CAP : uint
{
    D2D1_SVG_LINE_CAP_BUTT = 0u,
    D2D1_SVG_LINE_CAP_SQUARE = 1u,
    D2D1_SVG_LINE_CAP_ROUND = 2u,
    D2D1_SVG_LINE_CAP_FORCE_DWORD = 4294967295u
}
/// <summary>
/// Numeric order differs from declaration order: BEVEL is 1, ROUND 2 and MITER 3, and no member is
/// 0, so a zeroed value names no member; convert by value, never by position in the list.
/// </summary>
public enum D2D1_SVG_LINE_JOIN : uint
{
    D2D1_SVG_LINE_JOIN_BEVEL = 1u,
    D2D1_SVG_LINE_JOIN_MITER = 3u,
    D2D1_SVG_LINE_JOIN_ROUND = 2u,
    D2D1_SVG_LINE_JOIN_FORCE_DWORD = 4294967295u
}
public enum D2D1_SVG_OVERFLOW : uint
{
    D2D1_SVG_OVERFLOW_VISIBLE = 0u,
    D2D1_SVG_OVERFLOW_HIDDEN = 1u,
    D2D1_SVG_OVERFLOW_FORCE_DWORD = 4294967295u
}
/// <summary>
/// Each URI_ value is its plain counterpart plus 4: NONE 0 becomes URI_NONE 4, COLOR 1 becomes
/// URI_COLOR 5 and CURRENT_COLOR 2 becomes URI_CURRENT_COLOR 6, while URI itself is 3.
/// </summary>
public enum D2D1_SVG_PAINT_TYPE : uint
{
    D2D1_SVG_PAINT_TYPE_NONE = 0u,
    D2D1_SVG_PAINT_TYPE_COLOR = 1u,
    D2D1_SVG_PAINT_TYPE_CURRENT_COLOR = 2u,
    D2D1_SVG_PAINT_TYPE_URI = 3u,
    D2D1_SVG_PAINT_TYPE_URI_NONE = 4u,
    D2D1_SVG_PAINT_TYPE_URI_COLOR = 5u,
    D2D1_SVG_PAINT_TYPE_URI_CURRENT_COLOR = 6u,
    D2D1_SVG_PAINT_TYPE_FORCE_DWORD = 4294967295u
}
/// <summary>
/// After CLOSE_PATH = 0, commands come in pairs where the absolute form is odd and the relative
/// form is the next even number, e.g. LINE_ABSOLUTE 3 and LINE_RELATIVE 4, so value &amp; 1 tells
/// the two apart for any value from 1 to 18 and value + 1 turns an absolute command into its
/// relative one.
/// </summary>
public enum D2D1_SVG_PATH_COMMAND : uint
{
    D2D1_SVG_PATH_COMMAND_CLOSE_PATH = 0u,
    D2D1_SVG_PATH_COMMAND_MOVE_ABSOLUTE = 1u,
    D2D1_SVG_PATH_COMMAND_MOVE_RELATIVE = 2u,
    D2D1_SVG_PATH_COMMAND_LINE_ABSOLUTE = 3u,
    D2D1_SVG_PATH_COMMAND_LINE_RELATIVE = 4u,
    D2D1_SVG_PATH_COMMAND_CUBIC_ABSOLUTE = 5u,
    D2D1_SVG_PATH_COMMAND_CUBIC_RELATIVE = 6u,
    D2D1_SVG_PATH_COMMAND_QUADRADIC_ABSOLUTE = 7u,
    D2D1_SVG_PATH_COMMAND_QUADRADIC_RELATIVE = 8u,
    D2D1_SVG_PATH_COMMAND_ARC_ABSOLUTE = 9u,
    D2D1_SVG_PATH_COMMAND_ARC_RELATIVE = 10u,
    D2D1_SVG_PATH_COMMAND_HORIZONTAL_ABSOLUTE = 11u,
    D2D1_SVG_PATH_COMMAND_HORIZONTAL_RELATIVE = 12u,
    D2D1_SVG_PATH_COMMAND_VERTICAL_ABSOLUTE = 13u,
    D2D1_SVG_PATH_COMMAND_VERTICAL_RELATIVE = 14u,
    D2D1_SVG_PATH_COMMAND_CUBIC_SMOOTH_ABSOLUTE = 15u,
    D2D1_SVG_PATH_COMMAND_CUBIC_SMOOTH_RELATIVE = 16u,
    D2D1_SVG_PATH_COMMAND_QUADRADIC_SMOOTH_ABSOLUTE = 17u,
    D2D1_SVG_PATH_COMMAND_QUADRADIC_SMOOTH_RELATIVE = 18u,
    D2D1_SVG_PATH_COMMAND_FORCE_DWORD = 4294967295u
}
public enum D2D1_SVG_UNIT_TYPE : uint
{
    D2D1_SVG_UNIT_TYPE_USER_SPACE_ON_USE = 0u,
    D2D1_SVG_UNIT_TYPE_OBJECT_BOUNDING_BOX = 1u,
    D2D1_SVG_UNIT_TYPE_FORCE_DWORD = 4294967295u
}
public enum D2D1_SVG_VISIBILITY : uint
{
    D2D1_SVG_VISIBILITY_VISIBLE = 0u,
    D2D1_SVG_VISIBILITY_HIDDEN = 1u,
    D2D1_SVG_VISIBILITY_FORCE_DWORD = 4294967295u
}
/// <summary>
/// NORMAL is 0, so a zeroed transformType field selects NORMAL; FIXED and HAIRLINE follow as 1 and
/// 2.
/// </summary>
public enum D2D1_STROKE_TRANSFORM_TYPE
{
    /// <summary>Normal line joins and normal line widths where the width is affected by the currently applied world transform.</summary>
    D2D1_STROKE_TRANSFORM_TYPE_NORMAL = 0,

    /// <summary>Normal line joins but the transform doesn't affect the lines width (except perhaps for the width scale effect).</summary>
    D2D1_STROKE_TRANSFORM_TYPE_FIXED = 1,

    D2D1_STROKE_TRANSFORM_TYPE_HAIRLINE = 2,
    D2D1_STROKE_TRANSFORM_TYPE_FORCE_DWORD = -1
}
