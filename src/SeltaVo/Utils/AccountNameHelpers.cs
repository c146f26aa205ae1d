/*
 * Resolves display names for accounts from the local SQLite store. GetProperName joins first and
 * last names in an order set by locale. GetFormattedName reads one stored name by id, and
 * AppendParentName calls it on a pooled, locked connection. GetPreferredOrPrimaryAccounts calls
 * GetAccountList twice: first for the accounts with their TSF children in the user's territories,
 * then for the names of the parents they point to. It returns the accounts with the chosen parent
 * name in _Cargo1. Metadata and connections come from the service locator each time a property is
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Localization;
using SeltaVo.Model;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Utilities;

namespace SeltaVo.Utils
{
    public class AccountNameHelpers
    {
        /// <summary>
        /// Resolved from the service locator on every read, so each call sees the currently
        /// registered provider.
        /// </summary>
        static IMetadataProvider MetadataProvider
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IMetadataProvider>();
            }
        }

        static IDbConnectionProvider DbConnectionProvider
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IDbConnectionProvider>();
            }
        }

        /// <summary>
        /// Trims both parts and joins them with one space, last name first when
        /// LocalizationUtils.IsLocaleChineseJapanseKorean is true. For example, "Ann" and null give
        /// "Ann " trimmed to "Ann", and under that locale "Taro" and "Yamada" give "Yamada Taro".
        /// </summary>
        public static string GetProperName(string firstName, string lastName)
        {
            firstName = firstName?.Trim() ?? string.Empty; //default NOT NULL, but may be null in actor__v
            lastName = lastName?.Trim();

            if (string.IsNullOrEmpty(firstName) && string.IsNullOrEmpty(lastName))
                return ""; //guard just in case, since we will return a string with a space

            string properName;
            if (LocalizationUtils.IsLocaleChineseJapanseKorean)
            {
                properName = $"{lastName} {firstName}"; //last name first
            }
            else
            {
                properName = $"{firstName} {lastName}"; //first name first
            }
            return properName.Trim(); //remove leading/trailing space in the case that first or last name were null
        }

        /// <summary>
        /// Looks up the formatted name of primaryParentId and, if one is found, appends it in
        /// parentheses, so "Child" with a parent named "Parent" becomes "Child (Parent)". With no
        /// parent name the input is returned unchanged.
        /// </summary>
        public static string AppendParentName(String primaryParentId, String name)
        {
            string parentName;
            var conn = DbConnectionProvider.GetPooledConnection(DbConnectionProvider.DbName);
            // The lookup runs while the connection's lock is held, and the lock is released before
            // the string is built.
            using (conn.Lock(false))
            {
                parentName = GetFormattedName(primaryParentId, conn);
            }
            if (!String.IsNullOrEmpty(parentName))
            {
                name += String.Format(" ({0})", parentName);
            }
            return name;
        }

        /// <summary>
        /// Returns the stored name of one account__v row, or of one child_account__v row when
        /// isChildAccount is set, and reads only the first matching row. It returns an empty string
        /// when no row matches or the query throws; the exception is logged.
        /// </summary>
        public static string GetFormattedName(String id, SQLite.SQLiteConnection conn, bool isChildAccount = false)
        {
            var name = "";
            // Single quotes are doubled because the id is spliced into the SQL text.
            var safeId = id?.Replace("'", "''");
            SQLite.SQLiteCommand cmd = new SQLite.SQLiteCommand(conn);
            if (isChildAccount)
            {
                // Ids longer than 20 characters are also matched against mobile_id__v, but only
                // when the table has that column; shorter or empty ids match on id alone.
                if (!string.IsNullOrEmpty(id) && id.Length > 20
                    && MetadataProvider.DoesFieldExist("child_account__v", "mobile_id__v"))
                {
                    cmd.CommandText = $"Select parent_child_name__v from child_account__v where id = '{safeId}' or mobile_id__v = '{safeId}'";
                }
                else
                {
                    cmd.CommandText = $"Select parent_child_name__v from child_account__v where id = '{safeId}'";
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(id) && id.Length > 20
                    && MetadataProvider.DoesFieldExist("account__v", "mobile_id__v"))
                {
                    cmd.CommandText = $"Select formatted_name__v from account__v where id = '{safeId}' or mobile_id__v = '{safeId}'";
                }
                else
                {
                    cmd.CommandText = $"Select formatted_name__v from account__v where id = '{safeId}'";
                }
            }

            try
            {
                using (var rs = cmd.ExecuteReader())
                {
                    if (rs.Read())
                    {
                        name = rs.VGetString(0);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("GetFormattedName", e);
            }

            return name;
        }

        /// <summary>
        /// Reduces the result of GetPreferredOrPrimaryAccounts to id → _Cargo1. An account with no
        /// resolved preferred or parent name keeps whatever _Cargo1 already held.
        /// </summary>
        public static Dictionary<string, string> GetPreferredOrPrimaryAccountNames(IEnumerable<String> ids)
        {
            Dictionary<string, MAccount> prefOrPrimaryAccounts = GetPreferredOrPrimaryAccounts(ids, false);
            Dictionary<string, string> prefOrPrimaryAccountNamesOnly = new Dictionary<string, string>();
            foreach (KeyValuePair<string, MAccount> idAccountPair in prefOrPrimaryAccounts)
            {
                prefOrPrimaryAccountNamesOnly.Add(idAccountPair.Key, idAccountPair.Value._Cargo1);
            }
            return prefOrPrimaryAccountNamesOnly;
        }

        public static Dictionary<string, MAccount> GetPreferredOrPrimaryAccounts(IEnumerable<string> ids, bool includeAccountIdentifier)
        {
            // These are the fields this method reads later; account_identifier__v is added only on
            // request.
            HashSet<string> fields = new HashSet<string> { 
                "id", 
                "formatted_name__v", 
                "primary_parent__v", 
                "object_type__v", 
                "ispersonaccount__v"
            };

            if (includeAccountIdentifier)
                fields.Add("account_identifier__v");

            Dictionary<string, MAccount> prefOrPrimaryAccounts = GetAccountList(ids, true, fields);

            string businessProfessionalObjTypeId = MetadataProvider.GetActiveBusinessProfessionalObjectTypeId();
            Dictionary<string, string> idsToGetNamesFor = new Dictionary<string, string>();
            foreach(var row in prefOrPrimaryAccounts)
            {
                // Sorted in place with SObject.CompareByLastModifiedDate, so both FirstOrDefault
                // and index 0 below depend on that order.
                List<SObject> tsfs = row.Value.GetChild("tsf__vr");
                tsfs.Sort(SObject.CompareByLastModifiedDate);
                MTSF tsf = null;
                // For the active business professional object type, only a TSF whose preferred
                // account equals the primary parent qualifies. Other accounts take the first TSF,
                // whatever it points to.
                if (row.Value.object_type__v == businessProfessionalObjTypeId)
                {
                    SObject preferredTsf = tsfs.FirstOrDefault(x => (x as MTSF).preferred_account__v == row.Value.primary_parent__v);
                    if (preferredTsf != null)
                    {
                        tsf = preferredTsf as MTSF;
                    }
                } 
                else if (tsfs.Count > 0)
                {
                    tsf = tsfs[0] as MTSF;
                }
                // The chosen preferred account is stored in _Cargo2. It and the primary parent are
                // also added as keys so that each parent is fetched only once by the second query.
                if(tsf != null && !String.IsNullOrEmpty(tsf.preferred_account__v))
                {
                    row.Value._Cargo2 = tsf.preferred_account__v;
                    if (!idsToGetNamesFor.ContainsKey(tsf.preferred_account__v))
                    {
                        idsToGetNamesFor.Add(tsf.preferred_account__v, null);
                    }
                }
                if(!String.IsNullOrEmpty(row.Value.primary_parent__v))
                {
                    if (!idsToGetNamesFor.ContainsKey(row.Value.primary_parent__v))
                    {
                        idsToGetNamesFor.Add(row.Value.primary_parent__v, null);
                    }
                }
            }

            // A single query fetches id and formatted name for every referenced parent, without
            // TSFs.
            Dictionary<string, MAccount> parentAccounts = GetAccountList(idsToGetNamesFor.Keys, false, new HashSet<string> {"id", "formatted_name__v"});
            MAccount parent = null;
            foreach (var row in prefOrPrimaryAccounts)
            {
                // The TSF preferred account wins first, then the primary parent, but only for
                // person accounts. A non-person account with no preferred account keeps its
                // _Cargo1 unchanged. For example, a person account whose TSF names P1 and whose
                // primary parent is P2 gets P1's formatted name.
                if (!string.IsNullOrEmpty(row.Value._Cargo2) && parentAccounts.TryGetValue(row.Value._Cargo2, out parent))
                {
                    row.Value._Cargo1 = parent.formatted_name__v;
                }
                else if (row.Value.ispersonaccount__v && !string.IsNullOrEmpty(row.Value.primary_parent__v) && parentAccounts.TryGetValue(row.Value.primary_parent__v, out parent))
                {
                    row.Value._Cargo1 = parent.formatted_name__v;
                }
            }

            return prefOrPrimaryAccounts;
        }

        /// <summary>
        /// Queries account__v for the given ids with the listed fields and can attach each
        /// account's TSFs as child tsf__vr. A null or empty id list returns an empty dictionary
        /// without running a query.
        /// </summary>
        public static Dictionary<string, MAccount> GetAccountList(IEnumerable<string> ids, bool includeTSF, HashSet<string> listFields)
        {
            Dictionary<string, MAccount> accounts = new Dictionary<string, MAccount>();
            if (ids == null || ids.Count() <= 0)
            {
                return accounts;
            }

            IDataService dataHelper = DataServiceFactory.GetInstance();
            dataHelper.ObjectName = "account__v";
            dataHelper.SelectFields = listFields;

            //We need to handle supporting both id/mobile id, which is why we need to check null here
            var hasMobileIdField = MetadataProvider.GetFieldDefn("account__v", "mobile_id__v", true) != null;
            // If account__v has mobile_id__v and any id is longer than 20 characters, those long
            // ids are also matched against mobile_id__v; every id is still matched against id.
            if (hasMobileIdField && ids.Any(x => x != null && x.Length > 20))
            {
                var strIds = StringUtils.ToCommaSeperated(ids);
                var strMobileIds = StringUtils.ToCommaSeperated(ids.Where(x => x != null && x.Length > 20));
                dataHelper.WhereClause = $" (id IN {strIds} OR mobile_id__v IN {strMobileIds}) ";
            }
            else
            {
                dataHelper.WhereClause = " id IN " + Tortenex.CrmDesktop.Common.Utilities.StringUtils.ToCommaSeperated(ids);
            }

            // The TSF child rows are limited to the user's territories. One territory uses
            // equality and several use IN. With none, no filter is set, so all of the account's
            // TSFs load.
            if (includeTSF)
            {
                // treat tsf__vr as a child with where clause to get only user's TSFs
                IDataService tsfHelper = DataServiceFactory.GetInstance();
                tsfHelper = DataServiceFactory.GetInstance();
                tsfHelper.ObjectName = "tsf__v";
                tsfHelper.SelectFields = new HashSet<string> { "address__v", "preferred_account__v", "modified_date__v" };
                dataHelper.AddChild("tsf__vr", tsfHelper);
                HashSet<string> terrIds = new HashSet<string>();
                foreach (var territory in RepoTerritory.GetUserTerritories())
                {
                    terrIds.Add(territory.id);
                }
                if(terrIds.Count == 1)
                {
                    tsfHelper.WhereClause = $"territory__v = '{terrIds.ElementAt(0)?.Replace("'", "''")}'";
                } else if (terrIds.Count > 1)
                {
                    tsfHelper.WhereClause = $"territory__v in {StringUtils.ToCommaSeperated(terrIds)}";
                }
            }
            dataHelper.Execute(true);
            foreach (MAccount result in dataHelper.GetSObjects())
            {
                // Rows are keyed by result.id, so an account found through mobile_id__v is keyed
                // by its id, not by the value passed in. When an id repeats, the first row is
                // kept.
                if (!accounts.ContainsKey(result.id))
                {
                    accounts.Add(result.id, result);
                }
            }
            return accounts;
        }
    }
}
