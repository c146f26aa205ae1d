/*
 * Saves a user's vault list to local storage and reads it back, both keyed by user id.
 */
using Tortenex.CrmDesktop.Common.Models.Auth;

namespace MelneDor.Common.Applications.Interfaces.Core.Auth;

public interface IUserVaultsLocalStorageManager
{
    Task SetUserVaultsToLocalStorage(string userId, List<Vault> vaults);
    List<Vault> GetUserVaultsFromLocalStorage(string userId);
}
