/*
 * Works out which key messages an account may be shown, looks up accounts, addresses and
 * territories through remote queries, requests short URLs for presentations and website content,
 * and builds and saves sent_message__v records. The restriction checks first call
 * BuildAllowedProductCache, which refills the shared allowed-product, restricted-product and
 * segment lists from the account's TSF row and account fields; IsKeyMessageAllowed then reads
 * those lists. CreateSentMessage takes the ShortLinkResult produced by GetShortLink (its mobile
 * id, links, template and ISI/PI footer), and the upload methods save the record it builds.
 * Failures in the send path are reported mainly through ShortLinkResult.Status and the logger.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Metadata.SeltaVo.Metadata.VaultObject;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Interfaces.Models;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services.Utils;
using MelneDor.Common.Applications.Services.WebsiteUrlToken;
using MelneDor.Common.Applications.UIModels;
using MelneDor.Common.Wrappers;
using SeltaVo.Auth;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Sync;
using static SeltaVo.ViewModel.LookupDataFetcher;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Common.Features;
using CommonServiceLocator;

namespace MelneDor.Common.Applications.Services
{
    /// <summary>
    /// Only _accountCache is a concurrent collection; the product lists, territory lists and
    /// territory dictionary are plain collections shared by every call on the instance, and
    /// BuildAllowedProductCache resets most of them at its start.
    /// </summary>
    public class SendPresentationDataService : ISendPresentationDataService
    {
        private ILogWrapper _logger;
        private ISfdcDataServiceWrapper _sfdcDataServiceWrapper;
        /// <summary>
        /// Sent as the Device value of every short URL request built below.
        /// </summary>
        private const string DEVICE = "CRM_Desktop_Windows";
        private const string PRESENTATION_URL_TYPE_HQ = "HQ";
        private const string PRESENTATION_URL_TYPE_CUSTOM = "Custom";
        /// <summary>
        /// Used both as the website request's TransactionType and as the sent message's
        /// transaction_type__v, so the two records carry the same value.
        /// </summary>
        private const string PRESENTATION_TRANSACTION_TYPE_WEBSITE_CONTENT = "website_content__v";
        /// <summary>
        /// Set only when the TSF row lists at least one allowed product, so the restriction check
        /// can tell "no allowed-product rule" apart from an allowed list that restrictions have
        /// emptied.
        /// </summary>
        private bool _hasAllowedProduct = false;
        private List<string> _allowedProd = new List<string>();
        private List<string> _restrictedProd = new List<string>();
        private List<string> _segments = new List<string>();
        /// <summary>
        /// Holds one entry per account id, including null for ids whose query returned no record.
        /// </summary>
        private ConcurrentDictionary<string, Account>  _accountCache = new ConcurrentDictionary<string, Account>();
        /// <summary>
        /// Comma-separated list of quoted ids, for example "'id1','id2'"; null means not loaded
        /// yet.
        /// </summary>
        private string _professionalRecordTypeIds = null;
        /// <summary>
        /// Keyed by account id plus the child-territory flag, for example "A1.True", because the
        /// two flag values give different territory lists.
        /// </summary>
        Dictionary<string, List<ITerritoryObject>> _accountTerritories = new Dictionary<string, List<ITerritoryObject>>();

        private readonly ISettingsService _settingsService;
        private readonly IMessageService _messageService;
        private IDataBaseService _dataBaseService;
        private SessionContextProvider _sessionContextProvider;
        private IHttpClientWrapper _httpClientWrapper;
        private IDataBaseUtils _databaseUtils;
        private IMetadataProvider _metadata;
        private ICallReportService _callModeService;
        /// <summary>
        /// Loaded lazily by GetUserTerritories; null means not loaded, and ClearAllowedProductCache
        /// sets it back to null.
        /// </summary>
        private List<ITerritoryObject> _userTerritories;
        /// <summary>
        /// The user's territories plus their direct child territories; built on first request with
        /// child territories included.
        /// </summary>
        private List<ITerritoryObject> _userTerritoriesWChild;
        private readonly IUserObjectService _userObjectService;

        /// <summary>
        /// The settings, user object and message services are resolved from the ServiceLocator here
        /// rather than injected, so they must be registered before this constructor runs; the
        /// remaining dependencies come from the parameters.
        /// </summary>
        public SendPresentationDataService(IDataBaseService dataBaseService,
            SessionContextProvider sessionContextProvider,
            IHttpClientWrapper httpClientWrapper,
            ISfdcDataServiceWrapper sfdcDataServiceWrapper,
            IDataBaseUtils databaseUtils,
            IMetadataProvider metadata,
            ICallReportService callModeService,
            ILogWrapper logger)
        {
            _dataBaseService = dataBaseService;
            _sessionContextProvider = sessionContextProvider;
            _httpClientWrapper = httpClientWrapper;
            _sfdcDataServiceWrapper = sfdcDataServiceWrapper;
            _databaseUtils = databaseUtils;
            _metadata = metadata;
            _callModeService = callModeService;

            _settingsService = ServiceLocator.Current.GetInstance<ISettingsService>();
            _userObjectService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IUserObjectService>();
            _messageService = ServiceLocator.Current.GetInstance<IMessageService>();
            _logger = logger;
        }

        /// <summary>
        /// With isRecent true the query ends "FROM RECENT account__v"; with false it ends "FROM
        /// account__v". Callers append WHERE or FIND clauses to the result.
        /// </summary>
        public static string GetSelectStatement(bool isRecent)
        {
            return "SELECT id, name__v, formatted_name__v, first_name_cda__v, last_name_cda__v, credentials__v"
                + ", persontitle__v, salutation__v, primary_parent__vr.name__v FROM " + (isRecent ? "RECENT" : "") + " account__v";
        }

        /// <summary>
        /// Returns the live list rather than a copy; BuildAllowedProductCache clears it and may
        /// replace it with a new list, so read it again after each build.
        /// </summary>
        public List<string> AllowedProducts
        {
            get
            {
                return _allowedProd;
            }
        }

        /// <summary>
        /// After a build this is empty whenever an allowed list exists, because the restrictions
        /// are folded into AllowedProducts and then cleared.
        /// </summary>
        public List<string> RestrictedProducts
        {
            get
            {
                return _restrictedProd;
            }
        }
        /// <summary>
        /// Segments come from the account's segmentations__v field, split on commas.
        /// </summary>
        public List<string> Segments
        {
            get
            {
                return _segments;
            }
        }

        /// <summary>
        /// Returns the restriction of the first key message that has one, or NoRestriction when
        /// every key message passes.
        /// </summary>
        public async Task<KeyMessageRestriction> AreKeyMessagesAllowed(string accountId,
            IList<LogicalKeyMessage> keyMessages)
        {
            // An empty or null list returns before the cache is rebuilt, so the shared lists keep
            // the values from the previous build.
            if (keyMessages == null || keyMessages.Count == 0)
            {
                return KeyMessageRestriction.NoRestriction;
            }

            await BuildAllowedProductCache(accountId);

            foreach (var km in keyMessages)
            {
                var kmRestriction = IsKeyMessageAllowed(km);
                if (kmRestriction != KeyMessageRestriction.NoRestriction)
                {
                    return kmRestriction;
                }
            }

            return KeyMessageRestriction.NoRestriction;
        }

        /// <summary>
        /// Unlike AreKeyMessagesAllowed, this checks every key message and returns one restriction
        /// per KeyMessageId. A null list throws here.
        /// </summary>
        public async Task<Dictionary<string, KeyMessageRestriction>> CheckKeyMessagesRestrictions(string accountId,
            IList<LogicalKeyMessage> keyMessages)
        {
            Dictionary<string, KeyMessageRestriction> keyMessageRetrictions = new Dictionary<string, KeyMessageRestriction>();
            await BuildAllowedProductCache(accountId);

            foreach (var km in keyMessages)
            {
                // TryAdd keeps the first result when two entries share a KeyMessageId.
                keyMessageRetrictions.TryAdd(km.KeyMessageId, IsKeyMessageAllowed(km));
            }

            return keyMessageRetrictions;
        }

        /// <summary>
        /// Passes the lists from the most recent BuildAllowedProductCache call, so a build for the
        /// right account must come first.
        /// </summary>
        private KeyMessageRestriction IsKeyMessageAllowed(LogicalKeyMessage keyMessage)
        {
            return CallReportService.IsKeyMessageAllowed(keyMessage, _hasAllowedProduct, _allowedProd, _restrictedProd, _segments);
        }

        /// <summary>
        /// Fills the shared lists in three steps: allowed products from the TSF row of the
        /// account's first territory, restricted products and segments from the account record,
        /// then removal of restricted products from the allowed list.
        /// </summary>
        public async Task BuildAllowedProductCache(string accountId)
        {
            // Also drops the territory caches, so each build queries the user's territories again.
            ClearAllowedProductCache();
            // check account territory has allowed product defined
            var terrs = await GetAccountTerritoriesForUser(accountId, true);
            TSF tsf = null;
            // The territory list is sorted, so the TSF row is looked up for the first territory in
            // that order only.
            if (terrs.Count > 0)
            {
                // get tsf allowed_products__v field 
                tsf = await GetTSFRow(terrs[0].Name, accountId);
            }

            if (tsf != null && !string.IsNullOrWhiteSpace(tsf.allowed_products__v))
            {
                // Entries are split on ";;" and trimmed; "A ;; B;;" gives ["A", "B"].
                List<string> prodsInTSF = tsf.allowed_products__v.Split(new string[] { ";;" }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
                if (prodsInTSF.Count > 0)
                {
                    _hasAllowedProduct = true;
                    // An empty list takes the TSF products as they are; a non-empty one keeps only
                    // products present in both lists.
                    if (_allowedProd.Count == 0)
                    {
                        _allowedProd.AddRange(prodsInTSF);
                    }
                    else
                    {
                        _allowedProd = _allowedProd.Intersect(prodsInTSF).ToList();
                    }
                }
            }

            // A blank account id gives two empty strings, which skips both blocks below.
            var accountProductInfo = await GetAccountProductInfo(accountId);
            if (!string.IsNullOrWhiteSpace(accountProductInfo.restrictedProds))
            {
                // get account restricted products list
                List<string> rProds = accountProductInfo.restrictedProds.Split(new string[] { ";;" }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
                _restrictedProd.AddRange(rProds);
            }

            // Segments use a comma separator, not ";;" as the product fields do.
            if (!string.IsNullOrWhiteSpace(accountProductInfo.segments))
            {
                // get account segments list
                List<string> segments = accountProductInfo.segments.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
                _segments.AddRange(segments);
            }

            // remove items from allowed prods that are in restricted list
            if (_allowedProd.Count > 0)
            {
                // With allowed ["A", "B", "C"] and restricted ["B"], allowed becomes ["A", "C"]
                // and the restricted list is then emptied. When there is no allowed list, the
                // restrictions stay in place for the key message check.
                foreach (var prd in _restrictedProd)
                {
                    if (_allowedProd.Contains(prd))
                    {
                        _allowedProd.Remove(prd);
                    }
                }
                //clear restricted prod cache
                _restrictedProd.Clear();
            }
        }

        /// <summary>
        /// Returns the first active tsf__v row matching the territory name and account, or null
        /// when either argument is empty or no row matches.
        /// </summary>
        protected virtual async Task<TSF> GetTSFRow(string terrName, string acctId)
        {
            if (string.IsNullOrEmpty(terrName) || string.IsNullOrEmpty(acctId))
            {
                return null;
            }

            HashSet<string> fields = new HashSet<string>();
            // Each property declared directly on TSF becomes a selected field, so the property
            // names must match the remote field names.
            TypeInfo typeInfo = typeof(TSF).GetTypeInfo();
            foreach (var propInfo in typeInfo.DeclaredProperties)
            {
                fields.Add(propInfo.Name);
            }

            // Both values are escaped before being placed inside the quoted literals.
            string qryStr = $"Select {string.Join(",", fields)} From tsf__v Where status__v = 'active__v' and account__v = '{StringUtils.Escape(acctId)}' AND territory_name__v = '{StringUtils.Escape(terrName)}'";
            QueryResult<JToken> queryResult = await _sfdcDataServiceWrapper.QueryAsync(qryStr);
            if (queryResult != null && queryResult.Records != null && queryResult.Records.Count > 0)
            {
                return queryResult.Records[0].ToObject<TSF>();
            }
            return null;
        }

        /// <summary>
        /// Returns the user's territories that are linked to the account, or every user territory
        /// when none are linked, sorted by the territories' default comparer. Results are cached
        /// per account and flag until ClearAllowedProductCache runs.
        /// </summary>
        protected virtual async Task<List<ITerritoryObject>> GetAccountTerritoriesForUser(string accountId, bool bIncludeChildTerr)
        {
            List<ITerritoryObject> terrList = null;
            List<ITerritoryObject> userTerritories = await GetUserTerritories(bIncludeChildTerr);

            // For account "A1" with child territories included the key is "A1.True".
            string key = accountId + "." + bIncludeChildTerr.ToString();

            if (!_accountTerritories.TryGetValue(key, out terrList))
            {
                terrList = new List<ITerritoryObject>();
                // The empty list is cached before the query, so a user without territories gets
                // the same empty list on later calls without another query.
                _accountTerritories.Add(key, terrList);

                // user has no territories, return empty list
                if (userTerritories.Count == 0)
                {
                    return terrList;
                }
                // Get the account territories
                var qryStr = "Select account__v, territory__v From account_territory__v WHERE account__v = '" + StringUtils.Escape(accountId) + "'";
                QueryResult<JToken> queryResult = await _sfdcDataServiceWrapper.QueryAsync(qryStr);
                if (queryResult != null && queryResult.Records != null)
                {
                    foreach (var record in queryResult.Records)
                    {
                        // Account territories that are not among the user's territories are
                        // dropped by this match.
                        string terrId = (string)record.Value<JValue>("territory__v").Value;

                        ITerritoryObject territory = userTerritories.FirstOrDefault(x => string.Equals(x.id, terrId));
                        if (territory != null)
                        {
                            terrList.Add(territory);
                        }
                    }
                }

                // For CLM if there are no territories on the account then return all user territories
                if (terrList.Count == 0)
                {
                    // The fallback means the result is empty only when the user has no territories
                    // at all.
                    foreach (var territory in userTerritories)
                    {
                        terrList.Add(territory);
                    }
                }

                // sort list now that we have all territories
                terrList.Sort();
            }

            return terrList;
        }

        /// <summary>
        /// Loads the user's territories on first use and returns a new list each time, so callers
        /// can change the result without touching the cache.
        /// </summary>
        public async Task<List<ITerritoryObject>> GetUserTerritories(bool bIncludeChildTerr)
        {
            if (_userTerritories == null)
            {                
                await GetUserTerritories();
            }

            // include child territories in the list returned
            if (bIncludeChildTerr)
            {
                if (_userTerritoriesWChild == null)
                {
                    // Starts from a copy of the user's territories so the base list is not changed
                    // when children are added.
                    _userTerritoriesWChild = new List<ITerritoryObject>(_userTerritories);

                    // Only direct children of the user's territories are queried; grandchildren
                    // are not included.
                    var childTerrs = await getChildTerrtories(_userTerritories.Select(x => x.id));
                    foreach (var terr in childTerrs)
                    {
                        // The list's Contains check skips a child that is already present.
                        if (!_userTerritoriesWChild.Contains(terr))
                        {
                            _userTerritoriesWChild.Add(terr);
                        }
                    }
                }

                // return the list
                return new List<ITerritoryObject>(_userTerritoriesWChild);
            }
            
            // return a new list of objects
            return new List<ITerritoryObject>(_userTerritories);
        }

        /// <summary>
        /// Queries territories whose parent is one of the given ids; parents ["T1", "T2"] give the
        /// list "'T1','T2'".
        /// </summary>
        private async Task<List<ITerritoryObject>> getChildTerrtories(IEnumerable<string> parents)
        {
            List<ITerritoryObject> childTerrs = new List<ITerritoryObject>();
            string parentIds = string.Join(",", parents.Select(x => "'" + x + "'"));
            if (parentIds == null)
            {
                return childTerrs;
            }

            var qryStr = "SELECT id, name__v FROM territory__v WHERE parent_territory__v CONTAINS (" + parentIds + ")";
            QueryResult<JToken> queryResult = await _sfdcDataServiceWrapper.QueryAsync(qryStr);
            if (queryResult != null && queryResult.Records != null)
            {
                foreach (var record in queryResult.Records)
                {
                    // The parent id is left empty on these objects rather than filled from the
                    // query.
                    var terr = new Territory2()
                    {
                        id = (string)record.Value<JValue>("id").Value,
                        Name = (string)record.Value<JValue>("name__v").Value,
                        ParentTerritory2Id = string.Empty
                    };

                    childTerrs.Add(terr);
                }
            }

            childTerrs.Sort();
            return childTerrs;
        }

        /// <summary>
        /// Runs two queries: the user's territory ids from user_territory__v, then the ids and
        /// names of those territories from territory__v.
        /// </summary>
        private async Task GetUserTerritories()
        {
            _userTerritories = new List<ITerritoryObject>();
            // The set removes duplicate territory ids before they go into the second query.
            var territory2Ids = new HashSet<string>();
            var qryStr = "Select territory__v From user_territory__v Where user__v='"
            + _sessionContextProvider.AuthContext.VaultUserId + "'";

            QueryResult<JToken> queryResult = await _sfdcDataServiceWrapper.QueryAsync(qryStr);
            if (queryResult != null && queryResult.Records != null)
            {
                foreach (var record in queryResult.Records)
                {
                    territory2Ids.Add((string)record.Value<JValue>("territory__v").Value);
                }
            }

            // Ids T1 and T2 give "Select id, name__v From territory__v Where id CONTAINS
            // ('T1','T2')".
            qryStr = "Select id, name__v From territory__v Where id CONTAINS ("
            + string.Join(",", territory2Ids.Select(x => "'" + x + "'")) + ")";
            queryResult = await _sfdcDataServiceWrapper.QueryAsync(qryStr);
            if (queryResult != null && queryResult.Records != null)
            {
                foreach (var record in queryResult.Records)
                {
                    var terr = new Territory2()
                    {
                        id = (string)record.Value<JValue>("id").Value,
                        Name = (string)record.Value<JValue>("name__v").Value,
                        ParentTerritory2Id = string.Empty
                    };

                    _userTerritories.Add(terr);
                }
            }

            _userTerritories.Sort();
        }

        /// <summary>
        /// Reads restricted_products__v and segmentations__v with one QueryField call each; a blank
        /// id returns two empty strings without querying.
        /// </summary>
        private async Task<(string restrictedProds, string segments)> GetAccountProductInfo(string accountId)
        {
            (string restrictedProds, string segments) productInfo = ( string.Empty, string.Empty);
            if (string.IsNullOrWhiteSpace(accountId))
            {
                return productInfo;
            }

            var restrictedProds = await QueryField("account__v", "restricted_products__v", accountId);
            productInfo.restrictedProds = restrictedProds;

            var segments = await QueryField("account__v", "segmentations__v", accountId);
            productInfo.segments = segments;

            return productInfo;
        }

        /// <summary>
        /// The account cache and professional record type ids are not reset here, so they live for
        /// the whole instance.
        /// </summary>
        private void ClearAllowedProductCache()
        {
            _allowedProd.Clear();
            _restrictedProd.Clear();
            _segments.Clear();
            _hasAllowedProduct = false;
            _accountTerritories.Clear();
            _userTerritories = null;
            _userTerritoriesWChild = null;
        }

        /// <summary>
        /// Returns the first primary address record for the account, or null when none exists or
        /// the query gives no result.
        /// </summary>
        public async Task<Address> GetAccountPrimaryAddress(string accountId)
        {
            Address primaryAddress = null;
            var qryStr = Address.SelectStatement + " WHERE account__v='" + StringUtils.Escape(accountId) + "' AND primary__v=true";
            QueryResult<JToken> queryResult = await _sfdcDataServiceWrapper.QueryAsync(qryStr);
            if (queryResult != null && queryResult.Records != null)
            {
                var recd = queryResult.Records.FirstOrDefault();
                if (recd != null)
                {
                    primaryAddress = Address.FromRec(recd);
                }
            }
            return primaryAddress;
        }

        /// <summary>
        /// Queries the account once per id and caches the result; a blank id returns null without
        /// querying or caching.
        /// </summary>
        public async Task<Account> QueryAccount(string accountId)
        {
            Account account = null;
            if (string.IsNullOrWhiteSpace(accountId))
            {
                return account;
            }

            // if found in cache return
            if (_accountCache.ContainsKey(accountId))
            {
                // A cached null is returned as well, so an id that once had no record is not
                // queried again.
                if (_accountCache.TryGetValue(accountId, out account))
                {
                    return account;
                }
            }

            // Whatever the query gives, including null, is cached with TryAdd, which keeps the
            // first value stored for an id.
            var qryStr = GetSelectStatement(false) + " WHERE id='" + StringUtils.Escape(accountId) + "'";
            QueryResult<JToken> queryResult = await _sfdcDataServiceWrapper.QueryAsync(qryStr);
            if (queryResult != null && queryResult.Records != null)
            {
                var recd = queryResult.Records.FirstOrDefault();
                if (recd != null)
                {
                    account = Account.FromRec(recd);
                }
            }
            // add account object to cache, only one object per account id
            _accountCache.TryAdd(accountId, account);
            return account;
        }

        /// <summary>
        /// Reads the account from local data through DataFetcher instead of the remote query used
        /// by QueryAccount; returns null when the record or its lookup data is missing.
        /// </summary>
        public virtual Account GetAccount(string accountId)
        {
            var mAccount = DataFetcher.GetMAccount(accountId);
            if (mAccount != null)
            {
                var lookupData = DataFetcher.ToLookupData(mAccount);
                if (lookupData != null)
                {
                    return Account.FromLookup(lookupData);
                }
            }
            return null;
        }

        /// <summary>
        /// Loads and caches the ids of active professional__v object types, from the local
        /// object_type__v table when it exists and otherwise from a remote query.
        /// </summary>
        private async Task GetProfessionalRecordType()
        {
            if (_professionalRecordTypeIds == null)
            {
                if (_dataBaseService.DoesTableExist(_dataBaseService.MainDbConn, "object_type__v"))
                {
                    var recordTypes = _dataBaseService.Query<SObject>(_dataBaseService.MainDbConn,
                        "SELECT id FROM object_type__v WHERE api_name__v='professional__v' AND status__v='active__v'");
                    // Returning here leaves the field null, so the next call tries the load again.
                    if (recordTypes == null)
                    {
                        return;
                    }

                    _professionalRecordTypeIds = string.Join(",", recordTypes.Select(x => "'" + x.id + "'"));
                }
                else
                {
                    var qryStr = "SELECT id FROM object_type__v WHERE api_name__v='professional__v' AND status__v='active__v'";
                    var queryResult = await _sfdcDataServiceWrapper.QueryAsync(qryStr);
                    if (queryResult == null || queryResult.Records == null || queryResult.Records.Count == 0)
                    {
                        // no professional records
                        _logger.Error("Org is missing professional__v RecordType", false);
                        return;
                    }

                    // Records "x" and "y" give the cached string "'x','y'".
                    _professionalRecordTypeIds = string.Join(",", queryResult.Records.Select(x => $"'{(string)x.Value<JValue>("id").Value}'"));
                }
            }
        }

        /// <summary>
        /// Collects every page of recent accounts by following the continuation URL until no
        /// further page is returned.
        /// </summary>
        public virtual async Task<IEnumerable<Account>> RecentProfessionalAccounts()
        {
            var accounts = new List<Account>();
            var qryStr = GetSelectStatement(true);
            var queryContinuationUrl = await ExecuteQuery(qryStr, false, accounts);
            while (!string.IsNullOrWhiteSpace(queryContinuationUrl))
            {
                queryContinuationUrl = await ExecuteQuery(queryContinuationUrl, true, accounts);
            }

            return accounts;
        }

        /// <summary>
        /// With blank search text this returns every account from the plain select; otherwise it
        /// searches the name fields and sorts by name.
        /// </summary>
        public virtual async Task<IEnumerable<Account>> SearchProfessionalAccounts(string searchText)
        {
            var accounts = new List<Account>();
            var qryStr = GetSelectStatement(false);
            if (!string.IsNullOrWhiteSpace(searchText))
            {
                // The escaped text goes into a FIND clause scoped to name__v, first_name_cda__v
                // and last_name_cda__v.
                qryStr = GetSelectStatement(false) + " FIND ('" + StringUtils.Escape(searchText) + "' SCOPE name__v, first_name_cda__v, last_name_cda__v)"
                    + " ORDER BY name__v ASC";
            }

            var queryContinuationUrl = await ExecuteQuery(qryStr, false, accounts);
            while (!string.IsNullOrWhiteSpace(queryContinuationUrl))
            {
                queryContinuationUrl = await ExecuteQuery(queryContinuationUrl, true, accounts);
            }

            return accounts;
        }

        /// <summary>
        /// Appends the page's accounts to the shared list and returns the next page URL, or null
        /// when the result or its NextRecordsUrl is missing.
        /// </summary>
        private async Task<string> ExecuteQuery(string qry, bool isQueryContinuation, List<Account> accounts)
        {
            QueryResult<JToken> queryResult = null;
            // A continuation call takes the URL returned by the previous page rather than query
            // text.
            if (isQueryContinuation)
            {
                queryResult = await _sfdcDataServiceWrapper.QueryContinuationAsync(qry);
            }
            else
            {
                queryResult = await _sfdcDataServiceWrapper.QueryAsync(qry);
            }

            if (queryResult != null && queryResult.Records != null)
            {
                foreach (var recd in queryResult.Records)
                {
                    accounts.Add(Account.FromRec(recd));
                }
            }

            return queryResult?.NextRecordsUrl;
        }

        /// <summary>
        /// Builds an unsaved sent_message__v whose form depends on the send type. A missing object
        /// type sets shortLinkInfo.Status and returns null, and an unlisted send type returns null.
        /// </summary>
        public sent_message__v CreateSentMessage(string accountId, IShareProperties props, ShortLinkResult shortLinkInfo, string sentViaPicklist)
        {
            sent_message__v sentMessageRecord = new sent_message__v();
            try
            {
                switch (props.SendType)
                {
                    case SendPresentationType.Link:
                        // Link sends use the remote_meeting_invite_link__v object type; the other
                        // cases use content__v.
                        var remoteMeetingInviteLinkRecordTypeId = _metadata.GetObjectTypeIdByApi("remote_meeting_invite_link__v", "sent_message__v", ObjectTypeFilter.Available);
                        if (string.IsNullOrWhiteSpace(remoteMeetingInviteLinkRecordTypeId))
                        {
                            _logger.Error("RecordTypeId for Remote_Meeting_Invite_Link_vod is NULL", false);
                            shortLinkInfo.Status = ShortLinkStatus.ErrorRemoteMeetingInviteLinkVodRecordTypeNull;
                            return null;
                        }

                        // This record takes its user and call from props and has no account or
                        // presentation fields.
                        sentMessageRecord = new sent_message__v
                        {
                            id = shortLinkInfo.SentMessageMobileId,
                            mobile_id__v = shortLinkInfo.SentMessageMobileId,
                            user__v = props.UserId,
                            ownerid__v = props.UserId,
                            call__v = props.CallId,
                            object_type__v = remoteMeetingInviteLinkRecordTypeId,
                            transaction_type__v = "ms_teams_join_url__v",
                            sent_from_platform__v = "winmodern__v",
                            sent_via__v = sentViaPicklist,
                            capture_datetime__v = DateTime.Now,
                            engage_link__v = shortLinkInfo.LongLink,
                            shortened_engage_link__v = shortLinkInfo.ShortLink,
                        };
                        break;

                    case SendPresentationType.Presentation:
                        var contentRecordTypeId = _metadata.GetObjectTypeIdByApi("content__v", "sent_message__v", ObjectTypeFilter.Available);
                        if (string.IsNullOrWhiteSpace(contentRecordTypeId))
                        {
                            _logger.Error("RecordTypeId for Content_vod is NULL", false);
                            shortLinkInfo.Status = ShortLinkStatus.ErrorContentVodRecordTypeNull;
                            return null;
                        }

                        // A website presentation gives website_content__v, a custom one
                        // custom_content__v, and any other vault_content__v.
                        string transactionType = props.IsWebsitePresentation ? PRESENTATION_TRANSACTION_TYPE_WEBSITE_CONTENT
                                               : (props.Presentation.IsCustom ? "custom_content__v" : "vault_content__v");
                        // For a custom presentation the stored presentation id is the
                        // TransactionalPresentationId from the short link result instead of the
                        // presentation's own id. The display name falls back to Name when
                        // ExternalDisplayName is empty.
                        sentMessageRecord = new sent_message__v
                        {
                            id = shortLinkInfo.SentMessageMobileId,
                            mobile_id__v = shortLinkInfo.SentMessageMobileId,
                            user__v = _sessionContextProvider.AuthContext.VaultUserId,
                            ownerid__v = _sessionContextProvider.AuthContext.VaultUserId,
                            account__v = accountId,
                            clm_presentation__v = props.Presentation.IsCustom ? shortLinkInfo.TransactionalPresentationId :props.Presentation.Id,
                            clm_presentation_name__v = string.IsNullOrEmpty(props.Presentation.ExternalDisplayName)
                                                ? props.Presentation.Name : props.Presentation.ExternalDisplayName,
                            product__v = props.Presentation.GetPrimaryProductId(),
                            detail_group__v = props.Presentation.GetPrimaryDetailGroupId(),
                            object_type__v = contentRecordTypeId,
                            transaction_type__v = transactionType,
                            sent_from_platform__v = "winmodern__v",
                            sent_via__v = sentViaPicklist,
                            capture_datetime__v = DateTime.Now,
                            engage_link__v = shortLinkInfo.LongLink,
                            shortened_engage_link__v = shortLinkInfo.ShortLink,
                            vexternal_id__v = ExtractLastUrlPart(shortLinkInfo.ShortLink)
                        };
                        // PopulateIsiPiInfo runs after PopulateMessageTemplateInfo, so its
                        // message_content__v value is the one left unless the message was sent via
                        // QR code.
                        PopulateCallInfo(sentMessageRecord, accountId);
                        PopulateMessageTemplateInfo(sentMessageRecord, shortLinkInfo);
                        PopulateIsiPiInfo(sentMessageRecord, shortLinkInfo, props);
                        
                        break;
                    
                    // Both remote CLM types get the fixed remote_clm_link__v transaction type and
                    // no product or detail group.
                    case SendPresentationType.RemoteClm:
                    case SendPresentationType.RemoteClmInviteOnly:
                    {
                        var remoteClmContentRecordTypeId = _metadata.GetObjectTypeIdByApi("content__v", "sent_message__v", ObjectTypeFilter.Available);
                        if (string.IsNullOrWhiteSpace(remoteClmContentRecordTypeId))
                        {
                            _logger.Error("RecordTypeId for Content_vod is NULL", false);
                            shortLinkInfo.Status = ShortLinkStatus.ErrorContentVodRecordTypeNull;
                            return null;
                        }

                        string remoteClmTransactionType = "remote_clm_link__v";
                        sentMessageRecord = new sent_message__v
                        {
                            id = shortLinkInfo.SentMessageMobileId,
                            mobile_id__v = shortLinkInfo.SentMessageMobileId,
                            user__v = _sessionContextProvider.AuthContext.VaultUserId,
                            ownerid__v = _sessionContextProvider.AuthContext.VaultUserId,
                            account__v = accountId,
                            clm_presentation__v = props.Presentation.Id,
                            clm_presentation_name__v = string.IsNullOrEmpty(props.Presentation.ExternalDisplayName) 
                                                ? props.Presentation.Name : props.Presentation.ExternalDisplayName,
                            object_type__v = remoteClmContentRecordTypeId,
                            transaction_type__v = remoteClmTransactionType,
                            sent_from_platform__v = "winmodern__v",
                            sent_via__v = sentViaPicklist,
                            capture_datetime__v = DateTime.Now,
                            engage_link__v = shortLinkInfo.LongLink,
                            shortened_engage_link__v = shortLinkInfo.ShortLink,
                            vexternal_id__v = ExtractLastUrlPart(shortLinkInfo.ShortLink)
                        };
                        PopulateCallInfo(sentMessageRecord, accountId);
                        PopulateMessageTemplateInfo(sentMessageRecord, shortLinkInfo);
                        PopulateIsiPiInfo(sentMessageRecord, shortLinkInfo, props);
                        // The record is also handed to the call report service, which the other
                        // send types do not do.
                        _callModeService.AddRemoteClmSentMessage(sentMessageRecord);
                        break;
                    }

                    // Other send types produce no record.
                    default:
                        return null;
                }
            }
            catch (System.Exception e)
            {
                // After an exception the method still returns the record built so far, or the
                // empty one created at the start, so callers need to check shortLinkInfo.Status.
                _logger.Error("exception " + e.Message, false);
                shortLinkInfo.Status = ShortLinkStatus.ErrorUnknown;
            }
            return sentMessageRecord;
        }

        /// <summary>
        /// Saves the record locally, with the field list taken from sent_message__v metadata, and
        /// then asks auto sync to send it.
        /// </summary>
        public void UploadCachedSentMessage(sent_message__v sentMessage)
        {
            sentMessage.PrepareSObjectForSave();
            IDataService dataService = DataServiceFactory.GetInstance("sent_message__v");
            dataService.ObjectName = "sent_message__v";
            HashSet<string> fieldNames = ServiceLocator.Current.GetInstance<IMetadataProvider>().GetObjectFields("sent_message__v")
                .Select(x => x.Name).ToHashSet();
            dataService.SelectFields = fieldNames;
            dataService.Save(sentMessage, new HashSet<string>());
            ServiceLocator.Current.GetInstance<IAutoSyncTrigger>().TriggerAutoSend();
        }

        /// <summary>
        /// Saves the record locally and then uploads it at once; the outcome is written to
        /// shortLinkResult when one is given.
        /// </summary>
        public async Task UploadSentMessage(sent_message__v sentMessage, ShortLinkResult shortLinkResult = null)
        {
            try
            {
                sentMessage.PrepareSObjectForSave(false);
                IDataService dataService = DataServiceFactory.GetInstance("sent_message__v");
                dataService.ObjectName = "sent_message__v";
                HashSet<string> fieldNames = ServiceLocator.Current.GetInstance<IMetadataProvider>().GetObjectFields("sent_message__v")
                    .Select(x => x.Name).ToHashSet();
                dataService.SelectFields = fieldNames;
                // Set before the local save so the save skips adding a log entry.
                sentMessage.SkipAddLog = true;
                dataService.Save(sentMessage, new HashSet<string>());

                // The upload is done for this record id only, and its status decides whether the
                // send counts as uploaded.
                var (status, failMsg) = await ServiceLocator.Current.GetInstance<ICommFuncCaller>().UploadObjectTransaction(sentMessage.id, "sent_message__v");

                if (status == false)
                {
                    _logger.Error("SentMessage upload failed", false);
                    if (shortLinkResult != null)
                    {
                        // A fail message equal to "sent_from_platform__v" maps to the invalid
                        // platform status; any other failure maps to FLS validation failure.
                        shortLinkResult.Status = failMsg == "sent_from_platform__v"
                            ? ShortLinkStatus.ErrorInvalidSentFromPlatform
                            : ShortLinkStatus.ErrorFLSValidationFailed;
                    }
                    return;
                }

                if (shortLinkResult != null)
                {
                    shortLinkResult.IsSentMessageUploaded = true;
                }
            }
            catch (System.Exception e)
            {
                _logger.Error("exception " + e.Message, false);
                if (shortLinkResult != null)
                {
                    shortLinkResult.Status = ShortLinkStatus.ErrorUnknown;
                }
            }
        }

        /// <summary>
        /// The comparison ignores case, so "QR_CODE__V" also matches.
        /// </summary>
        private bool IsSentViaQRCode(string sentVia)
        {
            return "qr_code__v".Equals(sentVia, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// To call after MakeLongLink to assign the mcaId to the field for the sent messages.
        /// </summary>
        /// <param name="mcaId"></param>
        /// <param name="remoteClmSentMessages"></param>
        public void AssignMCAIdToSentMessagesAndSave(string mcaId, List<sent_message__v> remoteClmSentMessages)
        {
            try
            {
                ServiceLocator.Current.GetInstance<IRemoteClmService>();
                // A null or empty list or a blank mcaId returns without saving anything.
                if (remoteClmSentMessages == null || string.IsNullOrWhiteSpace(mcaId) || remoteClmSentMessages.Count == 0)
                {
                    return;
                }

                var dataService = DataServiceFactory.GetInstance("sent_message__v");
                dataService.ObjectName = "sent_message__v";
                HashSet<string> fieldNames = ServiceLocator.Current.GetInstance<IMetadataProvider>().GetObjectFields("sent_message__v")
                    .Select(x => x.Name).ToHashSet();
                dataService.SelectFields = fieldNames;

                // Every message gets the same id and is prepared before the whole list is saved in
                // one call.
                foreach (var sm in remoteClmSentMessages)
                {
                    sm.multichannel_activity__v = mcaId;
                    sm.PrepareSObjectForSave();
                }

                dataService.Save(remoteClmSentMessages.Cast<SObject>().ToList(), new HashSet<string>());
                // The list is cleared after the save so the same messages are not stamped and
                // saved twice.
                remoteClmSentMessages.Clear();

            }
            catch (System.Exception e)
            {
                _logger.Error("StampMCAIdOnSentMessage exception " + e.Message, false);
            }
        }

        /// <summary>
        /// Writes the shareable link as message content, except for QR code sends, and stores the
        /// presentation and ISI/PI choices as JSON in message_config_values__v.
        /// </summary>
        private void PopulateIsiPiInfo(sent_message__v sentMessage, ShortLinkResult shortLinkInfo, IShareProperties props)
        {
            if (sentMessage == null || shortLinkInfo == null)
            {
                return;
            }

            if (!IsSentViaQRCode(sentMessage.sent_via__v))
            {
                sentMessage.message_content__v = shortLinkInfo.ShareableLink;
            }

            // Without a footer, presentation "P1" gives
            // {"clmPresentation":"P1","includeFooter":false}.
            Dictionary<string, object> messageConfigValues = new Dictionary<string, object>
            {
                { "clmPresentation", props.Presentation.Id },
                { "includeFooter", shortLinkInfo.SelectedIsiPiFooter != null },
            };

            // With a footer the ISI and PI ids are added as well, so both parts of the selected
            // footer must be set.
            if (shortLinkInfo.SelectedIsiPiFooter != null)
            {
                messageConfigValues.Add("isiTortenexMessage", shortLinkInfo.SelectedIsiPiFooter.ISI.id);
                messageConfigValues.Add("piTortenexMessage", shortLinkInfo.SelectedIsiPiFooter.PI.id);
            }
            sentMessage.message_config_values__v = JsonConvert.SerializeObject(messageConfigValues);
        }

        /// <summary>
        /// Sets the template id and shareable link only when a template was chosen and the message
        /// was not sent via QR code.
        /// </summary>
        private void PopulateMessageTemplateInfo(sent_message__v sentMessage, ShortLinkResult shortLinkInfo)
        {
            if (sentMessage == null || shortLinkInfo == null || shortLinkInfo.MessageTemplate == null || IsSentViaQRCode(sentMessage.sent_via__v))
            {
                return;
            }

            sentMessage.message_template__v = shortLinkInfo.MessageTemplate.id;
            sentMessage.message_content__v = shortLinkInfo.ShareableLink;
        }

        private string ExtractLastUrlPart(string shortLink)
        {
            var uri = new Uri(shortLink);
            return uri.IsWellFormedOriginalString() && uri.IsAbsoluteUri && uri.Segments.Count() > 0
                   ? uri.Segments.Last()
                   : string.Empty;
        }

        /// <summary>
        /// Builds the request that fits the presentation, sends it, and turns the response into a
        /// ShortLinkResult. The status stays an error unless every check below passes.
        /// </summary>
        public async Task<ShortLinkResult> GetShortLink(LogicalPresentation pres, IList<LogicalPresentationSlide> slides, 
            IList<LogicalKeyMessage> keyMessages, bool isWebsitePresentation, Account account)
        {
            // Starting at ErrorUnknown means each early return reports a failure without setting
            // the status again.
            var result = new ShortLinkResult()
            {
                Status = ShortLinkStatus.ErrorUnknown,
                ClmPresentation = pres,
            };

            try
            {
                // A new mobile id per call; the same id is later used for the sent message record.
                string mobileID = SeltaVo.Model.SObject.GetNewMobileID();

                // prepare the request
                PresentationShortUrlRequest req = null;
                // Website content takes priority over the custom or HQ choice.
                if (isWebsitePresentation)
                {
                    req = GetShortUrlRequestForWebsitePresentation(mobileID, pres, keyMessages, account);
                }
                else
                {
                    req = pres.IsCustom ? GetShortUrlRequestForCustomPresentation(mobileID, pres, slides)
                                            : GetShortUrlRequestForHQPresentation(mobileID, pres);
                }
                // A null request means the presentation or key messages lacked required data,
                // which the builder has already logged.
                if (req == null)
                {
                    return result;
                }

                // make web request for the short url
                var shortUrlResult = await GetShortUrl(req);

                // return result must be known regardless the final short url computed
                result.ShortUrlResult = shortUrlResult;
                result.SentMessageMobileId = mobileID;

                // check response
                if (shortUrlResult?.Response == null)
                {
                    return result;
                }
                else if (shortUrlResult.HttpStatusCode != System.Net.HttpStatusCode.OK
                         || !shortUrlResult.Response.Status.Equals("SUCCESS", StringComparison.OrdinalIgnoreCase)
                         || shortUrlResult.Response.Data == null)
                {
                    // Only BadRequest replies with a message are mapped to specific statuses by
                    // their prefix; any other failure stays ErrorUnknown.
                    if (shortUrlResult.HttpStatusCode == System.Net.HttpStatusCode.BadRequest && !string.IsNullOrWhiteSpace(shortUrlResult.Response.Message))
                    {
                        // sometimes REST API server returns "BadRequest" with a more detail message for error reason
                        if (shortUrlResult.Response.Message.StartsWith("INVALID_DOCUMENT:", StringComparison.OrdinalIgnoreCase))
                        {
                            result.Status = ShortLinkStatus.ErrorInvalidDocument;
                        }
                        else if (shortUrlResult.Response.Message.StartsWith("DOCUMENT_EXPIRED:", StringComparison.OrdinalIgnoreCase))
                        {
                            result.Status = ShortLinkStatus.ErrorPresentationNotApproved;
                        }
                        else if (shortUrlResult.Response.Message.StartsWith("PRESENTATION_CREATION_FAILURE", StringComparison.OrdinalIgnoreCase))
                        {
                            result.Status = ShortLinkStatus.ErrorPresentationCreationFailed;
                        }
                        else if (shortUrlResult.Response.Message.StartsWith("ISI_PI_ASSOCIATION_FAILURE", StringComparison.OrdinalIgnoreCase))
                        {
                            result.Status = ShortLinkStatus.ErrorISIPIAssociationFailed;
                        }
                        else if (shortUrlResult.Response.Message.StartsWith("ISI_PI_DOCUMENT_EXPIRED", StringComparison.OrdinalIgnoreCase))
                        {
                            result.Status = ShortLinkStatus.ErrorISIPIDocumentExpired;
                        }
                        else if (shortUrlResult.Response.Message.StartsWith("ISI_PI_STATUS_VERIFICATION_FAILURE", StringComparison.OrdinalIgnoreCase))
                        {
                            result.Status = ShortLinkStatus.ErrorISIPIStatusVerificationFailure;
                        }
                        else if (shortUrlResult.Response.Message.StartsWith("CDN_PATH_EMPTY", StringComparison.OrdinalIgnoreCase))
                        {
                            result.Status = ShortLinkStatus.ErrorCDNPathEmpty;
                        }
                        else if (shortUrlResult.Response.Message.StartsWith("FLS_VALIDATION_FAILURE", StringComparison.OrdinalIgnoreCase))
                        {
                            result.Status = ShortLinkStatus.ErrorFLSValidationFailed;
                        }
                        else if (shortUrlResult.Response.Message.StartsWith("URL_GENERATION_FAILURE", StringComparison.OrdinalIgnoreCase))
                        {
                            result.Status = ShortLinkStatus.ErrorURLGenerationFailed;
                        }
                    }
                    // A BadRequest with an unknown message prefix also leaves ErrorUnknown.
                    return result;
                }

                // for success requests, extract a bunch of information to compute the final url token map
                string shortLink = shortUrlResult.Response.Data.TryGetValue("shortURL", out var shortUrl) ? shortUrl?.ToString() : null;
                // The links are read from the response's Data map under "shortURL", "longURL" and
                // "previewURL"; a missing key gives null.
                string longLink = shortUrlResult.Response.Data.TryGetValue("longURL", out var longUrl) ? longUrl?.ToString() : null;
                string previewLink = shortUrlResult.Response.Data.TryGetValue("previewURL", out var previewUrl) ? previewUrl?.ToString() : null;
                if (string.IsNullOrWhiteSpace(previewLink) & isWebsitePresentation)
                {
                    // transactional website url has no separate preview url
                    previewLink = longLink;
                }
                // Only custom presentations take the snapshot presentation id; the others get an
                // empty string.
                string slideId = pres.IsCustom && shortUrlResult.Response.Data.TryGetValue("snapshotPresentationId", out var snapshotPresentationId) 
                                 ? snapshotPresentationId?.ToString() 
                                 : string.Empty;
                if (string.IsNullOrWhiteSpace(shortLink) || string.IsNullOrWhiteSpace(longLink))
                {
                    // Both the short and long link are required; the preview link may be missing.
                    result.Status = ShortLinkStatus.ErrorUnknown;
                    return result;
                }

                // parse ISI/PI links and validate any exceptions, those are optional results, unless there is an exception
                if (!result.InitIsiPi(ExtractIsiPiLink(shortUrlResult.Response.Data, true), ExtractIsiPiLink(shortUrlResult.Response.Data, false)))
                {
                    // InitIsiPi returning false is treated as a failure even though the links
                    // themselves were present.
                    result.Status = ShortLinkStatus.ErrorUnknown;
                    return result;
                }

                // Success
                result.Status = ShortLinkStatus.Success;
                // The links are copied into the result only after every check has passed, so a
                // failed result has no links.
                result.ShortLink = shortLink;
                result.LongLink = longLink;
                result.PreviewLink = previewLink;
                result.TransactionalPresentationId = slideId ?? string.Empty;
            }
            catch (Exception e)
            {
                _logger.Error("exception " + e.Message, false);
                result.Status = ShortLinkStatus.ErrorUnknown;
            }
            return result;
        }

        /// <summary>
        /// Returns the "isi" or "pi" entry only when it is a JSON object; a missing entry or any
        /// other value type gives null.
        /// </summary>
        private IsiPiLink ExtractIsiPiLink(Dictionary<string, object> data, bool isISI)
        {
            if (data != null)
            {
                if (data.TryGetValue(isISI ? "isi" : "pi", out var isiPiData))
                {
                    if (isiPiData is JObject jsonIsiPiObject)
                    {
                        return JsonConvert.DeserializeObject<IsiPiLink>(jsonIsiPiObject.ToString());
                    }
                }
            }
            return null;
        }
        
        /// <summary>
        /// Clears call__v and, in call mode, caches the message for the local call whose account
        /// matches.
        /// </summary>
        private void PopulateCallInfo(sent_message__v sentMessage, string accountId)
        {
            if (sentMessage == null)
            {
                return;
            }

            // Cleared first so a value copied in earlier does not stay when no matching call is
            // found.
            sentMessage.call__v = null; 

            //set Call value correctly if in a valid call
            if (accountId != null && _callModeService.IsCallModeEnabled)
            {
                List<MCall> calls = new List<MCall>();
                if (_callModeService.ParentCall != null)
                {
                    calls.Add(_callModeService.ParentCall);
                }

                calls.AddRange(_callModeService.ChildCalls);

                // The parent call is placed first, so it wins when it and a child call share the
                // account.
                MCall call = calls.FirstOrDefault(x => string.Equals(x.account__v, accountId));
                if (call != null)
                {
                    _callModeService.CacheSentMessageForLocalCall(sentMessage, call.id);
                }
            }
        }

        private async Task<PresentationShortUrlResult> GetShortUrl(PresentationShortUrlRequest request)
        {
            return await _httpClientWrapper.SendShortUrlsRequest(request);
        }

        /// <summary>
        /// Requires the vault DNS and document id because they are sent as fallback parameters; if
        /// either is blank the error is logged and null is returned.
        /// </summary>
        private PresentationShortUrlRequest GetShortUrlRequestForHQPresentation(string mobileID,  LogicalPresentation pres)
        {
            if (string.IsNullOrWhiteSpace(pres.VaultDNS) || string.IsNullOrWhiteSpace(pres.VaultDocId))
            {
                _logger.Error($"pres.vault_dns__v='{pres.VaultDNS}' or pres.vault_doc_id__v='{pres.VaultDocId}' is NULL", false);
                return null;
            }

            return new PresentationShortUrlRequest()
            {
                Device = DEVICE,
                SentMessageMobileId = mobileID,
                SentDateTime = LocalizationHelper.ConvertSourceDatetimeToDBString(DateTime.Now),
                PresentationType = pres.PresType,
                PresentationData = new ShortUrlPresentationData()
                {
                    PresentationId = pres.Id,
                    Name = pres.Name,
                    ExternalDisplayName = pres.ExternalDisplayName
                },
                FallbackParameters = new FallbackParameters()
                {
                    Status = pres.Status,
                    VaultDNS = pres.VaultDNS,
                    VaultDocId = pres.VaultDocId
                }
            };
        }

        /// <summary>
        /// Resolves the URL tokens in the key messages' shared url__v and builds a website request
        /// from the result.
        /// </summary>
        private PresentationShortUrlRequest GetShortUrlRequestForWebsitePresentation(string mobileID, LogicalPresentation pres, 
            IList<LogicalKeyMessage> keyMessages, Account selectedAccount)
        {
            var kmContainingUrlToken = keyMessages?.FirstOrDefault();
            // Key messages with URLs X and X give template X; X and Y, or no key messages, give
            // null and the request is not built.
            string websiteUrlTemplate = kmContainingUrlToken != null && kmContainingUrlToken.Url.IsSomething() && keyMessages.All(x => x.Url == kmContainingUrlToken.Url) 
                                        ? kmContainingUrlToken.Url : null;

            if (websiteUrlTemplate.IsNothing())
            {
                _logger.Error("Key messages for website content do not have consistent or empty url__v value", false);
                return null;
            }

            // The resolvers receive the same mobile id as the request, so a token for it matches
            // the later sent message.
            var resolvers = PrepareTokenResolvers(pres, keyMessages, selectedAccount, mobileID);
            var resolveTokensInUrl = new ResolveTokensInUrl(websiteUrlTemplate, resolvers, _logger, true);
            string resolvedUrl = resolveTokensInUrl.Resolve();

            string presentationType = pres.PresType;
            string transactionType = PRESENTATION_TRANSACTION_TYPE_WEBSITE_CONTENT;

            return new WebsiteShortUrlRequest()
            {
                Device = DEVICE,
                SentMessageMobileId = mobileID,
                SentDateTime = LocalizationHelper.ConvertSourceDatetimeToDBString(DateTime.Now),
                TransactionType = transactionType,
                PresentationType = presentationType,
                Url = resolvedUrl,
                PresentationData = new ShortUrlPresentationData()
                {
                    PresentationId = pres.Id,
                    Name = pres.Name
                },
            };
        }

        /// <summary>
        /// Collects known field values (presentation, first key message, account, user, first
        /// slide, call) for the object field resolver and returns the resolvers in a fixed order.
        /// </summary>
        private List<IUrlTokenResolver> PrepareTokenResolvers(LogicalPresentation pres, IList<LogicalKeyMessage> keyMessages, Account selectedAccount, string sentMessageMobileId)
        {
            Account account = selectedAccount;
            var userInfo = ServiceLocator.Current.GetInstance<IUserInfoProvider>()?.Settings;
            Dictionary<string, string> predefinedFieldValues = new Dictionary<string, string>();
            predefinedFieldValues["clm_presentation__v"] = pres.Id;
            // Only the first key message's id is used.
            if (keyMessages.Any() && keyMessages[0].KeyMessageId.IsSomething())
            {
                predefinedFieldValues["key_message__v"] = keyMessages[0].KeyMessageId;
            }

            if (account != null && account.Id.IsSomething())
            {
                predefinedFieldValues["account__v"] = account.Id;
            }

            if (userInfo != null && userInfo.Id.IsSomething())
            {
                predefinedFieldValues["user__sys"] = userInfo.Id;
            }

            // When the presentation has no usable first slide, the first slide of the custom
            // presentation with the same id is used, if it has one.
            if (pres.PresentationSlides.Any() && pres.PresentationSlides[0].Id.IsSomething())
            {
                var firstSlide = pres.PresentationSlides[0];
                predefinedFieldValues["clm_presentation_slide__v"] = firstSlide.Id;
            }
            else
            {
                var customPres = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICustomPresentationService>().GetPresentation(pres.Id);
                if (customPres != null && customPres.PresentationSlides.Count > 0)
                {
                    predefinedFieldValues["clm_presentation_slide__v"] = customPres.PresentationSlides[0].Id;
                }
            }
            // The call id is added only when a call id is present.
            if (_callModeService?.CallId.IsSomething() == true)
            {
                predefinedFieldValues["call2__v"] = _callModeService.CallId;
            }

            // The resolvers are passed to ResolveTokensInUrl in this order.
            List<IUrlTokenResolver> resolvers = new List<IUrlTokenResolver>
            {
                new UrlTokenLinkTrackerResolver(),
                new UrlTokenDefinedTemplateResolver(account, userInfo, _metadata),
                new UrlTokenObjectFieldResolver(predefinedFieldValues, _metadata, CommonServiceLocator.ServiceLocator.Current.GetInstance<ICcmTranslator>(), true),
                new UrlTokenSentMessageMobileIdResolver(sentMessageMobileId)
            };
            return resolvers;
        }

        /// <summary>
        /// Sends the presentation's details and each chosen slide instead of a presentation id, so
        /// the server can build the presentation from them.
        /// </summary>
        private PresentationShortUrlRequest GetShortUrlRequestForCustomPresentation(string mobileID, LogicalPresentation pres, IList<LogicalPresentationSlide> slides)
        {
            List<ShortUrlSlide> slidesList = new List<ShortUrlSlide>();
            foreach (var slide in slides)
            {
                // Each slide must have a key message, since its id is read here.
                slidesList.Add(new ShortUrlSlide()
                {
                    DisplayOrder = slide.DisplayOrder,
                    KeyMessage = slide.KeyMessage.KeyMessageId,
                    SubPresentation = slide.SubPresentationId
                });
            }

            return new PresentationShortUrlRequest()
            {
                Device = DEVICE,
                SentMessageMobileId = mobileID,
                SentDateTime = LocalizationHelper.ConvertSourceDatetimeToDBString(DateTime.Now),
                PresentationType = pres.PresType,
                PresentationData = new ShortUrlPresentationData()
                {
                    Presentation = new ShortUrlPresentation()
                    {
                        Name = pres.Name,
                        Description = pres.Description,
                        Product = pres.GetPrimaryProductId(),
                        Keywords = pres.Keywords,
                        Language = pres.Language_vod__c,
                        Status = pres.Status,
                        ExternalDisplayName = pres.ExternalDisplayName
                    },
                    Slides = slidesList
                },
            };
        }

        /// <summary>
        /// "host::123" gives vaultDns "host", docId 123 and true; a string without exactly two
        /// parts gives false. "host::x" gives false but leaves vaultDns set to "host".
        /// </summary>
        private bool ParseVExternalId(string vExternalId, out string vaultDns, out int docId)
        {
            bool valid = false;
            vaultDns = "";
            docId = 0;
            if (!string.IsNullOrWhiteSpace(vExternalId))
            {
                string[] arr = vExternalId.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
                if (arr.Length == 2)
                {
                    vaultDns = arr[0];
                    return int.TryParse(arr[1], out docId);
                }
            }
            return valid;
        }

        /// <summary>
        /// Returns one field of the record with the given id as a string, or an empty string for
        /// blank arguments, no record or an error.
        /// </summary>
        public async Task<string> QueryField(string objectName, string fieldName, string id)
        {
            string fieldValue = string.Empty;
            try
            {
                if (string.IsNullOrWhiteSpace(objectName)
                    || string.IsNullOrWhiteSpace(fieldName)
                    || string.IsNullOrWhiteSpace(id))
                {
                    return fieldValue;
                }

                string qryStr = $"SELECT {fieldName} FROM {objectName} WHERE id='{StringUtils.Escape(id)}'";
                QueryResult<JToken> queryResult = await _sfdcDataServiceWrapper.QueryAsync(qryStr);
                if (queryResult != null && queryResult.Records != null)
                {
                    var recd = queryResult.Records.FirstOrDefault();
                    if (recd != null)
                    {
                        // A boolean becomes "True" or "False", and a JSON null gives null rather
                        // than an empty string. A value that is neither a string nor a boolean
                        // fails the cast, is logged, and leaves the empty string.
                        var val = recd.Value<JValue>(fieldName);
                        if (val != null)
                        {
                            if(val.Value is bool)
                            {
                                fieldValue = ((bool)val.Value).ToString();
                            }
                            else
                            {
                                fieldValue = (string)val.Value;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            return fieldValue;
        }

        /// <summary>
        /// Passes the handler to the data service wrapper, which reports server errors through it.
        /// </summary>
        public void SetErrorHandler(IServerError handler)
        {
            _sfdcDataServiceWrapper?.Init(handler);
        }

        /// <summary>
        /// Does nothing here; a subclass can override it.
        /// </summary>
        public virtual void FilterAccounts(HashSet<string> accountIds)
        {

        }

        public void CleanUp()
        {
            _userObjectService?.CleanUp();
        }

        /// <summary>
        /// Reads a setting of two ";;"-separated parts, passes them to GetMessageText, and parses
        /// the message text as a ";;"-separated list of app names.
        /// </summary>
        public IList<EngageLinkApps> GetSharingApps()
        {
            string settingsValue = _settingsService.GetSetting("engage_link_apps__v", 
                "engage_link_settings__v");

            if (!string.IsNullOrWhiteSpace(settingsValue))
            {
                var valueSpecs = settingsValue.Split(new string[] { ";;" }, StringSplitOptions.RemoveEmptyEntries);
                // Any other number of parts gives an empty list.
                if (valueSpecs.Count() == 2)
                {
                    string msgText = _messageService.GetMessageText(valueSpecs[0], valueSpecs[1]);
                    if (!string.IsNullOrWhiteSpace(msgText))
                    {
                        var engageLinkApps = new List<EngageLinkApps>();
                        foreach (string appName in msgText.Split(
                            new string[] { ";;" },
                            StringSplitOptions.RemoveEmptyEntries
                            ))
                        {
                            // Names are matched ignoring case; "ApprovedEmail;;approvedemail"
                            // gives a single entry, and names that do not parse are skipped.
                            if (Enum.TryParse(appName, true, out EngageLinkApps appType))
                            {
                                if (engageLinkApps.All(x => x != appType))
                                {
                                    engageLinkApps.Add(appType);
                                }
                            }
                        }

                        return engageLinkApps.ToList();
                    }
                }
            }
            return new List<EngageLinkApps>();
        }

        /// <summary>
        /// Returns true only when the presentation count is within the limit set on
        /// ISendPresentationDataService, the CLM sent-email metadata is present and editable, the
        /// sharing setting is on, Approved Email is a sharing app, and the user is an Approved
        /// Email admin whenever a staged presentation is included.
        /// </summary>
        public bool IsApprovedEmailShareAvailable(IEnumerable<LogicalPresentation> presentations)
        {
            bool metadataForFeaturesPresent;
            // The includes_clm__v field is checked on the clm__v object type of sent_email__v.
            var inCountryNetworkObjectTypeId = _metadata.GetObjectTypeIdByApi("clm__v", "sent_email__v", ObjectTypeFilter.Available);
            if (inCountryNetworkObjectTypeId != null && !string.IsNullOrWhiteSpace(inCountryNetworkObjectTypeId))
            {
                var includesClm = _metadata.GetFieldDefnForObjectTypeId("sent_email__v", "includes_clm__v", inCountryNetworkObjectTypeId);
                metadataForFeaturesPresent = includesClm != null && includesClm.Editable;
            }
            else
            {
                metadataForFeaturesPresent = false;
            }

            // The sequence is read into a list once because it is counted and searched below.
            var presentationsList = presentations.ToList();

            // The setting defaults to false when it is not set.
            bool sharingSettingEnabled = _settingsService.GetBoolSettingWithDefault("allow_sending_of_clm_web_links__v", null, null,
                    false, "approved_email_settings__v");

            bool multichannelEnabled = GetSharingApps().IndexOf(EngageLinkApps.ApprovedEmail) >= 0;

            bool adminRoleIfStaged = true;
            // Null entries are skipped by the null-conditional check.
            if (presentationsList.Any(x => x?.IsStaged == true))
            {
                adminRoleIfStaged = _userObjectService.CurrentUser.IsApprovedEmailAdmin;
            }

            return presentationsList.Count <= ISendPresentationDataService.AEShareMaxPresentations
                   && metadataForFeaturesPresent
                   && sharingSettingEnabled
                   && multichannelEnabled
                   && adminRoleIfStaged;
        }
    }
}
