/*
 * Stores per-user sign-in details in local storage, reads a user id back by user name, and lists
 * the user names in the history.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Tortenex.CrmDesktop.Common.Interfaces
{
    public interface IAuthLocalStorageManager
    {
        Task SetVaultLoginInfoToLocalStorage(string username, bool? medicalMode);
        string GetUserIdFromLocalStorage(string username);
        List<string> GetAllUserNamesFromHistoryEntry();
    }
}
