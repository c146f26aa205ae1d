/*
 * Configures the shared report database page for the Nitro database. It supplies the file name, a
 * connection, a table rule, the Nitro repository's last sync time, and the NitroRefresh sync
 * command in place of the base class's.
 */
using System;
using SQLite;
using SeltaVo.Database;
using SeltaVo.Service;
using SeltaVo.Sync;
using SeltaVo.Sync.Nitro;

namespace SeltaVo.ViewModel.SettingsPane
{
    public class VMNitroDatabasePage : VMReportDatabasePageBase
    {
        private readonly INitroDbRepository _nitroDbRepository = CommonServiceLocator.ServiceLocator.Current.GetInstance<INitroDbRepository>();

        protected override string GetDatabaseName()
        {
            return "nitro.db3";
        }

        protected override SQLiteConnection GetNewDatabaseConnection()
        {
            return DbFunc.NewNitroDbConn;
        }

        protected override Predicate<string> InitTableValidationRule()
        {
            return delegate( string tableName )
            {
                // Null names are rejected. Names are compared in invariant lower case, so both
                // "Account__V" and "call__c" pass.
                return tableName != null && ( tableName.ToLowerInvariant().EndsWith( "__v" ) || tableName.ToLowerInvariant().EndsWith( "__c" ) );
            };
        }

        protected override string GetLastSyncTimestamp()
        {
            return _nitroDbRepository.GetLastSyncTimestamp();
        }

        /// <summary>
        /// This is the only override in these pages that chooses a sync command, so refreshing from
        /// this page issues NitroRefresh.
        /// </summary>
        protected override SyncCommand GetSyncCommand()
        {
            return SyncCommand.NitroRefresh;
        }
    }
}
