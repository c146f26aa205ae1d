/*
 * Builds the list of accounts related to one account and hands it to a shared accounts view model
 * for display. The constructor puts that shared view model into related-account and child-account
 * mode and clears any search text. It then calls LoadData, which runs GetRelatedAccounts.
 * GetRelatedAccounts executes the query tree assembled by GetRelatedAccountsDataService, then
 * sorts and filters the rows and wraps each one in a ChildAccountDetail. AddAccountCommand lets
 * the view add one of those related accounts to the user's territory through
 * VMOutOfTerritoryAccount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Database;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel.MyAccounts;
using CommunityToolkit.Mvvm.Input;
using CommonServiceLocator;

namespace SeltaVo.ViewModel.RelatedAccounts
{
    /// <summary>
    /// View model for the related-accounts page; it keeps the source account for its whole lifetime
    /// and writes its results into MyAccountsVM rather than holding its own list.
    /// </summary>
    public class VMRelatedAccounts : TortenexObservableObject
    {
        /// <summary>
        /// Resolved once per instance from the service locator; it is used to check whether
        /// optional fields exist on child_account__v before they are used for ordering or for
        /// choosing which rows to keep.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public VMRelatedAccounts(AccountDetail account, VMAccounts myAccountsVM)
        {
            _account = account;
            MyAccountsVM = myAccountsVM;
            // Both flags are set before LoadData, so the shared view model is already in
            // related/child-account mode when DataChildAccounts is assigned.
            MyAccountsVM.IsForRelatedAccountsPage = true;
            MyAccountsVM.IsChildAccount = true;
            
            if((myAccountsVM != null) && !string.IsNullOrEmpty(myAccountsVM.SearchText))
            {
                // Clearing the search text keeps a filter typed on an earlier page from narrowing
                // this page's list.
                myAccountsVM.SearchText = string.Empty;
            }
            
            // Loading runs synchronously in the constructor, so the query executes as soon as the
            // view model is created.
            LoadData();
        }

        public VMAccounts MyAccountsVM { get; private set; }

        public string BackName
        {
            get
            {
                // Asks the navigation service for the previous page's name so the back control can
                // show where it returns to.
                return (ServiceLocator.Current.GetInstance<INavigationService>() as NavigationService).GetPreviousPageName();
            }
        }

        public string AddAccountLabel
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_NETWORK_ADD_ACCOUNT, MessageCatalogConstants.MSG_CAT_NETWORK, "Add Account"); }
        }

        public AccountDetail Account
        {
            get { return _account; }
        }

        public string RelatedAccountsLabel
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_RELATED_ACCOUNTS, MessageCatalogConstants.MSG_CAT_COMMON, "Related Accounts"); }
        }

        public ObservableCollection<ITerritoryObject> UserTerritories
        {
            get
            {
                // The collection is filled once from RepoTerritory.GetUserTerritories(false), and
                // the same instance is returned on every later read.
                if (_userTerritories == null)
                {
                    _userTerritories = new ObservableCollection<ITerritoryObject>(RepoTerritory.GetUserTerritories(false));
                }
                return _userTerritories;
            }
        }

        public RelayCommand GoBack
        {
            get
            {
                // A new command object is created on each read; it only asks the navigation
                // service to go back.
                return new RelayCommand(() => ServiceLocator.Current.GetInstance<INavigationService>().GoBack());
            }
        }

        public RelayCommand<ChildAccountDetail> AddAccountCommand
        {
            get
            {
                // Created once and cached in _addAccountCommand, so bindings keep the same
                // instance; the async lambda makes execution fire-and-forget.
                return _addAccountCommand ??= new RelayCommand<ChildAccountDetail>(async (c) => await OnAddAccountCommandAsync(c));
            }
        }

        private async Task OnAddAccountCommandAsync(ChildAccountDetail childAcctDetail)
        {
            // The id comes first from the relationship row's own child_account__v value. If that
            // is empty, it comes from the referenced account record. If both are missing, nothing
            // is added.
            string accountId = string.Empty;

            if ((childAcctDetail != null) && (childAcctDetail.child_account__v != null) && !string.IsNullOrEmpty(childAcctDetail.child_account__v.child_account__v))
            {
                accountId = childAcctDetail.child_account__v.child_account__v;
            }
            else if ((childAcctDetail != null) && (childAcctDetail.child_account__vr != null) && (childAcctDetail.child_account__vr.Account != null))
            {
                accountId = childAcctDetail.child_account__vr.Account.id;
            }

            if (!string.IsNullOrEmpty(accountId))
            {
                // VMOutOfTerritoryAccount receives only the account id and carries out the
                // territory assignment itself.
                var vmAddAccount = new VMOutOfTerritoryAccount(accountId);
                await vmAddAccount.AddAccountToTerritoryAsync();
            }
        }

        public void LoadData()
        {
            // Replaces the whole child-account list on the shared view model; calling LoadData
            // again re-runs the query for the same account.
            MyAccountsVM.DataChildAccounts = GetRelatedAccounts();
        }

        /// <summary>
        /// Get the child accounts.
        /// </summary>
        /// <returns>Returns the dataservice for child accounts.</returns>
        private IDataService GetRelatedAccountsDataService()
        {
            // Child Accounts data service - select fields for the child account object
            IDataService relatedAccountsDataService = DataServiceFactory.GetInstance();
            // Root query: relationship rows in child_account__v whose parent is the current
            // account.
            relatedAccountsDataService.ObjectName = "child_account__v";
            relatedAccountsDataService.SelectFields = MChildAccount.ChildAccountFields;
            // Single quotes in the id are doubled so the value stays one SQL string literal; a
            // null id becomes an empty literal, giving parent_account__v = ''.
            relatedAccountsDataService.WhereClause = string.Format("parent_account__v = '{0}'", (this.Account.Account.id ?? string.Empty).Replace("'", "''"));
            // Ordering in the query by parent_child_name__v is requested only when the setting is
            // on and the field exists in metadata; GetRelatedAccounts sorts again in memory in
            // every case.
            if (TortenexSettings.EnableChildAccount && _metadataProvider.DoesFieldExist("child_account__v", "parent_child_name__v"))
            {
                relatedAccountsDataService.OrderByClause = "Order by parent_child_name__v COLLATE NOCASE";

            }

            // Related accounts data service - select fields for the account object.
            IDataService relatedAccountsReferenceDataService = DataServiceFactory.GetInstance();
            relatedAccountsReferenceDataService.ObjectName = "account__v";
            // Fields for the parent account reached through parent_account__vr; the same field set
            // is built again below for the child account.
            relatedAccountsReferenceDataService.SelectFields = new HashSet<string> { "ispersonaccount__v", "do_not_call__v", "formatted_name__v" };
            relatedAccountsReferenceDataService.SelectFields.UnionWith(MAccount.OrderTypeFields);
            relatedAccountsReferenceDataService.SelectFields.UnionWith(MAccount.MyAccountsClassicViewFields);
            relatedAccountsReferenceDataService.SelectFields.UnionWith(MAccount.AcctEmailFields);
            // Select fields for the parent account
            relatedAccountsDataService.AddParent("parent_account__vr", relatedAccountsReferenceDataService);

            // Account data service - select fields for the account object
            IDataService accountDataService = DataServiceFactory.GetInstance();
            accountDataService.ObjectName = "account__v";
            accountDataService.SelectFields = new HashSet<string>
            {
                "ispersonaccount__v",
                "do_not_call__v",
                "formatted_name__v"
            };
            accountDataService.SelectFields.UnionWith(MAccount.OrderTypeFields);
            accountDataService.SelectFields.UnionWith(MAccount.MyAccountsClassicViewFields);
            accountDataService.SelectFields.UnionWith(MAccount.AcctEmailFields);

            // Address data service - select fields for the address object
            IDataService addressDataService = DataServiceFactory.GetInstance();
            // Addresses of each child account, attached as a child list and sorted
            // case-insensitively by name.
            addressDataService.ObjectName = "address__v";
            addressDataService.SelectFields = MAddress.MyAccountsClassicViewFields;
            addressDataService.SelectFields.UnionWith(MAddress.AddrEmailFields);
            addressDataService.OrderByClause = "Order by name__v COLLATE NOCASE";

            // Select fields for the address
            accountDataService.AddChild("address__vr", addressDataService);

            // Child Accounts data service - select fields for the child account object, used to determine if there is a child account
            IDataService accountRelationshipDataService = DataServiceFactory.GetInstance();
            accountRelationshipDataService.ObjectName = "child_account__v";
            accountRelationshipDataService.SelectFields = new HashSet<string>
            {
                "id",
                "child_account__v"
            };

            // Select fields for the account relationship
            accountDataService.AddChild("parent_account__vr", accountRelationshipDataService);

            // Select fields for the child account
            relatedAccountsDataService.AddParent("child_account__vr", accountDataService);
            // The child account subtree (account fields, addresses and its own relationship rows)
            // hangs off each root row through child_account__vr, which GetRelatedAccounts reads
            // back from References.
            return relatedAccountsDataService;
        }

        private List<ChildAccountDetail> GetRelatedAccounts()
        {
            IDataService relatedAccountsDataService = GetRelatedAccountsDataService();
            List<MChildAccount> relatedAccountsResult;
            bool exeFailed = false;
            // A null service or any exception from Execute leaves the result as an empty list
            // instead of propagating.
            try
            {
                if (relatedAccountsDataService != null)
                {
                    relatedAccountsDataService.Execute(true);
                }
                else
                {
                    exeFailed = true;
                }
            }
            catch
            {
                exeFailed = true;
            }

            if (!exeFailed)
            {
                // With child accounts enabled, rows are ordered by parent_child_name__v; otherwise
                // they are ordered by the child account's FormattedName, with parent_child_name__v
                // breaking ties.
                if (TortenexSettings.EnableChildAccount)
                {
                    relatedAccountsResult = relatedAccountsDataService.GetSObjects().Cast<MChildAccount>().OrderBy(x => x.parent_child_name__v).ToList();
                }
                else
                {
                    relatedAccountsResult = relatedAccountsDataService.GetSObjects().Cast<MChildAccount>().OrderBy(x =>
                   {
                       // A missing or non-MAccount reference gives a null key, and OrderBy's
                       // default string comparer places null keys first.
                       MAccount childAccountReference = x.References["child_account__vr"] as MAccount;
                       if (childAccountReference != null)
                       {
                           return childAccountReference.FormattedName;
                       }
                       else
                       {
                           return null;
                       }
                   }).ThenBy(x => x.parent_child_name__v).ToList();
                }
            }
            else
            {
                relatedAccountsResult = new List<MChildAccount>();
            }

            List<ChildAccountDetail> relatedAccountDetails = new List<ChildAccountDetail>();
            // if old or new mode build the view only if the account is child account
            bool buildSplitView = _metadataProvider.DoesFieldExist("child_account__v", "parent_name__v") || _metadataProvider.DoesFieldExist("child_account__v", "child_name__v");
            // A row is kept only when its child_account__v value passes IsSomething(true). Of
            // those rows, all are kept when parent_name__v or child_name__v exists on
            // child_account__v; otherwise only the ones whose ChildAccountDetail reports
            // IsInTerritory are kept.
            foreach (MChildAccount childAccount in relatedAccountsResult.Where(x => x.child_account__v.IsSomething(true)))
            {
                var accountDetail = new ChildAccountDetail(childAccount);
                if (buildSplitView || (!buildSplitView && accountDetail.IsInTerritory))
                {
                    relatedAccountDetails.Add(accountDetail);
                }
            }

            return relatedAccountDetails;
        }

        /// <summary>
        /// Set only in the constructor; both the Account property and the query's parent filter
        /// read it.
        /// </summary>
        private AccountDetail _account;
        private ObservableCollection<ITerritoryObject> _userTerritories;
        private RelayCommand<ChildAccountDetail> _addAccountCommand;
    }
}
