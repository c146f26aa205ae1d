/*
 * Looks up the id of the active tortenex_settings__v record for an application profile, returning
 * an empty string when none matches.
 */
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Model;
using SeltaVo.Settings;

namespace SeltaVo.Repository
{
    internal class RepoTortenexSettings
    {
        public static string GetTortenexSettingIdFromApplicationProfile(string applicationProfile)
        {
            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "tortenex_settings__v";
            dataService.SelectFields = new HashSet<string> { "id" };
            // A null profile is treated as empty and escaped before it is placed inside the quoted
            // literal.
            dataService.WhereClause = $"application_profile__v = '{StringUtils.Escape(applicationProfile ?? string.Empty)}' and status__v = 'active__v'";
            dataService.Execute();

            var tortenexSettings = dataService.GetSObjects();
            // If several active records match, the first returned is used; no match gives an empty
            // string.
            return tortenexSettings?.FirstOrDefault()?.id ?? string.Empty;
        }
    }
}
