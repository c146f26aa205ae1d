namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// Default is the zero value, so an unset style reads as Default.
/// </summary>
public enum DSToggleButtonStyle
{
    Default,
    Custom,
    ForegroundAccent,
    // DSToggleButton reads ForegroundAccent under this name (it sets ForegroundAccentToggleButtonStyle).
    Accent = ForegroundAccent
}
