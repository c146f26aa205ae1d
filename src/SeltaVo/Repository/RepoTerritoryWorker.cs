/*
 * Reads territory data from the local SQLite database and keeps it in static caches, so it can
 * answer which territories the user holds, which territories an account has, how territories nest,
 * and which users sit below the current user. Each cache is filled lazily on first use from SQL
 * text that the query service supplies, and Clear empties all of them so the next call reads the
 * database again. Rows become territory objects through
 * TerritoryManagementService.CreateTerritoryObject. For the hierarchy, GetAllTerritories loads the
 * flat list, GetTerritoryToChildren indexes it by parent id, and getChildTerritoriesFromCache
 * walks that index depth-first. The user-territory, all-territory and parent-index caches each
 * have their own lock object.
 */
using CommonServiceLocator;
using SQLite;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Database;
using SeltaVo.Model;
using SeltaVo.Repository.TerritoryManagement;
using SeltaVo.Service;

namespace SeltaVo.Repository
{
    public class RepoTerritoryWorker
    {
        /// <summary>
        /// Resolved from the service locator on every access rather than held in a field.
        /// </summary>
        private static IMetadataProvider MetadataProvider
        {
            get { return ServiceLocator.Current.GetInstance<IMetadataProvider>(); }
        }

        /// <summary>
        /// Fetched from TerritoryManagementService on every access. Every SQL string run against
        /// the pooled connection in this class comes from this service, except the account__v query
        /// in GetAccountUserTerrs.
        /// </summary>
        public static ITerritoryQueryService QueryService
        {
            get
            {
                return TerritoryManagementService.GetQueryService();
            }
        }

        /// <summary>
        /// The key is the account id, a dot and the include-children flag, for example "001A.True".
        /// The cached list instance itself is handed back on later hits, so any change a caller
        /// makes to it is seen by every later caller.
        /// </summary>
        private static readonly Dictionary<string, List<ITerritoryObject>> _accountTerritories = new Dictionary<string, List<ITerritoryObject>>();
        /// <summary>
        /// Maps an account id to the raw comma-separated territory__v text from account__v. It
        /// stays null until GetAccountUserTerrs first loads it.
        /// </summary>
        private static Dictionary<string, string> _acctTerritoriesMapping = null;

        /// <summary>
        /// Sorted territories assigned to the current user. Built by GetUserTerritories and guarded
        /// by _lockUserTerritories, like the two lists below.
        /// </summary>
        private static List<ITerritoryObject> _userTerritories = null;
        /// <summary>
        /// The user territories plus the rows the multi-parent child query returns for them, with
        /// no duplicates.
        /// </summary>
        private static List<ITerritoryObject> _userTerritoriesWChild = null;
        /// <summary>
        /// The user territories, each followed depth-first by its descendants, with each id listed
        /// once. Built by GetAllUserTerritoriesSortedByLevels.
        /// </summary>
        private static List<ITerritoryObject> _userTerritoriesWAllChild = null;
        private static readonly object _lockUserTerritories = new object();
        /// <summary>
        /// Every territory, sorted. Read and written under _lockAllTerritories.
        /// </summary>
        public static List<ITerritoryObject> _allTerritories = null;
        private static readonly object _lockAllTerritories = new object();
        private static readonly object _lockTerritoryToChildren = new object();
        /// <summary>
        /// Parent territory id mapped to its direct children. It is built from _allTerritories
        /// under _lockTerritoryToChildren.
        /// </summary>
        public static Dictionary<string, List<ITerritoryObject>> _territoryToChildren = null;
        /// <summary>
        /// User id mapped to the set of territory values that the user mapping query returns for
        /// that user.
        /// </summary>
        private static Dictionary<string, HashSet<string>> _allUserTerritoriesMapping = null;

        /// <summary>
        /// Resets every cache, so the next call to any getter reads the database again. Each field
        /// that has a lock object is reset inside that lock.
        /// </summary>
        public static void Clear()
        {
            _accountTerritories.Clear();

            lock (_lockUserTerritories)
            {
                _userTerritories = null;
                _userTerritoriesWChild = null;
                _userTerritoriesWAllChild = null;
            }

            _acctTerritoriesMapping = null;

            lock (_lockAllTerritories)
            {
                _allTerritories = null;
            }

            lock (_lockTerritoryToChildren)
            {
                _territoryToChildren = null;
            }
            _allUserTerritoriesMapping = null;
        }

        /// <summary>
        /// Finds the first territory whose Name equals the argument exactly, then returns it
        /// followed by all of its descendants in depth-first order. For example, if A has children
        /// B and C, and B has child D, the result is [A, B, D, C]. If no name matches, the list is
        /// empty.
        /// </summary>
        public static List<ITerritoryObject> getRootTerritoryWithChildren(String TerritoryName)
        {
            List<ITerritoryObject> lstTerrritories = new List<ITerritoryObject>();

            // Called only to make sure _allTerritories is filled, because the next line reads the
            // field directly.
            GetAllTerritories();

            var parenTerr = _allTerritories.FirstOrDefault(x => x.Name == TerritoryName);
            if (parenTerr != null)
            {
                lstTerrritories.Add(parenTerr);
                RepoTerritoryWorker.getChildTerritoriesFromCache(parenTerr.id, ref lstTerrritories);
            }
            return lstTerrritories;
        }
        /// <summary>
        /// Adds each child and then that child's whole subtree before moving on to the next
        /// sibling. A parent id missing from the index counts as having no children. The recursion
        /// stops only at leaves, so the parent links must form a tree.
        /// </summary>
        public static void getChildTerritoriesFromCache(String parentTerritoryId, ref List<ITerritoryObject> list)
        {
            List<ITerritoryObject> childTerrs;
            if (!GetTerritoryToChildren().TryGetValue(parentTerritoryId, out childTerrs))
                childTerrs = new List<ITerritoryObject>();

            foreach (var child in childTerrs)
            {
                list.Add(child);
                getChildTerritoriesFromCache(child.id, ref list);
            }
        }

        /// <summary>
        /// Builds the index once, under its lock. Territories whose parent id is null are roots and
        /// are no one's child. The GetAllTerritories call inside takes _lockAllTerritories while
        /// this lock is held; nothing here takes the two locks in the reverse order.
        /// </summary>
        private static Dictionary<string, List<ITerritoryObject>> GetTerritoryToChildren()
        {
            lock (_lockTerritoryToChildren)
            {
                if (_territoryToChildren == null)
                {
                    var territorToChildren = new Dictionary<string, List<ITerritoryObject>>();
                    var allTerrs = GetAllTerritories();
                    foreach (var tr in allTerrs)
                    {
                        var parId = tr.GetParentId();
                        if (parId != null)
                        {
                            if (!territorToChildren.ContainsKey(parId))
                            {
                                territorToChildren[parId] = new List<ITerritoryObject>();
                            }
                            territorToChildren[parId].Add(tr);
                        }
                    }
                    // Published only after it is complete, so other callers never see a partly
                    // filled index.
                    _territoryToChildren = territorToChildren;
                }
                return _territoryToChildren;
            }
        }

        /// <summary>
        /// Columns 0 to 3 are the id, the name, the API name and a fourth value that becomes the
        /// last argument of CreateTerritoryObject; the title is passed as empty. If the query
        /// fails, the error is logged and the rows read so far are still cached, so nothing is
        /// retried until Clear.
        /// </summary>
        private static List<ITerritoryObject> GetAllTerritories()
        {
            lock (_lockAllTerritories)
            {
                if (_allTerritories == null)
                {
                    var terrList = new List<ITerritoryObject>();

                    var pooledConn = DbFunc.NewPooledConn;
                    using (pooledConn.Lock(false))
                    {
                        var cmd = pooledConn.CreateCommand();
                        cmd.CommandText = QueryService.GetTerritoryQueryText(false);
                        try
                        {
                            using (var dr = cmd.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    string terrId = dr.ValString(0);
                                    string terrName = dr.ValString(1);
                                    string apiTerrName = dr.ValString(2);
                                    var loc = dr.ValString(3);
                                    ITerritoryObject terr = TerritoryManagementService.CreateTerritoryObject(terrId, terrName, apiTerrName, string.Empty, loc);
                                    terrList.Add(terr);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Critical("GetAllTerritories", ex.Message);
                        }
                    }
                    // Sorts with the territory objects' own default comparison. Elements that do
                    // not provide one make List.Sort throw InvalidOperationException.
                    terrList.Sort();
                    _allTerritories = terrList;
                }
                return _allTerritories;
            }
        }

        /// <summary>
        /// Adds the territory under its id, runs the child query for it, then recurses into each
        /// child. The dictionary keyed by id keeps each territory only once. Each level of
        /// recursion asks for its own pooled connection while the outer reader is still open.
        /// </summary>
        private static void GetAllChildren(ITerritoryObject territory, ref Dictionary<string, ITerritoryObject> territories)
        {
            if (!territories.ContainsKey(territory.id))
            {
                territories.Add(territory.id, territory);
            }

            var pooledConn = DbFunc.NewPooledConn;
            using (pooledConn.Lock(false))
            {
                var cmd = pooledConn.CreateCommand();
                cmd.CommandText = QueryService.GetChildTerritoriesQueryText(territory.id);

                // The generated SQL is logged at info level each time a level is expanded.
                Logger.Info("GetAllChildren", cmd.CommandText);

                try
                {
                    using (var dr = cmd.ExecuteReader())
                    {
                        var colId = dr.GetOrdinal("id");
                        var colName = dr.GetOrdinal("name__v");
                        var colApiName = dr.GetOrdinal("api_name__v");

                        while (dr.Read())
                        {
                            string chTerrId = dr.VGetString(colId);
                            string chTerrName = dr.VGetString(colName);
                            string chApiName = dr.VGetString(colApiName);
                            var childTerr = TerritoryManagementService.CreateTerritoryObject(chTerrId, chTerrName, chApiName, string.Empty, string.Empty);
                            if (!territories.ContainsKey(childTerr.id))
                            {
                                territories.Add(childTerr.id, childTerr);
                            }
                            // The recursion runs even when the child was already in the
                            // dictionary, so a duplicate entry does not stop the descent below it.
                            GetAllChildren(childTerr, ref territories);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("GetAllChildren", e);
                }
            }
        }

        /// <summary>
        /// Should not include current territories in the children
        /// This method is used to get children territories for account sharing
        /// </summary>
        private static void GetAllChildrenWithoutCurrentTerr(ITerritoryObject territory, ref Dictionary<string, ITerritoryObject> territories)
        {
            // Unlike GetAllChildren, the start territory itself is never added here. Each child is
            // still expanded through GetAllChildren, which adds that child and everything below
            // it.
            var pooledConn = DbFunc.NewPooledConn;
            using (pooledConn.Lock(false))
            {
                var cmd = pooledConn.CreateCommand();
                cmd.CommandText = QueryService.GetChildTerritoriesQueryText(territory.id);

                Logger.Info("GetAllChildren", cmd.CommandText);

                try
                {
                    using (var dr = cmd.ExecuteReader())
                    {
                        var colId = dr.GetOrdinal("id");
                        var colName = dr.GetOrdinal("name__v");
                        var colApiName = dr.GetOrdinal("api_name__v");

                        while (dr.Read())
                        {
                            string chTerrId = dr.VGetString(colId);
                            string chTerrName = dr.VGetString(colName);
                            string chApiName = dr.VGetString(colApiName);
                            var childTerr = TerritoryManagementService.CreateTerritoryObject(chTerrId, chTerrName, chApiName, string.Empty, string.Empty);
                            if (!territories.ContainsKey(childTerr.id))
                            {
                                territories.Add(childTerr.id, childTerr);
                            }
                            GetAllChildren(childTerr, ref territories);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("GetAllChildren", e);
                }
            }
        }

        /// <summary>
        /// Returns the user's territories whose API name appears in the account's territory__v
        /// list. For example, with territory__v "T1, T2" and user territories T2 and T3, the result
        /// is [T2], since each key is trimmed before it is compared. When nothing matches, or the
        /// account is not in the mapping, the first sorted user territory is returned, or an empty
        /// list if the user has none.
        /// </summary>
        public static List<ITerritoryObject> GetAccountUserTerrs(string accountId, bool bIncludeChildTerr)
        {
            if (_acctTerritoriesMapping == null)
            {
                // On first use the whole account__v table is read into the mapping in one pass.
                var pooledConn = DbFunc.NewPooledConn;
                using (pooledConn.Lock(false))
                {
                    var cmd = pooledConn.CreateCommand();
                    cmd.CommandText = "Select id, territory__v From account__v";
                    try
                    {
                        using (var dr = cmd.ExecuteReader())
                        {
                            // The dictionary is created only once the reader has opened. Any
                            // exception is swallowed without logging.
                            _acctTerritoriesMapping = new Dictionary<string, string>();
                            while (dr.Read())
                            {
                                string acctId = dr.VGetString(0);
                                string terrKey = dr.VGetString(1);
                                // Null becomes an empty string, so the Split below always has text
                                // to work on.
                                _acctTerritoriesMapping[acctId] = terrKey ?? string.Empty;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            string territoryKey = null;
            List<ITerritoryObject> accountTerritories = new List<ITerritoryObject>();
            var userTerrs = GetUserTerritories(bIncludeChildTerr);
            if (_acctTerritoriesMapping.TryGetValue(accountId, out territoryKey))
            {
                // Splits on commas and drops empty entries. The keys are trimmed at comparison
                // time rather than here.
                var keyTerrs = territoryKey.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                if (userTerrs.Count > 0)
                {
                    foreach (var item in userTerrs)
                    {
                        if (keyTerrs.FirstOrDefault(x => x.Trim().Equals(item.ApiName)) != null)
                        {
                            accountTerritories.Add(item);
                        }
                    }
                }
            }
            if (accountTerritories.Count == 0)
            {
                if (userTerrs.Count > 0)
                {
                    accountTerritories.Add(userTerrs[0]);
                }
            }
            else
            {
                // Sorted only when matches were found; the fallback list has a single element.
                accountTerritories.Sort();
            }
            return accountTerritories;
        }

        /// <summary>
        /// Returns the user territories that the account is assigned to, and falls back to all user
        /// territories when there is no overlap. Ids longer than 18 characters are treated as
        /// unsynced new accounts: their result comes from getAccountTerritoriesForNewAccount and is
        /// not cached. All other results are cached per account id and flag.
        /// </summary>
        public static List<ITerritoryObject> GetAccountTerritoriesForUser(string accountId, bool bIncludeChildTerr)
        {
            List<ITerritoryObject> accountTerrs = null;

            List<ITerritoryObject> usrTerrs = GetUserTerritories(bIncludeChildTerr); //Account can belong other title but have no assignment in the account territory object
            // Unsynced account ids are longer than 18 characters, so they take this branch.
            if (accountId.Length > 18) //new account which is not synced
            {
                accountTerrs = getAccountTerritoriesForNewAccount(accountId);
                if (accountTerrs.Count == 0)
                {
                    foreach (var item in usrTerrs)
                    {
                        accountTerrs.Add(item);
                    }
                }
                return accountTerrs;
            }

            var dictKey = accountId + "." + bIncludeChildTerr.ToString();
            if (_accountTerritories.TryGetValue(dictKey, out accountTerrs))
                return accountTerrs;

            accountTerrs = new List<ITerritoryObject>();
            // The empty list is stored before it is filled. The same instance is filled below, so
            // the cache ends up holding the final sorted result.
            _accountTerritories.Add(dictKey, accountTerrs);

            // A user with no territories caches and returns an empty list without querying.
            if (usrTerrs.Count == 0)
            {
                return accountTerrs;
            }

            var pooledConn = DbFunc.NewPooledConn;
            using (pooledConn.Lock(false))
            {
                var cmd = pooledConn.CreateCommand();
                cmd.CommandText = QueryService.GetTerritoriesForAccountQryText(accountId);

                Logger.Debug("SQL", cmd.CommandText);

                try
                {
                    using (var Rdr = cmd.ExecuteReader())
                    {
                        var oTerritoryId = Rdr.GetOrdinal("territory__v");

                        while (Rdr.Read())
                        {
                            var terrId = Rdr.VGetString(oTerritoryId);
                            // Keeps only account territory rows whose id matches one of the user's
                            // territories, compared with ordinal string equality.
                            ITerritoryObject terrInAccount = usrTerrs.FirstOrDefault(x => string.Equals(x.id, terrId));

                            if (terrInAccount != null)
                            {
                                accountTerrs.Add(terrInAccount);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("GetAccountTerritoriesForUser", e);
                }

                // With no overlap, or after a failed query, every user territory is used, so the
                // account never maps to nothing while the user has territories.
                if (accountTerrs.Count == 0)
                {
                    foreach (var item in usrTerrs)
                    {
                        accountTerrs.Add(item);
                    }
                }
            }
            // Sorts the list in place, which also sorts the cached instance.
            accountTerrs.Sort();
            return accountTerrs;
        }

        /// <summary>
        /// The territory keys come from the account territory loader records first; only when there
        /// are none do they come from the account's own territory__v field, split on semicolons.
        /// Those keys are then looked up as API names in the territory object through a data
        /// service query. For example, "T1;;T2" gives the keys T1 and T2.
        /// </summary>
        private static List<ITerritoryObject> getAccountTerritoriesForNewAccount(string accountId)
        {
            List<ITerritoryObject> lstTerrs = new List<ITerritoryObject>();
            List<string> accountTerrKey = getAccountTerritoriesFromATL(accountId);

            if (accountTerrKey.Count == 0)
            {
                // Fallback path: loads only the territory__v field of the account through the data
                // service agent.
                MAccount acct = ServiceLocator.Current.GetInstance<IDataServiceUtilsAgent>().GetObjectFromId("account__v", accountId, new HashSet<string> { "territory__v" }, null) as MAccount;
                if (acct != null && !string.IsNullOrEmpty(acct.territory__v))
                {
                    var terrKeys = acct.territory__v.Split(new char[] { ';' });
                    foreach (var key in terrKeys)
                    {
                        if (!string.IsNullOrEmpty(key))
                            accountTerrKey.Add(key);
                    }
                }
            }

            if (accountTerrKey.Count > 0)
            {
                // The keys are joined into the list form that the "in" clause below expects.
                var terrCommas = accountTerrKey.ToCommaSeperated();
                var dsTerr = DataServiceFactory.GetInstance();
                dsTerr.ObjectName = QueryService.GetTerritoryObjectName();
                dsTerr.SelectFields = new HashSet<string>() { "id", "api_name__v" };
                dsTerr.WhereClause = "api_name__v in " + terrCommas;
                dsTerr.Execute();

                foreach (var sobj in dsTerr.GetSObjects())
                {
                    var terr = sobj as ITerritoryObject;
                    lstTerrs.Add(terr);
                }
            }
            return lstTerrs;
        }

        /// <summary>
        /// Collects the territory keys from every loader record of the account. Each territory__v
        /// value is split on semicolons and empty pieces are dropped; duplicates across records are
        /// kept.
        /// </summary>
        private static List<string> getAccountTerritoriesFromATL(string accountId)
        {
            List<string> accountTerrKeys = new List<string>();

            var dsATL = DataServiceFactory.GetInstance();
            dsATL.ObjectName = "account_territory_loader__v";
            dsATL.SelectFields = new HashSet<string>() { "territory__v" };
            // Single quotes in the id are doubled, so O'Neil becomes O''Neil inside the quoted
            // literal.
            dsATL.WhereClause = "account__v = '" + accountId?.Replace("'", "''") + "'";
            dsATL.Execute();

            foreach (SObject sobj in dsATL.GetSObjects())
            {
                MATL atl = sobj as MATL;
                if (!String.IsNullOrEmpty(atl.territory__v))
                {
                    var terrKeys = atl.territory__v.Split(new char[] { ';' });
                    foreach (var key in terrKeys)
                    {
                        if (!string.IsNullOrEmpty(key))
                            accountTerrKeys.Add(key);
                    }
                }
            }
            return accountTerrKeys;
        }

        /// <summary>
        /// Loads the user territories once, using a check before the lock and a second check inside
        /// it, and sorts them. With the flag set, the direct-child list is built once as well. Each
        /// call returns a new list, so callers may change what they receive without touching the
        /// cache.
        /// </summary>
        public static List<ITerritoryObject> GetUserTerritories(bool bIncludeChildTerr)
        {
            if (_userTerritories == null)
            {
                lock (_lockUserTerritories)
                {
                    if (_userTerritories == null)
                    {
                        var territories = new List<ITerritoryObject>();
                        var pooledConn = DbFunc.NewPooledConn;
                        using (pooledConn.Lock(false))
                        {
                            var cmd = pooledConn.CreateCommand();
                            cmd.CommandText = QueryService.GetUserTerritoriesQueryText();

                            try
                            {
                                using (var dr = cmd.ExecuteReader())
                                {
                                    while (dr.Read())
                                    {
                                        string terrId = dr.ValString(0);
                                        string terrName = dr.ValString(1);
                                        string apiName = dr.ValString(2);
                                        // The fourth and fifth columns are passed to
                                        // CreateTerritoryObject as its title and as its last
                                        // argument.
                                        string title = dr.ValString(3);
                                        string store = dr.ValString(4);
                                        ITerritoryObject terr = TerritoryManagementService.CreateTerritoryObject(terrId, terrName, apiName, title, store);
                                        territories.Add(terr);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Critical("GetUserTerritories", ex.Message);
                            }
                        }
                        // Sorted before it is published, so the field never holds an unsorted
                        // list.
                        territories.Sort();
                        _userTerritories = territories;
                    }
                }
            }

            if (bIncludeChildTerr)
            {
                lock (_lockUserTerritories)
                {
                    if (_userTerritoriesWChild == null)
                    {
                        // Starts from the sorted user territories and appends the children that
                        // are not already present, so the combined list is not sorted again as a
                        // whole. Contains uses the territory objects' equality.
                        List<ITerritoryObject> userTerrWChild = new List<ITerritoryObject>(_userTerritories);
                        var childTerrs = getChildTerrtories(_userTerritories.Select(x => x.id));
                        foreach (var terr in childTerrs)
                        {
                            if (!userTerrWChild.Contains(terr))
                            {
                                userTerrWChild.Add(terr);
                            }
                        }
                        _userTerritoriesWChild = userTerrWChild;
                    }
                }
                return new List<ITerritoryObject>(_userTerritoriesWChild);
            }
            return new List<ITerritoryObject>(_userTerritories);
        }

        /// <summary>
        /// Returns the sorted rows that the multi-parent child query gives for the listed parent
        /// ids. When joining the ids yields null, no query runs and the list is empty.
        /// </summary>
        private static List<ITerritoryObject> getChildTerrtories(IEnumerable<string> parents)
        {
            List<ITerritoryObject> childTerrs = new List<ITerritoryObject>();
            var strParents = parents.ToCommaSeperated();
            if (strParents == null)
            {
                return childTerrs;
            }
            var pooledConn = DbFunc.NewPooledConn;
            using (pooledConn.Lock(false))
            {
                var cmd = pooledConn.CreateCommand();
                cmd.CommandText = QueryService.GetChildForMultipleParentTerritories(strParents);
                try
                {
                    using (var dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            string terrId = dr.ValString(0);
                            string terrName = dr.ValString(1);
                            string apiName = dr.ValString(2);
                            ITerritoryObject terr = TerritoryManagementService.CreateTerritoryObject(terrId, terrName, apiName, string.Empty, string.Empty);
                            childTerrs.Add(terr);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Critical("getChildTerrtories", ex.Message);
                }
            }
            childTerrs.Sort();
            return childTerrs;
        }

        /// <summary>
        /// Builds a map from account id to the names of its territories, joined with ", ". For
        /// example, rows linking account A to territories named North and South give "North,
        /// South". One command runs two queries in turn: first the territories into an
        /// id-to-Territory dictionary, then the account-territory rows that are looked up in it.
        /// Rows whose territory id was not loaded are skipped.
        /// </summary>
        public static Dictionary<string, string> getAccountTerritories()
        {
            Dictionary<string, string> accountTerritories = new Dictionary<string, string>();
            var userInfo = MetadataProvider.GetUserInfo();
            // With no user info, the empty dictionary is returned and no query is run.
            if (userInfo == null)
                return accountTerritories;

            var pooledConn = DbFunc.NewPooledConn;
            using (pooledConn.Lock(false))
            {
                var cmd = pooledConn.CreateCommand();
                var territories = new Dictionary<string, Territory>();
                cmd.CommandText = QueryService.GetTerritoryQueryText(true);

                Logger.Debug("SQL", cmd.CommandText);
                try
                {
                    using (var Rdr = cmd.ExecuteReader())
                    {
                        var oTerrId = Rdr.GetOrdinal("id");
                        var oTerritoryName = Rdr.GetOrdinal("name__v");

                        while (Rdr.Read())
                        {
                            Territory terr = new Territory(Rdr.VGetString(oTerrId), Rdr.VGetString(oTerritoryName));
                            // Dictionary.Add throws on a repeated id. The catch below then logs
                            // it, and the second query runs against the territories loaded so far.
                            territories.Add(terr.Id, terr);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("getAccountTerritories", e);
                }

                cmd.CommandText = QueryService.GetAccountTerritoriesQryText();

                Logger.Debug("SQL", cmd.CommandText);
                try
                {
                    using (var Rdr = cmd.ExecuteReader())
                    {
                        var oAccountId = Rdr.GetOrdinal("account__v");
                        var oTerritoryId = Rdr.GetOrdinal("territory__v");

                        while (Rdr.Read())
                        {
                            string territoryId = Rdr.VGetString(oTerritoryId);
                            string accountId = Rdr.VGetString(oAccountId);
                            // Each row has its own try, so one failing row is logged and the loop
                            // goes on.
                            try
                            {
                                Territory territory;
                                if (territories.TryGetValue(territoryId, out territory))
                                {
                                    if (!accountTerritories.ContainsKey(accountId))
                                        accountTerritories.Add(accountId, territory.Name);
                                    else
                                    {
                                        string names = accountTerritories[accountId] + ", " + territory.Name;
                                        accountTerritories[accountId] = names;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.WriteException("getAccountTerritories", e);
                            }
                        }
                        // The normal exit point, reached once the second reader has been read to
                        // the end.
                        return accountTerritories;
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("getAccountTerritories", e);
                }
            }

            // Reached only when the second query throws. It returns the raw territory__v mapping
            // filled by GetAccountUserTerrs, or null if that method has not run.
            return _acctTerritoriesMapping;
        }

        /// <summary>
        /// Returns the API names of the account's territories by looking each territory__v id up in
        /// the cached list of all territories. Ids that are not in that list are skipped, and the
        /// order follows the query rows.
        /// </summary>
        public static List<string> getAccountTerritories(string accountId)
        {
            List<string> accountTerritories = new List<string>();
            var pooledConn = DbFunc.NewPooledConn;
            using (pooledConn.Lock(false))
            {
                var cmd = pooledConn.CreateCommand();
                cmd.CommandText = QueryService.GetTerritoriesForAccountQryText(accountId);

                Logger.Debug("SQL", cmd.CommandText);
                // Loaded while this pooled connection is locked; GetAllTerritories asks for its
                // own pooled connection if it has to query.
                var terrs = GetAllTerritories();

                try
                {
                    using (var Rdr = cmd.ExecuteReader())
                    {
                        var oTerritoryId = Rdr.GetOrdinal("territory__v");
                        while (Rdr.Read())
                        {
                            var usrTerr = terrs.FirstOrDefault(x => string.Equals(x.id, Rdr.VGetString(oTerritoryId)));
                            if (usrTerr != null)
                            {
                                accountTerritories.Add(usrTerr.ApiName);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("getAccountTerritories", e);
                }
            }
            return accountTerritories;
        }

        /// <summary>
        /// Return all the user territories by level desc.
        /// return the territories cache if already built.
        /// </summary>
        /// <returns></returns>
        public static List<ITerritoryObject> GetAllUserTerritoriesSortedByLevels()
        {
            lock (_lockUserTerritories)
            {
                if (_userTerritoriesWAllChild == null)
                {
                    _userTerritoriesWAllChild = new List<ITerritoryObject>();
                    var userInfo = MetadataProvider.GetUserInfo();
                    if (userInfo == null)
                    {
                        return _userTerritoriesWAllChild;
                    }

                    var pooledConn = DbFunc.NewPooledConn;
                    using (pooledConn.Lock(false))
                    {
                        var cmd = pooledConn.CreateCommand();
                        cmd.CommandText = QueryService.GetAllUserTerritoriesSortedByLevelsQryTxt();
                        try
                        {
                            using (var dr = cmd.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    string terrId = dr.ValString(0);
                                    string terrName = dr.ValString(1);
                                    string apiName = dr.ValString(2);
                                    ITerritoryObject terr = TerritoryManagementService.CreateTerritoryObject(terrId, terrName, apiName, string.Empty, string.Empty);
                                    if (_userTerritoriesWAllChild.Count(x => x.id == terr.id) == 0)
                                    {
                                        _userTerritoriesWAllChild.Add(terr);
                                        // The same connection is passed down, so the recursive
                                        // child queries run on it while this reader is still open.
                                        GetChildTerritorriesSortedByLevels(pooledConn, terr.id);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Critical("GetAllUserTerritoriesSortedByLevels", ex.Message);
                        }
                    }
                }
            }
            return (_userTerritoriesWAllChild);
        }

        /// <summary>
        /// Appends the children of the territory to the shared list and recurses into each new one.
        /// It mutates _userTerritoriesWAllChild, so it depends on the caller holding
        /// _lockUserTerritories. A null list means no build is in progress, and it returns at once.
        /// </summary>
        private static void GetChildTerritorriesSortedByLevels(SQLiteConnection conn, string territoryId)
        {
            if (_userTerritoriesWAllChild == null)
            {
                return;
            }

            var childTerritoriesCmd = conn.CreateCommand();
            childTerritoriesCmd.CommandText = QueryService.GetChildTerritoriesQueryText(territoryId);
            try
            {
                using (var dr = childTerritoriesCmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        string terrId = dr.ValString(0);
                        string terrName = dr.ValString(1);
                        string apiName = dr.ValString(2);
                        ITerritoryObject terr = TerritoryManagementService.CreateTerritoryObject(terrId, terrName, apiName, string.Empty, string.Empty);
                        // A linear scan by id keeps each territory once and stops revisits, which
                        // also ends the descent at repeated nodes.
                        if (_userTerritoriesWAllChild.Count(x => x.id == terr.id) == 0)
                        {
                            _userTerritoriesWAllChild.Add(terr);
                            GetChildTerritorriesSortedByLevels(conn, terr.id);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Critical("GetChildTerritorriesSortedByLevels", ex.Message);
            }
        }

        /// <summary>
        /// Get all user territories mapping
        /// Key is userId and value is hashset<territoryId>
        /// </summary>
        /// <returns></returns>
        private static Dictionary<string, HashSet<string>> getAllUserTerritoriesMapping()
        {
            if (_allUserTerritoriesMapping == null)
            {
                // Assigned before it is filled. A failed query leaves whatever was read, and the
                // mapping is not rebuilt until Clear.
                _allUserTerritoriesMapping = new Dictionary<string, HashSet<string>>();
                var pooledConn = DbFunc.NewPooledConn;
                using (pooledConn.Lock(false))
                {
                    var cmd = pooledConn.CreateCommand();
                    cmd.CommandText = QueryService.GetUserTerritoriesMappingQryText();
                    try
                    {
                        using (var dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                string userId = dr.ValString(0);
                                string terrId = dr.ValString(1);
                                if (!_allUserTerritoriesMapping.ContainsKey(userId))
                                {
                                    _allUserTerritoriesMapping.Add(userId, new HashSet<string>());
                                }
                                _allUserTerritoriesMapping[userId].Add(terrId);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Critical("GetUserTerritories", ex.Message);
                    }
                }
            }
            return _allUserTerritoriesMapping;
        }

        /// <summary>
        /// Matches the current user's mapping values against the API names of all territories,
        /// gathers every descendant of those territories, then collects each user whose mapping
        /// holds the API name of a descendant. The current user is always in the result; a user
        /// without a mapping gets a set holding only themselves. The result is ordered by name__v.
        /// </summary>
        public static HashSet<MUser> getUsersUnderCurrentUser(MUser currentLoginUser)
        {
            var allMappings = getAllUserTerritoriesMapping();
            HashSet<string> territories = new HashSet<string>();
            if (!allMappings.TryGetValue(currentLoginUser.id, out territories))
            {
                return new HashSet<MUser>() { currentLoginUser };
            }

            HashSet<string> usersIds = new HashSet<string>();
            Dictionary<string, ITerritoryObject> childTerritories = new Dictionary<string, ITerritoryObject>();
            var terrsList = territories.ToList();

            List<ITerritoryObject> territoryObjects = GetAllTerritories();
            // The mapping values are compared with ApiName here, so they are treated as API names.
            foreach (string terrName in terrsList)
            {
                foreach (var terrObj in territoryObjects)
                {
                    if (terrObj.ApiName.Equals(terrName))
                    {
                        GetAllChildrenWithoutCurrentTerr(terrObj, ref childTerritories);
                    }
                }
            }

            foreach (KeyValuePair<string, ITerritoryObject> terr in childTerritories)
            {
                // Every descendant is checked against every user's set, so the cost grows with
                // descendants times users.
                foreach (KeyValuePair<string, HashSet<string>> userIdTerrIds in allMappings)
                {
                    if (userIdTerrIds.Value != null && userIdTerrIds.Value.Contains(terr.Value.ApiName))
                    {
                        usersIds.Add(userIdTerrIds.Key);
                    }
                }
            }

            HashSet<MUser> result = new HashSet<MUser>();
            result.Add(currentLoginUser);
            foreach (string usr in usersIds)
            {
                // Each user is loaded by id; ids that return no user are left out.
                MUser user = ServiceLocator.Current.GetInstance<IDataServiceUtilsAgent>().GetObjectFromId("user__sys", usr) as MUser;
                if (user != null)
                {
                    result.Add(user);
                }
            }
            // The set is rebuilt from the name-ordered sequence so that enumerating it yields
            // users sorted by name__v.
            result = new HashSet<MUser>(result.OrderBy(x => x.name__v));
            return result;
        }

        /// <summary>
        /// Given an account, return the users that are apart the account territories
        /// </summary>
        /// <param name="accountId"></param>
        /// <returns></returns>
        public static HashSet<string> getUsersForAccountTerritories(string accountId)
        {
            // Takes the account's territory API names from getAccountTerritories(accountId) and
            // returns the id of every user whose mapping contains any of them. The result is empty
            // when the account has no known territories.
            HashSet<string> users = new HashSet<string>();
            var allMappings = getAllUserTerritoriesMapping();
            var accountTerritories = getAccountTerritories(accountId);

            foreach (string terrName in accountTerritories)
            {
                foreach (KeyValuePair<string, HashSet<string>> userIdTerrIds in allMappings)
                {
                    if (userIdTerrIds.Value.Contains(terrName))
                    {
                        users.Add(userIdTerrIds.Key);
                    }
                }
            }

            return users;
        }
    }
}
