/*
 * Caches, per view key, the collection of accounts shown for an account view, and loads each
 * collection the first time the indexer reads it. A key is registered with Add, and a null
 * collection there acts as a placeholder. Reading such a key finds the MyAccountsView with that
 * ViewId. It builds the view's accounts either from the view's own account query or from the
 * parent accounts in its child-account data, and then stores them. After each load, the account
 * list items read from the local store at construction are merged into the lists they name, taking
 * the account objects from the "All Accounts" entry. Setup swaps the view and account sources
 * without touching collections already loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using SeltaVo.Model;
using SeltaVo.ViewModel.MyAccounts;

namespace SeltaVo.ViewModel.MedicalEvent
{
    internal class AccountViewListCache
    {
        /// <summary>
        /// Maps a view key to its account collection; a null value marks a key that is registered
        /// but not yet loaded, which GetViewItems fills on first read.
        /// </summary>
        private readonly Dictionary<string, ObservableCollection<VMManageAttendees.AccountViewItem>> _accountListContainer;
        /// <summary>
        /// Read once in the constructor; Setup does not reload these items.
        /// </summary>
        private readonly List<MAccountListItem> _localAcctListItems;
        private List<MyAccountsView> _allAcctViews;
        /// <summary>
        /// Pool that every view list draws from; the lists hold these same instances, matched by
        /// AccountId.
        /// </summary>
        private List<VMManageAttendees.AccountViewItem> _allAccounts;


        public AccountViewListCache(List<MyAccountsView> allAcctViews, List<VMManageAttendees.AccountViewItem> allAccounts)
        {
            _accountListContainer = new Dictionary<string, ObservableCollection<VMManageAttendees.AccountViewItem>>();
            _allAcctViews = allAcctViews ?? new List<MyAccountsView>();
            _allAccounts = allAccounts ?? new List<VMManageAttendees.AccountViewItem>();
            // Construction runs a data-service query, so creating the cache reads the local
            // account_list_item__v records; a null result becomes an empty list.
            _localAcctListItems = GetLocalData() ?? new List<MAccountListItem>();
        }

        public AccountViewListCache()
            : this(null, null) { }

        public ObservableCollection<VMManageAttendees.AccountViewItem> this[string key]
        {
            // Reading a key can trigger a load and change the cache; the result is never null, and
            // an unregistered key gets a new empty collection that is not stored.
            get { return GetViewItems(key); }
        }

        public void Add(string viewKey, ObservableCollection<VMManageAttendees.AccountViewItem> data)
        {
            if (string.IsNullOrEmpty(viewKey))
                return;
            // Overwrites any existing entry; passing null resets the key so the next read loads it
            // again.
            _accountListContainer[viewKey] = data;
        }

        private MyAccountsView GetAssocatedView(string viewKey)
        {
            if (!string.IsNullOrEmpty(viewKey))
            {
                // First view whose ViewId equals the key, or null when none matches.
                return _allAcctViews.FirstOrDefault(x => x.ViewId == viewKey);
            }
            return null;
        }

        private List<MAccountListItem> GetLocalData()
        {
            var dataService = Repository.DataServiceFactory.GetInstance();
            dataService.ObjectName = "account_list_item__v";
            dataService.SelectFields = new HashSet<string>();
            // Selects one column per declared property of MAccountListItem, so the query's columns
            // follow that class's properties.
            foreach (var field in typeof(MAccountListItem).GetTypeInfo().DeclaredProperties)
                dataService.SelectFields.Add(field.Name);
            dataService.Execute();
            var result = dataService.GetSObjects();
            return result == null ? null : result.Cast<MAccountListItem>().ToList();
        }


        /// <summary>
        /// Finds each local item's account__v in the "All Accounts" collection and appends that
        /// same object to the list named by account_list__v. An account already present by
        /// AccountId is not added again. A null list is left unchanged, because the
        /// null-conditional Any yields null rather than false.
        /// </summary>
        private void UpdateItem_Account_List_vod()
        {
            //Following the logic of updating account_list__vs, update account_list_item__v to account_list__v
            foreach (var item in _localAcctListItems)
            {
                //if account_list__v is one of the path
                if (_accountListContainer.ContainsKey(item.account_list__v))
                {
                    //Search all account in "All Account":
                    var account = _accountListContainer["All Accounts"]?.FirstOrDefault(x => x.AccountId == item.account__v);
                    if (account != null)
                    {
                        if (_accountListContainer[item.account_list__v]?.FirstOrDefault(x => x.AccountId == item.account_list__v) == null)
                        {
                            //Add the account to account list
                            if (_accountListContainer[item.account_list__v]?.Any(x => x.AccountId == account.AccountId) == false)
                                _accountListContainer[item.account_list__v].Add(account);
                        }
                    }
                }
            }
        }


        private ObservableCollection<VMManageAttendees.AccountViewItem> getAccountsForView(MyAccountsView view)
        {
            var accounts = new ObservableCollection<VMManageAttendees.AccountViewItem>();
            var myAccounts = new VMAccounts(view);
            var accountData = myAccounts.GetAccounts(true);
            // An empty view result returns an empty collection without building the id lookup.
            if (accountData.Count == 0)
                return accounts;
            var accountIdsForView =
                               accountData.ToList().Select(x => x.Account.id).ToList();
            var sortedAccounts = new Dictionary<string, VMManageAttendees.AccountViewItem>();
            foreach (var acct in _allAccounts)
            {
                // Id lookup over the pool; if two items share an AccountId, the later one wins.
                sortedAccounts[acct.AccountId] = acct;
            }
            var filteredAccounts = new List<VMManageAttendees.AccountViewItem>();
            foreach (var acctId in accountIdsForView)
            {
                // Ids returned by the view that have no item in the pool are dropped.
                if (sortedAccounts.ContainsKey(acctId))
                    filteredAccounts.Add(sortedAccounts[acctId]);
            }
            // Distinct removes repeats because a repeated id resolves to the same instance. For
            // example, view ids B, A, B, X with X absent from the pool give B, A, B, then B, A,
            // which are then ordered by DisplayName.
            foreach (var item in filteredAccounts.Distinct().OrderBy(x => x.DisplayName).ToList())
            {
                accounts.Add(item);
            }
            return accounts;
        }

        private ObservableCollection<VMManageAttendees.AccountViewItem> getParentAccountsForView(MyAccountsView view)
        {
                    var parentAccounts = new ObservableCollection<VMManageAttendees.AccountViewItem>();
                    // SkipSavePreferences is set only around the child-data fetch and is cleared
                    // right after it.
                    var viewToUse = new VMAccounts(view){SkipSavePreferences = true};
                    var parentChildAccountMap = viewToUse.GetChildAccountsData(true);
                    viewToUse.SkipSavePreferences = false;
                    if (parentChildAccountMap.Count > 0)
                    {
                        // Takes the parent account id of every parent-child entry, so the list
                        // holds parents, not children.
                        var accountIdsForView = parentChildAccountMap.Select(x => x.parent_account__vr).ToList().Select(x => x.Account.id).ToList();
                        // Keeps the pool's order and any duplicates in it, and applies no sorting,
                        // unlike getAccountsForView.
                        foreach (var account in _allAccounts.Where(x => accountIdsForView.Contains(x.AccountId)).ToList())
                        {
                            parentAccounts.Add(account);
                        }
                    }
                    return parentAccounts;
        }

        private ObservableCollection<VMManageAttendees.AccountViewItem> GetViewItems(string viewKey)
        {
            if (_accountListContainer.ContainsKey(viewKey))
            {
                var viewItem = _accountListContainer[viewKey];
                // A non-null collection counts as loaded and is returned as it is, even when
                // empty.
                if (viewItem != null)
                    return viewItem;
                var view = GetAssocatedView(viewKey);
                if (view != null)
                {
                    // A child-account view loads only when the event child-account switch is on.
                    // With the switch off, such a view falls through to the empty result and its
                    // entry stays null, so every read tries again.
                    if (SeltaVo.ConnectedMode.EMSwitches.IsEventChildAccountEnabled() && view.IsChildAccountView)
                    {
                        _accountListContainer[viewKey] = getParentAccountsForView(view);
                        // The merge runs after the new list is stored, because it finds its target
                        // lists by key in the container.
                        UpdateItem_Account_List_vod();
                        return _accountListContainer[viewKey];
                    }
                    if (!view.IsChildAccountView)
                    {
                        _accountListContainer[viewKey] = getAccountsForView(view);
                        UpdateItem_Account_List_vod();
                        return _accountListContainer[viewKey];
                    }
                }
            }

            // Unregistered keys, null-valued keys with no matching view, and child-account views
            // with the switch off all end here.
            return new ObservableCollection<VMManageAttendees.AccountViewItem>();
        }

        public void Setup(IEnumerable<MyAccountsView> views, IEnumerable<VMManageAttendees.AccountViewItem> allAccounts)
        {
            // Copies the inputs into new lists; collections already loaded keep their old contents
            // until their key is re-added with null or removed.
            _allAcctViews = views != null ? views.ToList() : new List<MyAccountsView>();
            _allAccounts = allAccounts != null ? allAccounts.ToList() : new List<VMManageAttendees.AccountViewItem>();
        }

        public IEnumerable<KeyValuePair<string, ObservableCollection<VMManageAttendees.AccountViewItem>>> GetAllViewsItems()
        {
            // Returns a new dictionary, so adding or removing keys in it does not affect the
            // cache, but its values are the cached collections themselves.
            return _accountListContainer.ToDictionary(x => x.Key, x => x.Value);
        }

        public void Remove(string viewId)
        {
            // Empty or missing ids are ignored.
            if (!string.IsNullOrEmpty(viewId) && _accountListContainer.ContainsKey(viewId))
                _accountListContainer.Remove(viewId);
        }
    }
}
