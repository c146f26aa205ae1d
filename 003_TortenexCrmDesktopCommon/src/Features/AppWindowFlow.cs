namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// Normal is the zero value, so an unset flow reads as Normal.
/// </summary>
public enum AppWindowFlow
{
    Normal,
    Blocked,
    Impeded,
    InputNeeded,
    Hidden
}
