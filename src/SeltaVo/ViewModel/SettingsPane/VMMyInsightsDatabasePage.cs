/*
 * Configures the shared report database page for the analytics database. It supplies the file
 * name, a connection factory, a rule that accepts a table only when its lower-cased name starts
 * with "st_", and the last analytics sync time from the metadata service.
 */
using System;
using SeltaVo.Database;
using SQLite;
using SeltaVo.Service;
using SeltaVo.Sync;

namespace SeltaVo.ViewModel.SettingsPane
{
    public class VMMyInsightsDatabasePage : VMReportDatabasePageBase
    {
        private readonly IMetadataDbService _metadataDbService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataDbService>();

        protected override string GetDatabaseName()
        {
            return "vInsights.db3";
        }

        protected override SQLiteConnection GetNewDatabaseConnection()
        {
            return DbFunc.NewAnalyticsDbConn;
        }

        protected override Predicate<string> InitTableValidationRule()
        {
            return delegate( string tableName )
            {
                // Null names are rejected. Because the name is lower-cased first, "ST_Calls"
                // passes and "calls" does not.
                return tableName != null && tableName.ToLower().StartsWith( "st_" );
            };
        }

        protected override string GetLastSyncTimestamp()
        {
            return _metadataDbService.GetLastAnalyticsSyncTimestamp();
        }
    }
}
