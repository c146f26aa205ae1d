/*
 * Backs the accounts screen: it sorts account rows by the active header column, rebuilds the
 * grouped list of account views with their row counts, loads the user's territories and every
 * descendant territory from the local SQLite database, and keeps an "all" pseudo-territory entry
 * at the top of the territory choices. The dictionary _userTerritories (id to name) and the bound
 * DataTerritories collection are filled together by InitUserTerritories. UpdateAllTerrList and
 * UpdateTerritoryAllKeyValue then edit both in place, so they work on whatever InitUserTerritories
 * last loaded. Whenever these methods reselect a territory internally they set
 * _isUpdateTerAllKeyValue around the SelectedDataTerritory assignment. The rest are lazily created
 * relay commands that read SelectedAccount or the selected list items and navigate to a record
 * screen or open a record-type flyout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using SQLite;
using Windows.ApplicationModel.Core;
using Windows.System;
using SeltaVo.Database;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.Messengers;
using SeltaVo.Views;
using Vanara.Extensions;
using SeltaVo.Controls;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Models.Database;
using Tortenex.CrmDesktop.Services.QueryHelpers.SearchParameters;
using Tortenex.CrmDesktop.ViewModels;
using Tortenex.CrmDesktop.VqlAnalyzer.Models;
using SeltaVo.ViewModel.MyAccounts;
using Microsoft.UI.Xaml.Controls;
using CommunityToolkit.Mvvm.Input;
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.Universal;
using CommunityToolkit.WinUI.UI.Controls;
using SeltaVoData.Repository;
using Microsoft.UI.Xaml.Data;
using SeltaVo.ViewModel.Core;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CommonServiceLocator;

namespace SeltaVo.ViewModel {
    public partial class VMAccounts : ViewModelBase {
        
        /// <summary>
        /// HeaderData records the requested column and sort direction, using _pageStateCache and
        /// the toggle flag, and returns the header it picked. The rows are sorted only when that
        /// header exists and its metadata is valid. The result is a new list ordered by the primary
        /// sort value, with the secondary value breaking ties.
        /// </summary>
        List<AccountDetail> SortList(List<AccountDetail> list, String column, bool toggleSortOrder)
        {
            HeaderColumn headerColumn = HeaderData.SetSortColumn(column, toggleSortOrder, _pageStateCache);
            if (headerColumn != null && headerColumn.IsMetadataValid)
            {
                if (HeaderData.SortAscendingPrimary)
                {
                    // Only the primary key's direction follows SortAscendingPrimary. The secondary
                    // key is ascending in both branches, so rows that tie keep a fixed order
                    // whichever way the primary runs.
                    return new List<AccountDetail>(list.OrderBy(x => HeaderData.GetSortValuePrimary(x)).ThenBy(x => HeaderData.GetSortValueSecondary(x)));
                }
                else
                {
                    return new List<AccountDetail>(list.OrderByDescending(x => HeaderData.GetSortValuePrimary(x)).ThenBy(x => HeaderData.GetSortValueSecondary(x)));
                }
            }

            // When no valid header is found, the caller gets back the same list instance,
            // unsorted, and no copy is made.
            return list;
        }

        /// <summary>
        /// Rebuilds DataViews as up to three sections: account views, child account views and
        /// account lists. A section gets a title entry only when it has at least one item. A second
        /// pass then builds a view definition and a row count for every entry that is not a title.
        /// </summary>
        async Task InitAccountViews() {
            GetUserInfoResult userInfo = MetadataProvider.GetUserInfo();
            if (userInfo == null) return;
            List<MyAccountsView> lstAccountViews = await GetMyAccountsViewList.GetAccountViewList(userInfo, MetadataProvider.DoesFieldExist<view__v>("source__v"));
            // The collection is cleared only after the awaited fetch returns, so the old views
            // stay visible while the new ones load.
            DataViews.Clear();

            // We need to insert a Title for the Table/Records list
            if (lstAccountViews != null && lstAccountViews.Count > 0) {
                DataViews.Add(MyAccountsView.CreateTitleView(AccountViewsText));
            }

            // Add all Account Views we retrieved
            foreach (MyAccountsView v in lstAccountViews) {
                DataViews.Add(v);

            }

            // Child Accounts have their own list of views
            List<MyAccountsView> childAccountViews = GetMyAccountsViewList.GetChildAccountViewList(userInfo);
            if (childAccountViews.Count > 0) {
                DataViews.Add(MyAccountsView.CreateTitleView(ChildAccountViewsText));

                foreach (MyAccountsView v in childAccountViews) {
                    DataViews.Add(v);
                }
            }

            // Add Lists
            List<MyAccountsView> lstAccountLists = GetMyAccountsViewList.GetAcctList(userInfo);
            if (lstAccountLists != null && lstAccountLists.Count > 0) {
                DataViews.Add(MyAccountsView.CreateTitleView(ListsText));

                foreach (MyAccountsView v in lstAccountLists) {
                    DataViews.Add(v);
                }
            }

            // A fresh token source is created for this pass. The loop checks it before each count,
            // so a cancellation skips the counts that remain and leaves those views with whatever
            // RowCount they already had.
            _cancellationTokenSource = new CancellationTokenSource();
            // Need to fetch row counts for the new way we need view definition columns to render rows
            foreach (MyAccountsView v in DataViews) {
                // Title entries exist only as section headers and have no definition or count.
                if (!v.IsTitle) {
                    // Create the View definition
                    v.InitAccountViewDefn();

                    // Also, fetch and set the RowCount member. Then ListView will set the attribute text (1 record(s)/2 record(s))
                    if (!v.IsTitle && !_cancellationTokenSource.IsCancellationRequested) {
                        // Each count runs synchronously on this path, one view after another, so
                        // the time this takes grows with the number of views.
                        v.RowCount = GetDataRowCount(v.ViewDefn, _cancellationTokenSource.Token);
                    }
                }
            }
        }

        /// <summary>
        /// Resets and refills the territory state. _userOwnedTerritories gets one id/name pair per
        /// row of the owned-territories query. _userTerritories gets "all" first (unless disabled),
        /// then each owned territory followed by its descendants, keyed by id with its name.
        /// DataTerritories is then filled from _userTerritories. If there is no user info, all
        /// three stay empty, with no "all" entry either.
        /// </summary>
        private void InitUserTerritories() {
            _userOwnedTerritories.Clear();
            _userTerritories.Clear();
            DataTerritories.Clear();
            
            GetUserInfoResult userInfo = MetadataProvider.GetUserInfo();
            if (userInfo == null) {
                return;
            }

            // "all" is added before any territory id so that it is the first key.
            if (!DISABLE_ALL_ACCOUNTS) {
                _userTerritories.Add("all", MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MYACCOUNTS_ALLACCOUNTS, MessageCatalogConstants.MSG_CAT_MYACCOUNTS, "All Accounts", System.Array.Empty<string>()));
            }

            // Get User Owned Territories
            SQLiteConnectionWithLock connection = DbFunc.NewPooledConn;
            // The using declaration holds the connection lock until the method returns. Both
            // queries and every recursive child lookup below run on this one locked connection,
            // which is why the overload that takes a connection is called instead of the one that
            // takes its own pooled connection.
            using var connectionLock = connection.Lock(false);
            List<string> territoryIds = new List<string>();
            SQLiteCommand command = connection.CreateCommand();
            command.CommandText = RepoTerritory.QueryService.GetUserTerrtoriesOrderedQueryText();
            SQLiteDataReader reader = null;
            try {
                reader = command.ExecuteReader();
                int idIndex = reader.GetOrdinal("id");
                int terrIdIndex = reader.GetOrdinal(RepoTerritory.QueryService.GetTerritoryIdFieldName());
                int nameIndex = reader.GetOrdinal("name__v");
                while (reader.Read())
                {
                    // The first time an owned id is seen, its descendants are appended depth-first
                    // right after it, so each parent comes before its subtree. Example: owned T1
                    // has children T2 and T3, and T2 has child T4; if the child query returns T2
                    // before T3, the list becomes T1, T2, T4, T3.
                    String terrId = reader.VGetString(terrIdIndex);
                    if (!territoryIds.Contains(terrId))
                    {
                        territoryIds.Add(terrId);
                        getChildTerritories(connection, terrId, ref territoryIds);
                    }
                    // This runs for every row read, so an id that appears on several rows is added
                    // to _userOwnedTerritories more than once, even though it was expanded only
                    // once above.
                    _userOwnedTerritories.Add(new KeyValuePair<string, string>(terrId, reader.VGetString(nameIndex)));
                }
            } catch (System.Exception) { } finally {
                // The reader is closed whether or not the loop threw. Ids gathered before an
                // exception are kept and used by the steps below.
                if (reader != null) {
                    reader.Close();
                    reader.Dispose();
                    reader = null;
                }
            }

            // Builds a comma-separated list of quoted ids for the IN-style query, doubling any
            // single quote. Example: ids A and O'B become 'A','O''B'. A null id appends nothing
            // between its quotes.
            StringBuilder terrIds = new StringBuilder();
            foreach (String terrId in territoryIds)
            {
                if (terrIds.Length > 0)
                {
                    terrIds.Append(",");
                }
                terrIds.Append("'").Append(terrId?.Replace("'", "''")).Append("'");
            }      
            Dictionary<string, string> tempTerritories = new Dictionary<string, string>();
            // With no ids collected, the name lookup is skipped and tempTerritories stays empty,
            // so only "all" (if enabled) survives.
            if (terrIds.Length > 0)
            {
                // The same command object is reused with new text. It is disposed only after both
                // queries.
                command.CommandText = RepoTerritory.QueryService.GetTerritoriesByIdsQryText(terrIds.ToString());
                reader = null;
                try
                {
                    reader = command.ExecuteReader();
                    int idIndex = reader.GetOrdinal("id");
                    int nameIndex = reader.GetOrdinal("name__v");
                    while (reader.Read())
                    {
                        // Dictionary.Add throws on a repeated id. The catch then ends the read,
                        // keeping the names loaded up to that row.
                        tempTerritories.Add(reader.VGetString(idIndex), reader.VGetString(nameIndex));
                    }
                }
                catch (System.Exception) { }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                        reader = null;
                    }
                }
            }
            command.Dispose();
            // Walking territoryIds rather than tempTerritories keeps the parent-then-subtree order
            // from the first pass. Ids that have no name row are dropped, and ContainsKey stops an
            // id from being added twice.
            foreach (String id in territoryIds)
            {
                if (tempTerritories.ContainsKey(id) && !_userTerritories.ContainsKey(id))
                {
                    _userTerritories.Add(id, tempTerritories[id]);
                }
            }

            if (_userTerritories.Count == 0 && !DISABLE_ALL_ACCOUNTS) {
                _userTerritories.Add("all", MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MYACCOUNTS_ALLACCOUNTS, MessageCatalogConstants.MSG_CAT_MYACCOUNTS, "All Accounts", System.Array.Empty<string>()));
            }

            // DataTerritories is filled from _userTerritories, so the two hold the same entries.
            foreach (KeyValuePair<string, string> item in _userTerritories) {
                DataTerritories.Add(new MyKeyValue(item.Key, item.Value));
            }
        }

        /// <summary>
        /// Decides whether the "all" entry belongs in the lists. It is removed when a view
        /// definition is active and ShouldShowAll is false, and added back otherwise. Removal
        /// happens only when more than one entry exists, so a lone "all" is never removed.
        /// DataTerritories is checked only at index 0, because "all" is kept at the top.
        /// </summary>
        private void UpdateAllTerrList() {
            bool changed = false;

            if (_viewDefn != null && !ShouldShowAll) {
                if (_userTerritories.Count > 1 && _userTerritories.ContainsKey("all")) {
                    _userTerritories.Remove("all");
                    changed = true;
                }

                // DataTerritories needs its own check: after an earlier
                // UpdateTerritoryAllKeyValue, it can hold "all" when _userTerritories does not, or
                // the other way round.
                if (DataTerritories != null && DataTerritories.Count > 1 && DataTerritories[0].Key.Equals("all")) {
                    DataTerritories.RemoveAt(0);
                    changed = true;
                }
            } else {
                // The dictionary side honours DISABLE_ALL_ACCOUNTS. The bound list below is gated
                // by ShouldShowAll instead, and it inserts only when the first entry is not
                // already "all".
                if (!_userTerritories.ContainsKey("all") && !DISABLE_ALL_ACCOUNTS) {
                    _userTerritories.Add("all", _allTerrValue);
                    changed = true;
                }

                bool addToTop = false;
                if (DataTerritories != null && DataTerritories.Count > 0) {
                    if (!DataTerritories[0].Key.Equals("all")) {
                        addToTop = true;
                    }
                } else {
                    addToTop = true;
                }

                if (addToTop && ShouldShowAll) {
                    DataTerritories.Insert(0, new MyKeyValue("all", _allTerrValue));
                    changed = true;
                }
            }

            // The selection is fixed only if something changed. Example: the user had "all"
            // selected, a view definition arrives with ShouldShowAll false, and "all" is removed;
            // the selection then moves to the first real territory. The flag lets the
            // SelectedDataTerritory setter tell this internal reselect apart from a user choice.
            // For any other territory, only a change notification is raised so the binding
            // refreshes.
            if (changed) {
                if (_selectedDataTerritory == null) {
                    SelectedDataTerritory = DataTerritories[0];
                } else if (_selectedDataTerritory.Key.Equals("all")) {
                    _isUpdateTerAllKeyValue = true;
                    SelectedDataTerritory = DataTerritories[0];
                    _isUpdateTerAllKeyValue = false;
                } else
                    this.RaisePropertyChanged(nameof(VMAccounts.SelectedDataTerritory));
            }
        }

        /// <summary>
        /// Swaps the label of the top "all" entry to _allLocValue for child accounts or
        /// _allTerrValue otherwise. It does this by removing the entry and reinserting a new one at
        /// index 0, and it reinserts only when ShouldShowAll is true, so otherwise the entry is
        /// simply dropped. It acts only when the first entry is "all" and something is selected.
        /// When the label already matches, the list is left alone.
        /// </summary>
        private void UpdateTerritoryAllKeyValue() {
            if (!DISABLE_ALL_ACCOUNTS) {
                if (DataTerritories.Count > 0 && DataTerritories[0].Key.Equals("all") && SelectedDataTerritory != null) {
                    _isUpdateTerAllKeyValue = true;
                    // The selected key is captured before the entry is removed, so the code can
                    // still tell afterwards whether "all" had been chosen.
                    string selected = SelectedDataTerritory.Key;

                    // If we need to override the default "All Accounts"  string with "All Locations", do it now
                    if (IsChildAccount && !DataTerritories[0].Value.Equals(_allLocValue)) {
                        DataTerritories.RemoveAt(0);
                        if (ShouldShowAll) {
                            DataTerritories.Insert(0, new MyKeyValue("all", _allLocValue));
                        }

                        // Restore the selected value if "all"
                        if (selected.Equals("all") && DataTerritories.Count > 0) {
                            // If "all" had been chosen, the selection moves to the new first
                            // entry. That is the relabelled "all", or the first territory when
                            // "all" was not reinserted.
                            SelectedDataTerritory = DataTerritories[0];
                        }
                    } else if (!IsChildAccount && !DataTerritories[0].Value.Equals(_allTerrValue)) {
                        DataTerritories.RemoveAt(0);
                        if (ShouldShowAll) {
                            DataTerritories.Insert(0, new MyKeyValue("all", _allTerrValue));
                        }

                        // Restore the selected value if "all"
                        if (selected.Equals("all") && DataTerritories.Count > 0) {
                            SelectedDataTerritory = DataTerritories[0];
                        }
                    }

                    _isUpdateTerAllKeyValue = false;
                }
            }
        }

        /// <summary>
        /// Convenience overload that takes a pooled connection and holds its lock for the whole
        /// recursive walk. It returns true only if the given territory has at least one direct
        /// child row.
        /// </summary>
        private bool getChildTerritories(string territoryId, ref List<string> childTerritories)
        {
            bool found = false;
            SQLiteConnectionWithLock connection = DbFunc.NewPooledConn;
            using (connection.Lock(false))
            {
                found = getChildTerritories(connection, territoryId, ref childTerritories);
            }
            return found;
        }

        /// <summary>
        /// Depth-first walk over the child query, appending each descendant id (column 0) to the
        /// shared list. The Contains check stops a territory from being visited twice, which also
        /// ends recursion if the data loops back on itself. Because List.Contains scans the whole
        /// list, the cost grows with the square of the territory count. The return value reports
        /// only whether this level returned any row, including rows already in the list.
        /// </summary>
        private bool getChildTerritories(SQLiteConnection conn, string territoryId, ref List<string> childTerritories)
        {
            SQLiteCommand command = conn.CreateCommand();
            command.CommandText = RepoTerritory.QueryService.GetChildTerritoriesQueryText(territoryId);
            SQLiteDataReader reader = null;
            bool foundChild = false;
            try
            {
                reader = command.ExecuteReader();
                while (reader.Read())
                {
                    foundChild = true;
                    string childTerritoryId = reader.VGetString(0);
                    if (!childTerritories.Contains(childTerritoryId))
                    {
                        childTerritories.Add(childTerritoryId);
                        getChildTerritories(conn, childTerritoryId, ref childTerritories);
                    }
                }
            }
            catch (System.Exception) { }
            finally
            {
                // This runs in finally, so the command and reader are released even when the query
                // or a nested call throws.
                command.VDispose(reader);

            }
            return foundChild;
        }

        /// <summary>
        /// Same locking wrapper as the id variant, but it collects territory names.
        /// </summary>
        private bool getChildTerritoriesNames(string territoryId, ref List<string> childTerritories)
        {
            bool found = false;
            SQLiteConnectionWithLock connection = DbFunc.NewPooledConn;
            using (connection.Lock(false))
            {
                found = getChildTerritoriesNames(connection, territoryId, ref childTerritories);
            }
            return found;
        }

        /// <summary>
        /// Collects names (column 1) but recurses by id (column 0), and removes duplicates by name.
        /// So if two different territories share a name, the second one is neither added nor
        /// expanded, and its subtree is missing from the result. Failures are logged instead of
        /// being silently dropped.
        /// </summary>
        private bool getChildTerritoriesNames(SQLiteConnection conn, string territoryId, ref List<string> childTerritories)
        {
            SQLiteCommand command = conn.CreateCommand();
            command.CommandText = RepoTerritory.QueryService.GetChildTerritoriesQueryText(territoryId);
            SQLiteDataReader reader = null;
            bool foundChild = false;
            try
            {
                reader = command.ExecuteReader();
                string childTerritoryId = null;
                string childTerritoryName = null;
                while (reader.Read())
                {
                    foundChild = true;
                    childTerritoryId = reader.VGetString(0);
                    childTerritoryName = reader.VGetString(1);                   
                    if (!childTerritories.Contains(childTerritoryName))
                    {
                        childTerritories.Add(childTerritoryName);
                        getChildTerritoriesNames(conn, childTerritoryId, ref childTerritories);
                    }
                }
            }
            catch (Exception e) { Logger.WriteException("getChildTerritoriesNames", e); }
            finally
            {
                command.VDispose(reader);
            }
            return foundChild;
        }
        
        /// <summary>
        /// Resolved from the service locator on first use and cached in _metadataProvider for the
        /// life of this view model.
        /// </summary>
        Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider MetadataProvider
        {
            get
            {
                if (_metadataProvider == null)
                {
                    _metadataProvider = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
                }
                return _metadataProvider;
            }
        }

        /// <summary>
        /// Resolved lazily and cached in the same way as MetadataProvider.
        /// </summary>
        Tortenex.CrmDesktop.Common.Interfaces.Services.ITortenexAccountSettingsProvider TortenexSettingsProvider
        {
            get
            {
                if (_tortenexSettingsProvider == null)
                {
                    _tortenexSettingsProvider = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Services.ITortenexAccountSettingsProvider>();
                }
                return _tortenexSettingsProvider;
            }
        }

        /// <summary>
        /// Each command below is created on first access and cached in its backing field, so
        /// bindings always get the same instance.
        /// </summary>
        public RelayCommand RegisterCallButtonCommand
        {
            get { return _registerCallButtonCommand ?? (_registerCallButtonCommand = new RelayCommand(OnRegisterCallButtonClicked)); }
        }

        /// <summary>
        /// Opens a new call for the selected account unless the account has a do-not-call message,
        /// in which case only that dialog is shown. The record type is the default call type for
        /// the account's own object type. Both type lookups run before the check, even when the
        /// dialog branch ends up not using them.
        /// </summary>
        private void OnRegisterCallButtonClicked()
        {
            AccountDetail selectedData = SelectedAccount as AccountDetail;
            if (selectedData != null && _navigationService != null)
            {
                Windows.UI.Popups.MessageDialog dlg = AccountUtils.CheckAndGetDoNotCallAccountMessage(selectedData.Account.id);
                string accountTypeId = MetadataProvider.GetObjectTypeIdByApi(selectedData.Account.AccountType, "account__v", Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.None);
                string parentObjRecordTypeId = MetadataProvider.GetDefaultCallObjectTypeId(accountTypeId);
                if (dlg == null)
                {
                    // The selected account is passed through the navigation service as well as in
                    // the field defaults below.
                    _navigationService.AddParameter("Selected Account", selectedData);
                    var fields = new Dictionary<string, object>();
                    fields.Add("account__v", selectedData.Account.id);
                    if (selectedData.ChildAccount != null)
                    {
                        // For a child account row, the location default comes from the child
                        // record's parent_account__v.
                        fields.Add("Default_Location_Account", selectedData.ChildAccount.parent_account__v);
                    }
                    VMBase vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "call2__v", parentObjRecordTypeId, eObjectState.ADD, fields);
                    _navigationService.Navigate("call2__v", vm);
                }
                else
                {
                    AccountUtils.ShowDoNotCallMessageDialog(dlg);
                }
            }
        }

        public RelayCommand EditAccountButtonCommand
        {
            get { return _editAccountButtonCommand ?? (_editAccountButtonCommand = new RelayCommand(OnEditAccountButtonClicked)); }
        }

        /// <summary>
        /// In child-account mode, with a child record present, the child_account__v record is
        /// edited without a record type. Otherwise the parent account is edited using its own
        /// object_type__v.
        /// </summary>
        private void OnEditAccountButtonClicked()
        {
            AccountDetail selectedData = SelectedAccount as AccountDetail;
            if (selectedData != null && _navigationService != null)
            {
                VMBase vm;
                if (IsChildAccount && selectedData.ChildAccount != null)
                {
                    vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(selectedData.ChildAccount.id, "child_account__v", null, eObjectState.EDIT, null);
                    _navigationService.Navigate("child_account__v", vm);
                }
                else
                {
                    vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(selectedData.Account.id, "account__v", selectedData.Account.object_type__v, eObjectState.EDIT, null);
                    _navigationService.Navigate("account__v", vm);
                }
            }
        }

        public RelayCommand ViewAccountButtonCommand
        {
            get { return _viewAccountButtonCommand ?? (_viewAccountButtonCommand = new RelayCommand(OnViewAccountButtonClicked)); }
        }

        /// <summary>
        /// Follows the same child-versus-account choice as the edit command, but opens the record
        /// in VIEW state.
        /// </summary>
        private void OnViewAccountButtonClicked()
        {
            AccountDetail selectedData = SelectedAccount as AccountDetail;
            if (selectedData != null && _navigationService != null)
            {
                VMBase vm;
                if (IsChildAccount && selectedData.ChildAccount != null)
                {
                    vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(selectedData.ChildAccount.id, "child_account__v", null, eObjectState.VIEW, null);
                    _navigationService.Navigate("child_account__v", vm);
                }
                else
                {
                    vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(selectedData.Account.id, "account__v", selectedData.Account.object_type__v, eObjectState.VIEW, null);
                    _navigationService.Navigate("account__v", vm);
                }
            }
        }

        public RelayCommand AccountHierarchyButtonCommand
        {
            get { return _accountHierarchyButtonCommand ?? (_accountHierarchyButtonCommand = new RelayCommand(OnAccountHierarchyButtonClicked)); }
        }

        /// <summary>
        /// Builds the same VIEW-state account view model as the view command, but navigates to the
        /// hierarchy screen key instead of the record key.
        /// </summary>
        private void OnAccountHierarchyButtonClicked()
        {
            AccountDetail selectedData = SelectedAccount as AccountDetail;
            if (selectedData != null && _navigationService != null)
            {
                VMBase vm;
                vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(selectedData.Account.id, "account__v", selectedData.Account.object_type__v, eObjectState.VIEW, null);
                _navigationService.Navigate("AccountHierarchy", vm);
            }
        }

        public RelayCommand NewOrderButtonCommand
        {
            get { return _newOrderButtonCommand ?? (_newOrderButtonCommand = new RelayCommand(OnNewOrderButtonClicked)); }
        }

        /// <summary>
        /// Both the record type (the account's DefaultOrderType) and the field defaults come from
        /// the account model held by the selected row.
        /// </summary>
        private void OnNewOrderButtonClicked()
        {
            AccountDetail selectedData = SelectedAccount as AccountDetail;
            if (selectedData != null && _navigationService != null)
            {
                _navigationService.Navigate("order__v", ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "order__v", selectedData.Account.DefaultOrderType.id, eObjectState.ADD, selectedData.Account.GetNewOrderParameters()));
            }
        }

        public RelayCommand NewInvMonButtonCommand
        {
            get { return _newInvMonButtonCommand ?? (_newInvMonButtonCommand = new RelayCommand(OnNewInvMonButtonClicked)); }
        }

        /// <summary>
        /// Reloads the account by id as MAccount to build the inventory-monitoring defaults. The
        /// record type is taken from their object_type__v entry when that entry is a string, and is
        /// null otherwise.
        /// </summary>
        private void OnNewInvMonButtonClicked()
        {
            AccountDetail selectedData = SelectedAccount as AccountDetail;
            if (selectedData != null && _navigationService != null)
            {
                var parameters = (DataServiceUtils.GetObjectFromId("account__v", selectedData.Account.id) as MAccount).GetNewIMParameters();
                object recordTypeIdObj = null;
                string recordTypeId = null;
                if (parameters.TryGetValue("object_type__v", out recordTypeIdObj))
                {
                    recordTypeId = recordTypeIdObj as string;
                }
                _navigationService.Navigate("inventory_monitoring__v", ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "inventory_monitoring__v", recordTypeId, eObjectState.ADD, parameters));
            }
        }

        public RelayCommand<Microsoft.UI.Xaml.Controls.Button> AddToListButtonCommand
        {
            get { return _addToListButtonCommand ?? (_addToListButtonCommand = new RelayCommand<Microsoft.UI.Xaml.Controls.Button>(OnAddToListButtonClicked, CanAddToListButtonEnabled)); }
        }

        /// <summary>
        /// Acts on the multi-selection rather than SelectedAccount. With nothing selected it shows
        /// a message; in create-new-list mode it builds the list straight away; otherwise it shows
        /// the add-to-list control. The two notifications at the end are raised on every call,
        /// including when the guard fails.
        /// </summary>
        private void OnAddToListButtonClicked(Microsoft.UI.Xaml.Controls.Button btn)
        {
            IList<AccountDetail> selectedDatas = ItemListViewSelectedItems;
            if (selectedDatas != null && _navigationService != null && btn != null)
            {
                if (selectedDatas.Count == 0)
                {
                    SeltaVo.View.Controls.TortenexMessageOK.ShowMessage( MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_NO_ACCOUNTS_SELECTED, MessageCatalogConstants.MSG_CAT_TABLET, "No accounts are selected.", System.Array.Empty<string>()), btn);
                }
                else if (_createNewListCreateBtnClicked)   // always create new list to copy over
                {
                    // The new list takes the current view's name and icon.
                    CreateNewAccountListWithAccountsSelected(SelectedDataView.ViewName, SelectedDataView.Icon);
                }
                else   // need to show add to list, which holds create new 
                {
                    DisplayAddToListCtrl = true;
                }
            }  // end if (selectedDatas...)
            this.RaisePropertyChanged(nameof(VMAccounts.DataAcctList));
            this.RaisePropertyChanged(nameof(IsAccountListEditable));
        }

        /// <summary>
        /// Enabled only when list items may be created and at least one row is selected. With
        /// CommunityToolkit's RelayCommand, this check runs again only when NotifyCanExecuteChanged
        /// is raised.
        /// </summary>
        private bool CanAddToListButtonEnabled(Microsoft.UI.Xaml.Controls.Button btn)
        {
            return MetadataProvider.CanCreate("account_list_item__v", true) && ItemListViewSelectedItems != null && ItemListViewSelectedItems.Count > 0;
        }

        public RelayCommand<Microsoft.UI.Xaml.Controls.Button> MedInqButtonCommand
        {
            get { return _medInqButtonCommand ?? (_medInqButtonCommand = new RelayCommand<Microsoft.UI.Xaml.Controls.Button>(OnMedInqButtonClicked)); }
        }

        /// <summary>
        /// Accepts either row type: a ChildAccountDetail is reduced to its child_account__vr
        /// detail, so the inquiry is tied to that detail's account id. The flyout is built closed,
        /// anchored above the button, and handed to the RecordTypeSelector together with the field
        /// defaults.
        /// </summary>
        private void OnMedInqButtonClicked(Microsoft.UI.Xaml.Controls.Button btn)
        {
            if (SelectedAccount != null)
            {
                AccountDetail account = null;
                if (SelectedAccount is AccountDetail)
                {
                    account = SelectedAccount as AccountDetail;
                }
                else if (SelectedAccount is ChildAccountDetail)
                {
                    account = (SelectedAccount as ChildAccountDetail).child_account__vr;
                }

                if (account != null)
                {
                    Dictionary<string, object> fields = new Dictionary<string, object>();
                    fields.Add("SObjName", "medical_inquiry__v");
                    fields.Add("account__v", account.Account.id);
                    SeltaVo.View.Controls.TortenexFlyout flyout = new SeltaVo.View.Controls.TortenexFlyout()
                    {
                        IsOpen = false,
                        Placement = Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Top,
                        PlacementTarget = btn,

                    };
                    flyout.Content = new SeltaVo.View.Controls.RecordTypeSelector(flyout, fields, Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.Create);
                }
            }
        }

        public RelayCommand<Microsoft.UI.Xaml.Controls.Button> MedInsightButtonCommand
        {
            get { return _medInsightButtonCommand ?? (_medInsightButtonCommand = new RelayCommand<Microsoft.UI.Xaml.Controls.Button>(OnMedInsightButtonClicked)); }
        }

        /// <summary>
        /// Same flow as the inquiry command for medical insights, except that it returns early when
        /// no button is passed.
        /// </summary>
        private void OnMedInsightButtonClicked(Microsoft.UI.Xaml.Controls.Button btn)
        {
            if (btn == null || SelectedAccount == null)
                return;

            AccountDetail account = null;
            if (SelectedAccount is AccountDetail detail)
            {
                account = detail;
            }
            else if (SelectedAccount is ChildAccountDetail childAccountDetail)
            {
                account = childAccountDetail.child_account__vr;
            }

            if (account != null)
            {
                Dictionary<string, object> fields = new(){
                    { "SObjName", "medical_insight__v" },
                    { "account__v", account.Account.id }
                };
                SeltaVo.View.Controls.TortenexFlyout flyout = new SeltaVo.View.Controls.TortenexFlyout()
                {
                    IsOpen = false,
                    Placement = Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Top,
                    PlacementTarget = btn,
                };
                flyout.Content = new SeltaVo.View.Controls.RecordTypeSelector(flyout, fields, Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.Create);
            }
        }

        public RelayCommand<Microsoft.UI.Xaml.Controls.Button> RemoveFromListButtonCommand
        {
            get { return _removeFromListButtonCommand ?? (_removeFromListButtonCommand = new RelayCommand<Microsoft.UI.Xaml.Controls.Button>(OnRemoveFromListButtonClicked, RemoveFromListButtonEnabled)); }
        }

        /// <summary>
        /// Disabled in create-new-list mode. Otherwise it needs the current view to be an account
        /// list, delete permission on list items, and at least one selected row.
        /// </summary>
        private bool RemoveFromListButtonEnabled(Microsoft.UI.Xaml.Controls.Button btn)
        {
            if (_createNewListCreateBtnClicked)
                return false;

            return SelectedDataView.IsList && MetadataProvider.CanDelete("account_list_item__v") && ItemListViewSelectedItems != null && ItemListViewSelectedItems.Count > 0;
        }
    }
}
