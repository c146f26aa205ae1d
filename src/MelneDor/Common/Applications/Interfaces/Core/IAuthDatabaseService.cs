/*
 * Declares two calls: one sets up the database with auth, one stores login info.
 */
namespace MelneDor.Common.Applications.Interfaces.Core;

public interface IAuthDatabaseService
{
    void InitializeDatabaseWithAuth();
    Task StoreLoginInfo();
}
