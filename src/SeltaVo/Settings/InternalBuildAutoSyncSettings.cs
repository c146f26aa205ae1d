/*
 * Lazily created process-wide singleton that records whether the build is internal and whether
 * auto sync is enabled for it. The enabled flag is persisted as one key/value row in a table in
 * the home database. Switching IsInternalBuildVersion from false to true creates the table if
 * needed and then loads the stored flag. SavePersistedData writes the flag back. Every database
 * step returns at once on a non-internal build and discards any exception.
 */
using SQLite; 
using System;
using System.Linq;
using SeltaVo.Common;
using SeltaVo.Database;

namespace SeltaVo.Settings
{
    public sealed class InternalBuildAutoSyncSettings
    {
        #region Private Properties
        private bool isInternalBuildVersion;
        #endregion

        #region Public Properties
        public bool IsInternalBuildVersion
        {
            get { return isInternalBuildVersion; }
            set
            {
                // The old value is kept so the table setup and load run only on a false-to-true
                // change; setting true again does not reload and overwrite an unsaved in-memory
                // flag.
                var wasInternalBuildVersion = isInternalBuildVersion;
                isInternalBuildVersion = value;
                // go fetch the data from the database once the build is known to be internal
                if (value && !wasInternalBuildVersion)
                {
                    CreateVodOptionsTable();
                    GetPersistedData();
                }
            }
        }

        public bool InternalBuild_AutoSyncEnabled { get; set; }
        #endregion

        #region Private Methods

        // this is singleton pattern

        private InternalBuildAutoSyncSettings()
        {
            // go fetch the data from the database
            if (IsInternalBuildVersion)
            {
                CreateVodOptionsTable();
                GetPersistedData();
            }
        }

        private static InternalBuildAutoSyncSettings _instance = null;

        private static readonly object padlock = new object();

        public static InternalBuildAutoSyncSettings Instance
        {
            get
            {
                lock (padlock)
                {
                    // Creation happens under the lock, so concurrent first callers all receive the
                    // same instance.
                    return _instance ?? (_instance = new InternalBuildAutoSyncSettings());
                }
            }
        }

        /// <summary>
        /// After clearing, the next Instance access builds a new object with both flags false;
        /// earlier in-memory values are lost unless they were saved.
        /// </summary>
        public static void ClearInstance()
        {
            lock (padlock)
            {
                _instance = null;
            }
        }

        #endregion

        const string _SyncKey = "InternalBuildAutoSyncEnabled";
        const string _TableName = "VodOptions_vod";

        #region Public/Internal Properties

        /// <summary>
        /// Example: internal true and enabled false gives disabled true. A non-internal build never
        /// reports auto sync as disabled.
        /// </summary>
        public bool IsAutoSyncDisabled { get { return IsInternalBuildVersion && !InternalBuild_AutoSyncEnabled; } }

        #endregion

        void CreateVodOptionsTable()
        {
            if (!IsInternalBuildVersion) return;
            using (var dbConnection = DbFunc.NewHomeDbConn())
            {
                var command = dbConnection.CreateCommand();
                try
                {
                    // Key is the primary key, so the REPLACE INTO in SavePersistedData overwrites
                    // the single row instead of adding duplicates.
                    command.CommandText = $"CREATE table IF NOT EXISTS {_TableName} (Key TEXT primary key, Value TEXT)";
                    command.ExecuteNonQuery();
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Any exception is discarded in the catch above, and the command is still
                    // disposed here.
                    command.Dispose();
                }
            }
        }

        void GetPersistedData()
        {
            if (!IsInternalBuildVersion) return;
            using (var dbConnection = DbFunc.NewHomeDbConn())
            {
                var command = dbConnection.CreateCommand();
                command.CommandText = $"Select Value from {_TableName} where Key='{_SyncKey}'";
                try
                {
                    using (var reader = command.ExecuteReader(false))
                    {
                        // If no row exists, InternalBuild_AutoSyncEnabled keeps its current value.
                        if (reader.Read())
                        {
                            var value = reader.VGetString(0);
                            // Only an exact match with true.ToString(), "True", enables auto sync;
                            // "False" or any other text gives false.
                            InternalBuild_AutoSyncEnabled = value == true.ToString();
                        }
                    }
                }
                catch (Exception)
                {   
                }
                finally
                {
                    command.Dispose();
                }
            }
        }

        public void SavePersistedData()
        {
            if (!IsInternalBuildVersion) return;
            using (var dbConnection = DbFunc.NewHomeDbConn())
            {
                var command = dbConnection.CreateCommand();
                try
                {
                    // The value is written in bool.ToString form, "True" or "False", which matches
                    // the comparison used when reading.
                    command.CommandText = $"REPLACE INTO {_TableName}(Key, Value) VALUES('{_SyncKey}', '{InternalBuild_AutoSyncEnabled.ToString()}')";
                    command.ExecuteNonQuery();
                }
                catch (Exception)
                {
                }
                finally
                {
                    command.Dispose();
                }
            }
        }
    }
}
