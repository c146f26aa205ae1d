/*
 * Provides static account helpers over the local SQLite store. Each lookup either builds raw SQL
 * text against a connection or fills an IDataService with an object name, select fields and a
 * where clause, then calls Execute and GetSObjects. Ids are matched on id alone, or also on
 * mobile_id__v when the id is longer than 20 characters and the metadata has that field. Lookups
 * log or swallow exceptions and return a default such as "", null, false or an empty collection,
 * so callers get no exception from these lookups. The metadata provider and connection provider
 * are resolved from the service locator on every access.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using SQLite;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Reflection;
using System.Text;

using SeltaVo.Database;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.Utils;

using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;

using CommonServiceLocator;

using Windows.UI.Popups;

namespace SeltaVo.ViewModel
{
	public class AccountUtils
	{

        /// <summary>
        /// Expression-bodied, so each use asks ServiceLocator.Current again rather than caching one
        /// instance.
        /// </summary>
        private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private static IDbConnectionProvider DbConnectionProvider => ServiceLocator.Current.GetInstance<IDbConnectionProvider>();

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil. A null input returns null, which interpolation or concatenation turns
        /// into an empty string in the query.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

		/// <summary>
		/// clear primary relationship type: 
		/// - 'update account__v set primary_parent__v ='' 
		/// </summary>
		public static void clearPrimaryParent(string childAccountId)
		{
			// Two commands are created up front on the shared connection: cmd reads the
			// child_account__v row and cmdInsert runs the account update while that reader is
			// still open.
			SQLiteCommand cmd = DbConnectionProvider.SqliteConn.CreateCommand();
            SQLiteCommand cmdInsert = DbConnectionProvider.SqliteConn.CreateCommand();
            String yes = MessageManager.getMessageCatalog("YES", "Common");
            // Ids longer than 20 characters may be mobile ids, so when child_account__v has a
            // mobile_id__v column the row is matched on either column. Shorter or empty ids are
            // matched on id only.
            if(!string.IsNullOrEmpty(childAccountId) && childAccountId.Length > 20 && MetadataProvider.DoesFieldExist("child_account__v", "mobile_id__v"))
            {
                cmd.CommandText = $@"Select parent_account__v, child_account__v, primary__v from child_account__v where id = '{EscapeSql(childAccountId)}' or mobile_id__v = '{EscapeSql(childAccountId)}'";
            }
            else
            {
                cmd.CommandText = $@"Select parent_account__v, child_account__v, primary__v from child_account__v where id = '{EscapeSql(childAccountId)}'";
            }
			try
			{
				using (SQLiteDataReader reader = cmd.ExecuteReader())
				{
					// idxChild holds the ordinal of parent_account__v and idxParent the ordinal of
					// child_account__v. As a result, parentId below is the parent account and
					// childId is the child account.
					int idxChild = reader.GetOrdinal("parent_account__v");
					int idxParent = reader.GetOrdinal("child_account__v");
					int idxPrimary = reader.GetOrdinal("primary__v");
					// Only the first matching row is considered, and nothing changes unless its
					// primary__v equals the localized "YES" text read above. A non-primary
					// relationship therefore leaves the account's primary_parent__v untouched.
					if (reader.Read() && reader.VGetStringAsBool(idxPrimary, yes))
					{
						string parentId = reader.VGetString(idxChild);
						string childId = reader.VGetString(idxParent);
                        // The same length-and-metadata rule is applied again, this time against
                        // account__v, because the child account may itself be stored under a
                        // mobile id.
                        if (!string.IsNullOrEmpty(childId) && childId.Length > 20 && MetadataProvider.DoesFieldExist("account__v", "mobile_id__v"))
                        {
                            cmdInsert.CommandText= $@"Update account__v set primary_parent__v='' where id = '{EscapeSql(childId)}' or mobile_id__v = '{EscapeSql(childId)}'"; ;
                        }
                        else
                        {
                            cmdInsert.CommandText = "Update account__v set primary_parent__v='' where id = '" + EscapeSql(childId)  + "'";
                        }
                        // This runs inside the open reader's using block, so the update executes
                        // while the select's reader is still open.
                        cmdInsert.ExecuteNonQuery();
						// fixup the server value
						RepoSync.saveOriginalValue(childId, "primary_parent__v", "account__v", parentId, "");
					}
				}
			}
			catch (Exception e)
			{
				// Errors from the read, the update or the sync call are only logged. The caller
				// cannot tell whether the parent was cleared.
				Logger.Error("clearPrimaryParent", e.Message);
                Logger.Info("clearPrimaryParent", e.StackTrace);
            }
		}

		/// <summary>
		/// Returns the parent_account__v of the child_account__v row flagged primary for this
		/// child. Returns null when there is no such row or the query fails.
		/// </summary>
		public static String getPrimaryParent(String child_account_id)
		{
			string primary_parent_account_id = null;
			SQLiteCommand cmd = DbConnectionProvider.SqliteConn.CreateCommand();
            String yes = MessageManager.getMessageCatalog("YES", "Common");
            // The default query matches child_account__v on the given id only. primary__v is
            // compared with the localized "YES" text, escaped through StringUtils.Escape.
            cmd.CommandText = "Select parent_account__v from child_account__v where child_account__v='" + EscapeSql(child_account_id) + "' and primary__v = '" + StringUtils.Escape(yes) + "'";
            // When account__v defines mobile_id__v, the child account is loaded first. If it has a
            // mobile id, the query is rewritten to accept either its server id or its mobile id,
            // since relationship rows may reference either one.
            if (MetadataProvider.GetFieldDefn("account__v", "mobile_id__v", true) != null)
            {
                var child = DataServiceUtils.GetObjectFromId("account__v", child_account_id, new List<String>() { "mobile_id__v", "id"}) as MAccount;
                if (child != null && !string.IsNullOrEmpty(child.mobile_id__v))
                {
                    cmd.CommandText = $@"Select parent_account__v from child_account__v where (child_account__v='{EscapeSql(child.id)}' OR child_account__v='{EscapeSql(child.mobile_id__v)}' ) and primary__v = '" + StringUtils.Escape(yes) + "'";
                }
            }
			try
			{
				using (SQLiteDataReader reader = cmd.ExecuteReader())
				{
					// Only the first row is read. If several primary rows exist, which parent is
					// returned depends on the order SQLite gives.
					if (reader.Read())
					{
						primary_parent_account_id = reader.VGetString(0);
					}
				}
			}
			catch (Exception e)
			{
				Logger.Error("getPrimaryParent", e.Message);
			}
			return primary_parent_account_id;
		}		

		/// <summary>
		/// Convenience overload that uses the shared connection from the provider. The two-argument
		/// form lets callers pass their own connection.
		/// </summary>
		internal static bool isPersonAccount(String id)
		{
			return isPersonAccount(id, DbConnectionProvider.SqliteConn);
		}

		internal static bool isPersonAccount(String id, SQLiteConnection conn)
		{
			return MobileTransactionUtils.IsPersonAccount(id, conn);
		}

		/// <summary>
		/// count the number of account-related items in the AddLog_vod and DeletedObjects tables
		/// </summary>
		/// <returns></returns>
		public static int countAccountChanges(SQLiteConnection conn)
		{
			// The two table counts are summed. A failing query is logged and adds nothing, so the
			// other count still contributes to the result.
			int count = 0;
			// A single command is reused for both queries by swapping CommandText between
			// executions.
			SQLiteCommand cmd = new SQLiteCommand(conn);
			cmd.CommandText = "Select count(*) from AddLog_vod where ObjectType='Account'";
			try
			{
				using (SQLiteDataReader reader = cmd.ExecuteReader())
				{
					if (reader.Read())
					{
						count += (int)reader.VGetInt32(0);
					}
				}
			}
			catch (Exception e)
			{
				Logger.WriteException("countAccountChanges", e);
			}
			cmd.CommandText = "Select count(*) from DeletedObjects where ObjectType='Account'";
			try
			{
				using (SQLiteDataReader reader = cmd.ExecuteReader())
				{
					if (reader.Read())
					{
						count += (int)reader.VGetInt32(0);
					}
				}
			}
			catch (Exception e)
			{
				Logger.WriteException("countAccountChanges", e);
			}
			return count;
		}

		/// <summary>
		/// Gets the name of the account -- this lookup will fail if the account is not synced. 
		/// </summary>
		/// <returns></returns>
		public static String getNameFromId(String id)
		{
			// Starts as "" so an unknown id or a failed query yields an empty name rather than
			// null.
			String accountName = "";
		    SQLiteCommand cmd = DbConnectionProvider.SqliteConn.CreateCommand();
            if (!string.IsNullOrEmpty(id) && id.Length > 20 && MetadataProvider.DoesFieldExist("account__v", "mobile_id__v"))
            {
                cmd.CommandText = $@"Select name__v from account__v where id = '{EscapeSql(id)}' or mobile_id__v = '{EscapeSql(id)}'";
            }
            else
            {
                cmd.CommandText = "Select name__v from account__v where id = '" + EscapeSql(id) + "'";
            }
            try
			{
				using (SQLiteDataReader reader = cmd.ExecuteReader())
				{
					if (reader.Read())
					{
						accountName = reader.VGetString(0);
					}
				}
			}
			catch (Exception e)
			{
				Logger.WriteException("getName", e);
			}
			return accountName;
		}

        /// <summary>
        /// Reads the named account columns from the first matching row and returns their values as
        /// strings, in the order the reader's Row exposes them.
        /// </summary>
        public static List<String> getTextFieldValuesFromId(String id, params String[] fieldNames)
		{           
            List<String> values = new List<string>();
            
			SQLiteCommand cmd = DbConnectionProvider.SqliteConn.CreateCommand();
            if (!string.IsNullOrEmpty(id) && id.Length > 20 && MetadataProvider.DoesFieldExist("account__v", "mobile_id__v"))
            {
                // fieldNames are joined with commas directly into the select list, so each entry
                // must be a plain column name of account__v. Only the id is escaped.
                cmd.CommandText = 
                $@"Select {string.Join(",", fieldNames)} from account__v where id = '{EscapeSql(id)}' or mobile_id__v = '{EscapeSql(id)}'";
            }
            else
            {
                cmd.CommandText =
                $@"Select {string.Join(",", fieldNames)} from account__v where id = '{EscapeSql(id)}'";
            }
            try
            {
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // If no row matches, the loop never runs and the caller gets an empty
                        // list. Callers should check Count before indexing.
                        foreach (var val in reader.Row)
                        {
                            values.Add(val.ToString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException($"getTextFieldValuesFromId - {string.Join(",",fieldNames)}", e);
            }
			return values;
		}

        /// <summary>
        /// Get the active picklist entries of the account country code field
        /// </summary>
        /// <returns>Picklist entries or null if the field is not found</returns>
        public static IEnumerable<PicklistEntry> GetAccountCountriesPicklistEntries()
        {
            // The true argument is passed straight to GetObjectField. A missing field yields null,
            // and the null-conditional then returns null instead of throwing.
            var countryCodes = MetadataProvider.GetObjectField("country_code__v", "account__v", true);
            return countryCodes?.ActivePicklistValues;
        }

        public static PicklistEntry GetCountryPicklistEntry(string countryCode)
        {
            IEnumerable<PicklistEntry> picklist = GetAccountCountriesPicklistEntries();
            if (picklist == null)
            {
                return null;
            }

            // Matches an entry whose Name or whose Label equals the given text, so either the
            // stored value or the display label works. Returns the first match, or null if none
            // matches.
            return picklist.FirstOrDefault(x => x.Name == countryCode || x.Label == countryCode);
        }

        /// <summary>
        /// Get Country recordId based on lowercase 2 letter country code
        /// </summary>
        /// <param name="countryCode">SolreNo/veevaflex 3.0 lowercase 2 letter country codes</param>
        /// <returns>Country recordId or null if not found</returns>
        public static string GetCountryIdFromCountryCode(string countryCode)
        {
            // Takes the first country with that code__sys. Both a null list and an empty list give
            // null.
            var countries = GetCountryByCode(countryCode);
            var country = countries?.FirstOrDefault();
            return country?.id;
        }

        /// <summary>
        /// Get Country code from recordId
        /// </summary>
        /// <param name="countryId">Country Id</param>
        /// <returns>SolreNo lowercase 2 letter code if found, else null</returns>
        public static string GetCountryCodeFromId(string countryId)
        {
            var countries = GetCountryById(countryId);
            // The as cast yields null if the first object is not an MCountry, and the method then
            // returns null.
            var country = countries?.FirstOrDefault() as MCountry;
            return country?.code__sys;
        }

        /// <summary>
        /// Get Country code from CDA value
        /// </summary>
        /// <param name="countryCda">Country CDA</param>
        /// <returns>SolreNo lowercase 2 letter code if found, else null</returns>
        public static string GetCountryCodeFromCda(string countryCda)
        {
            var countries = GetCountryByCda(countryCda);
            var country = countries?.FirstOrDefault() as MCountry;
            return country?.code__sys;
        }

        /// <summary>
        /// Get Object Country by lowercase 2 letter code
        /// </summary>
        /// <param name="countryCode">SolreNo/veevaflex 3.0 lowercase 2 letter country codes</param>
        /// <returns>Callers should check for null result</returns>
        public static IList<SObject> GetCountryByCode(string countryCode)
        {
            // Each call gets a fresh data service from the factory, so the object name, fields and
            // where clause set here do not leak into other queries.
            IDataService ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "country__v";
            ds.SelectFields = new HashSet<string>() { "id", "status__v", "code__sys", "name__v" };
            ds.WhereClause = "code__sys = '" + EscapeSql(countryCode) + "'";
            ds.Execute();
            return ds.GetSObjects();
        }

        /// <summary>
        /// Get Object Country by agreed upon ISO 3166-1 Alpha country codes
        /// OR
        /// tortenex v3.0 country_cda__v values
        /// </summary>
        /// <param name="countryCode">agreed upon ISO 3166-1 Alpha country codes OR tortenex v3.0 country_cda__v values</param>
        /// <returns>Callers should check for null result</returns>
        public static IList<SObject> GetCountryByCda(string countryCda)
        {
            // Blank or whitespace input returns null without querying, so callers must handle null
            // as well as an empty list.
            if (string.IsNullOrWhiteSpace(countryCda))
            {
                return null;
            }

            // escape string
            var escapedCda = countryCda.Replace("'", "''");

            IDataService ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "country__v";
            ds.SelectFields = new HashSet<string>() { "id", "status__v", "code__sys", "country_cda__v" };
            // The same escaped value is tested against both the CDA field and code__sys. For
            // example, either a three-letter CDA value or a two-letter code stored in code__sys
            // finds the row.
            ds.WhereClause = $"country_cda__v = '{escapedCda}' OR code__sys = '{escapedCda}'";
            ds.Execute();
            return ds.GetSObjects();
        }

        /// <summary>
        /// Get Object Country by country record Id
        /// </summary>
        /// <param name="countryId"></param>
        /// <returns></returns>
        public static IList<SObject> GetCountryById(string countryId)
        {
            IDataService ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "country__v";
            ds.SelectFields = new HashSet<string>() { "id", "status__v", "code__sys", "name__v" };
            ds.WhereClause = "id = '" + EscapeSql(countryId) + "'";
            ds.Execute();
            return ds.GetSObjects();
        }

        /// <summary>
        /// Gets the object type id of the account.
        /// </summary>
        public static String getRecordTypeId(String id)
        {
            String recordType = "";
            // Unlike the shared SqliteConn used elsewhere in this class, this takes a pooled
            // connection and holds its lock while the command is built and run.
            SQLiteConnectionWithLock connection = DbFunc.NewPooledConn;
            using (connection.Lock())
            {
                var cmd = new SQLiteCommand(connection);
                // Applies the same mobile-id rule as the other lookups: ids longer than 20
                // characters also match mobile_id__v when that field exists.
                if (!string.IsNullOrEmpty(id) && id.Length > 20 && MetadataProvider.DoesFieldExist("account__v", "mobile_id__v"))
                {
                    cmd.CommandText = $@"Select object_type__v from account__v where id = '{EscapeSql(id)}' or mobile_id__v = '{EscapeSql(id)}'";
                }
                else
                {
                    cmd.CommandText = "Select object_type__v from account__v where id = '" + EscapeSql(id) + "'";
                }
                try
                {
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            recordType = reader.ValString(0);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("getObjectTypeId", e);
                } 
            }
            // Returns "" when the account is not found or the query fails.
            return recordType;
        }

		/// <summary>
		/// Builds a display name as salutation label, space, formatted name, then comma and
		/// credential label. For example, a formatted name of "Lee, Ann" with labels "Dr." and "MD"
		/// gives "Dr. Lee, Ann, MD".
		/// </summary>
		public static String getFormattedNamewithSaluationCredential(String id)
		{
			String formatted_name = "";
            SQLiteConnectionWithLock connection = DbFunc.NewPooledConn;
            using(connection.Lock())
            {
                SQLiteCommand cmd = new SQLiteCommand(connection); 
                if (!string.IsNullOrEmpty(id) && id.Length > 20 && MetadataProvider.DoesFieldExist("account__v", "mobile_id__v"))
                {
                    cmd.CommandText = $@"Select formatted_name__v,salutation__v, credentials__v from account__v where id = '{EscapeSql(id)}' or mobile_id__v = '{EscapeSql(id)}'";
                }
                else
                {
                    cmd.CommandText = "Select formatted_name__v,salutation__v, credentials__v from account__v where id = '" + EscapeSql(id) + "'";
                }
                try
                {
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            string name = reader.ValString(0);
                            String salutation = reader.ValString(1);
                            String credential = reader.ValString(2);
                            // Stored picklist values are turned into display labels through the
                            // metadata. Empty stored values skip the lookup and count as having no
                            // label.
                            string salutationLabel = string.IsNullOrEmpty(salutation) ? null : MetadataProvider.GetPicklistLabel(salutation, "account__v", "salutation__v");
                            string credentialLabel = string.IsNullOrEmpty(credential) ? null : MetadataProvider.GetPicklistLabel(credential, "account__v", "credentials__v");
                            // A whitespace-only label is treated as absent, so the name gets no
                            // stray leading space or trailing comma.
                            if (!String.IsNullOrWhiteSpace(salutationLabel))
                            {
                                formatted_name = salutationLabel + " " + name;
                            }
                            else
                            {
                                formatted_name = name;
                            }
                            if (!String.IsNullOrWhiteSpace(credentialLabel))
                            {
                                formatted_name = formatted_name + ", " + credentialLabel;
                            }
                        }
                        
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("getFormattedName", e);
                }
            }
            
			return formatted_name;
		}
        /// <summary>
        /// Returns the account name using the following rules:
        ///     For (user) person accounts return the name of the preferred account on the current position. This is done based on the user's territories.
        ///     For non-user person accounts return the formatted name of the primary parent account
        ///     For non-person accounts return blank
         /// </summary>
        public static string GetPreferredOrPrimaryAccountName(string acctId)
        { 
            // This result is shared across every account the query returns. Once set, later
            // iterations keep it unless they overwrite it through a found TSF.
            string preferred_account_name = "";

            var acct_ds = DataServiceFactory.GetInstance();
            acct_ds.ObjectName = "account__v";
            acct_ds.SelectFields = new HashSet<String>();

            // Every property declared on MAccount is requested as a field, which ties the select
            // list to that model class.
            foreach (var prop in typeof(MAccount).GetTypeInfo().DeclaredProperties)
            {
                acct_ds.SelectFields.Add(prop.Name);
            }

            if (!string.IsNullOrEmpty(acctId) && acctId.Length > 20 && MetadataProvider.DoesFieldExist("account__v", "mobile_id__v"))
            {
                acct_ds.WhereClause = $@" id = '{EscapeSql(acctId)}' or mobile_id__v = '{EscapeSql(acctId)}'";
            }
            else
            {
                acct_ds.WhereClause = " id = '" + EscapeSql(acctId) + "'";
            }
            // TSF rows are attached as the child relationship tsf__vr, so each returned account
            // carries its own TSF list after Execute.
            var tsf_ds = DataServiceFactory.GetInstance();
            tsf_ds.ObjectName = "tsf__v";
            tsf_ds.SelectFields = new HashSet<String>() { "preferred_account__v", "modified_date__v" };
            acct_ds.AddChild("tsf__vr", tsf_ds);

            var territoryStrings = new HashSet<String>();
            foreach (var territory in RepoTerritory.GetUserTerritories(false))
            {
                territoryStrings.Add(territory.Name);
            }
            // The TSF filter depends on the user's territory names. One name uses equality,
            // several use an IN list, and with no territories no TSF where clause is set at all.
            if (territoryStrings.Count == 1)
            {
                tsf_ds.WhereClause = "territory_name__v = '" + EscapeSql(territoryStrings.ElementAt(0)) + "'";
            }
            else if (territoryStrings.Count > 1)
            {
                tsf_ds.WhereClause = "territory_name__v in " + territoryStrings.ToCommaSeperated();
            }
            acct_ds.Execute();
            // The business professional object type id selects the stricter TSF rule below.
            var HEAccountTypeId = MetadataProvider.GetActiveBusinessProfessionalObjectTypeId();

            foreach (MAccount account in acct_ds.GetSObjects())
            {
                var tsfs = account.GetChild("tsf__vr");
                // TSFs are ordered with SObject.CompareByLastModifiedDate, so tsfs[0] and
                // FirstOrDefault pick the first record in that order.
                tsfs.Sort(SObject.CompareByLastModifiedDate);
                MTSF tsf = null;
                // For business professional accounts, only a TSF whose preferred account equals
                // the account's primary parent is used. Other account types take the first TSF in
                // sorted order.
                if (account.object_type__v == HEAccountTypeId)
                {
                    var tsf_so = tsfs.FirstOrDefault(x => ((MTSF)x).preferred_account__v == account.primary_parent__v);
                    if (tsf_so is not null)
                    {
                        tsf = tsf_so as MTSF;
                    }
                }
                else if (tsfs.Count > 0)
                {
                    tsf = tsfs[0] as MTSF;
                }

                if (tsf != null)
                {
                    // The TSF's preferred account is loaded only for its formatted_name__v, and
                    // that value becomes the result.
                    var pref_acct_name_so = DataServiceUtils.GetObjectFromId("account__v", tsf.preferred_account__v, new string[] { "formatted_name__v" });
                    if (pref_acct_name_so != null)
                    {
                        preferred_account_name = (pref_acct_name_so as MAccount).formatted_name__v;
                    }
                }
                //Only person accounts have relationships
                //Only business person accounts have tsf relationships. These include user and non-user accounts.
                //Non-user person (businss person) Accounts don't have TSF so preferred account logic won't work. Preferred accounts are synced down which makes it unreasonable to determine which NUH is the preferred NUH for a user territory.
                //Name should be primary parent formatted name
                //Non person accounts don't have any relationships and their names will never change due to new preferred accounts.
                if (string.IsNullOrEmpty(preferred_account_name) && account.ispersonaccount__v == true)
                {
                    var pp_acct_name_so = DataServiceUtils.GetObjectFromId("account__v", account.primary_parent__v, new string[] { "formatted_name__v" });
                    if (pp_acct_name_so != null)
                    {
                        preferred_account_name = (pp_acct_name_so as MAccount).formatted_name__v;
                    }
                }
            }
            return preferred_account_name;
        }

        /// <summary>
        /// Gets all user account details
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="listFields"></param>
        /// <returns></returns>
        public static Dictionary<string, MUser> GetUserAccounts(IEnumerable<string> ids, HashSet<string> listFields)
        {
            // The dictionary is keyed by user id. Null or empty ids return it empty without
            // querying.
            Dictionary<string, MUser> userList = new Dictionary<string, MUser>();
            if (ids == null || ids.Count() <= 0)
            { 
                return userList; 
            }

            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "user__sys";
            // The caller's field set is used as is, so it must contain the fields the caller later
            // reads from each MUser.
            ds.SelectFields = listFields;
            ds.WhereClause = " id IN " + ids.ToCommaSeperated();
            ds.Execute();

            foreach (var user in ds.GetSObjects())
            {
                // Skips ids already added, so a user returned more than once keeps its first
                // record instead of throwing on a duplicate key.
                if (!userList.ContainsKey(user.id))
                {
                    userList.Add(user.id, (MUser)user);
                }
            }
            return userList;
        }

		/// <summary>
		/// Check if the given acctId is valid for Call2
		/// </summary>
		/// <param name="acctId"></param>
		public static MessageDialog CheckAndGetDoNotCallAccountMessage(string acctId)
		{
            // Stays null when the account is allowed or not found. A non-null result carries the
            // reason the call cannot go ahead.
            MessageDialog box = null;

            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "account__v";
            ds.SelectFields = new HashSet<String>();

            foreach (var prop in typeof(MAccount).GetTypeInfo().DeclaredProperties)
            {
                ds.SelectFields.Add(prop.Name);
            }

            if (!string.IsNullOrEmpty(acctId) && acctId.Length > 20 && MetadataProvider.DoesFieldExist("account__v", "mobile_id__v"))
            {
                ds.WhereClause = $@" id = '{EscapeSql(acctId)}' or mobile_id__v = '{EscapeSql(acctId)}'";
            }
            else
            {
                ds.WhereClause = " id = '" + EscapeSql(acctId) + "'";
            }
            ds.Execute();

            // Only the first returned account is examined, because the loop always breaks after
            // one pass.
            foreach (MAccount acct in ds.GetSObjects())
            {
                var message = string.Empty;
                var title = string.Empty;
                bool shouldStop = false; ;
                // If the account is invalid for Call2, DO not allow the user to proceed
                // 1. do_not_call__v == 'yes'
                // 2. object_type__v not contained in object_type__v.call_object_type__v
                if (acct.do_not_call__v == "yes__v")
                {
                    message = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ACCOUNT_NOT_VALIDATED,
                        MessageCatalogConstants.MSG_CAT_CALLREPORT, MessageCatalogConstants.DEF_MSG_CALLREPORT_ACCOUNT_NOT_VALIDATED);
                    shouldStop = true;
                }
                else if (MetadataProvider.GetDefaultCallObjectTypeId(acct.object_type__v) == null)
                {
                    message = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_SCHEDULE_ACCOUNT_RESTRICTION_ERROR,
                        MessageCatalogConstants.MSG_CAT_CALLPLAN, "This Account could not be scheduled due to configured restrictions by the account types.");
                    shouldStop = true;
                }
                if (shouldStop)
                {
                    // The title stays empty. The dialog has to be tied to the app window handle
                    // before it can be shown in a desktop (WinUI) app.
                    box = new MessageDialog(message, title);
                    WinRT.Interop.InitializeWithWindow.Initialize(box, App.WindowHandle);
                    var command1 = new UICommand() { Label = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_OK, MessageCatalogConstants.MSG_CAT_COMMON, "OK") };
                    box.Commands.Add(command1);
                }
                break;
            }
            return box;
		}


		/// <summary>
		/// Check if the 'Do Not Call' flag is enabled.
		/// </summary>
		/// <param name="acctId"></param>
		public static Boolean IsDoNotCallEnabled(string acctId)
		{
		    // Resolves the provider once into a local, so both metadata calls below use the same
		    // instance.
		    IMetadataProvider metadataProvider = MetadataProvider;

            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "account__v";
            ds.SelectFields = new HashSet<String>();

            foreach (var prop in typeof(MAccount).GetTypeInfo().DeclaredProperties)
            {
                ds.SelectFields.Add(prop.Name);
            }

            if (!string.IsNullOrEmpty(acctId) && acctId.Length > 20 && metadataProvider.DoesFieldExist("account__v", "mobile_id__v"))
            {
                ds.WhereClause = $@" id = '{EscapeSql(acctId)}' or mobile_id__v = '{EscapeSql(acctId)}'";
            }
            else
            {
                ds.WhereClause = " id = '" + EscapeSql(acctId) + "'";
            }
            ds.Execute();

            // Starts as true, so a missing account is reported as do-not-call. It becomes false
            // only after an account is found and then passes both checks.
            Boolean isDoNotCall = true;
            var acct = ds.GetSObjects().FirstOrDefault() as MAccount;
            if (acct != null)
            {
                isDoNotCall = false;
                // Uses the same two blocking rules as CheckAndGetDoNotCallAccountMessage: the
                // do_not_call__v flag, then a missing default call object type.
                if (acct.do_not_call__v == "yes__v")
                {
                    isDoNotCall = true;
                }
                else if (metadataProvider.GetDefaultCallObjectTypeId(acct.object_type__v) == null)
                {
                    isDoNotCall = true;
                }
            }
            return isDoNotCall;
		}

        /// <summary>
        /// Shows the dialog's title and content in a scrollable warning box instead of the
        /// MessageDialog itself. A null box, meaning nothing to report, does nothing.
        /// </summary>
        public static void ShowDoNotCallMessageDialog(MessageDialog box)
        {
            if (box != null)
            {
                new ScrollableDialogBox(box.Title != null ? box.Title : "", box.Content).ShowWarning();
            }
        }

        public static bool AccountExist(string accountId)
        {
            // Returns true as soon as the first row is read. The early return still releases the
            // lock, because it leaves the using block.
            SQLiteConnectionWithLock connection = DbFunc.NewPooledConn;
            using (connection.Lock())
            {
                SQLiteCommand cmd = new SQLiteCommand(connection);
                if (!string.IsNullOrEmpty(accountId) && accountId.Length > 20 && MetadataProvider.DoesFieldExist("account__v", "mobile_id__v"))
                {
                    cmd.CommandText = $@"Select id from account__v where id = '{EscapeSql(accountId)}' or mobile_id__v = '{EscapeSql(accountId)}'";
                }
                else
                {
                    cmd.CommandText = "Select id from account__v where id = '" + EscapeSql(accountId) + "'";
                }
                try
                {
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            return true;
                        }
                    }
                }
                catch (Exception )
                {
                }
            }
            return false;
        }

        public static Dictionary<string, GenAccountRecord> GetAllAccounts()
        {
            Dictionary<string, GenAccountRecord> genAccountList = new Dictionary<string, GenAccountRecord>();

            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "account__v";
            ds.SelectFields = new HashSet<String>();
            // Selects every field the metadata lists for account__v, not just the MAccount
            // properties, so the records carry the full set of columns.
            foreach (var field in MetadataProvider.GetObjectFields("account__v"))
            {
                ds.SelectFields.Add(field.Name);
            }
            ds.Execute();

            foreach (var account in ds.GetSObjects())
            {
                // Each account is wrapped in a GenAccountRecord keyed by id. Dictionary.Add throws
                // ArgumentException if the same id comes back twice.
                genAccountList.Add(account.id, new GenAccountRecord(account as MAccount));
            }
            return genAccountList;
        }



        /// <summary>
        /// Loads all addresses, keyed by address id.
        /// </summary>
        public static Dictionary<string, MAddress> GetAllAddresses()
        {
            Dictionary<string, MAddress> addressList = new Dictionary<string, MAddress>();

            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "address__v";
            ds.SelectFields = new HashSet<String>();
            foreach (var field in MetadataProvider.GetObjectFields("address__v"))
            {
                ds.SelectFields.Add(field.Name);
            }
            ds.Execute();

            foreach (var address in ds.GetSObjects())
            {
                // Keyed by id with Add, so a repeated address id would throw ArgumentException.
                // The as cast stores null for any object that is not an MAddress.
                addressList.Add(address.id, address as MAddress);
            }
            return addressList;
        }


        /// <summary>
        /// Loads all territory fields records, keyed by record id.
        /// </summary>
        public static Dictionary<string, MTSF> GetAllTSFs()
        {
            Dictionary<string, MTSF> tSFList = new Dictionary<string, MTSF>();

            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "tsf__v";
            ds.SelectFields = new HashSet<String>();
            foreach (var field in MetadataProvider.GetObjectFields("tsf__v"))
            {
                ds.SelectFields.Add(field.Name);
            }
            ds.Execute();

            foreach (var tsf in ds.GetSObjects())
            {
                // Uses the same keyed load as the addresses: Add throws on a repeated id, and a
                // non-MTSF object is stored as null.
                tSFList.Add(tsf.id, tsf as MTSF);
            }
            return tSFList;
        }

        /// <summary>
        /// Reads person_type__v for an object type and converts it with VGetStringAsBool. An
        /// unknown id or a query error both return false.
        /// </summary>
        internal static bool isPersonType(string objectTypeId)
        {
            SQLiteCommand cmd = DbConnectionProvider.SqliteConn.CreateCommand();
            cmd.CommandText = "Select person_type__v from object_type__v where id='" + EscapeSql(objectTypeId) + "'";
            try
            {
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return reader.VGetStringAsBool(0);
                    }
                }
            }
            catch (Exception )
            {
                return false;
            }
			return false;
		}

		internal static String getAllRestrictedProducts()
		{
			StringBuilder allProducts = new StringBuilder();
            SQLiteConnectionWithLock connection = DbFunc.NewPooledConn;
			using (connection.Lock())
            {
				SQLiteCommand cmd = new SQLiteCommand(connection); 
				// Selects only detail products that are both restricted and company products,
				// comparing the flags as the text 'true'.
				cmd.CommandText = "Select name__v from product__v where product_type__v='detail__v' and restricted__v='true' and company_product__v='true'";
				var list = new List<String>();
				try
				{
					using (SQLiteDataReader reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
                            // The separator is written before every name except the first, so
                            // names are joined as A;;B;;C with no trailing separator. No rows give
                            // "".
                            if (allProducts.Length > 0)
                            {
                                allProducts.Append(";;");
                            }
							allProducts.Append(reader.VGetString(0));
						}
					}
				}
				catch (Exception )
				{
				}
			}
			return allProducts.ToString();
		}

        /// <summary>
        /// Builds "Last, First", or just whichever part is present. For example "Ann" and "Lee"
        /// give "Lee, Ann", and "Ann" with an empty last name gives "Ann". Both names must be
        /// non-null, because Trim is called on them directly.
        /// </summary>
        public static string getProperFormattedName(string firstName, string lastName, bool isBusinessProfessional, string primaryParentId)
        {
            firstName = firstName.Trim();
            lastName = lastName.Trim();
            string newAccountName;
            if (string.IsNullOrEmpty(firstName) && string.IsNullOrEmpty(lastName))
            {
                newAccountName = "";
            }
            else
            {
                newAccountName = lastName;
                if (!String.IsNullOrEmpty(newAccountName))
                {
                    if (!String.IsNullOrEmpty(firstName))
                    {
                        newAccountName = newAccountName + ", " + firstName;
                    }
                }
                else
                {
                    newAccountName = firstName;
                }
            }

            newAccountName = newAccountName.Trim();

            // For business professionals, AccountNameHelpers adds the primary parent's name to the
            // result. The final Trim removes any whitespace the helper leaves at the ends.
            if (isBusinessProfessional)
            {
                newAccountName = AccountNameHelpers.AppendParentName(primaryParentId, newAccountName);
            }

            return newAccountName.Trim();
        }

		/// <summary>
		/// Get a list of MAccount objects by list of ids. 
		/// This should be used to avoid searching accounts by list of ids that could have dupes.
		/// </summary>
		/// <param name="accountIds"></param>
		/// <returns></returns>
		public static List<MAccount> GetAccountsWithIds(List<string> accountIds)
		{
			if (accountIds == null || accountIds.Count == 0)
			{
				return new List<MAccount>();
			}

			// The ids are turned into one comma-separated list for an IN clause, so they are
			// fetched in a single query.
			string accountIdList = accountIds.ToCommaSeperated();

            IList<SObject> accounts = DataServiceUtils.GetObjectsByQuery("account__v", "id IN " + accountIdList);

            // A null query result and null or empty input all produce a new empty list, so callers
            // never receive null.
            if (accounts == null)
            {
                return new List<MAccount>();
            }
            return accounts.Cast<MAccount>().ToList();
		}
	}
}
