/*
 * Builds a lookup list that pairs each account from the summaries fetch with its child accounts,
 * filters it by search text, sorts it by header column and passes the chosen row to the caller's
 * handler. On Loaded, LoadData sets the two header columns from metadata, GetData fills
 * DataLookup, and the list is bound to FilteredResult or DataLookup. ProcessSearchTextChange
 * refills FilteredResult and SortColumn reorders it, and header taps change the sort column.
 * Selection may first pass a do-not-call check before SelectedData is set and the handler runs.
 * mainData is the state all these steps share: DataLookup holds every row, FilteredResult the
 * current view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Windows.UI.Popups;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using static SeltaVo.ViewModel.LookupDataFetcher;

namespace SeltaVo.View.Controls
{
    public sealed partial class LookupControlAcctLocation : UserControl
    {
        public GenLookupData SelectedData { get; set; }

        /// <summary>
        /// Holds the header settings, the full row set (DataLookup) and the current view
        /// (FilteredResult), and serves as DataContext for the control and its header grid.
        /// </summary>
        MainData mainData = new();

        private bool _checkDoNotCall;
        /// <summary>
        /// Called with the chosen row as sender, or with null to clear the caller's selection after
        /// a blocked pick.
        /// </summary>
        private RoutedEventHandler actionSelect;
        /// <summary>
        /// Resolved from the service locator when the control is constructed, so a provider must
        /// already be registered by then.
        /// </summary>
        private IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Loading is deferred to the Loaded event, and checkDoNotCall decides whether
        /// ExtractSelectedData runs the do-not-call check.
        /// </summary>
        public LookupControlAcctLocation(RoutedEventHandler actionSelect, bool checkDoNotCall)
        {
            InitializeComponent();
            this.actionSelect = actionSelect;
            _checkDoNotCall = checkDoNotCall;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData();
        }

        private void LoadData()
        {
            // Parent Child Name
            string parentChildNameLabel = _metadataProvider.GetObjectFieldLabel(
                "parent_child_name__v",
                "child_account__v",
                "Parent Child Name");
            mainData.HeaderData.Column0.ColLabel = parentChildNameLabel;
            mainData.HeaderData.Column0.Enabled = true;
            mainData.HeaderData.Column0.Alignment = HorizontalAlignment.Left;
            mainData.HeaderData.Column0.Width = new GridLength(2, GridUnitType.Star);

            // Account Identifier
            global::Metadata.SeltaVo.Metadata.VaultObject.Field childAccountIdentifierField = _metadataProvider.GetObjectField(
                "child_account_identifier__v", "child_account__v", true);
            // A null field collapses Column1 to zero width, leaving only Column0 visible;
            // HasAccessAccountIdentifier repeats this lookup, so row values for that column stay
            // empty too.
            if (childAccountIdentifierField == null)
            {
                // Hide when not found
                mainData.HeaderData.Column1.ColLabel = string.Empty;
                mainData.HeaderData.Column1.Enabled = false;
                mainData.HeaderData.Column1.Width = new GridLength(0);
            }
            else
            {
                mainData.HeaderData.Column1.ColLabel = childAccountIdentifierField.Label;
                mainData.HeaderData.Column1.Enabled = true;
                mainData.HeaderData.Column1.Alignment = HorizontalAlignment.Left;
                mainData.HeaderData.Column1.Width = new GridLength(2, GridUnitType.Star);
            }

            // 기본 정렬 열
            mainData.HeaderData.SetSortColumn(0, false);
            // GetData clears FilteredResult, so the ItemsSource assignment below falls back to the
            // full DataLookup.
            GetData(); // 데이터 초기화
            this.DataContext = mainData;
            this.gridHeader.DataContext = mainData;

            // 검색 결과가 없으면 전체 결과 보여줌
            this.itemListView.ItemsSource = this.GetFilteredData();
        }

        /// <summary>
        /// With forcedToFilter true, FilteredResult is returned even when empty, so a search
        /// without matches shows an empty list. Otherwise an empty FilteredResult yields
        /// DataLookup. For example, three rows with no filter show all three rows.
        /// </summary>
        private ObservableCollection<GenLookupData> GetFilteredData(bool forcedToFilter = false)
        {
            if (forcedToFilter)
            {
                return this.mainData.FilteredResult;
            }

            return this.mainData.FilteredResult.Count > 0 ? this.mainData.FilteredResult : this.mainData.DataLookup;
        }

        private void ColumnHeader_Tapped(object sender, TappedRoutedEventArgs e)
        {
            var col = sender as TortenexSunriseHeader;

            if (col != null)
            {
                // The grid column of the tapped header becomes the sort index; it must match the
                // position in DataHeader and the index GetSortData expects.
                var colSort = Grid.GetColumn(col);
                mainData.HeaderData.SetSortColumn(colSort, true);
                SortColumn();
            }
        }

        private void ExtractSelectedData(GenLookupData data)
        {
            if (data != null)
            {
                bool allowAdd = true;
                if (_checkDoNotCall)
                {
                    // A non-null message means the account is blocked, and the row is not taken.
                    var message = AccountUtils.CheckAndGetDoNotCallAccountMessage(data.Account.id);
                    if (message != null)
                    {
                        allowAdd = false;
                        // The warning is shown and the handler is called with null, so
                        // SelectedData keeps its earlier value.
                        new ScrollableDialogBox(message.Title, message.Content).ShowWarning();
                        // unselect search result
                        actionSelect(null, null);
                    }
                }

                if (allowAdd)
                {
                    SelectedData = data;
                    actionSelect(data, null);
                }
            }
        }

        /// <summary>
        /// FilteredResult is cleared first, so each early return below shows the full DataLookup
        /// through GetFilteredData.
        /// </summary>
        public void ProcessSearchTextChange(string searchString)
        {
            this.mainData.FilteredResult.Clear();

            // Whitespace is trimmed before the checks, so "  a " counts as one character.
            searchString = searchString.Trim();

            // Since initially, search text box is empty,
            // show everything
            if (string.IsNullOrEmpty(searchString))
            {
                this.itemListView.ItemsSource = this.GetFilteredData();
                return;
            }

            // 입력문자가 2글자 이상일 때 조회, 영문이 아닌 경우는 1글자 허용
            if (searchString.Length < 2 && !AppConst.CjkRegex.IsMatch(searchString))
            {
                // A one-character string that AppConst.CjkRegex does not match, such as "a", does
                // not filter the list; the full list stays shown.
                this.itemListView.ItemsSource = this.GetFilteredData();
                return;
            }

            // The query is lazy and is only run by the loop that copies the matches into
            // FilteredResult.
            IEnumerable<GenLookupData> resultFilter = mainData.DataLookup.Where(x => IsMatchingSearchCriteria(x, searchString));
            foreach (var v in resultFilter)
            {
                this.mainData.FilteredResult.Add(v);
            }

            // Forcing the filtered view shows an empty list when nothing matches. SortColumn then
            // applies the current header sort and does nothing for an empty list.
            this.itemListView.ItemsSource = this.GetFilteredData(true);
            SortColumn();
        }

        private bool IsMatchingSearchCriteria(GenLookupData lookup, string searchText)
        {
            if (lookup != null)
            {
                // Each test is a case-insensitive substring match. A null ChildAccount, Account or
                // field makes that test a null int?, and null >= 0 is false. Searching "kim"
                // matches a row whose name__v is "Kim Lee".
                return lookup.ChildAccount?.parent_child_name__v?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0
                       || lookup.ChildAccount?.child_name__v?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0
                       || lookup.ChildAccount?.child_account_identifier__v?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0
                       || lookup.ChildAccount?.child_furigana__v?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0
                       || lookup.ChildAccount?.child_account_search_lastfirst__v?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0
                       || lookup.Account?.account_search_firstlast__v?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0
                       || lookup.Account?.account_search_lastfirst__v?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0
                       || lookup.Account?.name__v?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0
                       || lookup.Account?.formatted_name__v?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0
                       || lookup.ChildAccount?.parent_name__v?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0
                       || lookup.ChildAccount?.parent_account_identifier__v?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0
                       || lookup.ChildAccount?.parent_furigana__v?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds DataLookup from scratch and also clears FilteredResult, so any previous search
        /// view is dropped.
        /// </summary>
        public void GetData()
        {
            mainData.DataLookup.Clear();
            mainData.FilteredResult.Clear();
            _metadataProvider.IsControlOnLayout("call2__v",
                                                objectTypeId: null,
                                                "account_sample_status__v");

            var accountWithAddress = DataFetcher.GetAccountsSummaries();
            var childAccountDict = new Dictionary<string, List<MChildAccount>>();
            if (TortenexSettings.EnableChildAccount)
            {
                // 사용자가 접근할 수 있는 account의 id와 mobile id
                var accountIds = new HashSet<string>(accountWithAddress.Select(x => x.MAcct.id).ToList());
                // The set holds both id and mobile_id__v values, so the child account search gets
                // either form of account key.
                var accountMobileIds = new HashSet<string>(accountWithAddress.Select(x => x.MAcct.mobile_id__v).ToList());
                accountIds.UnionWith(accountMobileIds);

                //Child Account 조회해서
                childAccountDict = MChildAccount.SearchChildAccounts(accountIds);

            }
            //이것저것붙여서  GenLookupData 만들기 ㅋ
            var allGenLookupData = new ObservableCollection<GenLookupData>();
            foreach (var account in accountWithAddress)
            {
                // Only the account's id is used as the dictionary key, and an account with no
                // entry adds no row. With EnableChildAccount false the dictionary stays empty, so
                // the list is empty.
                if (childAccountDict.ContainsKey(account.MAcct.id))
                {
                    // child_account가 있을 경우
                    foreach (var childAccount in childAccountDict[account.MAcct.id])
                    {
                        var item = PopuplateAddressAndLocation(account.MAcct, childAccount);
                        allGenLookupData.Add(item);
                    }

                }


            }
            // Rows are added in ascending parent_child_name__v order, which gives the list its
            // starting order before any header sort.
            foreach (var item in allGenLookupData.OrderBy(x => x.ChildAccount.parent_child_name__v))
            {
                mainData.DataLookup.Add(item);
            }
        }

        /// <summary>
        /// childAccount is dereferenced right away, so a row always needs one. Value0 and Value1
        /// feed header columns 0 and 1.
        /// </summary>
        private GenLookupData PopuplateAddressAndLocation(MAccount account, MChildAccount childAccount = null)
        {
            var genData = new GenLookupData();
            genData.Account = account;
            genData.ChildAccount = childAccount;
            genData.Value0.Data = genData.ChildAccount.parent_child_name__v;
            // The identifier metadata is looked up again for each row, and the value is blanked
            // when the field is not found.
            genData.Value1.Data = HasAccessAccountIdentifier() ? genData.ChildAccount.child_account_identifier__v : string.Empty;

            return genData;
        }

        private void SortColumn()
        {
            // Nothing is sorted when the list shows a collection of another type or an empty one.
            if (!(this.itemListView.ItemsSource is ObservableCollection<GenLookupData>) || (this.itemListView.ItemsSource as ObservableCollection<GenLookupData>).Count() == 0)
            {
                return;
            }

            // Adopting what the list shows lets a header tap sort the full DataLookup as well as a
            // search result.
            this.mainData.FilteredResult = this.itemListView.ItemsSource as ObservableCollection<GenLookupData>;
            var colSort = mainData.HeaderData.SortColumnIndex;
            // A negative index means no column is selected for sorting, and the list is left as it
            // is.
            if (colSort >= 0)
            {
                if (mainData.HeaderData.DataHeader[colSort].IsSortAscending)
                {
                    var x = GetFilteredData(true)
                                     .OrderBy(x => x.GetSortData(colSort))
                                     .ThenBy(x => x.GetSecondarySortData());

                    // The sorted rows go into a new collection that is bound again, so the list
                    // shows the new order.
                    mainData.FilteredResult = new(x);
                    this.itemListView.ItemsSource = this.GetFilteredData(true);
                }
                else
                {
                    // Only the primary key is reversed; the secondary key stays ascending in both
                    // branches.
                    var x = GetFilteredData(true)
                                     .OrderByDescending(x => x.GetSortData(colSort))
                                     .ThenBy(x => x.GetSecondarySortData());
                    mainData.FilteredResult = new(x);
                    this.itemListView.ItemsSource = this.GetFilteredData(true);
                }
            }
        }

        private void LookupSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when the selection is cleared, for example after ItemsSource is
            // replaced; that case is ignored.
            if (sender is ListView view && view.SelectedIndex != -1)
            {
                ExtractSelectedData(view.SelectedItem as GenLookupData);
            }
        }

        /// <summary>
        /// This is the same lookup as LoadData, so row values and the header's Column1 agree on
        /// whether the identifier is shown.
        /// </summary>
        private bool HasAccessAccountIdentifier()
        {
            return _metadataProvider.GetObjectField(
                "child_account_identifier__v", "child_account__v", true) != null;
        }
    }
}
