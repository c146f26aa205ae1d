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
    Hidden,
    // The unset flow under the names that WindowProvider.Register and WindowDetail give their defaults.
    None = Normal,
    Default = Normal
}
