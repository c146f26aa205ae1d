/*
 * Records a Vault sign-in in local storage and reads sign-in history back.
 * SetVaultLoginInfoToLocalStorage first renames the stored user info record to the auth provider's
 * current username on the shared SQLite connection. It then awaits a history entry built from
 * static CommFunc org and user values and the device id. Lookups of user ids and usernames go
 * straight to SignInHistoryEntry.
 */
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Database;
using SeltaVo.Metadata;
using SeltaVo.Service;
using SeltaVo.Sync;
using SeltaVo.Utils;
using System.Threading.Tasks;
using CommonServiceLocator;
using System.Collections.Generic;
using System.Text.Json;
using System;
using SQLite;

namespace SeltaVo.Auth.LocalStorage
{
    public class AuthLocalStorageManager : IAuthLocalStorageManager
    {
        private GetUserInfoResult _user;
        private readonly ICommonFolderPathProvider _commonFolderPathProvider;
        private readonly IStorageProvider _storageProvider;
        private readonly IDbConnectionProvider _dbConnectionProvider;
        private readonly IMetadataDbService _metadataDbService;
        private readonly IMetadataProvider _metadataProvider;
        private readonly IAuthProvider _authProvider;

        public AuthLocalStorageManager(IStorageProvider storageProvider,
            ICommonFolderPathProvider commonFolderPathProvider,
            IDbConnectionProvider dbConnectionProvider,
            IMetadataDbService metadataDbService,
            IMetadataProvider metadataProvider,
            IAuthProvider authProvider)
        {
            _storageProvider = storageProvider;
            _commonFolderPathProvider = commonFolderPathProvider;
            _dbConnectionProvider = dbConnectionProvider;
            _metadataDbService = metadataDbService;
            _metadataProvider = metadataProvider;
            _authProvider = authProvider;
        }

        /// <summary>
        /// The given username is stored as both usernames with an empty secure password, and the
        /// history entry's medical mode is false.
        /// </summary>
        public async Task SetVaultLoginInfoToLocalStorage(string username, bool? medicalMode)
        {
            // Update username on any user Info records
            UpdateUserInfoUsername();

            // Save user history
            await SaveLatestUserAsync(username, new TortenexSecureString(), username, false);
        }

        private void UpdateUserInfoUsername()
        {
            var user = _metadataDbService.GetUserInfo(null, _dbConnectionProvider.SqliteConn);

            // No stored user info means there is nothing to rename.
            if (user == null)
                return;

            var oldUsername = user.userName;
            user.userName = _authProvider.UserName;

            // The comparison ignores case, so a change from "Ann" to "ann" writes nothing; COLLATE
            // NOCASE makes the SQL match the old name the same way.
            if (!string.Equals(oldUsername, user.userName, StringComparison.OrdinalIgnoreCase))
            {
                var cmd = _dbConnectionProvider.SqliteConn.CreateCommand();
                try
                {
                    cmd.CommandText = "update userInfo SET User=:1 WHERE User=:2 COLLATE NOCASE";
                    cmd.Bind(":1", user.userName);
                    cmd.Bind(":2", oldUsername);
                    cmd.ExecuteNonQuery();
                    // After the raw rename, the record object now holding the new username is also
                    // passed to DatabaseFunc.updateUserInfo.
                    DatabaseFunc.updateUserInfo(user);
                }
                catch (Exception e)
                {
                    // Errors are logged and not rethrown, so the history save in the caller still
                    // runs.
                    Logger.WriteException("updateUserInfoUsername", e);
                }
                finally
                {
                    cmd.Dispose();
                }
            }
        }

        private async Task SaveLatestUserAsync(string username, ISecureString password, string sfdcUsername, bool? medicalMode)
        {
            string deviceId = await ServiceLocator.Current.GetInstance<IAutoSyncDownloadWebApiClient>().GetDeviceIDAsync(false);

            // Org id, user id and org type are read from CommFunc at this moment, so they reflect
            // whatever it holds when sign-in completes.
            var history = new SignInHistoryEntry(CommFunc.OrgId, CommFunc.UserId, CommFunc.OrgType, password, username, sfdcUsername, deviceId, medicalMode);
            history.Add();
        }

        public string GetUserIdFromLocalStorage(string username)
        {
            return SignInHistoryEntry.GetUserId(username);
        }

        public List<string> GetAllUserNamesFromHistoryEntry()
        {
            return SignInHistoryEntry.GetAllUserNames();
        }
    }
}
