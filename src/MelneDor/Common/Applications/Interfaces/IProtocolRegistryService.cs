/*
 * Updates and removes the protocol registry entry, and reads first-run, testing-mode and
 * default-domain values.
 */
namespace MelneDor.Common.Applications.Interfaces;

public interface IProtocolRegistryService
{
    void UpdateProtocolRegistry();
    void CleanProtocolRegistryEntry();
    string GetFirstRunMeetingId();
    bool IsTestingModeEnabled();
    string GetDefaultAuthorizationDomain();
}
