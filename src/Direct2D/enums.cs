/*
 * Declares managed copies of DirectWrite enums and structs so values can be passed to and from
 * native code. Struct fields keep their declaration order under default sequential layout, and
 * MarshalAs attributes fix the native width of some integer fields. None of the enums declares a
 * base type, so each is 4 bytes wide.
 */
using System;
using System.Runtime.InteropServices;

namespace Direct2D;
/// <summary>
/// Values run from 0 to 3. DWRITE_LINE_BREAKPOINT stores two fields in this range as bytes, so
/// reading them as this enum needs a cast.
/// </summary>
public enum DWRITE_BREAK_CONDITION
{
    DWRITE_BREAK_CONDITION_NEUTRAL = 0,
    DWRITE_BREAK_CONDITION_CAN_BREAK = 1,
    DWRITE_BREAK_CONDITION_MAY_NOT_BREAK = 2,
    DWRITE_BREAK_CONDITION_MUST_BREAK = 3
}
/// <summary>
/// width sits at offset 0 and length at offset 4, and each field after that is a separate 2-byte
/// unsigned value.
/// </summary>
public struct DWRITE_CLUSTER_METRICS
{
    public float width;
    public ushort length;

    [MarshalAs(UnmanagedType.U2)]
    public ushort canWrapLineAfter;

    [MarshalAs(UnmanagedType.U2)]
    public ushort isWhitespace;

    [MarshalAs(UnmanagedType.U2)]
    public ushort isNewline;

    [MarshalAs(UnmanagedType.U2)]
    public ushort isSoftHyphen;

    /// <summary>
    /// Because it is a ushort, this field marshals as 2 bytes even without a MarshalAs attribute.
    /// </summary>
    public ushort isRightToLeft;

    [MarshalAs(UnmanagedType.U2)]
    public ushort padding;
}
public enum DWRITE_FLOW_DIRECTION
{
    DWRITE_FLOW_DIRECTION_TOP_TO_BOTTOM = 0,
    DWRITE_FLOW_DIRECTION_BOTTOM_TO_TOP = 1,
    DWRITE_FLOW_DIRECTION_LEFT_TO_RIGHT = 2,
    DWRITE_FLOW_DIRECTION_RIGHT_TO_LEFT = 3
}
public struct DWRITE_FONT_FEATURE
{
    public DWRITE_FONT_FEATURE_TAG nameTag;
    public uint parameter;
}
/// <summary>
/// All ten fields are ushort, so the struct is 20 bytes with no padding.
/// </summary>
public struct DWRITE_FONT_METRICS
{
    public ushort designUnitsPerEm;
    public ushort ascent;
    public ushort descent;
    public ushort lineGap;
    public ushort capHeight;
    public ushort xHeight;
    public ushort underlinePosition;
    public ushort underlineThickness;
    public ushort strikethroughPosition;
    public ushort strikethroughThickness;
}
/// <summary>
/// BOLD (1) and OBLIQUE (2) use separate bits, so OR-ing them gives 3, which has no named member.
/// </summary>
public enum DWRITE_FONT_SIMULATIONS
{
    DWRITE_FONT_SIMULATIONS_NONE = 0,
    DWRITE_FONT_SIMULATIONS_BOLD = 1,
    DWRITE_FONT_SIMULATIONS_OBLIQUE = 2
}
public enum DWRITE_FONT_STYLE
{
    DWRITE_FONT_STYLE_NORMAL = 0,
    DWRITE_FONT_STYLE_OBLIQUE = 1,
    DWRITE_FONT_STYLE_ITALIC = 2
}
public struct DWRITE_GLYPH_OFFSET
{
    public float advanceOffset;
    public float ascenderOffset;
}
/// <summary>
/// fontFace is carried as a bare IntPtr, so this struct does no reference counting on it.
/// isSideways is a bool and by default marshals as a 4-byte value.
/// </summary>
public struct DWRITE_GLYPH_RUN
{
    public IntPtr fontFace;
    public float fontEmSize;
    public uint glyphCount;
    public ushort glyphIndices;
    public float glyphAdvances;
    public DWRITE_GLYPH_OFFSET glyphOffsets;
    public bool isSideways;
    public uint bidiLevel;
}
public struct DWRITE_GLYPH_RUN_DESCRIPTION
{
    public string localeName;
    public string str;
    public uint stringLength;
    public ushort clusterMap;
    public uint textPosition;
}
/// <summary>
/// supportsSideways is a bool, so by default it marshals as 4 bytes after the three floats.
/// </summary>
public struct DWRITE_INLINE_OBJECT_METRICS
{
    public float width;
    public float height;
    public float baseline;
    public bool supportsSideways;
}
/// <summary>
/// Each of the five fields is marked U1, so each takes one byte in native layout.
/// </summary>
public struct DWRITE_LINE_BREAKPOINT
{
    
    [MarshalAs(UnmanagedType.U1)]
    public byte breakConditionBefore;
    
    [MarshalAs(UnmanagedType.U1)]
    public byte breakConditionAfter;

    [MarshalAs(UnmanagedType.U1)]
    public byte isWhitespace;

    [MarshalAs(UnmanagedType.U1)]
    public byte isSoftHyphen;

    [MarshalAs(UnmanagedType.U1)]
    public byte padding;
}
/// <summary>
/// The lengths are signed ints, and isTrimmed marshals as a 4-byte value by default.
/// </summary>
public struct DWRITE_LINE_METRICS
{
    public int length;
    public int trailingWhitespaceLength;
    public int newlineLength;
    public float height;
    public float baseline;
    public bool isTrimmed;
}
public enum DWRITE_LINE_SPACING_METHOD
{
    DWRITE_LINE_SPACING_METHOD_DEFAULT = 0,
    DWRITE_LINE_SPACING_METHOD_UNIFORM = 1,
    DWRITE_LINE_SPACING_METHOD_PROPORTIONAL = 2
}
/// <summary>
/// A point (x, y) maps to (x*m11 + y*m21 + dx, x*m12 + y*m22 + dy). For example, with m11 = m22 =
/// 1, m12 = m21 = 0, dx = 5 and dy = 10, the point (2, 3) goes to (7, 13).
/// </summary>
public struct DWRITE_MATRIX
{
    public float m11;
    public float m12;
    public float m21;
    public float m22;
    public float dx;
    public float dy;
}
public enum DWRITE_MEASURING_MODE
{
    DWRITE_MEASURING_MODE_NATURAL = 0,
    DWRITE_MEASURING_MODE_GDI_CLASSIC = 1,
    DWRITE_MEASURING_MODE_GDI_NATURAL = 2
}
public enum DWRITE_NUMBER_SUBSTITUTION_METHOD
{
    DWRITE_NUMBER_SUBSTITUTION_METHOD_FROM_CULTURE = 0,
    DWRITE_NUMBER_SUBSTITUTION_METHOD_CONTEXTUAL = 1,
    DWRITE_NUMBER_SUBSTITUTION_METHOD_NONE = 2,
    DWRITE_NUMBER_SUBSTITUTION_METHOD_NATIONAL = 3,
    DWRITE_NUMBER_SUBSTITUTION_METHOD_TRADITIONAL = 4
}
public struct DWRITE_OVERHANG_METRICS
{
    public float left;
    public float top;
    public float right;
    public float bottom;
}
public enum DWRITE_PARAGRAPH_ALIGNMENT
{
    DWRITE_PARAGRAPH_ALIGNMENT_NEAR = 0,
    DWRITE_PARAGRAPH_ALIGNMENT_FAR = 1,
    DWRITE_PARAGRAPH_ALIGNMENT_CENTER = 2
}
public enum DWRITE_PIXEL_GEOMETRY
{
    DWRITE_PIXEL_GEOMETRY_FLAT = 0,
    DWRITE_PIXEL_GEOMETRY_RGB = 1,
    DWRITE_PIXEL_GEOMETRY_BGR = 2
}
/// <summary>
/// This enum has the same four directions as DWRITE_FLOW_DIRECTION but numbers them differently:
/// TOP_TO_BOTTOM is 2 here and 0 there, so a plain cast between the two enums changes the
/// direction.
/// </summary>
public enum DWRITE_READING_DIRECTION
{
    DWRITE_READING_DIRECTION_LEFT_TO_RIGHT = 0,
    DWRITE_READING_DIRECTION_RIGHT_TO_LEFT = 1,
    DWRITE_READING_DIRECTION_TOP_TO_BOTTOM = 2,
    DWRITE_READING_DIRECTION_BOTTOM_TO_TOP = 3
}
/// <summary>
/// script is 2 bytes, and shapes is an int-sized enum that aligns to offset 4. Sequential layout
/// therefore leaves 2 bytes of padding, and the struct is 8 bytes.
/// </summary>
public struct DWRITE_SCRIPT_ANALYSIS
{
    public ushort script;
    public DWRITE_SCRIPT_SHAPES shapes;
}
public enum DWRITE_SCRIPT_SHAPES
{
    DWRITE_SCRIPT_SHAPES_DEFAULT = 0,
    DWRITE_SCRIPT_SHAPES_NO_VISUAL = 1
}
/// <summary>
/// Five 2-byte fields give a 10-byte struct.
/// </summary>
public struct DWRITE_SHAPING_GLYPH_PROPERTIES
{
    [MarshalAs(UnmanagedType.U2)]
    public ushort justification;

    [MarshalAs(UnmanagedType.U2)]
    public ushort isClusterStart1;

    [MarshalAs(UnmanagedType.U2)]
    public ushort isDiacritic;

    [MarshalAs(UnmanagedType.U2)]
    public ushort isZeroWidthSpace;

    [MarshalAs(UnmanagedType.U2)]
    public ushort reserved;
}
public struct DWRITE_SHAPING_TEXT_PROPERTIES
{
    [MarshalAs(UnmanagedType.U2)]
    public ushort isShapedAlone;
    [MarshalAs(UnmanagedType.U2)]
    public ushort reserved;
}
public enum DWRITE_TEXTURE_TYPE
{
    DWRITE_TEXTURE_ALIASED_1x1 = 0,
    DWRITE_TEXTURE_CLEARTYPE_3x1 = 1
}
public enum DWRITE_TEXT_ALIGNMENT
{
    DWRITE_TEXT_ALIGNMENT_LEADING = 0,
    DWRITE_TEXT_ALIGNMENT_TRAILING = 1,
    DWRITE_TEXT_ALIGNMENT_CENTER = 2,
    DWRITE_TEXT_ALIGNMENT_JUSTIFIED = 3
}
/// <summary>
/// granularity is a 4-byte enum followed by two uints, 12 bytes in all.
/// </summary>
public struct DWRITE_TRIMMING
{
    public DWRITE_TRIMMING_GRANULARITY granularity;
    public uint delimiter;
    public uint delimiterCount;
}
public enum DWRITE_TRIMMING_GRANULARITY
{
    DWRITE_TRIMMING_GRANULARITY_NONE = 0,
    DWRITE_TRIMMING_GRANULARITY_CHARACTER = 1,
    DWRITE_TRIMMING_GRANULARITY_WORD = 2
}
public struct DWRITE_TYPOGRAPHIC_FEATURES
{
    public DWRITE_FONT_FEATURE features;
    public int featureCount;
}
public enum DWRITE_WORD_WRAPPING
{
    DWRITE_WORD_WRAPPING_WRAP = 0,
    DWRITE_WORD_WRAPPING_NO_WRAP = 1,
    DWRITE_WORD_WRAPPING_EMERGENCY_BREAK = 2,
    DWRITE_WORD_WRAPPING_WHOLE_WORD = 3,
    DWRITE_WORD_WRAPPING_CHARACTER = 4
}
