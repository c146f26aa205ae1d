/*
 * Callback handler that ISfdcDataServiceWrapper.Init receives for reporting server errors.
 */
namespace MelneDor.Common.Applications.Services
{
    public interface IServerError
    {
        void OnServerError();
    }
}
