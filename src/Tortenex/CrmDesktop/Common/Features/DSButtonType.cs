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
    AboveTextGlyph = IconBelow,
    // Button kinds the pages set. DSButton has no layout of its own for them and keeps the one it has.
    AccentButton,
    ActionItem,
    ButtonOnly,
    DSButtonForegroundPrimary,
    DSPrimaryButton,
    DSTextButton,
    Default,
    DefaultStroke,
    Ghost,
    IconWithLabel,
    Inline,
    Large,
    ListItemAction,
    ListItemActionSmall,
    MenuItem,
    None,
    Normal,
    Outline,
    Primary,
    PrimaryButtonS,
    PrimaryGhost,
    Regular,
    Round,
    Secondary,
    Standard,
    StandardNoBackground,
    StandardNoLabel,
    StandardOutline,
    Tertiary,
    icon__v,
    icon_text_left__v
}
