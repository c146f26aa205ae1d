/*
 * Builds the lookup data that account views share: object metadata, detail products, metric names
 * and the territories the user can filter by. A single lazily created instance runs every query in
 * its constructor through initialize on a pooled connection. initialize can be called again,
 * because it clears all collections before refilling them. The public properties hand out the live
 * collections, not copies. Territory trees are walked by two recursive helpers: one collects child
 * ids on a given connection, the other collects child names on the service locator's connection.
 * Separately, InitAccountFieldDefinition sets the static furigana and language flags, and the
 * combined flag properties read false until it has run.
 */
using DataModelsShared;
using Metadata.SeltaVo.Metadata.VaultObject;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SeltaVo.Database;
using static SeltaVo.Repository.RepoTerritory;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.ViewController;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;

namespace SeltaVo.ViewModel
{
    class AccountUtility
    {
        /// <summary>
        /// Created on the first getInstance call and then reused for the life of the process.
        /// </summary>
        private static AccountUtility instance = null;
        /// <summary>
        /// Resolved once, when the instance is built, whereas the static MetadataProvider property
        /// resolves again on every access.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Maps product id to name for detail, detail topic and detail group products, added in
        /// name order.
        /// </summary>
        private Dictionary<string, string> products = new Dictionary<String, String>();
        /// <summary>
        /// Keyed by object and field name joined with a dot, for example "account__v.name", so
        /// fields of the four described objects cannot collide.
        /// </summary>
        private Dictionary<string, Field> descrFields = new Dictionary<String, Field>();
        private Dictionary<string, string> sobjects = new Dictionary<String, String>();
        private List<string> metrics = new List<string>();
        /// <summary>
        /// Maps territory id to display name, and may also hold the "all" key for the all-accounts
        /// entry.
        /// </summary>
        private Dictionary<string, string> userTerritories = new Dictionary<string, string>();
        /// <summary>
        /// Holds one (territory id, name) pair per row of the user territory query, so it can
        /// repeat an id that userTerritories holds once.
        /// </summary>
        private List<KeyValuePair<string, string>> userOwnedTerritories = new List<KeyValuePair<String, String>>();

        /// <summary>
        /// These static flags stay false until InitAccountFieldDefinition runs, and every instance
        /// shares them.
        /// </summary>
        private static bool isDefinedFieldFurigana = false;
        private static bool isUserJapanese = false;

        private static IMetadataProvider MetadataProvider
            => ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public static bool IsDefinedFieldFurigana
        {
            get { return isDefinedFieldFurigana; }
            set { isDefinedFieldFurigana = value; }
        }

        public static bool IsUserJapanese
        {
            get { return isUserJapanese; }
            set { isUserJapanese = value; }
        }

        public static bool IsUserJapaneseAndDefinedFurigana
        {
            get { return isUserJapanese && isDefinedFieldFurigana; }
        }

        public static bool IsUserJapaneseAndUndefinedFurigana
        {
            get { return isUserJapanese && !isDefinedFieldFurigana; }
        }

        /// <summary>
        /// The furigana flag reflects whether account__v defines furigana__v. The language flag is
        /// true only when the user's language starts with "JA" in any case.
        /// </summary>
        public static void InitAccountFieldDefinition()
        {
            var metadataProvider = MetadataProvider;
            IsDefinedFieldFurigana = metadataProvider.DoesFieldExist("account__v", "furigana__v");

            var userInfo = metadataProvider.GetUserInfo();
            // The ?. chain and the == true comparison turn a missing user info or language into
            // false. For example, "ja_JP" gives true, and null gives false.
            bool val =  userInfo?.userLanguage?.ToUpper().StartsWith("JA") == true;

            IsUserJapanese = val;
        }

        public Dictionary<string, string> Products
        {
            get { return products; }
        }

        public Dictionary<string, Field> DescrFields
        {
            get { return descrFields; }
        }

        public Dictionary<string, string> Sobjects
        {
            get { return sobjects; }
        }

        public Dictionary<string, string> UserTerritories
        {
            get { return userTerritories; }
        }

        public List<string> Metrics
        {
            get { return metrics; }
        }

        public List<KeyValuePair<string, string>> UserOwnedTerritories
        {
            get { return userOwnedTerritories; }
        }

        /// <summary>
        /// The first call runs the constructor and with it every query in initialize.
        /// </summary>
        public static AccountUtility getInstance()
        {
            if (instance == null)
            {
                instance = new AccountUtility();
            }
            return instance;
        }

        private AccountUtility()
        {
            initialize(DbFunc.NewPooledConn);
        }

        /// <summary>
        /// Walks the tree depth first: each unseen child id is appended to childTerritories and its
        /// own children are then queried. The Contains check stops a cycle from recursing forever.
        /// It returns true when territoryId had at least one child row, even if all of them were
        /// already listed. Errors are logged and swallowed, so the list keeps whatever was read
        /// before the failure.
        /// </summary>
        public bool getChildTerritories(SQLiteConnection conn, string territoryId, ref List<String> childTerritories)
        {
            var cmd = conn.CreateCommand();
            cmd.CommandText = QueryService.GetChildTerritoriesQueryText(territoryId);
            SQLiteDataReader reader = null;
            bool hasData = false;

            try
            {
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    hasData = true;
                    // Reads the first column as the child id, which relies on the column order of
                    // the query.
                    String terr = reader.VGetString(0);
                    if (!childTerritories.Contains(terr))
                    {
                        childTerritories.Add(terr);
                        // The recursive call runs a nested reader on the same connection while
                        // this reader is still open.
                        getChildTerritories(conn, terr, ref childTerritories);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("getChildTerritories", e);
            }
            finally
            {
                cmd.VDispose(reader);
            }

            return hasData;
        }

        /// <summary>
        /// Seeds the visited set with the root, so the root's own name is never added, even when a
        /// cycle leads back to it.
        /// </summary>
        public bool getChildTerritoryNames(string territoryId, ref List<String> childTerritories)
        {
            return getChildTerritoryNames(territoryId, ref childTerritories, new HashSet<string> { territoryId });
        }

        private bool getChildTerritoryNames(string territoryId, ref List<String> childTerritories, HashSet<string> visitedIds)
        {
            var cmd = ServiceLocator.Current.GetInstance<IDbConnectionProvider>().SqliteConn.CreateCommand();
            cmd.CommandText = QueryService.GetChildTerritoriesQueryText(territoryId);
            SQLiteDataReader reader = null;
            bool hasData = false;

            try
            {
                reader = cmd.ExecuteReader();
                // The query must return columns named id and name__v, or GetOrdinal throws and the
                // catch leaves hasData false.
                var terrIdIndex = reader.GetOrdinal("id");
                var terrNameIndex = reader.GetOrdinal("name__v");
                while (reader.Read())
                {
                    hasData = true;
                    String terrName = reader.VGetString(terrNameIndex);                    
                    var terrId = reader.VGetString(terrIdIndex);

                    // Visited ids are tracked so a territory reachable through two parents adds
                    // its name once and a cycle is not walked again.
                    if (visitedIds.Add(terrId))
                    {
                        childTerritories.Add(terrName);
                        getChildTerritoryNames(terrId, ref childTerritories, visitedIds);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("getChildTerritories", e);
            }
            finally
            {                
                cmd.VDispose(reader);
            }

            return hasData;
        }

        /// <summary>
        /// Fills every collection in a fixed order: metadata, products, metrics, user territories
        /// and their descendants, then territory names.
        /// </summary>
        public void initialize(SQLiteConnection conn)
        {
            string[] sobjectList = { "account__v", "address__v", "product_metrics__v", "tsf__v" };
            descrFields.Clear();
            sobjects.Clear();
            products.Clear();
            metrics.Clear();
            userTerritories.Clear();
            userOwnedTerritories.Clear();

            // Without user info this returns before the all-accounts fallback, so every
            // collection, userTerritories included, stays empty.
            if (_metadataProvider.GetUserInfo() == null)
            {
                return;
            }

            // Get the describe results for each sobject and put into the descrFields hashmap.
            // qualify it with the object name:  e.g. "account__v.name"
            if (!TortenexSettings.GetBooleanWithDefault("disable_all_accounts__v", MessageCatalogConstants.MSG_MYACCOUNTS_DISABLE_ALL_ACCOUNTS, MessageCatalogConstants.MSG_CAT_MYACCOUNTS, false))
            {
                // The setting defaults to false, so by default "all" is the first entry in
                // userTerritories.
                userTerritories.Add("all", MessageManager.getMessageCatalogWithDefault(conn, MessageCatalogConstants.MSG_MYACCOUNTS_ALLACCOUNTS, MessageCatalogConstants.MSG_CAT_MYACCOUNTS, "All Accounts"));
            }

            foreach (String sobjectName in sobjectList)
            {
                DescribeObjectResult result = _metadataProvider.GetDescribeObjectResult(sobjectName, null);

                if (result != null)
                {
                    // The Clear calls above keep Add from throwing a duplicate-key error when
                    // initialize is rerun.
                    sobjects.Add(sobjectName, result.Label);

                    foreach (Field fld in result.Fields)
                    {
                        descrFields.Add(sobjectName + "." + fld.Name, fld);
                    }
                }
            }

            var cmd = conn.CreateCommand();
            cmd.CommandText = "Select b.id, b.name__v From product__v b Where b.product_type__v in ('detail__v','detail_topic__v','detail_group__v') Order By b.name__v";
            Logger.Debug("SQL", cmd.CommandText);
            SQLiteDataReader reader = null;

            // Now get product names and metric names
            try
            {
                reader = cmd.ExecuteReader();
                var idIndex = reader.GetOrdinal("id");
                var nameIndex = reader.GetOrdinal("name__v");
                while (reader.Read())
                {
                    var key = reader.VGetString(idIndex);
                    var val = reader.VGetString(nameIndex);
                    // A repeated id makes Add throw. The catch logs it and ends the loop, leaving
                    // the products read so far.
                    products.Add(key, val);
                }
            }
            catch (Exception e)
            {
                Logger.Error("MyAccounts Util init", e.Message);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
            }

            // The same command is reused with new text. reader is reset so that a failing
            // ExecuteReader does not let finally close the earlier reader a second time.
            cmd.CommandText = "Select name__v From metric_configuration__v Order By name__v";
            Logger.Debug("SQL", cmd.CommandText);
            reader = null;

            try
            {
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    var val = reader.VGetString(0);
                    metrics.Add(val);
                }
            }
            catch (Exception e)
            {
                Logger.Error("MyAccounts Util init", e.Message);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
            }

            // Get territories where user is owner, and their child territories
            cmd.CommandText = QueryService.GetUserTerrtoriesOrderedQueryText();
            Logger.Debug("SQL", cmd.CommandText);
            reader = null;
            List<string> tsfIds = new List<string>();

            try
            {
                reader = cmd.ExecuteReader();
                var idIndex = reader.GetOrdinal("id");
                var vodIdIndex = reader.GetOrdinal(QueryService.GetTerritoryIdFieldName());
                var nameIndex = reader.GetOrdinal("name__v");

                while (reader.Read())
                {
                    var tsfId = reader.VGetString(vodIdIndex);
                    // Each territory id is expanded only once, and its descendants are appended to
                    // tsfIds so they also become selectable. An owned territory that is already a
                    // descendant of an earlier one is not walked again.
                    if (!tsfIds.Contains(tsfId))
                    {
                        tsfIds.Add(tsfId);
                        getChildTerritories(conn, tsfId, ref tsfIds);
                    }
                    // Added for every row, even when the id was already seen.
                    userOwnedTerritories.Add(new KeyValuePair<string, string>(tsfId, reader.VGetString(nameIndex)));
                }
            }
            catch (Exception e)
            {
                Logger.Error("MyAccounts Util init", e.Message);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
            }

            // Create an IN list of the territories with a user TSF record or a child of one
            var sb = new StringBuilder();
            foreach (var tsfId in tsfIds)
            {
                if (sb.Length > 0) sb.Append(",");
                // Quotes each id and doubles any embedded quote. For example, ids T1 and a'b
                // become 'T1','a''b'. A null id becomes ''.
                sb.Append("'").Append(tsfId?.Replace("'", "''")).Append("'");

            }
            var names = new Dictionary<string, string>();
            // The name query is skipped when no ids were gathered, so names stays empty.
            if (sb.Length > 0)
            {
                cmd.CommandText = QueryService.GetTerritoriesByIdsQryText(sb.ToString());
                Logger.Debug("SQL", cmd.CommandText);
                reader = null;

                try
                {
                    reader = cmd.ExecuteReader();
                    var idIndex = reader.GetOrdinal("id");
                    var nameIndex = reader.GetOrdinal("name__v");

                    while (reader.Read())
                    {
                        // A repeated id throws here, and the catch stops filling names at that
                        // point.
                        names.Add(reader.VGetString(idIndex), reader.VGetString(nameIndex));
                    }
                }
                catch (Exception e)
                {
                    Logger.Error("MyAccounts Util init", e.Message);
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                    }
                }
            }
            cmd.Dispose();

            // Get the names of territories from the IN list of ids
            // Add user-level,userTerritories names to the list
            foreach (var tsfId in tsfIds.Where(id => id != null))
            {
                if (names.ContainsKey(tsfId) && !userTerritories.ContainsKey(tsfId))
                {
                    userTerritories.Add(tsfId, names[tsfId]);
                }
            }

            // Guarantees at least one entry when the setting removed "all" and no territory names
            // were found.
            if (userTerritories.Count == 0)
            {
                userTerritories.Add("all", MessageManager.getMessageCatalogWithDefault(conn, MessageCatalogConstants.MSG_MYACCOUNTS_ALLACCOUNTS, MessageCatalogConstants.MSG_CAT_MYACCOUNTS, "All Accounts"));
            }
        }

        /// <summary>
        /// Copies the set to a list, so items appear in the set's enumeration order.
        /// </summary>
        public static string ConvertListToInList(HashSet<string> list)
        {
            return ConvertListToInList(list.ToList());
        }

        /// <summary>
        /// Joins items with commas exactly as given, with no quoting or escaping. For example,
        /// ["'a'","'b'"] gives "'a','b'", and a null or empty list gives "".
        /// </summary>
        public static string ConvertListToInList(List<string> list)
        {
            StringBuilder sb = new StringBuilder();
            if (list != null && list.Count > 0)
            {
                foreach (string item in list)
                {
                    if (sb.Length > 0) sb.Append(",");
                    sb.Append(item);
                }
            }

            return sb.ToString();
        }

    }
}
