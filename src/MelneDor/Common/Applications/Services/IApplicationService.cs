/*
 * App-level calls: version strings, shutdown, and hiding or showing.
 */
namespace MelneDor.Common.Applications.Services
{
    public interface IApplicationService
    {
        string GetVersion();
        string GetOsVersion();
        void Shutdown();
        void Hide();
        void Show();
    }
}
