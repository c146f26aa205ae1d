/*
 * Drives an account search dialog. The constructor reads column labels from metadata.
 * SearchAccounts clears Accounts, then gets matching account ids either from full-text search or
 * from a local search. It fetches those accounts with their addresses, territory rows and primary
 * parent through one data-service query tree, sorts them, and expands each account into one row
 * per address. Setting a non-empty Error disables the selected row. Subclasses can change the
 * default list, the fetch, the row expansion and the address order through virtual members.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;
using CommonServiceLocator;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.Metadata;
using SeltaVo.Repository;
using Tortenex.CrmDesktop.Common.Utilities;
using MelneDor.Common.Applications.Infrastructure;

namespace SeltaVo.ViewModel.Call
{
    public class VMAccountsLookup : ViewModelBase
    {
        /// <summary>
        /// Resolved from the service locator when the object is created, so it is available to the
        /// constructor body.
        /// </summary>
        protected readonly IMetadataProvider MetadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        private ObservableCollection<VMAccountLookup> _accounts = new ObservableCollection<VMAccountLookup>();
        private ObservableCollection<VMAccountLookup> _initialAccounts = new ObservableCollection<VMAccountLookup>();

        private VMAccountLookup _selectAccount;
        private string _error;

        protected IFullTextSearch _fts;

        public ObservableCollection<VMAccountLookup> Accounts => _accounts;
        public ObservableCollection<VMAccountLookup> InitialAccounts => _initialAccounts;

        public virtual string CancelLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
        public bool PrimaryAddress { get; set; }
        public bool PersonOnly { get; set; }
        public bool ShowSampleStatus { get; set; }
        public bool ShowIdentifier { get; set; }
        public string Title { get; set; }
        public string HeaderName { get; set; }
        public string HeaderPrimaryParent { get; set; }
        public string HeaderIdentifier { get; set; }
        public string HeaderAddress { get; set; }

        public VMAccountLookup SelectedAccount
        {
            get => _selectAccount;
            set
            {
                // Assigning the same row again raises no change notification.
                if (_selectAccount != value)
                {
                    _selectAccount = value;
                    this.RaisePropertyChangedTS("SelectedAccount");
                }
            }
        }

        public string Error
        {
            get
            {
                return _error;
            }
            set
            {
                if (_error != value)
                {
                    _error = value;

                    // Only a non-empty error disables the selected row. Clearing the error does
                    // not re-enable it.
                    if (!string.IsNullOrEmpty(_error))
                    {
                        if (SelectedAccount != null)
                        {
                            SelectedAccount.Enabled = false;
                        }
                    }

                    this.RaisePropertyChangedTS("Error");
                }
            }
        }

        public VMAccountsLookup() : base()
        {
            // The identifier column is shown only when the account object defines
            // account_identifier__v.
            ShowIdentifier = MetadataProvider.GetObjectField("account_identifier__v", "account__v") != null;

            var field = MetadataProvider.GetObjectField("name__v", "account__v");
            // A missing name field yields an empty header rather than null. The other headers stay
            // null when their metadata is absent.
            HeaderName = field?.Label ?? string.Empty;

            field = MetadataProvider.GetObjectField("primary_parent__v", "account__v");
            if (field != null) HeaderPrimaryParent = field.Label;
            field = MetadataProvider.GetObjectField("account_identifier__v", "account__v");
            if (field != null) HeaderIdentifier = field.Label;

            var result = MetadataProvider.GetDescribeObjectResult("address__v");
            if (result != null) HeaderAddress = result.Label;
        }

        // must be overridden by custom app to set default list of accounts
        internal virtual void SetDefaultAccounts()
        {

        }

        internal virtual void SelectAccount(VMAccountLookup account)
        {
            SelectedAccount = account;
        }

        internal virtual async Task SearchAccounts(string searchString, bool cjk)
        {
            _accounts.Clear();
            var accountIdsSearchResult = new HashSet<string>();

            // The full-text search service is resolved on first use and kept for later searches.
            _fts = _fts ?? ServiceLocator.Current.GetInstance<IFullTextSearch>();
            // Advanced search is used only when the setting is on and the index has finished
            // initialising. Otherwise the local account search runs with the CJK flag and the
            // PersonOnly filter.
            if (TortenexSettings.IsAdvancedSearchEnabled && _fts.IsInitializationCompleted)
            {
                accountIdsSearchResult = await AdvancedSearchAccounts(searchString);
            }
            else
            {
                accountIdsSearchResult = MAccount.SearchAccount(searchString, cjk, PersonOnly);
            }

            // With no ids, Accounts stays empty, because it was cleared at the start.
            if (accountIdsSearchResult.Count == 0)
            {
                return;
            }

            // The selected fields are the fields pulled into calls from the account, merged with
            // the constant account fields. The set removes duplicates.
            var fields = MetadataProvider.GetCallFieldsPullinFromAccount().Values
                .Union(ConstantsAPI.AccountFields).ToHashSet()!;

            var objectList = FetchAccountObjects(accountIdsSearchResult, fields);
            var sortedCynoTec = MAccount.Sort(objectList);

            foreach (var account in sortedCynoTec)
            {
                foreach (var vmAccountLookup in ToVMAccountLookup(account))
                {
                    _accounts.Add(vmAccountLookup);
                }
            }
        }

        internal async Task<HashSet<string>> AdvancedSearchAccounts(string searchString)
        {
            return await _fts.SearchAccountAsync(searchString, PersonOnly);
        }

        internal virtual List<MAccount> FetchAccountObjects(ISet<string> accountIds, ISet<string> fields)
        {
            var result = new List<MAccount>();
            // When the id helper yields null, no query is built and an empty list is returned.
            var accountIdString = accountIds.ToCommaSeperated();
            if (accountIdString == null)
            {
                return result;
            }

            IDataService accountService = DataServiceFactory.GetInstance();

            // Account
            accountService.ObjectName = "account__v";
            accountService.SelectFields = fields;
            // The furigana field is fetched only when accounts are ordered by furigana.
            if (MAccount.OrderedByFurigana())
            {
                accountService.SelectFields.Add("furigana__v");
            }
            // Restricts the query to the searched ids.
            accountService.WhereClause = $"id in {accountIdString}";

            // Address
            IDataService addressService = DataServiceFactory.GetInstance();
            addressService.ObjectName = "address__v";
            addressService.SelectFields = RepoAddress.GetAddressFields();

            StringBuilder whereClause = new StringBuilder();
            // The clause is built from two optional parts. With both parts it reads
            // "primary_cda__v='true' and inactive__v = 'false'". With neither part it is an empty
            // string.
            if (PrimaryAddress)
            {
                whereClause.Append("primary_cda__v='true'");
            }

            // The inactive filter is applied only when the address object defines inactive__v.
            bool inactiveCheck = MetadataProvider.GetObjectField("inactive__v", "address__v") != null;
            if (inactiveCheck)
            {
                if (PrimaryAddress)
                {
                    whereClause.Append(" and ");
                }

                whereClause.Append("inactive__v = 'false'");
            }

            addressService.WhereClause = whereClause.ToString();
            // ToVMAccountLookup reads addresses back under this relationship name.
            accountService.AddChild("address__vr", addressService);

            // TSF
            addressService = DataServiceFactory.GetInstance();
            addressService.ObjectName = "tsf__v";
            addressService.SelectFields = new HashSet<string>()
            {
                "address__v",
                "preferred_account__v",
                "modified_date__v",
                "territory__v",
                "territory_name__v"
            };
            accountService.AddChild("tsf__vr", addressService);

            // Parent Account
            addressService = DataServiceFactory.GetInstance();
            addressService.ObjectName = "account__v";
            addressService.SelectFields = new HashSet<string>() { "name__v" };
            // ToVMAccountLookup reads the parent name under this relationship name.
            accountService.AddParent("primary_parent__vr", addressService);

            accountService.Execute();
            // Create account objects.
            foreach (var sObject in accountService.GetSObjects())
            {
                result.Add(sObject as MAccount);
            }

            return result;
        }

        internal virtual List<VMAccountLookup> ToVMAccountLookup(MAccount account)
        {
            var result = new List<VMAccountLookup>();
            var addresses = account.GetChild("address__vr");
            // An account with no fetched address yields no rows. With PrimaryAddress set, an
            // account lacking a primary address drops out of the results.
            if (addresses.Count == 0) return result;

            // Without a primary parent, the Location column is empty.
            var parentName = string.Empty;
            var primaryParent = account.GetParent("primary_parent__vr");
            if (primaryParent != null) parentName = primaryParent.name__v;

            // One row is created per address, in the order given by the overridable strategy.
            foreach (MAddress address in OrderByAddressStrategy(addresses.Select(x => x as MAddress)))
            {
                result.Add(new VMAccountLookup()
                {
                    Account = account,
                    Location = parentName,
                    Address = address
                });
            }

            return result;
        }

        protected virtual IEnumerable<MAddress> OrderByAddressStrategy(IEnumerable<MAddress> addresses)
        {
            // The default order is by address name, ordinal and case-insensitive.
            return addresses.OrderBy(address => address.name__v, System.StringComparer.OrdinalIgnoreCase);
        }

        internal bool HasError() => !string.IsNullOrEmpty(_error);
    }
}
