/*
 * Caches each user's vaults in a UserVaults table of the home SQLite database and reads them back.
 * Each public call opens and disposes its own connection from DbFunc.NewHomeDbConn. Saving creates
 * the table first if needed. Errors in any method are logged rather than thrown, so callers see an
 * early return or an empty or partial list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;
using MelneDor.Common.Applications.Interfaces.Core.Auth;
using Tortenex.CrmDesktop.Common.Models.Auth;
using SeltaVo.Database;
using SeltaVo.Service;

namespace SeltaVo.Auth.LocalStorage
{
    public class UserVaultsLocalStorageManager : IUserVaultsLocalStorageManager
    {
        private const string TableNameUserVaults = "UserVaults";
        
        private const string ColumnVaultId = "vaultId";
        private const string ColumnUserId = "userId";
        private const string ColumnVaultName = "vaultName";
        private const string ColumnVaultURL = "vaultURL";

        /// <summary>
        /// CREATE TABLE IF NOT EXISTS makes repeat calls harmless; false means the connection or
        /// statement threw.
        /// </summary>
        private bool CreateUserVaultsTable()
        {
            try
            {
                using (var dbConn = DbFunc.NewHomeDbConn())
                {
                    var createTableCmd = dbConn.CreateCommand();
                    // The composite key on vault id and user id lets one vault be stored once per
                    // user.
                    createTableCmd.CommandText = $"CREATE TABLE IF NOT EXISTS {TableNameUserVaults} ({ColumnVaultId} TEXT, {ColumnUserId} TEXT, {ColumnVaultName} TEXT, {ColumnVaultURL} TEXT, PRIMARY KEY ({ColumnVaultId}, {ColumnUserId}))";
                    createTableCmd.ExecuteNonQuery();
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                Logger.WriteException(nameof(CreateUserVaultsTable), ex);
                return false;
            }
        }

        /// <summary>
        /// Rows are upserted per vault and none are deleted, so vaults missing from the list keep
        /// their old rows; an empty list writes nothing.
        /// </summary>
        public async Task SetUserVaultsToLocalStorage(string userId, List<Vault> vaults)
        {
            if (!CreateUserVaultsTable())
            {
                return;
            }

            try
            {
                using (var dbConn = DbFunc.NewHomeDbConn())
                {
                    foreach (var v in vaults)
                    {
                        var insertCommand = dbConn.CreateCommand();
                        insertCommand.Bind(":1", v.Id);
                        insertCommand.Bind(":2", userId);
                        insertCommand.Bind(":3", v.Name);
                        insertCommand.Bind(":4", v.Url);
                        // INSERT OR REPLACE on the composite key: saving vault V1 for user U1
                        // twice leaves one row with the latest name and URL.
                        insertCommand.CommandText = $"INSERT OR REPLACE INTO {TableNameUserVaults} ({ColumnVaultId}, {ColumnUserId}, {ColumnVaultName}, {ColumnVaultURL}) VALUES (:1, :2, :3, :4)";
                        insertCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.WriteException(nameof(SetUserVaultsToLocalStorage), ex);
                // Rows written before a failing vault stay in the table, since no transaction
                // wraps the loop.
                return;
            }
        }

        public List<Vault> GetUserVaultsFromLocalStorage(string userId)
        {
            var vaults = new List<Vault>();
            try
            {
                using (var dbConn = DbFunc.NewHomeDbConn())
                {
                    var getCmd = dbConn.CreateCommand();
                    getCmd.CommandText = $"SELECT * FROM {TableNameUserVaults} WHERE {ColumnUserId} = :1";
                    getCmd.Bind(":1", userId);

                    // Ordinals are resolved once by column name, so the SELECT * column order does
                    // not matter.
                    using (var dr = getCmd.ExecuteReader(false))
                    {
                        var iName = dr.GetOrdinal(ColumnVaultName);
                        var iURL = dr.GetOrdinal(ColumnVaultURL);
                        var iId = dr.GetOrdinal(ColumnVaultId);

                        while (dr.Read())
                        {
                            var vault = new Vault();
                            vault.Id = dr.ValString(iId);
                            vault.Name = dr.ValString(iName);
                            vault.Url = dr.ValString(iURL);
                            vaults.Add(vault);
                        }
                    }
                }
                return vaults;
            }
            catch (System.Exception ex)
            {
                Logger.WriteException(nameof(GetUserVaultsFromLocalStorage), ex);
                // If reading fails, or the table was never created, the vaults gathered so far are
                // returned, which may be none.
                return vaults;
            }
        }
    }
}
