/*
 * Provides a full-window control for searching accounts and adding them as attendees to a call
 * report, and reports when it is finished through the SearchCompleted event. Each text change in
 * the search box is checked, then passed through a shared SynchronizedAsync instance into
 * searchAccount. That method builds an account-type filter from the call report's account, its
 * group status or its attending location, and queries either the full-text search service or
 * MAccount.SearchAccount to fill the view model's Accounts list. Adding the selected accounts
 * first rejects duplicates and do-not-call accounts, then loads account details and appends new
 * attendees to the call report. Cancelling sets Cancelled before SearchCompleted is raised, so
 * handlers must check it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.CLM;
using SeltaVo.View.Controls;
using SeltaVo.Settings;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.UI;
using System.Threading.Tasks;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VAttendeeSearch : UserControl
    {
        /// <summary>
        /// Created in the constructor and used as the DataContext; every handler below relies on it
        /// being set.
        /// </summary>
        private VMAttendeeSearch vm;
        /// <summary>
        /// Set to true by the cancel button and by a background tap just before SearchCompleted is
        /// raised; addAttendee_SearchCompleted reads it on a nested instance to decide whether to
        /// take over that instance's selections.
        /// </summary>
        public bool Cancelled = false;
        private VMCLM _vmClm;
        private List<MAccount> _defaultInitialAccounts;
        private IFullTextSearch _fts = null;
        public delegate void BackButtonAction();
        public BackButtonAction BackButtonClick = null;
        /// <summary>
        /// Switches on CLM mode and multiple searches only when both vm and the new value are
        /// non-null; assigning null leaves both flags as they were.
        /// </summary>
        public VMCLM VmClm
        {
            set
            {
                _vmClm = value;
                
                if(null != vm && null != _vmClm)
                {
                    vm.IsClm = true;
                    AllowMultipleSearches = true;
                }
            }
        }
        /// <summary>
        /// When true, a new or empty search keeps selected rows and drops only unselected ones, so
        /// selections build up across several searches instead of being cleared.
        /// </summary>
        public bool AllowMultipleSearches { get; set; }
        public List<MAccount> DefaultInitialAccounts
        {
            // Creates an empty list on first read, and again after null has been assigned, so this
            // getter never returns null.
            get
            {
                if(_defaultInitialAccounts == null)
                {
                    _defaultInitialAccounts = new List<MAccount>();
                }
                return _defaultInitialAccounts;
            }
            set
            {
                _defaultInitialAccounts = value;
            }
        }
        /// <summary>
        /// Accounts taken over from a nested search in addAttendee_SearchCompleted, each recorded
        /// once.
        /// </summary>
        public List<VMAccountLookup> AddedAttendees
        {
            get
            {
                return _addedAttendees;
            }
        }

        public event EventHandler<EventArgs> SearchCompleted;

        /// <summary>
        /// Raised on account selection, on cancel, on a background tap and after attendees are
        /// added; subscribers tell these cases apart through Cancelled.
        /// </summary>
        private void OnSearchCompleted()
        {
            if(SearchCompleted != null)
            {
                SearchCompleted(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Returns a new list of the rows whose Selected flag is set at the time of the call.
        /// </summary>
        public List<VMAccountLookup> GetSelectedAccounts()
        {
            return vm.Accounts.Where(x => x.Selected).ToList();
        }

        readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        Utility.SynchronizedAsync _synchronizedAsync = new Utility.SynchronizedAsync();
        private List<VMAccountLookup> _addedAttendees = new List<VMAccountLookup>();
        /// <summary>
        /// Sizes the control to the current window bounds; the two mode flags are copied onto the
        /// view model only when at least one of them is true, otherwise the view model keeps its
        /// own defaults.
        /// </summary>
        public VAttendeeSearch(VMCallReport callReport, bool IsGroupUniqueSelectMode = false, bool IsAddAccountMode = false, bool DoNotShowBackBtn = false)
        {
            this.InitializeComponent();
            this.Width = App.Window.Bounds.Width;
            this.Height = App.Window.Bounds.Height;
            // Picking an account in the result list ends the search at once through
            // SearchCompleted.
            Accounts.AccountSelected += (object s, EventArgs e) =>
            {
                OnSearchCompleted();
            };
            vm = new VMAttendeeSearch(callReport, IsGroupUniqueSelectMode);
            vm.DoNotShowBackBtn = DoNotShowBackBtn;
            if (IsGroupUniqueSelectMode || IsAddAccountMode)
            {
                vm.IsGroupUniqueSelectMode = IsGroupUniqueSelectMode;
                vm.IsAddAccountMode = IsAddAccountMode;
            }
            DataContext = vm;
        }

        private void Cancel_Tapped(object sender, RoutedEventArgs e)
        {
            Cancelled = true;

            OnSearchCompleted();
        }
        
        private async void Search_TextChanged(object sender, EventArgs e)
        {
            string searchString;
            // With advanced search the text is used as typed; otherwise it is trimmed, so "  a "
            // becomes "a" and fails the two-character check below.
            if (SeltaVo.Settings.TortenexSettings.IsAdvancedSearchEnabled)
                searchString = (sender as SearchCtrl).SearchText;
            else
                searchString = (sender as SearchCtrl).SearchText.Trim();
            
            // An empty query leaves search mode; with multiple searches allowed, unselected rows
            // are dropped and the default initial accounts are shown again.
            if (searchString.Length == 0)
            {
                vm.InSearchStatus = false;
                if (AllowMultipleSearches)
                {
                    removeNonSelectedAccounts();
                    vm.ShowDefaultInitialAccounts(DefaultInitialAccounts);
                }
                vm.UpdateHitCount(false);
                return;
            }
            else
            {
                vm.InSearchStatus = true;
                bool cjk = AppConst.CjkRegex.IsMatch(searchString);

                // Non-CJK text needs at least two characters, while a single character matching
                // AppConst.CjkRegex is searched. For "a" the error is set and the earlier results
                // stay on screen.
                if (searchString.Length < 2 && !cjk)
                {
                    vm.Error = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_ENTER_2_CHARS, MessageCatalogConstants.MSG_CAT_TABLET);
                    return;
                }
                else
                {
                    vm.Error = String.Empty;
                }
                await _synchronizedAsync.Execute(() => searchAccount(searchString, cjk));
                vm.UpdateHitCount(true);
            }
        }

        /// <summary>
        /// Loads all active users, keeps those for which IsSearchHit matches the space-split words
        /// (for example "ann lee" gives "ann" and "lee"), and stops scanning once 50 hits are
        /// collected.
        /// </summary>
        private void searchUser(string searchString, bool isCJK)
        {
            vm.Users.Clear();
            if (String.IsNullOrEmpty(searchString))
            {
                return;
            }

            IDataService ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "user__sys";
            ds.ResultType = typeof(VMUser);
            ds.SelectFields = new HashSet<string>() { "id", "name__v", "last_name__sys", "first_name__sys", "company__sys", "user_identifier__v" };
            ds.WhereClause = "IsActive='true'";
            ds.Execute(true);

            foreach (VMUser user in ds.GetSObjects())
            {
                if (user.IsSearchHit(searchString.Split(' ')))
                {
                    vm.Users.Add(user);
                    // A user who is already an attending attendee of the call report is listed but
                    // disabled.
                    user.Enabled = vm.CallReport.Attendees.FirstOrDefault(x => x.Attending && x.Entity.id == user.id) == null;
                    if (50 <= vm.Users.Count)
                    {
                        break;
                    }
                }
            }

            if (vm.Users.Count == 0)
            {
                vm.Error = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_NO_MATCHES, MessageCatalogConstants.MSG_CAT_TABLET);
                return;
            }

            if (50 <= vm.Users.Count)
            {
                vm.Error = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_TOO_MANY_ROWS, MessageCatalogConstants.MSG_CAT_TABLET);
                return;
            }
        }

        /// <summary>
        /// Rows are gathered first and removed in a second loop, so vm.Accounts is not changed
        /// while the Where query is still enumerating it.
        /// </summary>
        private void removeNonSelectedAccounts()
        {
            List<VMAccountLookup>  filterList = new List<VMAccountLookup>();
            foreach(VMAccountLookup item in vm.Accounts.Where(x => !x.Selected))
            {
                filterList.Add(item);
            }
            foreach(VMAccountLookup item in filterList)
            {
                vm.Accounts.Remove(item);
            }
        }
        
        private async Task searchAccount(string searchString, bool isCJK)
        {

            // Holds the account-type filter; it stays empty when there is no active
            // business-professional object type or the call report has no account, and then no
            // filter is applied.
            StringBuilder sbAccountType = new StringBuilder();

            if (AllowMultipleSearches)
            {
                removeNonSelectedAccounts();
            }
            else
            {
                vm.Accounts.Clear();
            }

            string bpObjectTypeId = _metadataProvider.GetActiveBusinessProfessionalObjectTypeId();
            // Filter rules: for a business-professional account, match business professionals
            // under the same primary parent; for a group call, those under the call's account;
            // otherwise those under the first attending location, or all non-business-professional
            // accounts when no location is attending. The advanced form qualifies field names with
            // "Account.".
            if(bpObjectTypeId != string.Empty && null != vm.CallReport.Account)
            {
                if (TortenexSettings.IsAdvancedSearchEnabled)
                {
                    if (vm.CallReport.Account.IsBussinesProfessional)
                        sbAccountType.Append("Account.object_type__v = '").Append(bpObjectTypeId).Append("' and Account.primary_parent__v = '").Append(vm.CallReport.Account.primary_parent__v).Append("'");
                    else if (vm.CallReport.IsGroupCall())
                        sbAccountType.Append("Account.object_type__v = '").Append(bpObjectTypeId).Append("' and Account.primary_parent__v = '").Append(vm.CallReport.Account.id).Append("'");
                    else
                    {
                        var loc = vm.CallReport.Locations.FirstOrDefault(x => x.Attending);
                        if (null != loc)
                            sbAccountType.Append("Account.object_type__v = '").Append(bpObjectTypeId).Append("' and Account.primary_parent__v = '").Append(loc.Entity.id).Append("'");
                        else
                            sbAccountType.Append("Account.object_type__v != '").Append(bpObjectTypeId).Append("'");
                    }
                }
                else
                {
                    if (vm.CallReport.Account.IsBussinesProfessional)
                        sbAccountType.Append("object_type__v = '").Append(bpObjectTypeId).Append("' and primary_parent__v = '").Append(vm.CallReport.Account.primary_parent__v).Append("'");
                    else if (vm.CallReport.IsGroupCall())
                        sbAccountType.Append("object_type__v = '").Append(bpObjectTypeId).Append("' and primary_parent__v = '").Append(vm.CallReport.Account.id).Append("'");
                    else
                    {
                        var loc = vm.CallReport.Locations.FirstOrDefault(x => x.Attending);
                        if (null != loc)
                            sbAccountType.Append("object_type__v = '").Append(bpObjectTypeId).Append("' and primary_parent__v = '").Append(loc.Entity.id).Append("'");
                        else
                            sbAccountType.Append("object_type__v != '").Append(bpObjectTypeId).Append("'");
                    }
                }
            }
            
            // In child-account mode the search runs with 200 and no type filter, and the results
            // are then narrowed through MChildAccount.SearchAttendeeChildAccount; otherwise it
            // runs with 50 and the type filter.
            bool bChildAccountEnabled = TortenexSettings.EnableChildAccount;
            HashSet<string> accounts = new HashSet<string>();
            // Resolved from the service locator on first use and reused afterwards.
            _fts = _fts ?? ServiceLocator.Current.GetInstance<IFullTextSearch>();
            // Falls back to MAccount.SearchAccount when advanced search is off or the full-text
            // index has not finished initializing.
            if (TortenexSettings.IsAdvancedSearchEnabled && _fts.IsInitializationCompleted)
            {    
                if(bChildAccountEnabled)
                {
                    accounts = await _fts.SearchAccountAsync(searchString, false, 200);
                }
                else
                {
                    accounts = await _fts.SearchAccountAsync(searchString, true, 50, sbAccountType.ToString());
                }
            }
            else
            {
                if(bChildAccountEnabled)
                {
                    accounts = MAccount.SearchAccount(searchString, isCJK, false, 200, true);
                }
                else
                {
                    accounts = MAccount.SearchAccount(searchString, isCJK, true, 50, false, sbAccountType.ToString());
                }
                
            }

            // The list has already been cleared or pruned above, so with no matches only the error
            // message is left.
            if (accounts.Count == 0)
            {
                //- No matches
                vm.Error = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_NO_MATCHES, MessageCatalogConstants.MSG_CAT_TABLET);
                return;
            }

            Dictionary<string, MChildAccount> childAccounts = new Dictionary<string, MChildAccount>();
            // The parent is the call's account for a group call, otherwise the first attending
            // location, and null when neither applies; the ID set is then replaced by the keys
            // returned, so only IDs that come back are shown.
            if(bChildAccountEnabled)
            {
                string parentId = null;
                if(vm.CallReport.IsGroupCall())
                {
                    parentId = vm.CallReport.Account.id;
                }
                else
                {
                    var loc = vm.CallReport.Locations.FirstOrDefault(x => x.Attending);
                    if(loc != null)
                    {
                        parentId = loc.Entity.id;
                    }
                }
                childAccounts = MChildAccount.SearchAttendeeChildAccount(accounts, parentId);
                accounts = new HashSet<string>(childAccounts.Keys);
            }

            List<VMAccountLookup> list = vm.GetAccountLookups(accounts.ToList());
            if(!bChildAccountEnabled)
            {
                foreach (VMAccountLookup item in list)
                {
                    vm.AddAccountLookup(item, AllowMultipleSearches);
                }
            }
            else
            {
                // Each child-account entry is paired with its lookup row; IDs without a lookup are
                // skipped, and the rows are sorted with CompareByChildAccountFurigana before being
                // added.
                List<VMAccountLookup> newList = new List<VMAccountLookup>();
                foreach (var entry in childAccounts)
                {
                    VMAccountLookup item = list.FirstOrDefault(x => x.Account.id == entry.Key);
                    if(null != item)
                    {
                        item.ChildAccount = entry.Value;
                        newList.Add(item);
                    }
                }
                newList.Sort(VMAccountLookup.CompareByChildAccountFurigana);   
                
                foreach (VMAccountLookup item in newList)
                {
                    vm.AddAccountLookup(item, false);
                    // Adding stops right after the count goes past 50, so at most 51 rows are
                    // shown in this mode.
                    if (50 < vm.Accounts.Count)
                    {
                        break;
                    }
                }
            }

            // With 50 or more rows the too-many-rows message is shown, but the rows stay in the
            // list.
            if (50 <= vm.Accounts.Count)
            {
                //- Too many rows
                vm.Error = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_TOO_MANY_ROWS, MessageCatalogConstants.MSG_CAT_TABLET);
                return;
            }
        }
        
        private void AddSelected_Tapped(object sender, RoutedEventArgs e)
        {
            addAccountAttendees();
        }

        /// <summary>
        /// Only rows that are both selected and enabled are checked; do-not-call accounts are also
        /// unselected in the list. If any duplicates or do-not-call accounts are found, nothing is
        /// added.
        /// </summary>
        private void addAccountAttendees()
        {
            List<VMAccountLookup> invalidList = new List<VMAccountLookup>();
            List<VMAccountLookup> duplicateList = new List<VMAccountLookup>();
            foreach (VMAccountLookup item in vm.Accounts)
            {
                if (item.Selected && item.Enabled)
                {
                    // Outside CLM and with child accounts enabled, a selected row that is already
                    // attending counts as a duplicate, because an attendee may be added at only
                    // one location.
                    if(item.Attending && TortenexSettings.EnableChildAccount && !vm.IsClm)
                    {
                        duplicateList.Add(item);
                    }
                    if (item.Account.DoNotCall())
                    {
                        invalidList.Add(item);
                        Accounts.UnSelectItem(item);
                    }
                }
            }
            // The duplicate dialog takes precedence; when both lists are non-empty only it is
            // shown, although do-not-call rows have already been unselected.
            if(duplicateList.Count > 0)
            {
                // Names are joined with ", ", for example "A, B", and the result fills both the
                // catalog placeholder and the default text.
                string accountStr = string.Join(", ", duplicateList.Select(x => x.Account.formatted_name__v));
                VMCLM.ShowErrorMessageDialog(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_DUPLICATE_CHILD_ACCOUNT, MessageCatalogConstants.MSG_CAT_CALLREPORT, String.Format("The following accounts have been selected as Attendee. You can only add an Attendee at one location. {0}", accountStr), accountStr));
                return;
            }
            if (invalidList.Count > 0)
            {
                string accountStr = string.Join(", ", invalidList.Select(x => x.Account.formatted_name__v));
                VMCLM.ShowErrorMessageDialog(MessageManager.getMessageCatalogWithDefault("INVALID_ATTENDEES", MessageCatalogConstants.MSG_CAT_CALLREPORT, String.Format("The following accounts have not been validated and cannot be added as attendees: {0}", accountStr), accountStr));
                return;
            }
            addValidAccountAttendees();
        }

        /// <summary>
        /// Existing attendee entries are marked attending again and given the row's child account,
        /// while IDs not yet on the report are collected so their details load in a single
        /// repository call.
        /// </summary>
        private void addValidAccountAttendees()
        {

            HashSet<string> accountIDs = new HashSet<string>();
            foreach (VMAccountLookup item in vm.Accounts)
            {
                if (item.Selected && item.Enabled)
                {
                    VMCallEntity callEntity = vm.CallReport.Attendees.FirstOrDefault(x => x.Entity.id == item.Account.id);
                    if (callEntity != null)
                    {
                        callEntity.Attending = true;
                        if (item.ChildAccount != null)
                        {
                            callEntity.ChildAccount = item.ChildAccount;
                        }
                    }
                    else if(item.Account.id != vm.CallReport.Call.account__v)
                    {
                        accountIDs.Add(item.Account.id);
                    }
                }
            }

            List<MAccount> attendees = RepoCallReports.LoadAccountDetail(accountIDs);

            List<VMCallEntity> list = new List<VMCallEntity>();
            foreach (MAccount item in attendees)
            {
                // The child account comes from the lookup row with the same account ID, and stays
                // null when there is none.
                VMAccountLookup target = vm.Accounts.FirstOrDefault(x => x.Account.id == item.id);
                MChildAccount childAccount = null;
                if(null != target && target.ChildAccount != null)
                {
                    childAccount = target.ChildAccount;
                }
                
                list.Add(new VMCallEntity(vm.CallReport, item, childAccount) { Attending = true });
            }
            // Only the new batch is sorted, using VMCallEntity's default ordering, and it is
            // appended after the existing attendees, which keep their order.
            list.Sort();
            foreach (VMCallEntity item in list)
            {
                vm.CallReport.Attendees.Add(item);
            }

            OnSearchCompleted();
        }

        private void TopNode_Loaded(object sender, RoutedEventArgs e)
        {
            vm.InitView(true, false);
            // Default accounts are shown on load only in CLM mode, when defaults exist and child
            // accounts are disabled.
            if(vm.IsClm && shouldShowDefaultInitialAccounts)
            {
                vm.ShowDefaultInitialAccounts(DefaultInitialAccounts);
            }
            this.ctrlSearch.Focus(Microsoft.UI.Xaml.FocusState.Programmatic);
        }

        private void BackGround_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            Cancelled = true;
            OnSearchCompleted();
        }

        private bool shouldShowDefaultInitialAccounts
        {
            get
            {
                bool isChildAccountEnabled = TortenexSettings.EnableChildAccount;
                return (DefaultInitialAccounts?.Count > 0 && !isChildAccountEnabled);
            }
        }

        /// <summary>
        /// Does nothing unless a BackButtonClick delegate has been assigned.
        /// </summary>
        private void backBtn_Click(object sender, RoutedEventArgs e)
        {
            if(BackButtonClick != null)
            {
                BackButtonClick();
            }
        }

        /// <summary>
        /// Handles completion of a nested VAttendeeSearch shown in a popup. Unless it was
        /// cancelled, each of its selected accounts that is not already present (compared with
        /// Account.Equals) is appended here, recorded once in _addedAttendees and selected. The
        /// handler expects both the sender and this control to be hosted directly in a Popup; it
        /// then closes the nested popup and turns light dismiss back on for this control's popup.
        /// </summary>
        private void addAttendee_SearchCompleted(object sender, EventArgs e)
        {
            if (!(sender as VAttendeeSearch).Cancelled)
            {
                foreach (var item in (sender as VAttendeeSearch).GetSelectedAccounts())
                {
                    if (vm.Accounts.Where(x => x.Account.Equals(item.Account)).Count() <= 0)
                    {
                        if (!_addedAttendees.Contains(item))
                            _addedAttendees.Add(item);

                        vm.Accounts.Add(item);
                        Accounts.SelectItem(item);
                    }
                }
            }
            ((sender as VAttendeeSearch).Parent as Microsoft.UI.Xaml.Controls.Primitives.Popup).IsOpen = false;
            (Parent as Microsoft.UI.Xaml.Controls.Primitives.Popup).IsLightDismissEnabled = true;
        }
    }
}
