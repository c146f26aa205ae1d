/*
 * Builds a searchable, multi-select list of account summaries whose ids are not in a given list,
 * checked against an approved-email limit. VMAccountSearch wraps each summary in a
 * VMAccountSearchItem and keeps them all in a master list. It exposes a filtered view that is
 * rebuilt whenever SearchText changes. Selection lives on each item, so after selections change,
 * UpdateSelectedCount must run to refresh SelectedCount, EnableAdd and the button text. Reading
 * EnableAdd also sets or clears Error, depending on whether existing plus selected accounts exceed
 * the maximum. Cleanup empties the view and drops each item's lookup data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.Utils;

namespace SeltaVo.ViewModel.Email
{
    using System.Collections.ObjectModel;
    using CommonServiceLocator;
    using Tortenex.CrmDesktop.Common.Extensions;
    using Tortenex.CrmDesktop.Logging;
    using SeltaVo.ViewModel.Common;

    public class VMAccountSearch : TortenexObservableObject
    {
        /// <summary>
        /// Resolved from the service locator when the view model is created; it supplies the
        /// account__v labels and the identifier field check.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Count of ids passed to the constructor, taken once; EnableAdd adds it to SelectedCount
        /// for the limit check.
        /// </summary>
        private int _initialAccounts;
        /// <summary>
        /// Format string whose {0} placeholder StrAddSelected fills with SelectedCount.
        /// </summary>
        private string _msgAddSelected;
        /// <summary>
        /// Master list that holds the selection state; filtering never removes items from it, so
        /// selections hidden by a filter still count.
        /// </summary>
        private List<VMAccountSearchItem> _allAccounts = new List<VMAccountSearchItem>();
        /// <summary>
        /// The empty-search path refills this same instance, while a non-empty search replaces it
        /// with a new collection and raises FilteredItems.
        /// </summary>
        private ObservableCollection<VMAccountSearchItem> _filteredItems = new ObservableCollection<VMAccountSearchItem>();
        private string _searchText = string.Empty;

        public VMAccountSearch(List<string> existingIds)
        {
            this._msgAddSelected = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MA_ADD_SELECTED, MessageCatalogConstants.MSG_CAT_IPAD, "Add Selected ({0})");
            this._initialAccounts = existingIds.Count;
            // Skips every summary whose account id is already in existingIds, so the user cannot
            // add it again.
            var accts = LookupDataFetcher.DataFetcher.GetAccountsSummaries().Where(x => !existingIds.Contains(x.MAcct.id));
            this._allAccounts.Clear();
            foreach (var acct in accts)
            {
                this._allAccounts.Add(new VMAccountSearchItem(acct));
            }
            // Starts with every account visible; SelectedCount is not recomputed here and stays 0.
            RunFilter(string.Empty);
        }

        public ObservableCollection<VMAccountSearchItem> FilteredItems => this._filteredItems;

        public string SearchText
        {
            get => this._searchText;
            set
            {
                // An unchanged value returns early, so the filter does not run again.
                if(this._searchText == value) return;
                this._searchText = value;
                RaisePropertyChanged("SearchText");
                RunFilter(this._searchText);
            }
        }

        private int _selectedCount;
        public int SelectedCount
        {
            get => this._selectedCount;
            // Each assignment also notifies EnableAdd and SelectedBackColor, so bindings that
            // depend on the count re-read them.
            private set
            {
                this._selectedCount = value;
                RaisePropertyChanged("SelectedCount");
                RaisePropertyChanged("EnableAdd");
                RaisePropertyChanged("SelectedBackColor");
            }
        }

        private string _error = null;
        public string Error
        {
            get => this._error;
            set
            {
                this._error = value;
                RaisePropertyChanged("Error");
            }
        }

        public string LocationLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_LOCATION, MessageCatalogConstants.MSG_CAT_CALENDAR, "Location");

        public string AddressLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_ADDRESS, MessageCatalogConstants.MSG_CAT_TABLET, "Address");

        public string SearchLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SEARCH, MessageCatalogConstants.MSG_CAT_COMMON, "Search");

        public string NameLabel => this._metadataProvider.GetObjectField("name__v", "account__v", true)?.Label;

        public string IdentifierLabel => this._metadataProvider.GetObjectField("account_identifier__v", "account__v", true).Label;

        public string Title => this._metadataProvider.GetDescribeObjectResult("account__v")?.LabelPlural;

        /// <summary>
        /// True only when the account__v metadata defines an account_identifier__v field.
        /// </summary>
        public bool ShowAccountIdentifier => this._metadataProvider.GetObjectField("account_identifier__v", "account__v", true) != null;

        /// <summary>
        /// Allow addition when at least 1 account is selected and it does not exceed the max
        /// </summary>
        public bool EnableAdd
        {
            get
            {
                //At least 1 account must be selected
                if (this.SelectedCount == 0) return false;
                // With a maximum of 50, 45 existing plus 6 selected gives 51, so the check fails
                // and Error is set; 44 plus 6 gives 50, which passes.
                var totalAccounts = this._initialAccounts + this.SelectedCount;
                if (ApprovedEmailUtils.MaxNumberEmailClients < totalAccounts)
                {
                    // The getter has side effects: each read sets or clears Error, so the message
                    // follows whatever EnableAdd last reported.
                    this.Error = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_APPROVED_EMAIL_LIMIT, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Email can be sent to no more than 50 Accounts.");
                    return false;
                }

                this.Error = null;
                return true;
            }
        }

        public string CancelLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");

        /// <summary>
        /// With the default format and 3 selected accounts this yields "Add Selected (3)".
        /// </summary>
        public string StrAddSelected => string.Format(this._msgAddSelected, this.SelectedCount);

        /// <summary>
        /// Get selected accounts from all accounts.
        /// </summary>
        /// <returns>Selected accounts.</returns>
        public List<VMAccountSearchItem> SelectedAccounts()
        {
            // Reads the master list rather than the filtered view, so accounts hidden by the
            // current search are still returned.
            return this._allAccounts.Where(x => x.Selected).ToList();
        }

        /// <summary>
        /// Run the filter.
        /// </summary>
        /// <param name="filterString">Filter with given string.</param>
        public void RunFilter(string filterString)
        {
            if(string.IsNullOrEmpty(filterString))
            {
                // Reuses the same collection, so bound views update through collection events;
                // SelectedCount is not recomputed on this branch.
                this.FilteredItems.Clear();
                foreach(var item in this._allAccounts)
                {
                    this.FilteredItems.Add(item);
                }
            }
            else
            {
                // Name and FormattedName match anywhere in the text, but address fields match only
                // as a prefix, ignoring case under the current culture; "spring" matches the name
                // "Old Springs Clinic" and the city "Springfield", but not the city "West
                // Springfield".
                this._filteredItems = new ObservableCollection<VMAccountSearchItem>(this._allAccounts.Where(d =>
                    d.Name.IndexOf(filterString, StringComparison.CurrentCultureIgnoreCase) >= 0 ||
                    d.FormattedName.IndexOf(filterString, StringComparison.CurrentCultureIgnoreCase) >= 0 ||
                    (d.Address.name__v != null && d.Address.name__v.StartsWith(filterString, StringComparison.CurrentCultureIgnoreCase)) ||
                    (d.Address.state_province__v != null && d.Address.state_province__v.StartsWith(filterString, StringComparison.CurrentCultureIgnoreCase)) ||
                    (d.Address.city_cda__v != null && d.Address.city_cda__v.StartsWith(filterString, StringComparison.CurrentCultureIgnoreCase)) ||
                    (d.Address.postal_code_cda__v != null && d.Address.postal_code_cda__v.StartsWith(filterString, StringComparison.CurrentCultureIgnoreCase))));

                // A new collection instance was assigned, so bindings must be told to re-read the
                // property.
                this.RaisePropertyChanged("FilteredItems");
                this.UpdateSelectedCount();
            }
        }

        /// <summary>
        /// Update the selected count.
        /// </summary>
        public void UpdateSelectedCount()
        {
            // Counts selections across all accounts, not only the visible ones.
            this.SelectedCount = this._allAccounts.Count(x => x.Selected);
            this.RaisePropertyChanged("StrAddSelected");
            this.RaisePropertyChanged("EnableAdd");
        }

        /// <summary>
        /// Reset the selection
        /// </summary>
        public void CancelSelection()
        {
            // Clears every account, including those hidden by the current filter.
            foreach (var acct in this._allAccounts)
            {
                acct.Selected = false;
            }
            this.UpdateSelectedCount();
        }

        public void HandleCtrlAForListView()
        {
            // With no search text, the toggle covers all accounts; otherwise it covers only the
            // accounts in the filtered view.
            if (string.IsNullOrEmpty(SearchText))
            {
                ToggleSelection(_allAccounts);
            }
            else
            {
                ToggleSelection(FilteredItems);
            }
            UpdateSelectedCount();
        }

        private void ToggleSelection(IEnumerable<VMAccountSearchItem> items)
        {
            // If every item is already selected, all are deselected; otherwise all are selected.
            // For example, 3 items with 1 selected become 3 selected, and a second press clears
            // them. An empty sequence leaves nothing to change.
            var allSelected = items.All(item => item.Selected);
            foreach (var item in items)
            {
                item.Selected = !allSelected;
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();

            // Empties the view first so no bound item is shown after its lookup is dropped below.
            this.FilteredItems.Clear();
            foreach (var acct in this._allAccounts)
            {
                acct.CleanUp();
            }
        }
    }

    /// <summary>
    /// Item for VMAccountSearch.
    /// </summary>
    public class VMAccountSearchItem : TortenexObservableObject
    {
        private LookupData _lookup;
        private bool _isSelected;
        /// <summary>
        /// Fallback so Address never returns null, letting the filter check individual address
        /// fields without testing the address itself.
        /// </summary>
        private MAddress _emptyAddress = new MAddress();

        public VMAccountSearchItem(LookupData lookup)
        {
            this._lookup = lookup;
        }

        /// <summary>
        /// Is selected.
        /// </summary>
        public bool Selected
        {
            get => this._isSelected;
            set
            {
                this._isSelected = value;
                RaisePropertyChanged("Selected");
            }
        }

        /// <summary>
        /// Formatted account name.
        /// </summary>
        public string FormattedName => this._lookup.AcctFormattedName;

        /// <summary>
        /// Account name.
        /// </summary>
        public string Name => this._lookup.MAcct.name__v;

        /// <summary>
        /// Account id.
        /// </summary>
        public string Id => this._lookup.MAcct.id;

        /// <summary>
        /// Account icon.
        /// </summary>
        public Microsoft.UI.Xaml.Media.Imaging.BitmapImage Icon => this._lookup.Icon;

        /// <summary>
        /// Account identifier.
        /// </summary>
        public string Identifier => this._lookup.MAcct.account_identifier__v;

        /// <summary>
        /// Location.
        /// </summary>
        public string Location => this._lookup.PreferredLocation;

        /// <summary>
        /// Formatted address.
        /// </summary>
        public string FormattedAddress => this._lookup.PreferredAddress;

        /// <summary>
        /// Show account identifier.
        /// </summary>
        public bool ShowIdentifier => this._lookup.IsShowIdentifier;

        /// <summary>
        /// Address.
        /// </summary>
        public MAddress Address => this._lookup.MAddr ?? this._emptyAddress;

        /// <summary>
        /// Cleanup.
        /// </summary>
        public void CleanUp()
        {
            // After this, every property that reads the lookup throws, so an item must not be
            // bound or read once cleaned up.
            this._lookup = null;
        }

    }
}
