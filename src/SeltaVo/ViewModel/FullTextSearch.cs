/*
 * Builds SQLite FTS4 full-text indexes over accounts and their addresses, keeps them current with
 * triggers, and runs prefix searches against them that return account ids. InitializeAsync drops
 * and rebuilds two virtual tables from the account__v and address__v tables: a plain one, and a
 * lookup one with extra search-layout, location and country-name columns. It then installs
 * triggers that mirror later inserts, updates and deletes, plus tsf__v triggers when territory
 * data is described. The field sets chosen during the rebuild are stored on the instance and
 * written into the trigger SQL, so the tables must be built before the triggers. Each call opens
 * its own connection, and errors are logged rather than thrown.
 */
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Metadata.SeltaVo.Metadata.VaultObject;
using SQLite;
using SeltaVo.Database;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces;
using System;

namespace SeltaVo.ViewModel
{
    /// <summary>
    /// Every public entry point runs its database work on a thread-pool task with its own
    /// connection from DbFunc.NewDbConn, disposed when that work ends. Calls therefore share no
    /// connection; what they do share is the field sets and flags stored on this instance.
    /// </summary>
    public class FullTextSearch : IFullTextSearch
    {
        /// <summary>
        /// Resolved from the global service locator when the instance is constructed, not passed in
        /// like the two managers. It answers field-existence and search-layout questions, while
        /// _metadataFuncManager answers describe and field-definition questions.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        private ITortenexSettingsManager _tortenexSettingsManager;
        private IMetadataFuncManager _metadataFuncManager;

        /// <summary>
        /// Field names taken from the DisableSearchTerms setting, split by object. Both are null
        /// when the setting is blank, which the Determine*Fields methods treat as nothing disabled.
        /// </summary>
        private HashSet<string> _disabledAccountFields;
        private HashSet<string> _disabledAddressFields;

        /// <summary>
        /// Candidate account columns for both virtual tables. Each is dropped if a setting disables
        /// it or the user's metadata lacks it; formatted_name__v can only be dropped by the
        /// metadata check.
        /// </summary>
        private string[] _baseAccountFields = new[] {
            "account_identifier__v",            // Unique external identifier for the account (NPI code, sales code, license number, etc)
            "formatted_name__v",                // Full name of the account.  Formatted for the account type (person or business)
            "furigana__v",                      // Japanese Pronouncation phoentics
            "npi__v",                           // National Provider Identifier.  For accounts of type 'person'
            "account_search_firstlast__v",      // Handles FirstName LastName order for person accounts
            "account_search_lastfirst__v",      // Handles LastName FirstName order for person accounts
        };

        /// <summary>
        /// Candidate address columns. Their names also matter for the lookup table, where account
        /// fields with the same name, such as country__v, are removed to keep FTS column names
        /// unique.
        /// </summary>
        private string[] _baseAddressFields = new[] {
            "name__v",                          // The primary full name of the address
            "street_address_2_cda__v",          // Building, Appartment, etc for the address
            "city_cda__v",                      // City, town, locality, etc for the address
            "state_province__v",                // Stat/Province/Locality, etc for the address
            "postal_code_cda__v",               // Zip code for the address
            "country__v",
            "phone_cda__v",                     // Main phone number for the address.
            "license__v"                        // CNPJ of the account
        };

        /// <summary>
        /// Final column sets chosen by DetermineSearchFields. Each set is enumerated unchanged both
        /// for a column list and for its matching SELECT or VALUES list, so values line up with
        /// their columns.
        /// </summary>
        HashSet<string> _accountFields = new HashSet<string>();
        /// <summary>
        /// Account columns for the lookup table: the base list plus account search-layout fields,
        /// minus disabled and unknown names, and minus address-named fields once
        /// CreateFTSVirtualTables has run.
        /// </summary>
        HashSet<string> _lookupAccountFields = new HashSet<string>();
        HashSet<string> _addressFields = new HashSet<string>();
        /// <summary>
        /// True when country__v was a lookup account field before address-named columns were
        /// removed. It adds a CountryAccountRef column holding the account's country id, and the
        /// account insert and update triggers read it, so it must be set before they are created.
        /// </summary>
        private bool _countryRefAdded;

        /// <summary>
        /// Every trigger name this class may create. CleanupAsync drops each one with IF EXISTS, so
        /// names of triggers that were never created, such as the TSF ones when territory data is
        /// missing, cause no error.
        /// </summary>
        private string[] _triggers = new[] {
            "Account_Update_Trigger",
            "Account_Insert_Trigger",
            "Account_Delete_Trigger",
            "Address_Update_Trigger",
            "Address_Insert_Trigger",
            "Address_Delete_Trigger",
            "TSF_Delete_Trigger",
            "TSF_Insert_Trigger",
            "TSF_Update_Trigger"
        };
        /// <summary>
        /// Tables dropped by CleanupAsync. Country_Name_Ref_Table is a plain table, not an FTS one,
        /// and exists only when country names are supported, which is why IsInitializedAsync skips
        /// it.
        /// </summary>
        private string[] _virtualTables = new[] {
             "Account_Address_vtl",
             "Account_Address_Lookup_vtl",
             "Country_Name_Ref_Table"
        };

        /// <summary>
        /// Cached readiness flag. It is set true once the virtual tables are filled, set false on
        /// an initialization error or on cleanup, and overwritten by IsInitializedAsync.
        /// </summary>
        public bool IsInitializationCompleted { get; set; }

        private static SeltaVo.Repository.TerritoryManagement.ITerritoryQueryService QueryService => SeltaVo.Repository.RepoTerritory.QueryService;
        /// <summary>
        /// Static and lazy, so the territory filter text is fetched once per process, on the first
        /// use of a query that splices it in, and is then shared by every instance.
        /// </summary>
        private static Lazy<string> _territoryQueryText = new Lazy<string>(() => { return QueryService.GetFullTextSearchTerritoryQueryText(); });
        /// <summary>
        /// Sets LookupLocation for every row of the lookup table, where {0} becomes that table's
        /// name. When the account has no tsf__v row with a preferred account under the territory
        /// filter, the value is its primary parent's name__v. Otherwise it is the formatted_name__v
        /// of the preferred account taken from the first such row by territory__v. Example: for an
        /// account with no such tsf__v row and parent P, the count is 0 and LookupLocation becomes
        /// P's name.
        /// </summary>
        private Lazy<string> _fullUpdateQuery = new Lazy<string>(() => { return @"
UPDATE
    {0}
SET
    LookupLocation = CASE WHEN (
        SELECT
            Count(*)
        FROM
            tsf__v t
        WHERE
            account__v = {0}.account__v
            AND (
                preferred_account__v <> ''
                OR preferred_account__v <> NULL
            ) " + _territoryQueryText.Value + @"
        ORDER BY
            territory__v
    ) = 0 THEN (
        SELECT
            name__v
        FROM
            account__v c
        WHERE
            c.id = (
                Select
                    primary_parent__v
                FROM
                    account__v acc
                where
                    acc.id = {0}.account__v
            )
        LIMIT
            1
    ) ELSE (
        SELECT
            formatted_name__v
        FROM
            account__v b
        WHERE
            id = (
                SELECT
                    preferred_account__v
                FROM
                    tsf__v
                WHERE
                    account__v = {0}.account__v
                    AND (
                        preferred_account__v <> ''
                        OR preferred_account__v <> NULL
                    ) " + _territoryQueryText.Value + @"ORDER BY
                    territory__v
            )
        LIMIT
            1
    ) END";
        });
        /// <summary>
        /// Parent-only form, used when territory data is not described. Every row's LookupLocation
        /// becomes the name__v of its account's primary_parent__v, or NULL when the subquery finds
        /// no parent row.
        /// </summary>
        private string _parentOnlyQuery = @"
UPDATE
    {0}
SET
    LookupLocation = (
        SELECT
            name__v
        FROM
            account__v c
        WHERE
            c.id = (
                Select
                    primary_parent__v
                FROM
                    account__v acc
                where
                    acc.id = {0}.account__v
            )
        LIMIT
            1
    )";
        /// <summary>
        /// TSF-only form. LookupLocation becomes the formatted_name__v of the preferred account on
        /// the account's first matching tsf__v row by territory__v; rows with no match get NULL.
        /// </summary>
        private Lazy<string> _tsfOnlyQuery = new Lazy<string>(() => { return @"
UPDATE
    {0}
SET
    LookupLocation = (
        SELECT
            formatted_name__v
        FROM
            account__v b
        WHERE
            id = (
                SELECT
                    preferred_account__v
                FROM
                    tsf__v
                WHERE
                    account__v = {0}.account__v
                    AND (
                        preferred_account__v <> ''
                        OR preferred_account__v <> NULL
                    ) " + _territoryQueryText.Value + @"ORDER BY
                    territory__v
            )
        LIMIT
            1
    )"; });
        /// <summary>
        /// Fills CountryFullName by following each row's CountryAccountRef (a country__v id) to
        /// that country's country_name__v, then to the picklist label stored under that key in
        /// Country_Name_Ref_Table. Rows with no match get NULL.
        /// </summary>
        private string _countryUpdateQueryFormatStr = @"
UPDATE 
    {0}
SET 
    CountryFullName = (
        SELECT
            a.Label 
        FROM
            Country_Name_Ref_Table a, country__v c 
        WHERE
            c.country_name__v = a.KeyValue AND c.id = {0}.CountryAccountRef)";

        /// <summary>
        /// These names serve both as the source table names and as the id column names in the
        /// virtual tables, which is why the same constant appears in FROM clauses and in column
        /// lists.
        /// </summary>
        const string COL_ACCOUNT_ID = "account__v";
        const string COL_ADDRESS_ID = "address__v";
        /// <summary>
        /// Virtual-table columns holding each record's mobile_id__v. They exist only when the
        /// object has a mobile_id__v field, so every statement that names them checks for that
        /// field first.
        /// </summary>
        const string COL_ACCOUNT_MOBILE_ID = "Account_Mobile_ID";
        const string COL_ADDRESS_MOBILE_ID = "Address_Mobile_ID";

        public FullTextSearch(ITortenexSettingsManager tortenexSettingsManager, IMetadataFuncManager metadataFuncManager)
        {
            _tortenexSettingsManager = tortenexSettingsManager;
            _metadataFuncManager = metadataFuncManager;
        }

        public async Task InitializeAsync()
        {
            // This is an async method, so the exception below is stored in the returned task and
            // surfaces when the caller awaits it; it is not thrown at the call site.
            if (!_tortenexSettingsManager.IsAdvancedSearchEnabled)
            {
                // Consumers should check for this, but just in case...  Advanced Search has to be enabled to initialize
                throw new System.InvalidOperationException("Advanced Search Tortenex setting must be enabled");
            }

            // Any failure, in table building or in trigger creation, is logged with its message
            // only and leaves IsInitializationCompleted false. The task itself then completes
            // normally, so callers must read the flag to learn the outcome.
            await Task.Run(() =>
            {
                using (var conn = DbFunc.NewDbConn)
                {
                    var cmd = conn.CreateCommand();
                    try
                    {
                        // Must run first. It drops and refills the tables and computes the field
                        // sets and _countryRefAdded that every trigger's SQL is built from.
                        CreateFTSVirtualTables(cmd);

                        // Set once the tables are filled and before the triggers are created. A
                        // trigger error afterwards still resets it to false in the catch.
                        IsInitializationCompleted = true;

                        CreateTriggerForAccountUpdate(cmd);
                        CreateTriggerForAddressUpdate(cmd);
                        CreateTriggerForAccountInsert(cmd);
                        CreateTriggerForAddressInsert(cmd);
                        CreateTriggerForAccountDelete(cmd);
                        CreateTriggerForAddressDelete(cmd);

                        // TSF triggers are created only when tsf__v, both territory objects,
                        // account__v, preferred_account__v and formatted_name__v are all
                        // described, because their bodies query those tables.
                        if (isTSFLocationSupported())
                        {
                            CreateTriggerForTSFUpdate(cmd);
                            CreateTriggerForTSFInsert(cmd);
                            CreateTriggerForTSFDelete(cmd);
                        }
                    }
                    catch (Exception e)
                    {
                        IsInitializationCompleted = false;
                        Logger.Error("FullTextSearch:InitializeAsync", e.Message);
                    }
                    finally
                    {
                        cmd.Dispose();
                    }
                }
            }).ConfigureAwait(false);
        }

        public async Task CleanupAsync()
        {
            await Task.Run(() =>
            {
                using (var conn = DbFunc.NewDbConn)
                {
                    var cmd = conn.CreateCommand();
                    try
                    {
                        // Triggers are dropped before the tables they write to. The first failing
                        // statement ends both loops, leaving later items in place, and the error
                        // is only logged.
                        foreach (string triggerName in _triggers)
                        {
                            cmd.CommandText = "DROP TRIGGER IF EXISTS " + triggerName;
                            cmd.ExecuteNonQuery();
                        }

                        foreach (string triggerName in _virtualTables)
                        {
                            cmd.CommandText = "DROP TABLE IF EXISTS " + triggerName;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error("FullTextSearch:CleanupAsync", e.Message);
                    }
                    finally
                    {
                        cmd.Dispose();
                        IsInitializationCompleted = false;  // Spurious here as we're shutting it down also, but just in case
                    }
                }
            }).ConfigureAwait(false);
        }

        public async Task<bool> IsInitializedAsync()
        {
            // A cached true skips the database check. A false always leads to a fresh check, and
            // its result is cached in finally.
            if (IsInitializationCompleted)
            {
                return true;
            }

            var isInitialized = true;

            await Task.Run(() =>
            {
                using (var conn = DbFunc.NewDbConn)
                {
                    var cmd = conn.CreateCommand();
                    try
                    {
                        // Checks both FTS tables in order. The database counts as initialized only
                        // if each holds at least one row and, when account__v has a mobile_id__v
                        // field, each has an Account_Mobile_ID column. Example: if
                        // Account_Address_vtl has 500 rows but the lookup table has 0, the second
                        // pass sets false and the loop breaks.
                        foreach (string virtualTable in _virtualTables)
                        {
                            if (virtualTable != "Country_Name_Ref_Table")
                            {
                                cmd.CommandText = "SELECT Count(*) FROM " + virtualTable;
                                using (var dbreader = cmd.ExecuteReader())
                                {
                                    if (dbreader.Read())
                                    {
                                        // A null count is not greater than 0, so it also marks the
                                        // tables as not initialized.
                                        int ? count = dbreader.VGetInt32(0);

                                        isInitialized = count > 0;

                                        // The database is considered initialized IF the above is good and we can find the mobile_id__v field in 
                                        // the accounts and addresses virtual tables IF and only IF mobile_id__v is defined as a field in 
                                        // the accounts object for the current user

                                        if (isInitialized)
                                        {                                            
                                            if (_metadataProvider.DoesFieldExist(COL_ACCOUNT_ID, "mobile_id__v"))
                                            {
                                                isInitialized = DatabaseFunc.IsFieldDefinedInTable(conn, virtualTable, COL_ACCOUNT_MOBILE_ID);
                                            }
                                        }
                                    }
                                }

                                if (!isInitialized)
                                {
                                    // If a virtual table is empty or one of the mobile_id__v fields are missing, then the database is not complete
                                    break;
                                }
                            }

                        }
                    }
                    catch (Exception e)
                    {
                        isInitialized = false;
                        Logger.Error("FullTextSearch:IsInitializedAsync", e.Message);
                    }
                    finally
                    {
                        cmd.Dispose();
                        // Written in finally so the cached flag matches whatever this check
                        // concluded, including false after an exception.
                        IsInitializationCompleted = isInitialized;
                    }
                }
            });

            return isInitialized;
        }

        /// <summary>
        /// This will return the set of matching accountIDs that match the search string specified
        /// </summary>
        public async Task<HashSet<string>> FindMatchingAccountsSetAsync(string searchQuery, bool fromLookup = false)
        {
            // Due to the back and forth nature of searching and clearing, where we clear the cache and then use it later, 
            // it's a bit tough to have a fully controllable cache that can't be overwritten.  At the end of the day, we
            // need to send in something that can't match anything else if all the characters of the search text are empty
            // E.g. "     ".  This returns an empty set, which will not match anything or waste time
            var resultsSet = new HashSet<string>();
            if (string.IsNullOrWhiteSpace(searchQuery))
            {
                return resultsSet;
            }

            // The blank check runs first, so a blank query returns an empty set even when Advanced
            // Search is disabled. Otherwise the disabled case faults the returned task.
            if (!_tortenexSettingsManager.IsAdvancedSearchEnabled)
            {
                // Consumers should check for this, but just in case...  Advanced Search has to be enabled to search
                throw new System.InvalidOperationException("Advanced Search Tortenex setting must be enabled");
            }

            await Task.Run(() =>
            {
                using (var conn = DbFunc.NewDbConn)
                {
                    var cmd = conn.CreateCommand();
                    try
                    {
                        // fromLookup selects the lookup table, which also indexes search-layout
                        // fields, location and country names, so the same text can match more
                        // accounts there.
                        var tableName = fromLookup ? "Account_Address_Lookup_vtl" : "Account_Address_vtl";
                        var hasMobileId = _metadataProvider.DoesFieldExist(COL_ACCOUNT_ID, "mobile_id__v");

                        // MATCH on the table name searches every indexed column, id columns
                        // included. DISTINCT collapses the several rows an account has, one per
                        // address.
                        cmd.CommandText = hasMobileId ?
                            $"SELECT DISTINCT {COL_ACCOUNT_ID}, {COL_ACCOUNT_MOBILE_ID} FROM {tableName} WHERE {tableName} MATCH :1" :
                            $"SELECT DISTINCT {COL_ACCOUNT_ID} FROM {tableName} WHERE {tableName} MATCH :1";


                        // Example: 'AKATA-JABE' becomes 'AKATA JABE', which is bound as 'AKATA
                        // JABE*'. FTS reads that as rows with the token AKATA and a token starting
                        // with JABE; the wildcard applies only to the last word.
                        searchQuery = Preprocess(searchQuery);

                        cmd.Bind(":1", searchQuery + "*");       // This is a prefix search
                        using (var dbreader = cmd.ExecuteReader())
                        {
                            if (hasMobileId)
                            {
                                while (dbreader.Read())
                                {
                                    // Both the server id and the mobile id go into one set, so
                                    // callers can test membership with either kind of id.
                                    resultsSet.Add(dbreader.VGetString(0));
                                    resultsSet.Add(dbreader.VGetString(1));
                                }
                            }
                            else
                            {
                                while (dbreader.Read())
                                {
                                    resultsSet.Add(dbreader.VGetString(0));
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // On error the set holds whatever rows were read before the failure,
                        // possibly none, and it is still returned.
                        Logger.Error("FullTextSearch:FindMatchingAccountsAsync", e.Message);
                    }
                    finally
                    {
                        cmd.Dispose();
                    }
                }
            });

            return resultsSet;
        }

        /// <summary>
        /// Runs the same search as FindMatchingAccountsSetAsync but keeps each account's id paired
        /// with its mobile id in a list, rather than merging both into one set. The second item is
        /// empty when account__v has no mobile_id__v field.
        /// </summary>
        public async Task<IEnumerable<Tuple<string, string>>> FindMatchingAccountsAsync(string searchQuery, bool fromLookup = false)
        {
            var resultsSet = new List<Tuple<string, string>>();
            // Due to the back and forth nature of searching and clearing, where we clear the cache and then use it later, 
            // it's a bit tough to have a fully controllable cache that can't be overwritten.  At the end of the day, we
            // need to send in something that can't match anything else if all the characters of the search text are empty
            // E.g. "     ".  This returns an empty set, which will not match anything or waste time

            if (string.IsNullOrWhiteSpace(searchQuery))
            {
                return resultsSet;
            }

            if (!_tortenexSettingsManager.IsAdvancedSearchEnabled)
            {
                // Consumers should check for this, but just in case...  Advanced Search has to be enabled to search
                throw new System.InvalidOperationException("Advanced Search Tortenex setting must be enabled");
            }

            await Task.Run(() =>
            {
                using (var conn = DbFunc.NewDbConn)
                {
                    var cmd = conn.CreateCommand();
                    try
                    {
                        var tableName = fromLookup ? "Account_Address_Lookup_vtl" : "Account_Address_vtl";
                        var hasMobileId = _metadataProvider.DoesFieldExist(COL_ACCOUNT_ID, "mobile_id__v");

                        cmd.CommandText = hasMobileId ? 
                                $"SELECT DISTINCT {COL_ACCOUNT_ID}, {COL_ACCOUNT_MOBILE_ID} FROM {tableName} WHERE {tableName} MATCH :1" :
                                $"SELECT DISTINCT {COL_ACCOUNT_ID} FROM {tableName} WHERE {tableName} MATCH :1";

                        searchQuery = Preprocess(searchQuery);

                        cmd.Bind(":1", searchQuery + "*");       // This is a prefix search
                        using (var dbreader = cmd.ExecuteReader())
                        {
                            if (hasMobileId)
                            {
                                while (dbreader.Read())
                                {
                                    resultsSet.Add(Tuple.Create(dbreader.VGetString(0), dbreader.VGetString(1)));
                                }
                            }
                            else
                            {
                                while (dbreader.Read())
                                {
                                    resultsSet.Add(Tuple.Create(dbreader.VGetString(0), string.Empty));
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // As with the set version, a failure is logged and the rows gathered so
                        // far are returned.
                        Logger.Error("FullTextSearch:FindMatchingAccountsAsync", e.Message);
                    }
                    finally
                    {
                        cmd.Dispose();
                    }
                }
            });

            return resultsSet;
        }

        /// <summary>
        /// Removes "*" and "-" which the FTS requires to be removed.
        /// Otherwise, "AKATA-JABE" search will be changed to "AKATA" AND (NOT) "JABE", which will not match any results.
        /// "*" is placed to the end of the search text to convert to a wild card search.
        /// </summary>
        private static string Preprocess(string searchQuery)
        {
            // Replacing with spaces rather than deleting keeps the pieces as separate tokens:
            // 'A-B*C' becomes 'A B C'. Other FTS syntax, such as quotes or OR, passes through
            // unchanged.
            if (searchQuery.Contains('-'))
            {
                searchQuery = searchQuery.Replace('-', ' ');
            }

            if (searchQuery.Contains('*'))
            {
                searchQuery = searchQuery.Replace('*', ' ');
            }

            return searchQuery;
        }

        /// <summary>
        /// This will return the set of matching accountIDs that match the search string specified
        /// </summary>
        public async Task<HashSet<string>> SearchAccountAsync(string searchQuery, bool personOnly = false, int limit = 0, string extraWhere = null)
        {
            // Searches only the plain table, joined to account__v so that filters and ordering can
            // use account columns. Unlike the Find methods, it does not check the Advanced Search
            // setting.
            var resultsSet = new HashSet<string>();

            if (string.IsNullOrWhiteSpace(searchQuery))
            {
                return resultsSet;
            }

            await Task.Run(() =>
            {
                using (var conn = DbFunc.NewDbConn)
                {
                    var cmd = conn.CreateCommand();
                    try
                    {
                        // The join clause is here to connect the sharing settings to the virtual table, which has label names and account IDs only
                        var joinClause = "INNER JOIN account__v ON account__v.id = Account_Address_vtl.account__v";

                        //isPersonAccount sharing setting will cause the FTS to break.  It quite literally has the word 'TRUE' as a value (capitalized and lower case)
                        //So this is handled here explicitely (if true are we good.  We'll leave if false in case there are behaviors that need it as is)
                        var personFilterClause = string.Empty;
                        if (personOnly)
                        {
                            personFilterClause = "AND account__v.ispersonaccount__v='true'";
                        }

                        // extraWhere is raw SQL appended after AND, so it may refer to account__v
                        // columns. With personOnly true and extraWhere 'x', the clause reads "AND
                        // account__v.ispersonaccount__v='true' AND x".
                        if (!string.IsNullOrEmpty(extraWhere))
                        {
                            personFilterClause = personFilterClause + " AND " + extraWhere;
                        }

                        // A limit of 20 gives 'LIMIT 20'; zero or a negative value adds no limit.
                        // The limit applies after ORDER BY, so the sort order decides which
                        // accounts are kept.
                        var limitClause = limit > 0 ? $"LIMIT {limit}" : "";

                        var orderBy = GetOrderByClause();

                        // Only the account id is selected, so this method never returns mobile
                        // ids.
                        cmd.CommandText = $"SELECT DISTINCT {COL_ACCOUNT_ID} FROM {"Account_Address_vtl"} {joinClause} " +
                                    $"WHERE {"Account_Address_vtl"} MATCH :1 {personFilterClause} {orderBy} {limitClause}";

                        searchQuery = Preprocess(searchQuery);
                        cmd.Bind(":1", searchQuery + "*");       // This is a prefix search

                        using (var dbreader = cmd.ExecuteReader())
                        {
                            while (dbreader.Read())
                            {
                                resultsSet.Add(dbreader.VGetString(0));
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error("FullTextSearch:SearchAccountAsync", e.Message);
                    }
                    finally
                    {
                        cmd.Dispose();
                    }
                }
            });

            return resultsSet;
        }

        /// <summary>
        /// Sorts by furigana__v when MAccount.OrderedByFurigana() is true, otherwise by
        /// formatted_name__v. Either column comes from the joined account__v table, so the clause
        /// fits only queries that join it.
        /// </summary>
        private string GetOrderByClause()
        {
            string orderByClause = string.Empty;
            if (MAccount.OrderedByFurigana())
            {
                orderByClause = "ORDER BY account__v.furigana__v";
            }
            else
            {
                orderByClause = "ORDER BY account__v.formatted_name__v";
            }

            return orderByClause;
        }

        void CreateFTSVirtualTables(SQLiteCommand cmd)
        {
            // The drops come first, so a rebuild starts from nothing even if an earlier
            // initialization left tables behind.
            cmd.CommandText = "DROP TABLE IF EXISTS Account_Address_vtl";
            cmd.ExecuteNonQuery();

            cmd.CommandText = "DROP TABLE IF EXISTS Account_Address_Lookup_vtl";
            cmd.ExecuteNonQuery();

            cmd.CommandText = "DROP TABLE IF EXISTS Country_Name_Ref_Table";
            cmd.ExecuteNonQuery();



            // Recomputes every field set from the current settings and metadata. Everything below,
            // and every trigger created afterwards, uses these sets.
            DetermineSearchFields();
            // Create the virtual table.  Lay the field naming concentions with the account__v table, the straight join for the results

            var hasAcctMobileID = _metadataProvider.DoesFieldExist(COL_ACCOUNT_ID, "mobile_id__v");
            var hasAddressMobileID = _metadataProvider.DoesFieldExist(COL_ADDRESS_ID, "mobile_id__v");

            // Example with mobile ids and account fields {formatted_name__v, npi__v}:
            // 'account__v,Account_Mobile_ID,formatted_name__v,npi__v', followed by the address
            // part. unicode61 splits text on Unicode word boundaries and folds case.
            var fieldDefns = hasAcctMobileID ?
                $"{COL_ACCOUNT_ID},{COL_ACCOUNT_MOBILE_ID}," + string.Join(",", _accountFields) : 
                $"{COL_ACCOUNT_ID}," + string.Join(",", _accountFields);

            var addressFieldDefns = hasAddressMobileID ?
                $"{COL_ADDRESS_ID},{COL_ADDRESS_MOBILE_ID}," + string.Join(",", _addressFields) :
                $"{COL_ADDRESS_ID}," + string.Join(",", _addressFields);
            string allFields = fieldDefns + "," + addressFieldDefns;
            cmd.CommandText = $"CREATE VIRTUAL TABLE {"Account_Address_vtl"} using FTS4({allFields}, tokenize=unicode61)";

            cmd.ExecuteNonQuery();

            var accountSourceSelectFields = hasAcctMobileID ?
            string.Join(",", "a.id", "a.mobile_id__v", string.Join(",", _accountFields.Select(x => "a."+x)))
            : string.Join(",", "a.id", string.Join(",", _accountFields.Select(x => "a." + x)));

            var addressSourceSelectFields = hasAddressMobileID ?
            string.Join(",", "b.id", "b.mobile_id__v", string.Join(",", _addressFields.Select(x => "b."+x)))
            : string.Join(",", "b.id", string.Join(",", _addressFields.Select(x => "b." + x)));

            var vtlinsert = $"INSERT INTO {"Account_Address_vtl"}({allFields})";
            // LEFT OUTER JOIN yields one row per account-address pair, plus one row with NULL
            // address columns for an account that has no address. The SELECT lists follow the same
            // order as allFields, so each value lands in its own column.
            var a1 = $"SELECT {accountSourceSelectFields}, {addressSourceSelectFields} FROM {COL_ACCOUNT_ID} a LEFT OUTER JOIN {COL_ADDRESS_ID} b ON a.{"id"} = b.{COL_ACCOUNT_ID}";

            cmd.CommandText = vtlinsert + " " + a1;

            cmd.ExecuteNonQuery();

            //load lookup virtual table
            _countryRefAdded = _lookupAccountFields.Contains("country__v");
            var countryRefAdded = _countryRefAdded;
            // Removes lookup account fields whose names are also address columns, because an FTS
            // table cannot have two columns with one name. country__v is one such name, which is
            // why its presence was recorded just above.
            _lookupAccountFields.ExceptWith(_addressFields);

            var lookupfieldDefns = hasAcctMobileID ?
                $"{COL_ACCOUNT_ID},{COL_ACCOUNT_MOBILE_ID}," + string.Join(",", _lookupAccountFields) :
                $"{COL_ACCOUNT_ID}," + string.Join(",", _lookupAccountFields);

            string lookupallfields = string.Empty;
            if (countryRefAdded)
            {
                // CountryAccountRef sits between the account and address columns. This matches the
                // ', a.country__v' appended to the account select list below.
                lookupallfields = lookupfieldDefns + ", CountryAccountRef," + addressFieldDefns;
            }
            else
            {
                lookupallfields = lookupfieldDefns + "," + addressFieldDefns;
            }          
            

            // LookupLocation and CountryFullName are not filled by the INSERT. They stay NULL
            // until the UPDATE statements below run.
            cmd.CommandText = $"CREATE VIRTUAL TABLE {"Account_Address_Lookup_vtl"} using FTS4({lookupallfields},LookupLocation,CountryFullName, tokenize=unicode61)";

            cmd.ExecuteNonQuery();

            var lookupaccountSourceSelectFields = hasAcctMobileID ?
                string.Join(",", "a.id", "a.mobile_id__v", string.Join(",", _lookupAccountFields.Select(x => "a." + x))) 
                : string.Join(",", "a.id", string.Join(",", _lookupAccountFields.Select(x => "a." + x)));

            if (countryRefAdded)
            {
                lookupaccountSourceSelectFields += ", a.country__v";
            }            

            var lookupvtlinsert = $"INSERT INTO {"Account_Address_Lookup_vtl"}({lookupallfields})";
            var l1 = $"SELECT {lookupaccountSourceSelectFields}, {addressSourceSelectFields} FROM {COL_ACCOUNT_ID} a LEFT OUTER JOIN {COL_ADDRESS_ID} b ON a.{"id"} = b.{COL_ACCOUNT_ID}";

            cmd.CommandText = lookupvtlinsert + " " + l1;

            cmd.ExecuteNonQuery();

            // getLookupLocationUpdateQuery picks the query form. A null or empty result, such as
            // when no user is logged in, skips the update.
            if (isLookupLocationSupported())
            {
                var lookupLocationQuery = getLookupLocationUpdateQuery();

                if (!string.IsNullOrEmpty(lookupLocationQuery))
                {
                    cmd.CommandText = lookupLocationQuery;
                    cmd.ExecuteNonQuery();
                }
            }

            if (isCountryNameSupported())
            {
                // Created only here, so whether this table exists depends on country-name support
                // at build time.
                cmd.CommandText = "CREATE TABLE Country_Name_Ref_Table(KeyValue TEXT PRIMARY KEY NOT NULL, Label TEXT)";
                cmd.ExecuteNonQuery();

                //get country name picklist and insert it into Country_Name_Ref_Table
                var countryPicklist = _metadataProvider.GetFieldDefn("country__v", "country_name__v", false).ActivePicklistValues;
                // Each picklist name and label is inserted as a string literal with its single
                // quotes doubled. An entry that fails, for example a repeated KeyValue against the
                // primary key, is skipped and the loop moves on.
                foreach (PicklistEntry entry in countryPicklist)
                {
                    try
                    {
                        var keyValue = entry.Name?.Replace("'", "''");
                        var label = entry.Label?.Replace("'", "''");
                        cmd.CommandText = $"INSERT INTO {"Country_Name_Ref_Table"} (KeyValue, Label) VALUES ('{keyValue}', '{label}')";
                        cmd.ExecuteNonQuery();
                    }
                    catch
                    {
                    }
                }
                // Runs after the reference table is filled, so CountryFullName can resolve for the
                // rows just inserted.
                cmd.CommandText = getGetCountryFullNameUpdateQuery();
                cmd.ExecuteNonQuery();
            }
        }


        void DetermineSearchFields()
        {
            // Disabled fields must be computed first, because each of the other three methods
            // subtracts them.
            DetermineDisabledFields();

            DetermineAccountFields();

            DetermineLookupAccountFields();

            DetermineAddressFields();
        }

        /// <summary>
        /// Rebuilt from scratch: the base list, minus disabled names, minus names absent from
        /// address__v metadata. Example: with phone_cda__v disabled and license__v undefined, the
        /// eight base fields shrink to six.
        /// </summary>
        private void DetermineAddressFields()
        {
            _addressFields.Clear();
            _addressFields.UnionWith(_baseAddressFields);

            if (_disabledAddressFields != null)
            {
                _addressFields.ExceptWith(_disabledAddressFields);
            }

            // if a field doesn't exist in the user's metadata, get rid of it in the list
            _addressFields.RemoveWhere((x) => { return !_metadataFuncManager.doesFieldExist(COL_ADDRESS_ID, x); });
        }

        /// <summary>
        /// Same filtering as for address fields, applied to the six base account fields.
        /// formatted_name__v survives the disabled step because DetermineDisabledFields never
        /// records it, though the metadata check can still drop it.
        /// </summary>
        private void DetermineAccountFields()
        {
            _accountFields.Clear();
            _accountFields.UnionWith(_baseAccountFields);

            if (_disabledAccountFields != null)
            {
                _accountFields.ExceptWith(_disabledAccountFields);
            }

            // if a field doesn't exist in the user's metadata, get rid of it in the list
            _accountFields.RemoveWhere((x) => { return !_metadataFuncManager.doesFieldExist(COL_ACCOUNT_ID, x); });
        }

        /// <summary>
        /// Starts from the base account fields and adds each search-layout field that is not
        /// already present and has a field definition. It then filters out disabled and unknown
        /// names like the other sets; address-named fields are removed later, in
        /// CreateFTSVirtualTables.
        /// </summary>
        private void DetermineLookupAccountFields()
        {
            //load lookup fields from account search layout
            _lookupAccountFields.Clear();
            _lookupAccountFields.UnionWith(_baseAccountFields);

            if (_metadataProvider.SearchLayoutsEnabled())
            {
                DescribeSearchLayout accountsSearchLayout = _metadataProvider.GetSearchLayout(COL_ACCOUNT_ID);

                if (accountsSearchLayout != null)
                {
                    foreach (string searchlayoutField in accountsSearchLayout.Fields)
                    {
                        if (!_lookupAccountFields.Contains(searchlayoutField)
                            && _metadataFuncManager.getFieldDefn(COL_ACCOUNT_ID, searchlayoutField, true) != null)
                        {
                            _lookupAccountFields.Add(searchlayoutField);
                        }
                    }
                }
            }

            if (_disabledAccountFields != null)
            {
                _lookupAccountFields.ExceptWith(_disabledAccountFields);
            }

            // if a field doesn't exist in the user's metadata, get rid of it in the list
            _lookupAccountFields.RemoveWhere((x) => { return !_metadataFuncManager.doesFieldExist(COL_ACCOUNT_ID, x); });
        }

        /// <summary>
        /// Parses comma-separated object.field entries. Example: 'account__v.npi__v,
        /// Address__v.phone_cda__v, city' disables npi__v for accounts and phone_cda__v for
        /// addresses, and ignores 'city' because it has no dot. Object names match
        /// case-insensitively; field names are kept as written after trimming.
        /// </summary>
        private void DetermineDisabledFields()
        {
            _disabledAccountFields = null;
            _disabledAddressFields = null;

            if (!string.IsNullOrWhiteSpace(_tortenexSettingsManager.DisableSearchTerms))
            {
                _disabledAccountFields = new HashSet<string>();
                _disabledAddressFields = new HashSet<string>();

                var tokens = _tortenexSettingsManager.DisableSearchTerms.Split(',');
                foreach (string token in tokens)
                {
                    var fieldParts = token.Split('.');
                    if (fieldParts.Length == 2)
                    {
                        var objectName = fieldParts[0].Trim();
                        var fieldName = fieldParts[1].Trim();

                        if (string.Compare(objectName, COL_ACCOUNT_ID, StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            if (fieldName != "formatted_name__v")        // Never disable formatted_name__v
                            {
                                _disabledAccountFields.Add(fieldName);
                            }
                        }
                        else if (string.Compare(objectName, COL_ADDRESS_ID, StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            _disabledAddressFields.Add(fieldName);
                        }
                    }
                }
            }
        }
       
        /// <summary>
        /// Requires search layouts to be enabled, an account search layout that lists country__v,
        /// and a non-null lookup for country_name__v with country__v. Any missing piece turns
        /// country names off.
        /// </summary>
        private bool isCountryNameSupported()
        {
            if(!_metadataProvider.SearchLayoutsEnabled())
            {
                return false;
            }

            DescribeSearchLayout accountsSearchLayout = _metadataProvider.GetSearchLayout(COL_ACCOUNT_ID);

            if (accountsSearchLayout == null)
            {
                return false;
            }

            if (!accountsSearchLayout.Fields.Contains("country__v"))
            {
                return false;
            }
            
            if(_metadataProvider.GetObjectField("country_name__v", "country__v", false) == null)
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// True when either location source is available; getLookupLocationUpdateQuery then decides
        /// which query form to use.
        /// </summary>
        private bool isLookupLocationSupported()
        {
            return (isParentAccountSupported()) || isTSFLocationSupported();
        }

        /// <summary>
        /// Every object and field that the TSF location queries touch must be described. The
        /// territory object names come from the territory query service.
        /// </summary>
        private bool isTSFLocationSupported()
        {
            if(_metadataFuncManager.describeSObject("tsf__v") == null)
            {
                return false;
            }

            if(_metadataFuncManager.describeSObject(QueryService.GetTerritoryObjectName()) == null)
            {
                return false;
            }

            if( _metadataFuncManager.describeSObject(COL_ACCOUNT_ID) == null)
            {
                return false;
            }

            if(_metadataFuncManager.describeSObject(QueryService.GetUserTerritoryObjectName()) == null)
            {
                return false;
            }

            if(_metadataFuncManager.getFieldDefn("tsf__v", "preferred_account__v", true) == null)
            {
                return false;
            }

            if (_metadataFuncManager.getFieldDefn(COL_ACCOUNT_ID, "formatted_name__v", true) == null)
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// The parent lookup needs only account__v and its primary_parent__v field.
        /// </summary>
        private bool isParentAccountSupported()
        {
            if (_metadataFuncManager.describeSObject(COL_ACCOUNT_ID) == null)
            {
                return false;
            }

            if (_metadataFuncManager.getFieldDefn(COL_ACCOUNT_ID, "primary_parent__v", true) == null)
            {
                return false;
            }

            return true;
        }

        private string getLookupLocationUpdateQuery()
        {
            string Query = null;

            // Preference order: the combined query, then TSF-only, then parent-only.
            if (isTSFLocationSupported() && isParentAccountSupported())
            {
                Query = _fullUpdateQuery.Value;
            } 
            else if (isTSFLocationSupported())
            {
                Query = _tsfOnlyQuery.Value;
            }
            else if (isParentAccountSupported())
            {
                Query = _parentOnlyQuery;
            }

            // Returns null when no form fits or no user is logged in. Trigger builders interpolate
            // null as nothing, so the trigger then omits the location update. The trailing ';'
            // lets the result follow another statement inside a trigger body.
            return (string.IsNullOrEmpty(Query) || MUser.LoginUser == null) ? null : string.Format(Query, "Account_Address_Lookup_vtl", MUser.LoginUser?.id) + ";";
        }
        private string getGetCountryFullNameUpdateQuery()
        {
            // Returns an empty string when country names are unsupported, so trigger bodies that
            // splice it in get no country update.
            if (!isCountryNameSupported())
            {
                return string.Empty;
            }

            var query = _countryUpdateQueryFormatStr;

            return string.Format(query, "Account_Address_Lookup_vtl") + ";";
        }
        void CreateTriggerForAddressDelete(SQLiteCommand cmd)
        {
            cmd.CommandText = "DROP TRIGGER IF EXISTS Address_Delete_Trigger";
            cmd.ExecuteNonQuery();

            // Address columns of matching rows are set to NULL rather than deleting the rows, so
            // the account stays searchable by its own fields. The mobile-id form also matches rows
            // whose Address_Mobile_ID equals the deleted id. With no timing keyword, SQLite runs
            // this trigger BEFORE the delete.
            var hasAddressMobileID = _metadataProvider.DoesFieldExist(COL_ADDRESS_ID, "mobile_id__v");
            var addressSetFields = hasAddressMobileID ?
                $"address__v=NULL,{COL_ADDRESS_MOBILE_ID}=NULL," + string.Join(",", _addressFields.Select(x => x + "=NULL")) :
                $"address__v=NULL," + string.Join(",", _addressFields.Select(x => x + "=NULL"));

            cmd.CommandText = hasAddressMobileID ?
                $"CREATE TRIGGER {"Address_Delete_Trigger"} DELETE ON {COL_ADDRESS_ID} " +
                $"BEGIN UPDATE {"Account_Address_vtl"} SET {addressSetFields} WHERE {COL_ADDRESS_ID}=OLD.{"id"} OR {COL_ADDRESS_MOBILE_ID}=OLD.{"id"}; " +
                $"UPDATE {"Account_Address_Lookup_vtl"} SET {addressSetFields} WHERE {COL_ADDRESS_ID}=OLD.{"id"} OR {COL_ADDRESS_MOBILE_ID}=OLD.{"id"}; END;" :
                $"CREATE TRIGGER {"Address_Delete_Trigger"} DELETE ON {COL_ADDRESS_ID} " +
                $"BEGIN UPDATE {"Account_Address_vtl"} SET {addressSetFields} WHERE {COL_ADDRESS_ID}=OLD.{"id"}; " +
                $"UPDATE {"Account_Address_Lookup_vtl"} SET {addressSetFields} WHERE {COL_ADDRESS_ID}=OLD.{"id"}; END;";
            cmd.ExecuteNonQuery();
        }

        void CreateTriggerForAccountDelete(SQLiteCommand cmd)
        {
            cmd.CommandText = "DROP TRIGGER IF EXISTS Account_Delete_Trigger";
            cmd.ExecuteNonQuery();
            // Removes every row for the deleted account from both tables, matching either id
            // column when mobile ids exist, then reruns the location update across the lookup
            // table when one applies.
            var hasAcctMobileID = _metadataProvider.DoesFieldExist(COL_ACCOUNT_ID, "mobile_id__v");
            cmd.CommandText = hasAcctMobileID ?
                $"CREATE TRIGGER {"Account_Delete_Trigger"} AFTER DELETE ON {COL_ACCOUNT_ID} " +
                $"BEGIN DELETE FROM {"Account_Address_vtl"} WHERE {COL_ACCOUNT_ID}=OLD.{"id"} OR {COL_ACCOUNT_MOBILE_ID}=OLD.{"id"}; " +
                $"DELETE FROM {"Account_Address_Lookup_vtl"} WHERE {COL_ACCOUNT_ID}=OLD.{"id"} OR {COL_ACCOUNT_MOBILE_ID}=OLD.{"id"};{getLookupLocationUpdateQuery()}END;" :
                $"CREATE TRIGGER {"Account_Delete_Trigger"} AFTER DELETE ON {COL_ACCOUNT_ID} " +
                $"BEGIN DELETE FROM {"Account_Address_vtl"} WHERE {COL_ACCOUNT_ID}=OLD.{"id"}; " +
                $"DELETE FROM {"Account_Address_Lookup_vtl"} WHERE {COL_ACCOUNT_ID}=OLD.{"id"};{getLookupLocationUpdateQuery()}END;";
            cmd.ExecuteNonQuery();

        }

        void CreateTriggerForAddressInsert(SQLiteCommand cmd)
        {
            cmd.CommandText = "DROP TRIGGER IF EXISTS Address_Insert_Trigger";
            cmd.ExecuteNonQuery();

            // Re-reads the new address joined to its account and inserts that pair into both
            // tables; WHERE b.id = NEW.id limits the insert to the new address. The lookup insert
            // names no CountryAccountRef, so rows added this way leave that column NULL.
            var hasAcctMobileID = _metadataProvider.DoesFieldExist(COL_ACCOUNT_ID, "mobile_id__v");
            var hasAddressMobileID = _metadataProvider.DoesFieldExist(COL_ADDRESS_ID, "mobile_id__v");

            var acctFieldDefns = hasAcctMobileID ?
                $"{COL_ACCOUNT_ID},{COL_ACCOUNT_MOBILE_ID}," + string.Join(",", _accountFields) :
                $"{COL_ACCOUNT_ID}," + string.Join(",", _accountFields);

            var addressFieldDefns = hasAddressMobileID ?
                $"{COL_ADDRESS_ID},{COL_ADDRESS_MOBILE_ID}," + string.Join(",", _addressFields) :
                $"{COL_ADDRESS_ID}," + string.Join(",", _addressFields);

            var fieldDefns = acctFieldDefns + "," + addressFieldDefns;

            var acctSourceSelectFields = hasAcctMobileID ?
                string.Join(",", "a.id", "a.mobile_id__v", string.Join(",", _accountFields.Select(x => "a." + x)))
                : string.Join(",", "a.id", string.Join(",", _accountFields.Select(x => "a." + x)));
            var addressSourceSelectFields = hasAddressMobileID ?
              string.Join(",", "b.id", "b.mobile_id__v", string.Join(",", _addressFields.Select(x => "b." + x)))
              : string.Join(",", "b.id", string.Join(",", _addressFields.Select(x => "b." + x)));

            //lookup virtual assignments
            var lookupAcctFieldDefns = (hasAcctMobileID ?
                $"{COL_ACCOUNT_ID},{COL_ACCOUNT_MOBILE_ID}," + string.Join(",", _lookupAccountFields) :
                $"{COL_ACCOUNT_ID}," + string.Join(",", _lookupAccountFields));
            var lookupFieldDefns = lookupAcctFieldDefns + "," + addressFieldDefns;

            var lookupAcctSourceSelectFields = hasAcctMobileID ? 
                string.Join(",","a.id", "a.mobile_id__v", string.Join(",", _lookupAccountFields.Select(x => "a." + x)))
                : string.Join(",", "a.id", string.Join(",", _lookupAccountFields.Select(x => "a." + x)));


            cmd.CommandText = ($"CREATE TRIGGER {"Address_Insert_Trigger"} AFTER INSERT ON {COL_ADDRESS_ID} " +
                                        $"BEGIN INSERT INTO {"Account_Address_vtl"}({fieldDefns}) SELECT {acctSourceSelectFields}, {addressSourceSelectFields} FROM {COL_ACCOUNT_ID} a LEFT OUTER JOIN {COL_ADDRESS_ID} b " +
                              $"ON a.{"id"} = b.{COL_ACCOUNT_ID} WHERE b.{"id"} = NEW.id; " +
                                        $"INSERT INTO {"Account_Address_Lookup_vtl"}({lookupFieldDefns}) SELECT {lookupAcctSourceSelectFields}, {addressSourceSelectFields} FROM {COL_ACCOUNT_ID} a LEFT OUTER JOIN {COL_ADDRESS_ID} b " +
                              $"ON a.{"id"} = b.{COL_ACCOUNT_ID} WHERE b.{"id"} = NEW.id;{getLookupLocationUpdateQuery()}END;");
            cmd.ExecuteNonQuery();
        }

        void CreateTriggerForAccountInsert(SQLiteCommand cmd)
        {
            cmd.CommandText = "DROP TRIGGER IF EXISTS Account_Insert_Trigger";
            cmd.ExecuteNonQuery();

            // Inserts one row per new account into each table, built from the NEW values with NULL
            // address columns. It then refreshes LookupLocation and CountryFullName across the
            // lookup table.
            var hasAcctMobileID = _metadataProvider.DoesFieldExist(COL_ACCOUNT_ID, "mobile_id__v");
            var acctFieldDefns = hasAcctMobileID ? 
                $"{COL_ACCOUNT_ID},{COL_ACCOUNT_MOBILE_ID}," + string.Join(",", _accountFields) 
                :
                $"{COL_ACCOUNT_ID}," + string.Join(",", _accountFields);

            var acctValueDefns = hasAcctMobileID ?
                string.Join(",", "NEW.id", "NEW.mobile_id__v", string.Join(",", _accountFields.Select(x => "NEW." + x)))
                :
                string.Join(",", "NEW.id", string.Join(",", _accountFields.Select(x => "NEW." + x)));


            //lookup virtual assignments
            var lookupAcctFieldDefns = hasAcctMobileID ? 
                $"{COL_ACCOUNT_ID},{COL_ACCOUNT_MOBILE_ID}," + string.Join(",", _lookupAccountFields) 
                :
                $"{COL_ACCOUNT_ID}," + string.Join(",", _lookupAccountFields);
            var lookupAcctValueDefns = hasAcctMobileID ?
                string.Join(",", "NEW.id", "NEW.mobile_id__v", string.Join(",", _lookupAccountFields.Select(x => "NEW." + x)))
                :
                string.Join(",", "NEW.id", string.Join(",", _lookupAccountFields.Select(x => "NEW." + x)));
            // Must match the column layout built in CreateFTSVirtualTables. _countryRefAdded is
            // set there, so this trigger has to be created afterwards.
            if (_countryRefAdded)
            {
                lookupAcctFieldDefns += ",CountryAccountRef";
                lookupAcctValueDefns += ",NEW.country__v";
            }


            cmd.CommandText = ($"CREATE TRIGGER {"Account_Insert_Trigger"} AFTER INSERT ON {COL_ACCOUNT_ID} " +
                              $"BEGIN INSERT INTO {"Account_Address_vtl"}({acctFieldDefns}) VALUES ({acctValueDefns}); " +
                              $"INSERT INTO {"Account_Address_Lookup_vtl"}({lookupAcctFieldDefns}) VALUES ({lookupAcctValueDefns});{getLookupLocationUpdateQuery()}{getGetCountryFullNameUpdateQuery()}END;");
            cmd.ExecuteNonQuery();
        }

        void CreateTriggerForAddressUpdate(SQLiteCommand cmd)
        {
            cmd.CommandText = "DROP TRIGGER IF EXISTS Address_Update_Trigger";
            cmd.ExecuteNonQuery();

            // Matches rows on both OLD.id and NEW.id and writes address__v=NEW.id, so a changed
            // address id carries into the index. With no timing keyword, SQLite runs it BEFORE the
            // update.
            var assignments = string.Join(",", _addressFields.Select(x => x + "=NEW." + x)) + ", address__v=NEW.id";

            cmd.CommandText = ($"CREATE TRIGGER {"Address_Update_Trigger"} UPDATE ON {COL_ADDRESS_ID} " +
                              $"BEGIN UPDATE {"Account_Address_vtl"} SET {assignments} WHERE {COL_ADDRESS_ID}=NEW.{"id"} OR {COL_ADDRESS_ID}=OLD.{"id"}; " +
                              $"UPDATE {"Account_Address_Lookup_vtl"} SET {assignments} WHERE {COL_ADDRESS_ID}=NEW.{"id"} OR {COL_ADDRESS_ID}=OLD.{"id"}; END;");
            cmd.ExecuteNonQuery();
        }

        void CreateTriggerForAccountUpdate(SQLiteCommand cmd)
        {
            cmd.CommandText = "DROP TRIGGER IF EXISTS Account_Update_Trigger";
            cmd.ExecuteNonQuery();

            // Copies the new account values into both tables. The lookup table takes the larger
            // lookup field set and, when present, the country reference, and then the location and
            // country-name updates rerun.
            var accountassignments = string.Join(",", _accountFields.Select(x => x + "=NEW." + x)) + ", account__v=NEW.id";
            // The lookup table is updated from the lookup account fields, including search-layout
            // columns.
            var lookupAccountassignments = string.Join(",", _lookupAccountFields.Select(x => x + "=NEW." + x)) + ", account__v=NEW.id";
            if (_countryRefAdded)
            {
                lookupAccountassignments += ", CountryAccountRef=NEW.country__v";
            }

            cmd.CommandText = ($"CREATE TRIGGER {"Account_Update_Trigger"} AFTER UPDATE ON {COL_ACCOUNT_ID} " +
                              $"BEGIN UPDATE {"Account_Address_vtl"} SET {accountassignments} WHERE {COL_ACCOUNT_ID}=NEW.{"id"} OR {COL_ACCOUNT_ID}=OLD.{"id"}; " +
                              $"UPDATE {"Account_Address_Lookup_vtl"} SET {lookupAccountassignments} WHERE {COL_ACCOUNT_ID}=NEW.{"id"} OR {COL_ACCOUNT_ID}=OLD.{"id"} ;{getLookupLocationUpdateQuery()}{getGetCountryFullNameUpdateQuery()}END;");
            cmd.ExecuteNonQuery();
        }

        void CreateTriggerForTSFDelete(SQLiteCommand cmd)
        {
            cmd.CommandText = "DROP TRIGGER IF EXISTS TSF_Delete_Trigger";
            cmd.ExecuteNonQuery();

            // A tsf__v change can alter an account's preferred account, so each TSF trigger reruns
            // the LookupLocation update over the whole lookup table.
            cmd.CommandText = ($"CREATE TRIGGER {"TSF_Delete_Trigger"} AFTER DELETE ON {"tsf__v"} " +
            $"BEGIN {getLookupLocationUpdateQuery()} END;");
            cmd.ExecuteNonQuery();
        }

        void CreateTriggerForTSFUpdate(SQLiteCommand cmd)
        {
            cmd.CommandText = "DROP TRIGGER IF EXISTS TSF_Update_Trigger";
            cmd.ExecuteNonQuery();

            // Same body as the delete trigger: a full LookupLocation refresh after each tsf__v
            // update.
            cmd.CommandText = ($"CREATE TRIGGER {"TSF_Update_Trigger"} AFTER UPDATE ON {"tsf__v"} " +
            $"BEGIN {getLookupLocationUpdateQuery()} END;");
            cmd.ExecuteNonQuery();
        }

        void CreateTriggerForTSFInsert(SQLiteCommand cmd)
        {
            cmd.CommandText = "DROP TRIGGER IF EXISTS TSF_Insert_Trigger";
            cmd.ExecuteNonQuery();

            // Same body again, run after each tsf__v insert.
            cmd.CommandText = ($"CREATE TRIGGER {"TSF_Insert_Trigger"} AFTER INSERT ON {"tsf__v"} " +
            $"BEGIN {getLookupLocationUpdateQuery()} END;");
            cmd.ExecuteNonQuery();
        }
    }
}
