namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// Default is the zero value.
/// </summary>
public enum NavigationServiceTypes
{
    Default,
    Automation,
    Overlay
}
