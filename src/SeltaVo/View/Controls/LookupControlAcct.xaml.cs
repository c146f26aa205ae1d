/*
 * Shows a sortable, searchable list of accounts and passes the chosen account to a handler
 * supplied by the caller. On load, LoadData labels and sizes five header columns from the message
 * catalog and metadata. GetData then builds one GenLookupData row per account summary into
 * mainData.DataLookup. ProcessSearchTextChange fills mainData.FilteredResult, using either the
 * full-text search service or MAccount.SearchAccount, and GetFilteredData decides which of the two
 * collections the list shows. Tapping a header re-sorts whatever the list currently shows.
 * Clicking a link or selecting a row runs ExtractSelectedData, which applies the do-not-call check
 * and VerifySelection before it may open a selector and call actionSelect.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.View.Controls.CLM;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.CLM;
using Field = Metadata.SeltaVo.Metadata.VaultObject.Field;
using static SeltaVo.ViewModel.LookupDataFetcher;

namespace SeltaVo.View.Controls;

public sealed partial class LookupControlAcct
{
    #region Instance Properties

    public GenLookupData SelectedData { get; set; }

    public delegate void OnAccountSelectedDelegate();

    /// <summary>
    /// Returns an error message for an account that may not be chosen; a null or empty result lets
    /// the selection go through.
    /// </summary>
    public delegate string VerifySelectionDelegate(MAccount selectedAcct);

    public VerifySelectionDelegate VerifySelection { get; set; }

    public VMCLM VMCLM { get; set; }

    public bool IsRecordTypeSelectorEnabled { get; set; }

    public bool IsCallLocationSelectorEnabled { get; set; }

    public Popup ParentPopup { get; set; }

    #endregion


    #region Instance Variables

    /// <summary>
    /// When true, ExtractSelectedData asks AccountUtils for a do-not-call message before it accepts
    /// an account.
    /// </summary>
    private readonly bool _checkDoNotCall;
    /// <summary>
    /// Called with (null, null) when a selection is rejected, and with (data, null) when it is
    /// accepted, so the selected row arrives as the sender argument.
    /// </summary>
    private readonly RoutedEventHandler actionSelect;
    /// <summary>
    /// Resolved from the service locator on the first search that reaches the search step, then
    /// reused.
    /// </summary>
    private IFullTextSearch _fts;

    #endregion


    #region Constructor

    public LookupControlAcct(RoutedEventHandler actionSelect, bool checkDoNotCall)
    {
        InitializeComponent();
        // Both the control and the header grid bind to the same MainData, so header labels and
        // sort state set in LoadData show up in the header.
        DataContext = mainData;

        gridHeader.DataContext = mainData;

        this.actionSelect = actionSelect;
        _checkDoNotCall = checkDoNotCall;
    }

    #endregion


    #region XAML bindings

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // LoadData runs on every Loaded event; GetData clears both collections first, so a reload
        // rebuilds the rows instead of duplicating them.
        LoadData();
    }

    /// <summary>
    /// Holds the header columns, the full row set (DataLookup) and the current search or sort
    /// result (FilteredResult).
    /// </summary>
    private MainData mainData = new ();
    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

    #endregion


    #region Load Data

    private void LoadData()
    {
        var labelPrimary = MessageManager.getMessageCatalogWithDefault(
            MessageCatalogConstants.MSG_COMMON_NAME, MessageCatalogConstants.MSG_CAT_COMMON, "Name");
        var labelSecondary = MessageManager.getMessageCatalogWithDefault(
            MessageCatalogConstants.MSG_COMMON_LOCATION, MessageCatalogConstants.MSG_CAT_CALENDAR, "Location");
        var addressLabel = MessageManager.getMessageCatalogWithDefault(
            MessageCatalogConstants.MSG_TABLET_ADDRESS, MessageCatalogConstants.MSG_CAT_TABLET, "Address");

        mainData.HeaderData.Column0.ColLabel = labelPrimary;
        mainData.HeaderData.Column0.Enabled = true;
        mainData.HeaderData.Column0.Alignment = HorizontalAlignment.Left;
        // Columns 0, 1, 2 and 4 each take an equal two-star share of the width; column 3 is fixed
        // at 24 pixels for the sample-status symbol.
        mainData.HeaderData.Column0.Width = new GridLength(2, GridUnitType.Star);

        mainData.HeaderData.Column1.ColLabel = labelSecondary;
        mainData.HeaderData.Column1.Enabled = true;
        mainData.HeaderData.Column1.Alignment = HorizontalAlignment.Left;
        mainData.HeaderData.Column1.Width = new GridLength(2, GridUnitType.Star);

        var accountIdentifier_f = _metadataProvider.GetObjectField("account_identifier__v", "account__v", true);
        // A null field means the account identifier is unavailable, so column 2 collapses to zero
        // width; HasAccessAccountIdentifier makes the same check so each row's Value2 stays empty
        // to match.
        if (accountIdentifier_f == null)
        {
            mainData.HeaderData.Column2.ColLabel = string.Empty;
            mainData.HeaderData.Column2.Enabled = false;
            mainData.HeaderData.Column2.Width = new GridLength(0);
        }
        else
        {
            mainData.HeaderData.Column2.ColLabel = accountIdentifier_f.Label;
            mainData.HeaderData.Column2.Enabled = true;
            mainData.HeaderData.Column2.Alignment = HorizontalAlignment.Left;
            mainData.HeaderData.Column2.Width = new GridLength(2, GridUnitType.Star);
        }

        mainData.HeaderData.Column3.ColLabel = " ";
        mainData.HeaderData.Column3.Enabled = true;
        mainData.HeaderData.Column3.Alignment = HorizontalAlignment.Left;
        mainData.HeaderData.Column3.Width = new GridLength(24);

        mainData.HeaderData.Column4.ColLabel = addressLabel;
        mainData.HeaderData.Column4.Enabled = true;
        mainData.HeaderData.Column4.Alignment = HorizontalAlignment.Left;
        mainData.HeaderData.Column4.Width = new GridLength(2, GridUnitType.Star);

        // Marks column 0 as the sort column; SortColumn is not called here, so rows keep the order
        // in which GetData added them.
        mainData.HeaderData.SetSortColumn(0, false);

        GetData();

        itemListView.ItemsSource = GetFilteredData();
    }

    /// <summary>
    /// Unforced, an empty FilteredResult falls back to the full DataLookup, so clearing a search
    /// shows every account. Forced, FilteredResult is returned even when empty, so a search with no
    /// matches shows an empty list rather than everything.
    /// </summary>
    private ObservableCollection<GenLookupData> GetFilteredData(bool forcedToFilter = false)
    {
        if (forcedToFilter)
        {
            return mainData.FilteredResult;
        }

        return (mainData.FilteredResult.Count > 0) ? mainData.FilteredResult : mainData.DataLookup;
    }

    #endregion


    #region Column Sort

    private void ColumnHeader_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
    {
        var headerControl = sender as TortenexSunriseHeader;
        if (headerControl != null)
        {
            // The header's grid column is used as the sort index, so each header must sit in the
            // column whose number matches the row value it sorts by.
            int index = Grid.GetColumn(headerControl);
            mainData.HeaderData.SetSortColumn(index, true);
            SortColumn();
        }
    }

    #endregion


    #region Element Click

    public void Link_Click(object sender, RoutedEventArgs e)
    {
        HyperlinkButton lookupLink = sender as HyperlinkButton;
        if (lookupLink != null)
        {
            // The row's data is taken from the link's DataContext, so the sender passed on is a
            // HyperlinkButton and the `sender as ListView` casts in ExtractSelectedData give null
            // on this path.
            ExtractSelectedData(lookupLink.DataContext as GenLookupData, lookupLink);
        }
    }

    private void ExtractSelectedData(GenLookupData data, FrameworkElement sender)
    {
        if (data != null)
        {
            bool callSelectLocJustNow = true;
            // A do-not-call account shows the warning, reports a rejection through actionSelect,
            // and skips the rest, leaving SelectedData unchanged.
            if(_checkDoNotCall)
            {
                var message = AccountUtils.CheckAndGetDoNotCallAccountMessage(data.Account.id);
                if(message != null)
                {
                    callSelectLocJustNow = false;
                    new ScrollableDialogBox(message.Title, message.Content).ShowWarning();
                    actionSelect(null, null);
                }
            }

            if(callSelectLocJustNow)
            {
                // Verification runs only after the do-not-call check passes; a non-empty message
                // blocks the selection.
                string errMsg = isSelectionVerified(data);
                if (!string.IsNullOrEmpty(errMsg))
                {
                    new ScrollableDialogBox("", errMsg).ShowWarning();

                    actionSelect(null, null);

                    return;
                }

                var callLocEnabled = CLMCallLocationSelector.IsCallLocationSelectorEnabled(data.Account, null);
                // The record-type selector takes priority; it receives the call-location result so
                // it can offer that step too, while the direct call-location selector is used only
                // when the record-type path does not apply.
                if (IsRecordTypeSelectorEnabled && CLMRecordTypeSelector.IsRecordTypeSelectorEnabled(data.Account.object_type__v))
                {
                    var recordTypeSelector = new CLMRecordTypeSelector(data.Account, VMCLM, ParentPopup, sender as ListView, true,
                        showCallLocationSelectorIfEnabled: callLocEnabled);
                }
                else if (IsCallLocationSelectorEnabled && callLocEnabled)
                {
                    // Carries the default call object type for the account's object type, plus the
                    // host objects the selector needs.
                    var args = new Dictionary<string, object>
                    {
                        {"object_type__v", _metadataProvider.GetDefaultCallObjectTypeId(data.Account.object_type__v)},
                        {"VMCLM", VMCLM},
                        {"ParentPopup", ParentPopup},
                        {"ParentListView", sender as ListView}
                    };
                    var callLocationSelectorTitle = new CLMCallLocationSelector(data.Account, args, null);
                }

                // Reached even after a selector is created, so the caller is notified immediately
                // with the chosen row.
                SelectedData = data;
                actionSelect(data, null);
            }
        }
    }

    #endregion


    #region SearchText Changed

    public async Task ProcessSearchTextChange(string searchString)
    {
        // Clearing first means every early return below shows either the full list (unforced) or
        // an empty result (forced).
        mainData.FilteredResult.Clear();

        if (string.IsNullOrEmpty(searchString))
        {
            itemListView.ItemsSource = GetFilteredData();
            return;
        }

        bool isCjk = AppConst.CjkRegex.IsMatch(searchString);
        // One-character non-CJK input is not searched and shows all rows; for example "a" shows
        // everything, while "ab" or a single CJK character is searched.
        if (searchString.Length < 2 && !isCjk)
        {
            itemListView.ItemsSource = GetFilteredData();
            return;
        }

        _fts = _fts ?? ServiceLocator.Current.GetInstance<IFullTextSearch>();
        var dataFound = Enumerable.Empty<GenLookupData>();
        // The full-text index is used only when advanced search is enabled and the index has
        // finished initializing; otherwise the local account search is used.
        if (TortenexSettings.IsAdvancedSearchEnabled && _fts.IsInitializationCompleted)
        {
            var ids = await _fts.FindMatchingAccountsAsync(searchString, false);
            if (ids == null || ids.Count() == 0)
            {
                itemListView.ItemsSource = GetFilteredData(true);
                return;
            }

            // Each search hit is a pair of ids, and a row matches when either id equals its
            // account id.
            dataFound = from x in mainData.DataLookup
                        where ids.Any(y => y.Item1 == x.Account.id || y.Item2 == x.Account.id)
                        select x;
        }
        else
        {
            var ids = MAccount.SearchAccount(searchString, isCjk, false, 0, false);
            if (ids == null || ids.Count() == 0)
            {
                itemListView.ItemsSource = GetFilteredData(true);
                return;
            }

            // Matching rows are those whose account id occurs within this comma-separated string
            // of the found ids.
            var allIds = StringUtils.ToCommaSeperated(ids);
            dataFound = from x in mainData.DataLookup where allIds.Contains(x.Account.id) select x;
        }

        foreach (var d in dataFound)
        {
            mainData.FilteredResult.Add(d);
        }

        itemListView.ItemsSource = GetFilteredData(true);
    }

    #endregion


    #region Custom functions

    public void GetData()
    {
        // Both collections are emptied so the list is rebuilt from the latest account summaries.
        mainData.DataLookup.Clear();
        mainData.FilteredResult.Clear();

        // Sample-status symbols are computed only when account_sample_status__v is on the call2__v
        // layout.
        var isSampleIndicatorShown = _metadataProvider.IsControlOnLayout("call2__v", null,
            "account_sample_status__v");

        var accountSummaries = DataFetcher.GetAccountsSummaries();

        //reverse linq for the child accounts
        var mapChildAccountsEntityReferenceId = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<SeltaVo.Model.MChildAccount>>();
        foreach(var acct in accountSummaries)
        {
            // An account with entries in the map gets one row per child account; otherwise it gets
            // a single row without a child.
            if(mapChildAccountsEntityReferenceId.ContainsKey(acct.MAcct.id))
            {
                foreach(var childAccount in mapChildAccountsEntityReferenceId[acct.MAcct.id])
                {
                    var data = PopuplateAddressAndLocation(acct.MAcct, acct.MAddr, acct.PreferredLocation, isSampleIndicatorShown, childAccount);
                    mainData.DataLookup.Add(data);
                }
            }
            else
            {
                mainData.DataLookup.Add(PopuplateAddressAndLocation(acct.MAcct, acct.MAddr, acct.PreferredLocation, isSampleIndicatorShown));
            }
        }
    }

    private GenLookupData PopuplateAddressAndLocation(MAccount account, MAddress address, string location,
        bool showSampleIndicator, MChildAccount childAccount = null)
    {
        GenLookupData rec = new GenLookupData();

        rec.Account = account;
        rec.Location = location;
        rec.Address = address;
        if(childAccount != null)
        {
            rec.ChildAccount = childAccount;
        }

        GetSampleStatus(rec, showSampleIndicator);

        // A missing formatted name becomes an empty string so the name column never binds to null.
        rec.Value0.Data = rec.Account.formatted_name__v ?? string.Empty;
        rec.Value1.Data = rec.Location;
        rec.Value2.Data = HasAccessAccountIdentifier() ? rec.Account.account_identifier__v : string.Empty;
        rec.Value3.Data = rec.SampleStatus;
        rec.Value3.ForegroundColor = rec.SampleStatusColor;
        // A row without an address shows an empty address column.
        rec.Value4.Data = (rec.Address != null) ? rec.Address.ToString() : string.Empty;
        return rec;
    }

    private void GetSampleStatus(GenLookupData rec, bool showSampleIndicator)
    {
        // A symbol is shown only when the indicator is enabled, the address sample_status__v field
        // is available and the row has an address; Valid gives a circle, Invalid a cross and
        // Pending a triangle.
        if (showSampleIndicator)
        {
            // Check if the Sample Status field is visible/editable via Vault Setting on Layout
            Field sampleStatus_f = _metadataProvider.GetObjectField("sample_status__v", "address__v", true);

            if (sampleStatus_f != null && rec.Address != null)
            {
                if(rec.Address.sample_status__v == "Valid")
                {
                    rec.SampleStatus = GenLookupData.ShapeCircle;
                    return;
                }
                else if (rec.Address.sample_status__v == "Invalid")
                {
                    rec.SampleStatus = GenLookupData.ShapeCross;
                    return;
                }
                else if (rec.Address.sample_status__v == "Pending")
                {
                    rec.SampleStatus = GenLookupData.ShapeTriangle;
                    return;
                }
            }
        }

        // Every other case, including any other status value, leaves the symbol empty.
        rec.SampleStatus = string.Empty;
    }

    private void SortColumn()
    {
        // Nothing is sorted when the list shows no rows or its source is not an
        // ObservableCollection.
        if (!(itemListView.ItemsSource is ObservableCollection<GenLookupData>) ||
           ((itemListView.ItemsSource as ObservableCollection<GenLookupData>)).Count() == 0)
        {
            return;
        }

        // The rows on screen, whether search results or the full list, become FilteredResult, so a
        // sort keeps the current filter.
        mainData.FilteredResult = itemListView.ItemsSource as ObservableCollection<GenLookupData>;
        int colSort = mainData.HeaderData.SortColumnIndex;
        if (colSort >= 0)
        {

            if (mainData.HeaderData.DataHeader[colSort].IsSortAscending)
            {
                // Rows with equal values in the sort column are ordered by their secondary sort
                // value, which stays ascending in both directions.
                var x = GetFilteredData(true).OrderBy(x => x.GetSortData(colSort)).ThenBy(x => x.GetSecondarySortData());


                mainData.FilteredResult = new ObservableCollection<GenLookupData>(x);

                itemListView.ItemsSource = GetFilteredData(true);
            }
            else
            {
                var x = GetFilteredData(true).OrderByDescending(x => x.GetSortData(colSort)).ThenBy(x => x.GetSecondarySortData());

                mainData.FilteredResult = new ObservableCollection<GenLookupData>(x);

                itemListView.ItemsSource = GetFilteredData(true);
            }
        }
    }

    private void LookupSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var listView = sender as ListView;
        // SelectedIndex is -1 when the selection is cleared, and that change is ignored.
        if (listView != null && listView.SelectedIndex != -1)
        {
            ExtractSelectedData(listView.SelectedItem as GenLookupData, listView);
        }
    }

    private string isSelectionVerified(GenLookupData selection)
    {
        // With no VerifySelection delegate set, the result stays null and every selection passes.
        string errString = null;
        if (VerifySelection != null)
        {
            errString = VerifySelection(selection.Account);
        }

        return errString;
    }

    private bool HasAccessAccountIdentifier()
    {
        return (_metadataProvider.GetObjectField("account_identifier__v", "account__v", true) != null);
    }

    #endregion
}
