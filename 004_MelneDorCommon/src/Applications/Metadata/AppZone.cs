namespace MelneDor.Common.Applications.Metadata;

/// <summary>
/// Scope of an app-level setting or action.
/// </summary>
public enum AppZone
{
    Unknown,
    AppWide,
    PopUp
}
