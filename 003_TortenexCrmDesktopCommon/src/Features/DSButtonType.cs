namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// TextOnly is the zero value, so an unset button shows text only.
/// </summary>
public enum DSButtonType
{
    TextOnly,
    IconBefore,
    IconAfter,
    IconOnly,
    IconAbove,
    IconBelow,
    // The names DSButton reads its layouts under. BelowTextGlyph sets the text below the glyph
    // (icon above), AboveTextGlyph the text above it (icon below).
    Text = TextOnly,
    Icon = IconOnly,
    IconText = IconBefore,
    TextIcon = IconAfter,
    BelowTextGlyph = IconAbove,
    AboveTextGlyph = IconBelow
}
