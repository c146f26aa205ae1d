/*
 * Reads and updates account data in the local SQLite store through static helpers. Each helper
 * either builds SQL text and runs it on a pooled connection, or sets object name, fields and where
 * clause on an IDataService and then executes it. Most string values concatenated into SQL go
 * through EscapeSqlValue, and lists of ids are rendered by StringUtils.ToCommaSeperated. Links
 * between child and parent accounts in child_account__v are checked, listed, created and re-marked
 * as primary; UpdateChildAccountsPrimary calls GetExistingParents and CreateNewChildAccount.
 * Duplicate search pairs a first-letter database prefilter with the soundex code computed here.
 * The only shared mutable state is the static MyAccountsSearchCriteria string.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using SQLite;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Database;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Account;
using static SeltaVo.ViewModel.LookupDataFetcher;
using AccountDetail = SeltaVo.ViewModel.Account.AccountDetail;

namespace SeltaVo.Repository
{
    /// <summary>
    /// Every member is static, so the empty instance constructor creates no state and callers use
    /// the class without an instance.
    /// </summary>
    class RepoAccounts
    {
        public RepoAccounts()
        {

        }

        /// <summary>
        /// Resolved from the service locator on each access rather than stored, so a provider
        /// registered after this class is first touched is still picked up; methods that need it
        /// several times copy it into a local.
        /// </summary>
        private static IMetadataProvider MetadataProvider => CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Doubles each single quote so a value can sit inside a '...' SQL literal, for example
        /// O'Brien becomes O''Brien; null stays null, and concatenating it inside quotes yields the
        /// empty literal ''.
        /// </summary>
        private static string EscapeSqlValue(string value) => value?.Replace("'", "''");

        /// <summary>
        /// Picks one address by falling back in a fixed order: the address named on the TSF row of
        /// the account's first territory for the user, then the address flagged primary_cda__v,
        /// then whatever GetFirstAddrBySFDCIdDesc chooses from the same list. An empty or null id
        /// returns null without touching the database.
        /// </summary>
        public static MAddress getDefaultAddress(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            List<MAddress> addresses = RepoAddress.GetAccountAddresses(id, RepoAddress.GetAddressFields(), true);
            List<SeltaVo.Model.ITerritoryObject> territories = RepoTerritory.GetAccountTerritoriesForUser(id, false);
            MTSF AccountTSF = null;
            if (territories.Count > 0)
            {
                // Only the first territory returned is consulted, so with several territories the
                // order given by GetAccountTerritoriesForUser decides which TSF row supplies the
                // address.
                AccountTSF = RepoTSF.GetTSFRow(territories.First().Name, id);
            }
            MAddress matchingAddress = null;
            if (AccountTSF != null)
            {
                matchingAddress = addresses.FirstOrDefault(x => x.id == AccountTSF.address__v);
            }
            if (matchingAddress == null)
            {
                // Reached when there is no territory, no TSF row, or the TSF address id is not
                // among the account's addresses.
                matchingAddress = addresses.FirstOrDefault(x => (x).primary_cda__v);
            }
            if (matchingAddress == null)
            {
                // Null is returned from here only if this last fallback also finds nothing, for
                // example when the account has no addresses at all.
                matchingAddress = RepoAddress.GetFirstAddrBySFDCIdDesc(addresses);
            }
            return matchingAddress;
        }

        
        /// <summary>
        /// Wraps each account summary from the shared lookup fetcher in a SearchResult. On an
        /// exception the error is logged and the collection is still returned, holding whatever was
        /// added before the failure, so callers never receive null.
        /// </summary>
        internal static ObservableCollection<SearchResult> loadAllAccounts()
        {

            
            var allAccounts = new ObservableCollection<SearchResult>();

            try
            {
                
                var dataFetcher = LookupDataFetcher.DataFetcher;
                var backgroundAccounts = dataFetcher.GetAccountsSummaries();

                foreach (var account in backgroundAccounts)
                {
                    allAccounts.Add(new SearchResult(account));
                }
                
            }
            catch (Exception e)
            {
                Logger.WriteException("getAccountSummary", e);
            }

            return allAccounts;
        }

        /// <summary>
        /// Loads only specialty_1__v for the account; the result is null when no row exists or when
        /// the returned object is not an MAccount.
        /// </summary>
        internal static MAccount GetAccountSpecialty(string id)
        {

            SObject obj = DataServiceUtils.GetObjectFromId("account__v", id, new List<string> { "specialty_1__v" });
            if (obj == null)
            {
                return null;
            }
            return obj as MAccount;
        }

        /// <summary>
        /// Same single-field lookup as GetAccountSpecialty but for ispersonaccount__v, so callers
        /// read only that property from the returned MAccount.
        /// </summary>
        internal static MAccount GetIsPersonAccount(string id)
        {
            SObject obj = DataServiceUtils.GetObjectFromId("account__v", id, new List<string> { "ispersonaccount__v" });
            if (obj == null)
            {
                return null;
            }
            return obj as MAccount;
        }

        /// <summary>
        /// Returns true when some other child_account__v row, one whose id differs from id, already
        /// links the given parent and child. Excluding id lets an edited link be checked without
        /// matching itself. Any query failure is swallowed and reported as false.
        /// </summary>
        internal static bool ChildParentExisting(string id, string child, string parent)
        {
            var conn = DbFunc.NewPooledConn;
            using (conn.Lock(false))
            {
                var cmd = conn.CreateCommand();
                // Default query compares the exact strings passed in; it is used as-is when
                // account__v has no mobile_id__v field.
                cmd.CommandText = "Select id from child_account__v where id!='" + EscapeSqlValue(id) + "' and parent_account__v='" + EscapeSqlValue(parent) + "' and child_account__v='" + EscapeSqlValue(child) + "'";

                var accountMobileIdFieldDefn = MetadataProvider.GetFieldDefn("account__v", "mobile_id__v", true);
                if (accountMobileIdFieldDefn != null)
                {
                    // An account can be referenced either by its server id or by its mobile id, so
                    // both forms are gathered before comparing links.
                    var accountIds = new HashSet<string> { parent, child };
                    //retain ids and mobile ids in the parent and child lists
                    var accounts = DataServiceUtils.GetObjectsByQuery("account__v",
                        new HashSet<string>{ "id", "mobile_id__v"},
                        $"id IN {StringUtils.ToCommaSeperated(accountIds)} OR mobile_id__v IN {StringUtils.ToCommaSeperated(accountIds)}");
                    // The values passed in are always kept, so a link stored with the raw value
                    // still matches even if the account lookup returns nothing.
                    var parentIds = new HashSet<string> { parent };
                    var childIds = new HashSet<string> { child };
                    if (accounts != null)
                    {
                        // Each account row matching the parent by either key adds both of its
                        // keys; for example, a parent passed as a mobile id also adds that
                        // account's server id.
                        parentIds.UnionWith(accounts.Where(x => x.id == parent || x.mobile_id__v == parent).Select(x=>x.id));
                        parentIds.UnionWith(accounts.Where(x => x.id == parent || x.mobile_id__v == parent).Select(x=>x.mobile_id__v));
                        childIds.UnionWith(accounts.Where(x => x.id == child || x.mobile_id__v == child).Select(x=>x.id));
                        childIds.UnionWith(accounts.Where(x => x.id == child || x.mobile_id__v == child).Select(x => x.mobile_id__v));
                    }

                    var parentIdsString = StringUtils.ToCommaSeperated(parentIds);
                    var childIdsString = StringUtils.ToCommaSeperated(childIds);

                    // Replaces the default query so that a link stored with either the id or the
                    // mobile id of the parent and of the child is found.
                    cmd.CommandText = $"Select id from child_account__v where id!='{EscapeSqlValue(id)}' and parent_account__v in {parentIdsString} and child_account__v in {childIdsString}";

                }

                try
                {
                    using (SQLiteDataReader reader = cmd.ExecuteReader(false))
                    {
                        // One row is enough to report an existing link; the remaining rows are not
                        // read.
                        if (reader.Read())
                        {
                            return true;
                        }
                    }
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// Lists every child_account__v row whose child_account__v equals child, loading only id
        /// and parent_account__v. UpdateChildAccountsPrimary relies on the id to delete these rows.
        /// </summary>
        internal static List<MChildAccount> GetExistingParents(string child)
        {
            List<MChildAccount> ret = new List<MChildAccount>();

            IDataService ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "child_account__v";
            ds.SelectFields = new HashSet<string>{ "id", "parent_account__v"};
            ds.ResultType = typeof(MChildAccount);
            ds.WhereClause = "child_account__v = '" + EscapeSqlValue(child) + "'";
            ds.Execute(true);

            foreach (SObject o in ds.GetSObjects())
            {
                // The 'as' cast adds null if the data service returns an object of another type.
                ret.Add(o as MChildAccount);
            }

            return ret;
        }

        /// <summary>
        /// Makes primaryParentId the only primary parent of the child account, in one of two modes
        /// chosen by the enable_simple_hierarchy__v setting. Primary flags are stored as the
        /// localized YES and NO catalog strings, not as booleans.
        /// </summary>
        internal static void UpdateChildAccountsPrimary(string childAccountId, string primaryParentId)
        {
            var metadataProvider = MetadataProvider;
            var childAccountDescribe = metadataProvider.GetDescribeObjectResult("child_account__v");
            var primaryField = metadataProvider.GetObjectField("primary__v", "child_account__v");
            string noValue = MessageManager.getMessageCatalog("NO", "Common", []);
            string yesValue = MessageManager.getMessageCatalog("YES", "Common", []);

            // Simple hierarchy mode replaces links instead of editing them: every existing parent
            // link of the child is deleted, then one new primary link is created. Nothing happens
            // unless child_account__v is deletable.
            if (TortenexSettings.GetBooleanWithDefault("enable_simple_hierarchy__v", false))
            {
                if (childAccountDescribe?.Deletable == true)
                {
                    IDataService ds = DataServiceFactory.GetInstance();
                    ds.ObjectName = "child_account__v";
                    List<MChildAccount> existingParents = GetExistingParents(childAccountId);

                    if (existingParents.Count > 0)
                    {
                        foreach (var existingParent in existingParents)
                        {
                            ds.Delete(existingParent);
                        }
                    }

                    // If the object is deletable but not creatable, the old links are removed and
                    // no replacement is created, leaving the child without parents.
                    if (childAccountDescribe.Creatable)
                    {
                        CreateNewChildAccount(primaryParentId, childAccountId, true);
                    }
                }
            }
            else if (childAccountDescribe != null && primaryField != null && childAccountDescribe.Editable)
            {
                var conn = DbFunc.NewPooledConn;
                // Lock(true) is taken here, where rows are updated, while the read-only methods in
                // this class pass false.
                using (conn.Lock(true))
                {
                    var cmd = conn.CreateCommand();
                    // Every link of the child is first set to NO, so after the next update exactly
                    // the chosen parent's link carries YES.
                    cmd.CommandText = "Update child_account__v set primary__v='" + metadataProvider.EscapeSingleQuotes(noValue) + "' where child_account__v ='"+ EscapeSqlValue(childAccountId) + "'";
                    bool successful = false;
                    try
                    {
                        cmd.ExecuteNonQuery();

                        // Looks for an existing link to the chosen parent; only the first matching
                        // row is used.
                        cmd.CommandText = "Select id from child_account__v where child_account__v='" + EscapeSqlValue(childAccountId) + "' and parent_account__v='" + EscapeSqlValue(primaryParentId) + "'";
                        using (SQLiteDataReader reader = cmd.ExecuteReader(false))
                        {
                            if (reader.Read())
                            {
                                var updateCmd = conn.CreateCommand();

                                var childAccountId2 = reader.VGetString(0);
                                // Update via id or mobile id can cause 2 rows in the same table to be effected if a full sync occurred
                                // and updates where done by id, then in the same record the mobile_id__v gets populated
                                // we need to update mobile_id__v only for singles.
                                if (!String.IsNullOrEmpty(childAccountId2) && childAccountId2.Length > 20 && metadataProvider.DoesFieldExist("child_account__v", "mobile_id__v"))
                                {
                                    // Ids longer than 20 characters go through this branch, which
                                    // matches the row by id or by mobile_id__v, so both copies
                                    // described above receive YES.
                                    updateCmd.CommandText = $"Update child_account__v set primary__v = '{metadataProvider.EscapeSingleQuotes(yesValue)}' where id = '{EscapeSqlValue(childAccountId2)}' or mobile_id__v = '{EscapeSqlValue(childAccountId2)}'";
                                }
                                else
                                {
                                    updateCmd.CommandText = $"Update child_account__v set primary__v = '{metadataProvider.EscapeSingleQuotes(yesValue)}' where id = '{EscapeSqlValue(childAccountId2)}'";
                                }

                                updateCmd.ExecuteNonQuery();

                                // Set only after the YES update runs. If no link to the parent
                                // exists or any step throws, the flag stays false and a new link
                                // is created below.
                                successful = true;
                            }
                        }
                    }
                    catch (System.Exception)
                    {

                    }

                    // At this point the step that sets every link to NO may already have run, so
                    // the new link created here becomes the only one marked YES.
                    if (!successful && childAccountDescribe.Creatable)
                    {
                        CreateNewChildAccount(primaryParentId, childAccountId, true);
                    }

                }
            }
        }

        /// <summary>
        /// Saves a new child_account__v row linking the child to the parent, with primary__v set to
        /// the localized YES or NO. Nothing is created when the mobile_id__v field is missing or
        /// not creatable, or when primaryParentId is null or empty.
        /// </summary>
        internal static void CreateNewChildAccount(string primaryParentId, string childAccountId, bool isPrimary)
        {
            string noValue = MessageManager.getMessageCatalog("NO", "Common", []);
            string yesValue = MessageManager.getMessageCatalog("YES", "Common", []);
            var mobileIdField = MetadataProvider.GetObjectField("mobile_id__v", "child_account__v");
            if (mobileIdField != null && mobileIdField.Creatable && !String.IsNullOrEmpty(primaryParentId))
            {
                var ds = DataServiceFactory.GetInstance();
                ds.ObjectName = "child_account__v";
                ds.SelectFields = new HashSet<string> { "name__v", "parent_account__v", "child_account__v", "primary__v"};
                var child = SObjectBuilder.CreateNewInstance("child_account__v") as MChildAccount;
                child.parent_account__v = primaryParentId;
                child.child_account__v = childAccountId;
                child.primary__v = isPrimary ? yesValue : noValue;
                ds.Save(child);
            }
        }


        /// <summary>
        /// Returns the ids of accounts whose names sound like the given account's, using the
        /// soundex codes below. Person accounts compare first and last names; other accounts
        /// compare name__v. An empty set is returned when the names the comparison needs are blank.
        /// </summary>
        internal static ISet<string> SearchAccountsForSoundex(MAccount account)
        {

            var ids = new HashSet<string>();

            bool isPerson = AccountUtils.isPersonType(account.object_type__v);
            if (isPerson) 
            {
                if (String.IsNullOrEmpty(account.first_name_cda__v) && String.IsNullOrEmpty(account.last_name_cda__v))
                {
                    return ids;
                }
            }
            else
            {
                if (String.IsNullOrEmpty(account.name__v))
                {
                    return ids;
                }
            }

            // The query narrows candidates to names that share the first letter. Soundex keeps
            // that letter as-is, so only such names can produce an equal code.
            IDataService ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "account__v";
            ds.SelectFields = new HashSet<String>() { "id", "name__v", "first_name_cda__v", "last_name_cda__v" };
            ds.ResultType = typeof(MAccount);
            if (isPerson)
            {
                if (!String.IsNullOrEmpty(account.first_name_cda__v))
                {
                    if (String.IsNullOrEmpty(account.last_name_cda__v))
                    {
                        // Only the first letter of each name is used, so the LIKE pattern is a
                        // simple prefix such as 'J%'.
                        ds.WhereClause = "first_name_cda__v like '" + EscapeSqlValue(account.first_name_cda__v.Substring(0, 1)) + "%'";
                    }
                    else
                    {
                        ds.WhereClause = "first_name_cda__v like '" + EscapeSqlValue(account.first_name_cda__v.Substring(0, 1)) + "%' and last_name_cda__v like '" + EscapeSqlValue(account.last_name_cda__v.Substring(0, 1)) + "%'";
                    }
                }
                else
                {
                    ds.WhereClause = "last_name_cda__v like '" + EscapeSqlValue(account.last_name_cda__v.Substring(0, 1)) + "%'";
                }
            }
            else
            {
                // Business accounts are matched only against rows whose ispersonaccount__v is
                // stored as the text 'false'.
                ds.WhereClause = "name__v like '" + EscapeSqlValue(account.name__v.Substring(0, 1)) + "%' and ispersonaccount__v='false'";
            }

            ds.Execute(true);

            // All three codes are computed regardless of account type; a blank name gives an empty
            // code.
            string fgm = soundex(account.first_name_cda__v);
            string lgm = soundex(account.last_name_cda__v);
            string gm = soundex(account.name__v);

            foreach (SObject o in ds.GetSObjects())
            {
                MAccount a = o as MAccount;

                if (isPerson)
                {

                    string fam = soundex(a.first_name_cda__v);
                    string lam = soundex(a.last_name_cda__v);

                    // A blank first name matches any candidate's first name, but last names must
                    // always produce equal codes. When the account has no last name, only
                    // candidates without a last name pass, because both codes are empty.
                    if ((String.IsNullOrEmpty(fgm) || fgm.Equals(fam)) && lgm.Equals(lam))
                    {
                        ids.Add(o.id);
                    }
                }
                else
                {
                    string am = soundex(a.name__v);

                    if (gm.Equals(am))
                    {
                        ids.Add(o.id);
                    }
                }
            }

            return ids;
        }
            

        /// <summary>
        /// Computes a four-character soundex code: the upper-cased first character, then digits for
        /// following consonant groups, padded with zeros. Null or empty input returns an empty
        /// string.
        /// </summary>
        internal static string soundex(string s)
        {

            if (String.IsNullOrEmpty(s))
            {
                return String.Empty;
            }

            int length = 4;
            char[] chars = s.ToUpper().ToCharArray();

            // The first character is kept in its upper-cased form before the array is overwritten
            // with digits below.
            char firstLetter = chars[0];

            for (int i = 0; i < chars.Length; i++)
            {
                switch (chars[i])
                {
                    case 'B':
                    case 'F':
                    case 'P':
                    case 'V':
                        chars[i] = '1';
                        break;
                    case 'C':
                    case 'G':
                    case 'J':
                    case 'K':
                    case 'Q':
                    case 'S':
                    case 'X':
                    case 'Z':
                        chars[i] = '2';
                        break;
                    case 'D':
                    case 'T':
                        chars[i] = '3';
                        break;
                    case 'L':
                        chars[i] = '4';
                        break;
                    case 'M':
                    case 'N':
                        chars[i] = '5';
                        break;
                    case 'R':
                        chars[i] = '6';
                        break;
                    // Vowels, H, W, Y, digits, spaces and any other character become '0', which is
                    // skipped when the code is built.
                    default:
                        chars[i] = '0';
                        break;
                }
            }

            string output = "" + firstLetter;
            // Starting from the first character's digit means a following letter in the same group
            // is dropped; for example, in "Pfister" the F after P adds nothing.
            char lastChar = chars[0];

            for (int i = 1; i < chars.Length; i++)
            {

                // A '0' is skipped without updating lastChar, so equal digits split only by a
                // vowel or other zero are collapsed into one. For example, "Robert" maps to
                // 6,0,1,0,6,3 and yields R163.
                if (chars[i] != '0' && chars[i] != lastChar)
                {
                    lastChar = chars[i];
                    output += lastChar;
                }
            }

            // Short results are padded; for example, "Lee" yields only L and becomes L000.
            for (int i = output.Length; i < length; i++)
            {
                output += "0";
            }

            // Longer results are cut to the first four characters.
            output = output.Substring(0, length);

            return output;
        }


        /// <summary>
        /// Returns the distinct account ids whose value in fieldName is one of ids. fieldName is
        /// placed into the SQL text unchanged, so it must be a column of account__v. Null or empty
        /// ids, or a query error, give an empty or partly filled set.
        /// </summary>
        internal static HashSet<String> SearchLocalAccounts(IEnumerable<string> ids, string fieldName)
        {
            var accountIds = new HashSet<string>();
            if (ids == null || ids.Count() == 0)
            {
                return accountIds;
            }

            var conn = DbFunc.NewPooledConn;
            using (conn.Lock(false))
            {
                try
                {
                    var cmd = conn.CreateCommand();
                    cmd.CommandText = "Select distinct id from account__v where " + fieldName + " in " + StringUtils.ToCommaSeperated(ids);
                    using (SQLiteDataReader reader = cmd.ExecuteReader(false))
                    {
                        while (reader.Read())
                        {
                            accountIds.Add(reader.VGetString(0));
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
            return accountIds;
        }

        /// <summary>
        /// Like SearchLocalAccounts but keeps each account id together with the fieldName value it
        /// matched, stored as NetworkId. DISTINCT applies to the pair, so one account can still
        /// appear several times if it matches several values.
        /// </summary>
        internal static List<ViewModel.Network.LocalAccountMatchingData> SearchLocalMatchingAccounts(IEnumerable<string> ids, string fieldName)
        {
            var accounts = new List<ViewModel.Network.LocalAccountMatchingData>();
            if (ids == null || ids.Count() == 0)
            {
                return accounts;
            }

            var conn = DbFunc.NewPooledConn;
            using (conn.Lock(false))
            {
                try
                {
                    var cmd = conn.CreateCommand();
                    cmd.CommandText = "Select distinct id, " + fieldName + " from account__v where " + fieldName + " in " + StringUtils.ToCommaSeperated(ids);
                    using (SQLiteDataReader reader = cmd.ExecuteReader(false))
                    {
                        while (reader.Read())
                        {
                            var account = new ViewModel.Network.LocalAccountMatchingData();
                            account.Id = reader.VGetString(0);
                            account.NetworkId = reader.VGetString(1);
                            accounts.Add(account);
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
            return accounts;
        }

        /// <summary>
        /// Fills vmTerritoryLink.TerritoryUserInfos with one entry per territory and user row for
        /// the account's territories, and returns the distinct territory names joined by ", ". The
        /// ref parameter is changed only through its members and never reassigned. Null is returned
        /// when there is no view model or no permitted fields.
        /// </summary>
        public static string GetTerritoryLinkTextAndUserInfo(String accountId, ref AccountDetail.VMTerritoryLink vmTerritoryLink)
        {
            if (vmTerritoryLink?.FLSTerritoryUserInfoFields?.Count is null or 0)
            {
                return null;
            }
            try
            {
                // The list is cleared before the query, so after an exception it holds only rows
                // read before the failure, and the returned text is built from those.
                vmTerritoryLink.TerritoryUserInfos.Clear();
                var territory = RepoTerritory.getAccountTerritories(accountId);

                if (territory.Count() > 0)
                {
                    string territoriesStr = StringUtils.ToCommaSeperated(territory);
                    var conn = DbFunc.NewPooledConn;
                    using (conn.Lock(false))
                    {
                        var cmd = conn.CreateCommand();
                        StringBuilder qSb = new StringBuilder();

                        qSb.Append("SELECT DISTINCT");
                        int fieldIdx = 0;
                        // The field list sets the column order. The read loop below walks the same
                        // list with the same counter, so column n of each row always belongs to
                        // field n.
                        foreach (var fieldInfo in vmTerritoryLink.FLSTerritoryUserInfoFields)
                        {
                            if (fieldIdx is 0)
                            {
                                qSb.Append($" {fieldInfo.SObjectName}.{fieldInfo.FieldName}");
                            }
                            else
                            {
                                qSb.Append($", {fieldInfo.SObjectName}.{fieldInfo.FieldName}");
                            }

                            fieldIdx++;
                        }

                        qSb.Append(RepoTerritory.QueryService.GetTerritoryAndUserTerritoryJoinQryText());
                        var territoryObjectName = RepoTerritory.QueryService.GetTerritoryObjectName();

                        // collect user role information
                        if (vmTerritoryLink.ShowRole)
                        {
                            // A left outer join keeps users that have no role; their role column
                            // reads back as empty or null.
                            qSb.Append(" LEFT OUTER JOIN user_role__sys ON user__sys.userroleid__v = user_role__sys.id");
                        }
                        
                        // The ordering is only added when ShowTerritoryName is set.
                        qSb.Append($" WHERE {territoryObjectName}.api_name__v IN ").Append(territoriesStr);
                        // Without ShowTerritoryName no ORDER BY is added, so rows come back in
                        // whatever order the database returns them.
                        if (vmTerritoryLink.ShowTerritoryName)
                        {
                            if (vmTerritoryLink.ShowUserName)
                            {
                                qSb.Append($" ORDER  BY {territoryObjectName}.name__v, user__sys.name__v");
                            }
                            else
                            {
                                qSb.Append($" ORDER  BY {territoryObjectName}.name__v");
                            }
                        }
                        cmd.CommandText = qSb.ToString();
                        
                        using (var reader = cmd.ExecuteReader(false))
                        {
                            while (reader.Read())
                            {
                                var territoryUserInfo = new AccountDetail.TerritoryUserInfo();

                                fieldIdx = 0;
                                foreach (var fieldInfo in vmTerritoryLink.FLSTerritoryUserInfoFields)
                                {
                                    var retVal = reader.VGetString(fieldIdx);
                                    // Columns whose object and field pair is not listed in these
                                    // cases are read but not stored.
                                    switch (fieldInfo.SObjectName)
                                    {
                                        case "territory__v":
                                            switch (fieldInfo.FieldName)
                                            {
                                                case "name__v":
                                                    territoryUserInfo.TerritoryName = retVal;
                                                    break;

                                                case "description__v":
                                                    territoryUserInfo.TerritoryDescription = retVal;
                                                    break;
                                            }
                                            break;

                                        case "user__sys":
                                            switch (fieldInfo.FieldName)
                                            {
                                                case "name__v":
                                                    territoryUserInfo.UserName = retVal;
                                                    break;
                                                case "email__sys":
                                                    territoryUserInfo.Email = retVal;
                                                    break;

                                                case "office_phone__sys":
                                                    territoryUserInfo.Phone = retVal;
                                                    break;

                                                case "mobile_phone__sys":
                                                    territoryUserInfo.Cell = retVal;
                                                    break;
                                            }
                                            break;
                                        case "user_role__sys":
                                            switch (fieldInfo.FieldName)
                                            {
                                                case "name__v":
                                                    territoryUserInfo.Role = retVal;
                                                    break;
                                            }
                                            break;
                                    }
                                    fieldIdx++;
                                }

                                vmTerritoryLink.TerritoryUserInfos.Add(territoryUserInfo);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException(nameof(GetTerritoryLinkTextAndUserInfo), e);
            }

            // need to remove duplicate
            return String.Join(", ", vmTerritoryLink.TerritoryUserInfos.Select(x=>x.TerritoryName).ToHashSet());
        }

        /// <summary>
        /// True when a row with this id can be loaded from account__v, false otherwise.
        /// </summary>
        public static bool AccountExists(String id)
        {
            return (DataServiceUtils.GetObjectFromId("account__v", id)) != null;
        }


        /// <summary>
        /// Static, so one search criterion is shared by every caller for the lifetime of the
        /// process until Clear resets it.
        /// </summary>
        public static string MyAccountsSearchCriteria { get; set; }

        /// <summary>
        /// Resets the shared criterion to an empty string rather than null, so readers can use it
        /// without a null check.
        /// </summary>
        public static void Clear()
        {
            MyAccountsSearchCriteria = String.Empty;
        }

    } // end of class RepoAccounts
} // end of namespace SeltaVo.Repository
