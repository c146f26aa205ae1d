/*
 * Reads three kinds of settings records from the local database, picking rows by their
 * application-profile column. Profile-based loads first query with the current user's application
 * profile and otherwise query with an empty profile value. The global load goes straight to the
 * empty-profile query. Each load returns the first record found, or null when the query yields
 * none.
 */
using Common.Models.Settings;
using System.Linq;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Services.Interfaces;

namespace Tortenex.CrmDesktop.Services.Core.Settings
{
    public class TortenexSettingsService : ITortenexSettingsService, IService
    {
        private readonly IDbCrudService<MAccountNetworkSettings> _networkDb;
        private readonly IDbCrudService<MGlobalAccountSearchSettings> _gasDb;
        private readonly IDbCrudService<MTortenexSettings> _tortenexDb;
        private readonly IMetadataProvider _metadataProvider;


        public TortenexSettingsService(IDbCrudService<MAccountNetworkSettings> _networkDb,
            IDbCrudService<MGlobalAccountSearchSettings> _gasDb,
            IDbCrudService<MTortenexSettings> _tortenexDb,
            IMetadataProvider _metadataProvider)
        {
            this._networkDb = _networkDb;
            this._gasDb = _gasDb;
            this._tortenexDb = _tortenexDb;
            this._metadataProvider = _metadataProvider;
        }


        /// <summary>
        /// Unlike LoadProfileTortenexSettings, this ignores the user's profile and always queries
        /// the same table with an empty profile value.
        /// </summary>
        public Task<MTortenexSettings> LoadGlobalTortenexSettings()
        {
            return GetGlobalSettings(_tortenexDb, "tortenex_settings__v", "application_profile__v");
        }

        public Task<MTortenexSettings> LoadProfileTortenexSettings()
        {
            return GetSettingsWithFallback(_tortenexDb, "tortenex_settings__v", "application_profile__v");
        }

        public Task<MAccountNetworkSettings> LoadAccountNetworkSettings()
        {
            return GetSettingsWithFallback(_networkDb, "network_settings__v", "application_profile__v");
        }


        public Task<MGlobalAccountSearchSettings> LoadGlobalAccountSearchSettings()
        {
            return GetSettingsWithFallback(_gasDb, "global_account_search_settings__v", "application_profile__v");
        }

        /// <summary>
        /// Example: with a user profile of "sales", a row found under "sales" wins. If that query
        /// yields nothing, or the user info or its profile is null or empty, the method falls back
        /// to the empty-profile query.
        /// </summary>
        private async Task<T> GetSettingsWithFallback<T>(IDbCrudService<T> service, string tableName, string columnName) where T : class
        {
            // Try to load the application profile based on the user's info.
            string appProfileFromUserName = _metadataProvider.GetUserInfo()?.applicationProfile;
            if (!string.IsNullOrEmpty(appProfileFromUserName))
            {
                T p = (await service.LoadItems(tableName, (columnName, appProfileFromUserName))).FirstOrDefault();
                if (p != null)
                {
                    return p;
                }
            }

            return (await service.LoadItems(tableName, (columnName, string.Empty))).FirstOrDefault();
        }

        /// <summary>
        /// Runs the same query as the fallback step of GetSettingsWithFallback, returning the first
        /// row or null.
        /// </summary>
        private async Task<T> GetGlobalSettings<T>(IDbCrudService<T> service, string tableName, string columnName) where T : class
        {
            return (await service.LoadItems(tableName, (columnName, string.Empty))).FirstOrDefault();
        }
    }
}
