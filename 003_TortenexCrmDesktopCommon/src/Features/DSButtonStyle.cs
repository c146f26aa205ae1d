namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// Default is the zero value, so an unset style reads as Default.
/// </summary>
public enum DSButtonStyle
{
    Default,
    Custom,
    Accent,
    Borderless,
    Flyout,
    PageField,
    // DSButton reads Custom (keep the style set on the button) under this name.
    Link = Custom
}
