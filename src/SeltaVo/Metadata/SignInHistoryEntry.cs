/*
 * Records a sign-in in the SignInHistory table of the home SQLite database, one row per orgId and
 * userId pair. Add runs three steps in order: create or migrate the table with any missing
 * columns, delete this user's earlier rows for the same org, then insert a new row with the orgId
 * encrypted under a fresh salt. The stored orgId is encrypted with a per-row salt, so old rows are
 * found by decrypting each one rather than by a key lookup. Static helpers read user ids and user
 * names back from the same table, logging errors and returning defaults.
 */
using System;
using System.Collections.Generic;
using SQLite;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Database;
using SeltaVo.Service;
using SeltaVo.Utils;

namespace SeltaVo.Metadata
{
    public class SignInHistoryEntry
    {
        private readonly string _orgId;
        private readonly string _userId;
        private readonly string _orgType;
        private readonly string _username;
        private readonly Auth.ISecureString _password;
        private readonly string _sfdcUsername;
        private readonly string _deviceId;
        private readonly bool? _medicalMode;

        public SignInHistoryEntry(string orgId, string userId, string orgType, Auth.ISecureString password, string username, string sfdcUsername, string deviceId, bool? medicalMode)
        {
            _orgId = orgId;
            _userId = userId;
            _orgType = orgType;
            _username = username;
            _password = password;
            _sfdcUsername = sfdcUsername;
            // A null device id is stored as an empty string.
            _deviceId = deviceId ?? String.Empty;
            _medicalMode = medicalMode;
        }

        public void Add()
        {
            // Each step opens its own connection and logs its own errors, so a failure in one step
            // does not stop the next from running.
            CreateSignInHistoryTable();
            DeleteOldEntries();
            AddEntry();
        }

        private void AddEntry()
        {
            string passwordHash = string.Empty;    
            string saltString = HashProvider.GenerateSalt();

            // Keep passwordHash empty so password is not saved
            // The salt is used to encrypt orgId
            string pbkdf2HashString = null;

            // The salt is written to the salt column next to the encrypted value, which lets
            // IsMatchOrgId decrypt it later.
            string encryptedOrgId = HashProvider.Encrypt(_orgId, saltString, true);

            using (var conn = DbFunc.NewHomeDbConn())
            {
                var cmd = conn.CreateCommand();
                try
                {
                    // Parameters :1 to :9 follow the column order of both INSERT statements below.
                    cmd.Bind(":1", encryptedOrgId);
                    cmd.Bind(":2", _userId);
                    cmd.Bind(":3", _username);
                    cmd.Bind(":4", _sfdcUsername);
                    cmd.Bind(":5", pbkdf2HashString);
                    cmd.Bind(":6", passwordHash);
                    cmd.Bind(":7", saltString);
                    cmd.Bind(":8", _orgType);
                    cmd.Bind(":9", _deviceId);
                    // medicalMode is written only when known, e.g. true becomes "True" and then
                    // "true". With null, the shorter INSERT leaves the column out, and because OR
                    // REPLACE writes a whole new row, the column is left at its default of NULL.
                    if (_medicalMode != null)
                    {                        
                        cmd.Bind(":10", _medicalMode.ToString().ToLower());
                        // A row with the same (orgId, userId) key is replaced, and
                        // lastLoginTimestamp gets its CURRENT_TIMESTAMP default on every insert.
                        cmd.CommandText = "INSERT OR REPLACE INTO SignInHistory (orgId, userId, username, sfdcusername, pbkdf2Hash, passwordHash, salt, orgType, deviceID, medicalMode) VALUES (:1, :2, :3, :4, :5, :6, :7, :8, :9, :10)";
                    }
                    else
                    {
                        cmd.CommandText = "INSERT OR REPLACE INTO SignInHistory (orgId, userId, username, sfdcusername, pbkdf2Hash, passwordHash, salt, orgType, deviceID) VALUES (:1, :2, :3, :4, :5, :6, :7, :8, :9)";
                    }
                    
                    cmd.ExecuteNonQuery();
                    cmd.ClearBinding();
                }
                catch (Exception ex)
                {
                    Logger.WriteException("SignInHistoryEntry.AddEntry", ex);
                }
                finally
                {
                    cmd.Dispose();
                }
            }
        }

        private void DeleteOldEntries()
        {
            using (var conn = DbFunc.NewHomeDbConn())
            {
                // A set keeps each matching encrypted orgId once, even if it is read more than
                // once.
                var orgIdsToDelete = new HashSet<string>();
                var cmd = conn.CreateCommand();
                try
                {
                    cmd.CommandText = @"SELECT orgId, salt FROM SignInHistory WHERE userId = :1";
                    cmd.Bind(":1", _userId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var orgIdEncrypted = reader.ValString(0);
                            var salt = reader.ValString(1);
                                                
                            // Rows for other orgs are kept. Only rows whose orgId equals this org,
                            // either as plain text or after decrypting with that row's own salt,
                            // are collected.
                            if (IsMatchOrgId(orgIdEncrypted, salt, _orgId))
                            {
                                orgIdsToDelete.Add(orgIdEncrypted);
                            }
                        }
                    }
                    // Bindings are cleared before the same command object is reused for the
                    // DELETE.
                    cmd.ClearBinding();

                    if (orgIdsToDelete.Count > 0)
                    {
                        var orgIdParameters = new List<string>();
                        // Parameter :1 is reserved for userId, so the orgId parameters start at
                        // :2. For example, two matches produce "IN (:2, :3)".
                        int parameterIndex = 2;
                        foreach (var orgIdToDelete in orgIdsToDelete)
                        {
                            var parameterName = ":" + parameterIndex++;
                            orgIdParameters.Add(parameterName);
                            cmd.Bind(parameterName, orgIdToDelete);
                        }
                        // Only the generated parameter names are joined into the SQL; the orgId
                        // values themselves are bound as parameters.
                        cmd.CommandText = "Delete FROM SignInHistory WHERE userId = :1 AND orgId In (" + string.Join(", ", orgIdParameters) + ")";
                        cmd.Bind(":1", _userId);
                        cmd.ExecuteNonQuery();
                        cmd.ClearBinding();
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteException("SignInHistoryEntry.DeleteOldEntries", ex);
                }
                finally
                {
                    cmd.Dispose();
                }
            }
        }

        public static bool IsMatchOrgId(string orgid, string salt, string comparedOrgId)
        {
            // Null or empty stored values never match, and no decryption is attempted for them.
            if (string.IsNullOrEmpty(orgid))
            {
                return false;
            }

            // Handle the scenario where orgid stored in the database is plain text.
            if (orgid == comparedOrgId)
            {
                return true;
            }
            
            // Otherwise the stored value is decrypted with the row's salt and compared using
            // ordinal string equality.
            var orgIdDecrypted = HashProvider.Decrypt(orgid, salt);
            return orgIdDecrypted == comparedOrgId;
        }

        private bool CreateSignInHistoryTable()
        {
            using (var conn = DbFunc.NewHomeDbConn())
            {
                var cmd = conn.CreateCommand();
                try
                {
                    // On a fresh database this creates every column except medicalMode, which the
                    // check below then adds. On an existing table the statement does nothing, and
                    // the checks add whichever columns are missing.
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS SignInHistory (orgId TEXT, userId TEXT, username TEXT, sfdcusername TEXT, passwordHash TEXT, pbkdf2Hash TEXT,salt TEXT, orgType TEXT, lastLoginTimestamp DATETIME DEFAULT CURRENT_TIMESTAMP, deviceID TEXT, PRIMARY KEY (orgId, userId))";
                    cmd.ExecuteNonQuery();
                    // Each ALTER is guarded because ADD COLUMN fails when the column already
                    // exists. Such a failure would jump to the catch and skip the remaining
                    // checks.
                    if (!DatabaseFunc.IsFieldDefinedInTable(conn, "SignInHistory", "pbkdf2Hash"))
                    {
                        cmd.CommandText = "ALTER TABLE SignInHistory ADD COLUMN pbkdf2Hash TEXT";
                        cmd.ExecuteNonQuery();
                    }
                    if (!DatabaseFunc.IsFieldDefinedInTable(conn, "SignInHistory", "sfdcusername"))
                    {
                        cmd.CommandText = "ALTER TABLE SignInHistory ADD COLUMN sfdcusername TEXT";
                        cmd.ExecuteNonQuery();
                    }
                    if (!DatabaseFunc.IsFieldDefinedInTable(conn, "SignInHistory", "medicalMode"))
                    {
                        cmd.CommandText = "ALTER TABLE SignInHistory ADD COLUMN medicalMode TEXT";
                        cmd.ExecuteNonQuery();
                    }
                    if (!DatabaseFunc.IsFieldDefinedInTable(conn, "SignInHistory", "salt"))
                    {
                        cmd.CommandText = "ALTER TABLE SignInHistory ADD COLUMN salt TEXT";
                        cmd.ExecuteNonQuery();
                    }
                    if (!DatabaseFunc.IsFieldDefinedInTable(conn, "SignInHistory", "deviceID"))
                    {
                        cmd.CommandText = "ALTER TABLE SignInHistory ADD COLUMN deviceID TEXT";
                        cmd.ExecuteNonQuery();
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.WriteException("SignInHistoryEntry.CreateSignInHistoryTable", ex);
                    // Returns false after logging if any statement throws.
                    return false;
                }
                finally
                {
                    cmd.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the userId of the first row whose username matches under SQLite NOCASE, which
        /// folds ASCII letters only. With no match, or on any error, the result is an empty string.
        /// </summary>
        public static string GetUserId(string userName)
        {
            string userId = string.Empty;
            try
            {
                using (SQLiteConnection conn = DbFunc.NewHomeDbConn())
                {
                    SQLiteCommand cmd = conn.CreateCommand();
                    cmd.CommandText = "SELECT * FROM SignInHistory WHERE username = :1 COLLATE NOCASE";
                    cmd.Bind(":1",  userName);  
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        // The column ordinal is looked up from the SELECT * result before any row
                        // is read.
                        var ub = reader.GetOrdinal("userId");
                        if (reader.Read())
                        {
                            userId = reader.ValString(ub);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException("GetUserId", ex);
                return userId;
            }
            return userId;
        }

        /// <summary>
        /// Returns each distinct username. DISTINCT compares case-sensitively here, so names that
        /// differ only in case are listed separately. On error, the names read so far are returned.
        /// </summary>
        public static List<string> GetAllUserNames()
        {
            var usernames = new List<string>();
            try
            {
                using (SQLiteConnection conn = DbFunc.NewHomeDbConn())
                {
                    SQLiteCommand cmd = conn.CreateCommand();
                    cmd.CommandText = "SELECT DISTINCT username FROM SignInHistory";
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        var ub = reader.GetOrdinal("username");
                        while (reader.Read())
                        {
                            usernames.Add(reader.ValString(ub));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException("GetUserId", ex);
                return usernames;
            }
            return usernames;
        }
    }
}
