/*
 * Supplies the full-client data for the presentation-sending flow inherited from
 * SendPresentationDataService, reading territories, TSF rows and accounts from local repositories
 * and the SQLite database. Accounts come from a lazily built lookup keyed by id, which keeps only
 * ids allowed by FilterAccounts and skips do-not-call accounts; recent and search results are both
 * limited to that lookup. Calling FilterAccounts discards the lookup so the next read rebuilds it
 * under the new filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using MelneDor.Common.Applications.Services.Utils;
using MelneDor.Common.Wrappers;
using SeltaVo;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.ViewModel;

namespace MelneDor.Common.Applications.Services
{
    public class FullClientSendPresentationDataService : SendPresentationDataService
    {
        public FullClientSendPresentationDataService(IDataBaseService dataBaseService, SessionContextProvider sessionContextProvider,
            IHttpClientWrapper httpClientWrapper, ISfdcDataServiceWrapper sfdcDataServiceWrapper, IDataBaseUtils databaseUtils, 
            IMetadataProvider metadata, ICallReportService callModeService, ILogWrapper logger)
            : base(dataBaseService, sessionContextProvider, httpClientWrapper, sfdcDataServiceWrapper, databaseUtils, metadata, callModeService, logger)
        {
        }

        /// <summary>
        /// The method is async without awaiting, so the repository call runs synchronously and its
        /// result comes back in a completed task.
        /// </summary>
        protected override async Task<List<ITerritoryObject>> GetAccountTerritoriesForUser(string accountId, bool bIncludeChildTerr)
        {
            return RepoTerritory.GetAccountTerritoriesForUser(accountId, bIncludeChildTerr);
        }

        protected override async Task<TSF> GetTSFRow(string terrName, string acctId)
        {
            var mtsfRow = SeltaVo.Repository.RepoTSF.GetTSFRow(terrName, acctId);
            // Only allowed_products__v is carried into the TSF; a missing row gives null.
            return mtsfRow == null ? null : new TSF() { allowed_products__v = mtsfRow.allowed_products__v };
        }

        public override async Task<IEnumerable<Account>> RecentProfessionalAccounts()
        {
            var db = CommonServiceLocator.ServiceLocator.Current.GetInstance<IDbConnectionProvider>().SqliteConn;
            var accounts = new List<Account>();

            // The query runs inside the connection's lock scope; every account id is read, and
            // only those present in the lookup are kept, so filtered and do-not-call accounts drop
            // out.
            using (db.Lock())
            {
                const string sql = @"SELECT id FROM account__v";

                var stmt = db.CreateCommand(sql);
                var reader = stmt.ExecuteReader();
                while(reader.Read())
                {
                    var accountId = reader.VGetString(0);
                    if(accountId.IsSomething() && AccountLookup.TryGetValue(accountId, out var account))
                    {
                        accounts.Add(account);
                    }
                }
            }

            // Recent accounts are sorted by CompareByFurigana, unlike search results, which keep
            // the order they were found in.
            accounts.Sort(CompareByFurigana);
            return accounts;
        }

        public override async Task<IEnumerable<Account>> SearchProfessionalAccounts(string searchText)
        {
            // An empty search returns every lookup account, ordered by furigana or by formatted
            // name depending on MAccount.OrderedByFurigana.
            if (searchText.IsNothing())
            {
                return MAccount.OrderedByFurigana()
                    ? AccountLookup.Values.OrderBy(x => x.Furigana).ToList()
                    : AccountLookup.Values.OrderBy(x => x.FormattedName).ToList();
            }

            var ftSearch = CommonServiceLocator.ServiceLocator.Current.GetInstance<IFullTextSearch>();
            HashSet<string> accountIds;
            // Full-text search is used only when advanced search is on and its initialisation has
            // completed; otherwise the trimmed text goes to MAccount.SearchAccount with the CJK
            // flag set from AppConst.CjkRegex.
            if (TortenexSettings.IsAdvancedSearchEnabled && ftSearch.IsInitializationCompleted)
            {
                accountIds = await ftSearch.FindMatchingAccountsSetAsync(searchText);
            }
            else
            {
                string trimmedSearchText = searchText.Trim();
                bool isCjkSearch = AppConst.CjkRegex.IsMatch(trimmedSearchText);

                accountIds = MAccount.SearchAccount(trimmedSearchText, isCjkSearch, false, 0, true, null);
            }
            
            var accounts = new List<Account>();
            // Results follow the set's iteration order and are not sorted; blank ids and ids
            // missing from the lookup are skipped.
            foreach (var accountId in accountIds)
            {
                if (accountId.IsSomething())
                {
                    if (AccountLookup.TryGetValue(accountId, out var account))
                    {
                        accounts.Add(account);
                    }
                }
            }

            return accounts;
        }

        private Dictionary<string, Account> _accountLookup;
        private Dictionary<string, Account> AccountLookup
        {
            get
            {
                if (_accountLookup == null)
                {
                    _accountLookup = new Dictionary<string, Account>();
                    var dataFetcher = LookupDataFetcher.DataFetcher;
                    foreach (var account in dataFetcher.GetAccountsSummaries())
                    {
                        // A null allowed set means no filter, so every account that is not
                        // do-not-call is included.
                        if (_allowedAccounts == null || _allowedAccounts.Contains(account.MAcct.id))
                        {
                            if (!account.MAcct.IsDoNotCallWithRecordTypeChecking())
                            {
                                var acct = Account.FromLookup(account);
                                // Indexing instead of Add lets a later summary with the same id
                                // replace an earlier one without throwing.
                                _accountLookup[acct.Id] = acct;
                            }
                        }
                    }
                }
                return _accountLookup;
            }
        }

        private HashSet<string> _allowedAccounts;
        public override void FilterAccounts(HashSet<string> accountIds)
        {
            _allowedAccounts = accountIds;
            // Clearing the cache makes the new filter take effect on the next lookup access.
            _accountLookup = null;
        }
        
        private int CompareByFurigana(Account x, Account y)
        {
            // When neither side has furigana the formatted names decide; otherwise the furigana
            // are compared, and a missing value counts as null, which string.Compare places before
            // any text, so null against "か" gives a negative result.
            if (x == null || x.Furigana.IsNothing())
            {
                if (y == null || y.Furigana.IsNothing())
                {
                    return string.Compare(x?.FormattedName, y?.FormattedName);
                }
            }
            return string.Compare(x?.Furigana, y?.Furigana);
        }
    }
}
