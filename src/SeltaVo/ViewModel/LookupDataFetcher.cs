/*
 * Keeps one shared, lazily built cache of all accounts, addresses and territory fields, and turns
 * each account into a LookupData row for account search. LoadData queries the three objects in
 * turn. Their field lists come from model properties, the search layout and scheduler filter
 * settings. Accounts are kept by id, and addresses and TSFs are grouped by account id.
 * NotifyChanged counts edits to those three types, and a nonzero count makes the next
 * GetAccountsSummaries call drop the cache and reload everything. GetMAccount, GetMAddress and
 * GetMTSF each call GetAccountsSummaries first, so they trigger that reload themselves.
 */
namespace SeltaVo.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    using SeltaVo.Model;
    using SeltaVo.Repository;
    using SeltaVo.Settings;

    using global::Metadata.SeltaVo.Metadata.VaultObject;
    using Tortenex.CrmDesktop.Common.Interfaces.Core;
    using Tortenex.CrmDesktop.Common.Interfaces.Providers;
    using Tortenex.CrmDesktop.Common.Utilities;
    using Tortenex.CrmDesktop.ValroNor;
    using Microsoft.UI.Xaml.Media.Imaging;

    public class LookupDataFetcher
    {
        #region Members

        /// <summary>
        /// Single shared instance, created on the first read of DataFetcher.
        /// </summary>
        private static LookupDataFetcher _instance;

        /// <summary>
        /// Accounts keyed by id; a repeated id keeps the last record read.
        /// </summary>
        private Dictionary<string, MAccount> _acct;
        /// <summary>
        /// Addresses grouped by their account__v; null until addresses are loaded.
        /// </summary>
        private ILookup<string, MAddress> _acctToAddrlookup;
        /// <summary>
        /// TSFs grouped by account__v, holding only TSFs in the user's territories.
        /// </summary>
        private ILookup<string, MTSF> _accToTSFlookup;
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Cached result of GetAccountsSummaries; while no changes are pending, a non-null value is
        /// returned as is.
        /// </summary>
        private List<LookupData> Allsummaries;

        /// <summary>
        /// Number of related records changed since the last ClearCache; the code only compares it
        /// with zero.
        /// </summary>
        private int SObjChangedCount;

        #endregion

        #region Constructor

        private LookupDataFetcher()
        {
        }

        #endregion

        #region Methods

        public static LookupDataFetcher DataFetcher
        {
            get
            {
                if (_instance == null)
                    _instance = new LookupDataFetcher();
                return _instance;
            }
        }

        /// <summary>
        /// True once any account, address or TSF change has been reported and not yet cleared by a
        /// reload.
        /// </summary>
        public bool IsNeedRefetch()
        {
            return AnyChangesFromRelatedSObjs();
        }

        /// <summary>
        /// Gets all accounts, addresses and tsfs.
        /// </summary>
        /// <returns>Sorted list of account summaries.</returns>
        public List<LookupData> GetAccountsSummaries()
        {
            // Cache hit: nothing changed and a list exists, so the same list instance is returned.
            if (!AnyChangesFromRelatedSObjs() && (Allsummaries != null))
            {
                return Allsummaries;
            }
            // ClearCache also resets the change count, so the accessor calls made while building
            // rows below see no pending changes.
            ClearCache();
            LoadData();

            // Must be assigned before the loop. ToLookupData calls GetMTSF, GetMAddress and
            // GetMAccount, which call back into this method, and the non-null list with a zero
            // change count makes those calls return at once instead of reloading again.
            Allsummaries = new List<LookupData>();
            if ((_acct == null) || (_acct.Count == 0))
                return Allsummaries;

            foreach (MAccount account in (from x in _acct select x.Value).ToList())
            {
                Allsummaries.Add(ToLookupData(account));
            }

            return Allsummaries;
        }

        /// <summary>
        /// Calls GetAccountsSummaries first so any pending reload happens before the list is
        /// rebuilt; _acct is dereferenced without a null check. It clears and refills the shared
        /// cached list in place.
        /// </summary>
        public List<LookupData> GatherAccountSummariesByTerritory(string territory)
        {
            GetAccountsSummaries();
            // The nested accessor calls in ToLookupData see this cleared but non-null list and do
            // not reload while rows are rebuilt with the territory preference.
            Allsummaries.Clear();
            foreach (MAccount account in (from x in _acct select x.Value).ToList())
            {
                Allsummaries.Add(ToLookupData(account, territory));
            }

            return Allsummaries;
        }

        /// <summary>
        /// Builds one row. The preferred TSF picks the location and address, the primary parent's
        /// name is the fallback location, and the account's own addresses are the fallback address.
        /// </summary>
        public LookupData ToLookupData(MAccount account, string territory = null)
        {
            string location = string.Empty;
            var tsfs = GetMTSF(account.id);
            var addrs_tmpy = GetMAddress(account.id);
            MAccount parent = GetAccountParent(account.id);
            MAddress addrToProcess = null;
            MTSF preferredTSF = null;

            if (tsfs != null)
            {
                // Example: TSFs in territories B and A are ordered A, B. With territory null, A is
                // chosen; with territory B, B is chosen; with territory C there is no match, so A
                // is chosen again.
                var sortByTerritoryName = from x in tsfs orderby x.territory_name__v select x;
                if (sortByTerritoryName.Count() > 0)
                {
                    if (territory == null)
                        preferredTSF = sortByTerritoryName.ElementAt(0); //first one as preferred TSF
                    else
                    {
                        preferredTSF = sortByTerritoryName.FirstOrDefault(x => x.territory_name__v == territory);
                        if (preferredTSF == null)
                            preferredTSF = sortByTerritoryName.ElementAt(0);
                    }
                    // The location is the formatted name of the TSF's preferred account, when that
                    // account is in the cache.
                    MAccount acc = GetMAccount(preferredTSF.preferred_account__v);

                    if (acc != null)
                        location = acc.formatted_name__v;

                    if (preferredTSF.address__v != null && addrs_tmpy != null)
                    {
                        // The TSF's address is used only if it is one of this account's cached
                        // addresses.
                        addrToProcess = (from x in addrs_tmpy where x.id == preferredTSF.address__v select x).FirstOrDefault();
                    }
                }
            }
            // Falls back to the primary parent's name__v, not its formatted name, when no TSF gave
            // a location.
            if (string.IsNullOrEmpty(location) && (parent != null))
                location = parent.name__v;

            if ((addrToProcess == null) && (addrs_tmpy != null))
            {
                // This sorts a list copied from the lookup, so the cached grouping is untouched. A
                // primary address wins; otherwise the first address after the sort is used, and an
                // account with no addresses gets a null address.
                addrs_tmpy.Sort(SObject.CompareByIdDesc);
                addrToProcess = (from x in addrs_tmpy where x.primary_cda__v == true select x).FirstOrDefault();
                if ((addrToProcess == null) && (addrs_tmpy.Count > 0))
                    addrToProcess = addrs_tmpy[0];
            }

            // ShowAccountIdentifier queries metadata again for every row built.
            return new LookupData(account, ((object)addrToProcess as MAddress), account.object_type__v, location, ShowAccountIdentifier, null, preferredTSF);
        }

        /// <summary>
        /// Drops all cached data and resets the change count, so the next accessor or
        /// GetAccountsSummaries call reloads. Clear runs before nulling, so a caller still holding
        /// the previous summary list sees it emptied.
        /// </summary>
        public void ClearCache()
        {
            if (Allsummaries != null)
                Allsummaries.Clear();
            if (_acct != null)
                _acct.Clear();

            _acctToAddrlookup = null;
            _accToTSFlookup = null;
            Allsummaries = null;
            _acct = null;
            CleanChangesFromRelatedSObjs();
        }

        public MAccount GetMAccount(string accountId)
        {
            GetAccountsSummaries();
            if (!string.IsNullOrEmpty(accountId) && (_acct != null) && _acct.ContainsKey(accountId))
            {
                return _acct[accountId];
            }
            return null;
        }

        public List<MAddress> GetMAddress(string accountId)
        {
            GetAccountsSummaries();
            if (!string.IsNullOrEmpty(accountId) && _acctToAddrlookup != null && _acctToAddrlookup.Contains(accountId))
            {
                // ToList returns a new list on each call, so callers may sort or change it without
                // touching the cache.
                return _acctToAddrlookup[accountId].ToList();
            }
            return new List<MAddress>();
        }

        public List<MTSF> GetMTSF(string accountId)
        {
            GetAccountsSummaries();
            if (!string.IsNullOrEmpty(accountId) && _accToTSFlookup != null && _accToTSFlookup.Contains(accountId))
            {
                return _accToTSFlookup[accountId].ToList();
            }
            return new List<MTSF>();
        }

        #endregion

        #region util methods

        /// <summary>
        /// Accounts load first. Addresses and TSFs do not depend on them and are only grouped by
        /// account id.
        /// </summary>
        private void LoadData()
        {
            _acct = null;

            AllAccountsData();
            AllAddressesData();
            AllTSFData();
        }

        private HashSet<string> GetDeclaredProperties(Type objType)
        {
            HashSet<string> propertyNames = new HashSet<string>();
            // DeclaredProperties lists only properties declared on that type itself, not inherited
            // ones, and their names become the query's field names.
            var objFields = objType.GetTypeInfo().DeclaredProperties;
            foreach (PropertyInfo prop in objFields)
                propertyNames.Add(prop.Name);

            return propertyNames;
        }

        private HashSet<string> GetSObjectFields(string sobjType)
        {
            DescribeObjectResult result = _metadataProvider.GetDescribeObjectResult(sobjType);

            if (result == null)
                return null;

            HashSet<string> propertyNames = new HashSet<string>();
            foreach (Field field in result.Fields)
                propertyNames.Add(field.Name);

            return propertyNames;
        }

        private void AllAccountsData()
        {
            var accts = DataServiceFactory.GetInstance();
            accts.ObjectName = "account__v";
            accts.SelectFields = GetDeclaredProperties(typeof(MAccount));

            var sl = _metadataProvider.GetSearchLayout("account__v");

            if (sl != null && sl.Fields != null && sl.Fields.Count > 0)
            {
                // Search layout fields that refer to the ACCOUNT. relation, checked
                // case-insensitively, are left out of the query.
                accts.SelectFields.UnionWith((from f in sl.Fields where f.ToUpper().Contains("ACCOUNT.") == false select f).ToList());
            }

            if (accts.SelectFields == null)
                return;

            // The identifier field is queried only when account metadata has it, matching the
            // row's IsShowIdentifier flag.
            if (!ShowAccountIdentifier)
                accts.SelectFields.Remove("account_identifier__v");

            //include columns from related scheduler filters
            foreach (var x in GetRelatedSchedulerFilters("account__v", "ACC."))
                accts.SelectFields.Add(x);

            accts.Execute(true);

            // Accounts are read in LookupSortName order before being keyed by id.
            IOrderedEnumerable<SObject> enumerable = from account in accts.GetSObjects() orderby (account as MAccount).LookupSortName select account;

            _acct = new Dictionary<string, MAccount>();
            foreach (SObject acct in enumerable)
            {
                _acct[(acct.id)] = ((object)acct as MAccount);
            }
        }

        private void AllAddressesData()
        {

            var addrs = DataServiceFactory.GetInstance();
            addrs.ObjectName = "address__v";
            addrs.SelectFields = GetDeclaredProperties(typeof(MAddress));

            //include columns from related scheduler filters
            foreach (var x in GetRelatedSchedulerFilters("address__v", "ADD."))
                addrs.SelectFields.Add(x);

            addrs.Execute(true);

            _acctToAddrlookup = null;
            // Addresses are grouped by account, and an account with no address is simply absent
            // from the lookup.
            _acctToAddrlookup = addrs.GetSObjects().ToLookup(s => (s as MAddress).account__v, s => s as MAddress);
        }

        private void AllTSFData()
        {
            // Only TSFs whose territory_name__v is one of the user's territories are kept. With no
            // territories, no TSF is kept, and rows then fall back to parent names and account
            // addresses.
            List<ITerritoryObject> terrs = RepoTerritory.GetUserTerritories(true);

            List<string> names = new List<string>();
            if (terrs.Count > 0)
            {
                names.AddRange((from x in terrs select x.Name).ToList());
            }
            var tsfs = DataServiceFactory.GetInstance();
            tsfs.ObjectName = "tsf__v";
            tsfs.SelectFields = GetDeclaredProperties(typeof(MTSF));

            //include columns from related scheduler filters
            foreach (var x in GetRelatedSchedulerFilters("tsf__v", "TSF."))
                tsfs.SelectFields.Add(x);

            tsfs.Execute(true);

            _accToTSFlookup = null;
            var lstSObject = tsfs.GetSObjects().ToList().FindAll(x => names.Contains((x as MTSF).territory_name__v)).ToList();

            _accToTSFlookup = lstSObject.ToLookup(t => (t as MTSF).account__v, t => (t as MTSF));
        }

        /// <summary>
        /// Returns the primary parent only when both the account and its parent are cached; it
        /// reads _acct directly and does not trigger a reload.
        /// </summary>
        private MAccount GetAccountParent(string id)
        {
            if (!string.IsNullOrEmpty(id) && (_acct != null) && _acct.ContainsKey(id))
            {
                string parentId = _acct[id].primary_parent__v;
                if (!string.IsNullOrEmpty(parentId) && _acct.ContainsKey(parentId))
                {
                    return _acct[parentId];
                }
            }
            return null;
        }

        /// <summary>
        /// Evaluated against metadata on every read; true when the account object has an
        /// account_identifier__v field.
        /// </summary>
        private bool ShowAccountIdentifier
        {
            get
            {
                return _metadataProvider.GetObjectField("account_identifier__v", "account__v", true) != null;
            }
        }

        //Gets all filter vaues from all scheduler filters, filter names only
        private List<string> GetFilterNames(string shortTableName)
        {
            // The setting is a comma-separated list of prefixed field names. Example:
            // "ACC.specialty__v, ADD.city__v" with prefix "ACC." yields ["specialty__v"], and the
            // ADD. entry is skipped.
            string filterNames = TortenexSettings.GetTextWithDefault("scheduler_filter__v", string.Empty, "tortenex_settings__v");
            List<string> names = new List<string>();

            if (!string.IsNullOrWhiteSpace(filterNames))
            {
                string[] namesSplit = filterNames.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string name in namesSplit)
                {
                    string trimName = name.Trim();
                    if (trimName.StartsWith(shortTableName))
                        names.Add(trimName.Replace(shortTableName, string.Empty)); //remove ACC., ADD., or TSF.
                }
            }

            return names;
        }

        //Given a table name, and the short version of that name, this method will try to find matching names from the scheduler filter settings
        private HashSet<string> GetRelatedSchedulerFilters(string tableName, string shortTableName)
        {
            // Keeps only filter names that exist as fields in the object's metadata. It returns an
            // empty set, never null, when no names apply or no metadata is found, so callers can
            // add its items directly.
            HashSet<string> names = new HashSet<string>();
            //get filter names from messages
            List<string> filterNames = GetFilterNames(shortTableName);
            if (filterNames.Count > 0)
            {
                //look in any metadata, specifically scheduler_filter_section fields
                DescribeObjectResult obj = _metadataProvider.GetDescribeObjectResult(tableName);
                if (obj != null)
                {
                    List<Field> resultsList = obj.Fields.ToList(); //cache
                    foreach (string name in filterNames)
                    {
                        Field field = resultsList.FirstOrDefault(x => x.Name == name);
                        if (field != null)
                            names.Add(field.Name);
                    }
                }
            }

            return names;
        }

        #endregion

        #region changelisteners

        /// <summary>
        /// Any account, address or TSF change marks the whole cache stale; other object types and
        /// the reason are ignored.
        /// </summary>
        public void NotifyChanged(SObject sobj, string reason = null)
        {
            if (((object)sobj as MAccount) != null ||
                ((object)sobj as MAddress) != null ||
                ((object)sobj as MTSF) != null)
            {
                SObjChangedCount++;
            }
        }

        private bool AnyChangesFromRelatedSObjs()
        {
            return (SObjChangedCount > 0);
        }

        private void CleanChangesFromRelatedSObjs()
        {
            SObjChangedCount = 0;
        }

        #endregion
    }

    /// <summary>
    /// One account search row: the account, its chosen address and TSF, the preferred location text
    /// and an icon, all set once in the constructor.
    /// </summary>
    public class LookupData
    {
        public MAccount MAcct { get; private set; }

        public MAddress MAddr { get; private set; }

        public MChildAccount MChildAcct { get; private set; }

        public MTSF MTSF { get; private set; }

        public BitmapImage Icon { get; private set; }

        public string PreferredLocation { get; private set; }

        /// <summary>
        /// Used for account search optional identifier column display
        /// </summary>
        public bool IsShowIdentifier { get; private set; }

        public LookupData(MAccount account, MAddress address, string recordTypeId, string perferredLocation, bool showIdentifier, MChildAccount childAccount = null, MTSF tsf = null)
        {
            MAcct = account;
            MAddr = address;
            MTSF = tsf;
            if (childAccount != null)
            {
                MChildAcct = childAccount;
            }

            IsShowIdentifier = showIdentifier;
            PreferredLocation = perferredLocation;
            // The icon depends on the record type passed in and the account's kol_cda__v flag,
            // which counts as false when there is no account.
            Icon = MAccount.GetAccountIcon(recordTypeId, (account != null ? account.kol_cda__v : false));
        }

        public bool IsValid => MAcct != null;

        public string PreferredAddress
        {
            get
            {
                // Returns an empty string rather than null when there is no address, so the value
                // can be displayed directly.
                if (MAddr == null)
                {
                    return string.Empty;
                }
                return MAddr.ToString();
            }
        }

        public string AcctFormattedName
        {
            get
            {
                if (MAcct != null)
                {
                    return MAcct.formatted_name__v ?? string.Empty;
                }
                return string.Empty;
            }
        }
    }

}
