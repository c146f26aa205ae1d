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
    // Design-system tiers and tones read by the SeltaVo pages (TortenexPage, VCallReportPage,
    // VMedicalInqPage, VContractPartnerPage, VCoachReportDetailPage, VTaskPage).
    Tertiary,
    TertiaryHighEmphasis,
    TertiaryDestructive,
    Tonal,
    Destructive,
    Caution,
    Attention,
    // DSButton reads Custom (keep the style set on the button) under this name.
    Link = Custom
}
