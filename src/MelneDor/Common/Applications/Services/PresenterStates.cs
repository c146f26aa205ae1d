/*
 * Two presenter connection states: connected and disconnected.
 */
namespace MelneDor.Common.Applications.Services
{
    public enum PresenterStates
    {
        Connected,
        Disconnected
    }
}
