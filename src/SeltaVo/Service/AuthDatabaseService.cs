/*
 * Points local file paths and shared globals at the logged-in user and vault after login, and
 * passes the user name on to local login storage.
 */
using System.Threading.Tasks;
using CommonServiceLocator;
using MelneDor.Common.Applications.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SQLite;
using SeltaVo.Sync;

namespace SeltaVo.Service
{
    /// <summary>
    /// Handles initialization, and resetting of the user's database after they've logged in.
    /// </summary>
    public class AuthDatabaseService : IAuthDatabaseService
    {
        private readonly IAuthProvider _authProvider;
        private readonly ICommonFolderPathProvider _commonFolderPathProvider;

        public AuthDatabaseService(
            IAuthProvider authProvider, 
            ICommonFolderPathProvider commonFolderPathProvider)
        {
            _authProvider = authProvider;
            _commonFolderPathProvider = commonFolderPathProvider;
        }
        
        public void InitializeDatabaseWithAuth()
        {
            // The identifier is user name, "_" and vault id, set before the pool reset so later
            // connections use the new user's paths.
            _commonFolderPathProvider.UserIdentifier = _authProvider.UserName + "_" + _authProvider.Vault?.Id; // Needed to ensure paths aren't broken
            // Pooled connections and the activity log are cleared so nothing from an earlier
            // session carries over.
            SQLiteConnectionPool.HpcrPool.ResetAll();
            ActivityLog.ClearActivity();

            CommFunc.OrgType = "Production";
            // Missing vault or user ids become empty strings.
            CommFunc.OrgId = _authProvider.Vault.Id ?? string.Empty;
            CommFunc.UserId = _authProvider.UserId ?? string.Empty;
        }

        public async Task StoreLoginInfo()
        {
            await ServiceLocator
                .Current
                .GetInstance<IAuthLocalStorageManager>()
                .SetVaultLoginInfoToLocalStorage(_authProvider.UserName, false);
        }
    }
}
