/*
 * Static, process-wide settings for the legacy application type and the active navigation service
 * type.
 */
namespace Tortenex.CrmDesktop.Common.Features;

public class LegacySupport
{
    public static LegacyApplicationType LegacyApplicationType { get; set; }
    public static NavigationServiceTypes ActivatedNavigationServiceType { get; set; }
}
