/*
 * Reads and writes the login user's preferences__v record, limited to one fixed field list. Load
 * filters on user__v and takes the earliest-created match. Save hands the same field list to a
 * data service from DataServiceFactory. ResolveObjectId maps an id to the id of the stored record.
 */
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces;
using SeltaVo.Model;
using SeltaVo.Repository;

namespace SeltaVo.Service
{
    /// <summary>
    /// Repository class for preferences metadata object.
    /// Provides methods to manipulate and access local device persisted preferences metadata object data.
    /// </summary>
    public class PreferencesService : IPreferencesService, IService
    {
        readonly HashSet<string> _preferencesFields = new HashSet<string>{
            "last_territory_used__v",
            "calls_per_day__v",
            "collapseschedule__v",
            "disable_call_cycle_view__v",
            "last_scheduler_account_list__v",
            "last_view_used__v",
            "user__v",
            "mccp_activity_type_switch__v",
            "event_management_user__v",
            "event_country_config__v",
            "time_zone__v",
            "scheduler_layout__v",
            "scheduler_show_weekends__v",
            "created_date__v",
        };

        /// <summary>
        /// Retrieves persisted record for preferences metadata object.
        /// </summary>
        /// <returns>Returns Preferences object.</returns>
        public MPreferences Load()
        {
            // Single quotes in the user id are doubled to keep it inside the literal. A null id
            // produces user__v = ''.
            string sql = $"user__v = '{MUser.LoginUser.id?.Replace("'", "''")}'";

            // When several records match, ordering by created_date__v picks the oldest one. With
            // no match, the result is null.
            var prefs = DataServiceUtils
                        .GetObjectsByQuery("preferences__v", _preferencesFields, sql)
                        .OfType<MPreferences>()
                        .OrderBy(x => x.created_date__v)
                        .FirstOrDefault();

            return prefs;
        }

        /// <summary>
        /// Any exception is logged and turned into false. Otherwise the data service's own result
        /// is returned.
        /// </summary>
        public bool Save(MPreferences model)
        {
            try
            {
                IDataService service = DataServiceFactory.GetInstance();

                service.ObjectName = "preferences__v";
                service.SelectFields = _preferencesFields;

                return service.Save(model, null);
            }
            catch (System.Exception exc)
            {
                Logger.Error("savePreferences", exc.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the found record's id, or the input id unchanged when no record is found.
        /// </summary>
        public string ResolveObjectId(string objectName, string id)
        {
            var so = DataServiceUtils.GetObjectFromId(objectName, id);
            if (so == null)
            {
                return id;
            }
            return so.id;
        }
    }
}
