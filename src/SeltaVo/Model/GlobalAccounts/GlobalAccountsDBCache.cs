/*
 * Stores each account's JSON text in a SQLite table named from a fixed prefix plus the cache name,
 * and keeps an in-memory set of the account ids saved through this instance. Intialize creates the
 * table and sets IsInitialized. Save overwrites a row and records its id. IsCached reads only the
 * set, so rows already in the table before this instance saved them count as not cached. Query
 * reads a row back. Delete empties both the table and the set. Every method opens and disposes its
 * own connection; Intialize, Save and Delete log and swallow errors, while Query lets them
 * propagate.
 */
using SQLite;
using System;
using System.Collections.Generic;
using SeltaVo.Auth;
using SeltaVo.Database;

namespace SeltaVo.Model.GlobalAccounts
{
    public class GlobalAccountsDBCache : IGlobalAccountsDataCache
    {
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Built by string concatenation, so a cache name of "Accounts" gives the table
        /// "GlobalAccountsCache_Accounts".
        /// </summary>
        private string _dbTableName => PREFIX + _cacheName;

        private const string PREFIX = "GlobalAccountsCache_";

        /// <summary>
        /// Filled only by Save and emptied only by Delete; it is never loaded from the table.
        /// </summary>
        private HashSet<string> _cachedAccounts = new HashSet<string>();

        private string _cacheName = string.Empty;

        private readonly IAuthLogger _logger;

        public GlobalAccountsDBCache(string cacheName, IAuthLogger logger)
        {
            _cacheName = cacheName;
            _logger = logger;
        }

        public void Intialize()
        {
            using (var con = DbFunc.NewDbConn)
            {
                SQLiteCommand cmd = new SQLiteCommand(con);
                try
                {
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS " + _dbTableName + "  (AccountId TEXT PRIMARY KEY, JsonData TEXT)";
                    cmd.ExecuteNonQuery();
                    // Set only after the CREATE succeeds; on failure it stays false, so FetchAsync
                    // calls Intialize again on its next fetch.
                    IsInitialized = true;
                }
                catch (Exception ex)
                {
                    IsInitialized = false;
                    _logger.WriteException("Intialize", ex);
                }
            }
        }

        public void Save(string accountID, string jsonData)
        {
            using (var con = DbFunc.NewDbConn)
            {
                SQLiteCommand cmd = new SQLiteCommand(con);
                try
                {
                    // AccountId is the primary key, so REPLACE overwrites an earlier row for the
                    // same id and only the last JSON is kept.
                    cmd.CommandText = "REPLACE INTO " + _dbTableName + " VALUES (:1, :2)";
                    cmd.Bind(":1", accountID);
                    cmd.Bind(":2", jsonData);
                    cmd.ExecuteNonQuery();

                    // Reached only after the write succeeds, so a failed write leaves IsCached
                    // false for that id.
                    _cachedAccounts.Add(accountID);
                }
                catch (Exception ex)
                {
                    _logger.WriteException("Save", ex);
                }
            }
        }

        public bool IsCached(string accountID)
        {
            return _cachedAccounts.Contains(accountID);
        }

        public string Query(string accountID)
        {
            string result = null;
            using (var con = DbFunc.NewDbConn)
            {
                SQLiteCommand cmd = new SQLiteCommand(con);
                // Leaves result null when no row matches.
                cmd.CommandText = "SELECT JsonData FROM " + _dbTableName + " WHERE AccountID = :1";
                cmd.Bind(":1", accountID);
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        result = reader.VGetString(0);
                    }
                }
            }

            return result;
        }

        public void Delete()
        {
            using (var con = DbFunc.NewDbConn)
            {
                SQLiteCommand cmd = new SQLiteCommand(con);
                try
                {
                    // Removes the rows but not the table, and clears the in-memory set so
                    // IsCached returns false for ids whose rows were removed.
                    cmd.CommandText = "DELETE FROM " + _dbTableName;
                    cmd.ExecuteNonQuery();
                    _cachedAccounts.Clear();
                }
                catch (Exception ex)
                {
                    _logger.WriteException("Delete", ex);
                }
            }
        }
    }
}
