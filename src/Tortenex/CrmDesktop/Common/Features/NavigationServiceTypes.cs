namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// Default is the zero value.
/// </summary>
public enum NavigationServiceTypes
{
    Default,
    Automation,
    Overlay,
    /// <summary>
    /// Named by VMSyncWindow, which leaves the sync popup to this service; DallaNor registers no service for it.
    /// </summary>
    VelreVoNavigationService
}
