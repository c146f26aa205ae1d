/*
 * Lets the user pick person-account attendees for a call report from three lists: the call
 * report's suggested accounts, the current selection, and search results. Clicks and select-all
 * flip each row's Attending flag. The same flag is then set on matching rows in the other lists,
 * matched by account id, plus child account id when the child-account setting is on. InitAttendees
 * rebuilds the selection and suggestions from CallReport.Attendees. The search methods query
 * account ids, then load account rows with their addresses and territory rows.
 * OnAccountAttendeesDoneButtonClicked writes the selection back into CallReport.Attendees, loading
 * details for newly chosen accounts. Virtual hooks at the end let subclasses veto removals, react
 * to kept attendees or filter search rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.View.Controls;
using Tortenex.CrmDesktop.Common.Utilities;
using static Extensions;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using DynamicData;
namespace SeltaVo.ViewModel.Call
{
    public class VMAccountAttendeeHub : VMBaseAttendeeHub
    {
        /// <summary>
        /// Resolved from the service locator when the object is created. It is used for the hub
        /// title, the business-professional object type id, and checks on which account fields
        /// exist.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public VMAccountAttendeeHub() { }
        /// <summary>
        /// Hands the call report and the owning attendees view model to the base class. Every
        /// member here reads the report through CallReport.
        /// </summary>
        internal VMAccountAttendeeHub(VMCallReport callData, VMCallAttendees parent)
            : base(callData, parent)
        {
        }

        #region for front end

        /// <summary>
        /// Holds the selected rows. Each entry is a new object built by this class, never the
        /// suggested or search row itself, so lists are kept in step by id matching rather than by
        /// reference.
        /// </summary>
        private ObservableCollection<VMCallAccountEntityInHub> _selectedAccountAttendees = new ObservableCollection<VMCallAccountEntityInHub>();
        public ObservableCollection<VMCallAccountEntityInHub> SelectedAccountAttendees { get => _selectedAccountAttendees; }

        /// <summary>
        /// Derived from the collection and not raised automatically. RaisePropertiesChanged raises
        /// it after selection changes.
        /// </summary>
        public bool HasSelectedAccountAttendees => SelectedAccountAttendees.Count > 0;

        /// <summary>
        /// Reads the call report's suggestion list live. It is only re-announced through
        /// RaisePropertiesChanged.
        /// </summary>
        public bool HasSuggestedAccountAttendees => CallReport.SuggestedAccountAttendees.Count > 0;
        #endregion

        #region select all control

        private RelayCommand _selectAllSuggestedAccountAttendees;
        /// <summary>
        /// Starts as true, so the button offers "select all" until InitAttendees or
        /// RaisePropertiesChanged recompute it.
        /// </summary>
        private bool _showSelectAll = true;

        public bool ShowSelectAll
        {
            get => _showSelectAll;
            set
            {
                // Also raises the button label property, because SelectAllDeselectAllAccountText
                // is computed from this flag and would otherwise show stale text.
                if (_showSelectAll != value)
                {
                    _showSelectAll = value;
                    RaisePropertyChanged(nameof(ShowSelectAll));
                    RaisePropertyChanged(nameof(SelectAllDeselectAllAccountText));
                }
            }
        }
        #endregion

        #region Search and Init Attendees

        private ObservableCollection<VMCallAccountEntityInHub> _searchResultAttendees = new ObservableCollection<VMCallAccountEntityInHub>();
        public ObservableCollection<VMCallAccountEntityInHub> SearchResultAttendees => _searchResultAttendees;

        /// <summary>
        /// The last argument is passed as the default text used with the catalog key.
        /// </summary>
        public string SuggestedAttendeesText => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SUGGESTED_ACCOUNTS, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Suggested Attendees");

        /// <summary>
        /// When ShowSelectAll is true the button reads as select-all, otherwise as deselect-all.
        /// Both texts come from the base class.
        /// </summary>
        public string SelectAllDeselectAllAccountText => ShowSelectAll ? SelectAllText : DeSelectAllText;

        /// <summary>
        /// Uses the plural label of the account__v object from metadata. If the describe result is
        /// missing, the title is an empty string.
        /// </summary>
        public override string AttendeeHubTitle => _metadataProvider.GetDescribeObjectResult("account__v")?.LabelPlural ?? string.Empty;

        /// <summary>
        /// The selected count is passed as the format argument. For example, with 3 selected rows
        /// and the default text, this yields "Selected 3".
        /// </summary>
        public override string SelectedAttendeesNumberText => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SELECTED_ROWS, MessageCatalogConstants.MSG_CAT_COMMON, "Selected {0}", SelectedAccountAttendees.Count.ToString());

        /// <summary>
        /// Rebuilds both the selection and the suggestions from the call report's attendees. It
        /// prunes stale suggestions, drops non-removable attendees from suggestions, adds or syncs
        /// removable ones, copies attending ones into the selection, and finally sets
        /// ShowSelectAll.
        /// </summary>
        protected override void InitAttendees()
        {
            _selectedAccountAttendees.Clear();
            _searchResultAttendees.Clear();
            List<VMCallEntity> callAttendees = new List<VMCallEntity>();
            // Only Person_Account attendees are handled here. Other entity types stay untouched in
            // CallReport.Attendees.
            callAttendees = CallReport.Attendees.Where(x => x.EntityType == eCallEntityType.Person_Account).ToList();
            // Uses VMCallEntity's default ordering, so the selection is filled in that order.
            callAttendees.Sort();
            List<VMCallAccountEntityInHub> needToDeleteSuggestedAttendees = new List<VMCallAccountEntityInHub>();
            // Stale suggestions are gathered first and removed afterwards. Removing from a
            // collection while a foreach walks it throws. The check is against all attendees, not
            // only person accounts.
            foreach (VMCallAccountEntityInHub item in CallReport.SuggestedAccountAttendees)
            {
                if (CallReport.Attendees.FirstOrDefault(x => this.FindVMCallEntity(item, x)) == null)
                {
                    needToDeleteSuggestedAttendees.Add(item);
                }
            }
            if (needToDeleteSuggestedAttendees.Count > 0)
            {
                foreach (VMCallAccountEntityInHub item in needToDeleteSuggestedAttendees)
                {
                    CallReport.SuggestedAccountAttendees.Remove(item);
                }
            }
            foreach (VMCallEntity item in callAttendees)
            {
                // The attendee's removable state is kept so the selected copy built below carries
                // the same lock.
                bool preRemovable = item.Removable;
                // Non-removable attendees are taken out of the suggestions. If they are attending
                // they still appear in the selection, locked.
                if (!preRemovable)
                {
                    VMCallAccountEntityInHub callAttendee = CallReport.SuggestedAccountAttendees.FirstOrDefault(x => this.FindVMCallEntity(x, item));
                    if (callAttendee != null)
                    {
                        CallReport.SuggestedAccountAttendees.Remove(callAttendee);
                    }
                }
                else
                {
                    // Removable attendees must have a suggestion row. A missing one is created and
                    // an existing one gets its Attending flag synced.
                    VMCallAccountEntityInHub exist_item = CallReport.SuggestedAccountAttendees.FirstOrDefault(x => this.FindVMCallEntity(x, item) != false);
                    if (exist_item == null)
                    {
                        // A new suggestion takes the attendee's default address and is always
                        // removable, whatever the attendee says.
                        VMCallAccountEntityInHub accountAttendee = new VMCallAccountEntityInHub
                        {
                            Account = item.Entity as MAccount,
                            Attending = item.Attending,
                            ChildAccount = item.ChildAccount,
                            Address = item.getDefaultAddress(),
                            Removable = true
                        };
                        CallReport.SuggestedAccountAttendees.Add(accountAttendee);
                    }
                    else
                    {
                        exist_item.Attending = item.Attending;
                    }
                }

                // Only attending attendees enter the selection. A removable attendee that is not
                // attending shows only as an unticked suggestion.
                if (item.Attending)
                {
                    VMCallAccountEntityInHub accountAttendee = new VMCallAccountEntityInHub
                    {
                        Attending = item.Attending,
                        ChildAccount = item.ChildAccount,
                        Account = (item.Entity as MAccount),
                        Removable = preRemovable
                    };
                    SelectedAccountAttendees.Add(accountAttendee);
                }
            }
            // Offers select-all when at most one suggestion is ticked and not every suggestion is
            // ticked. For example, 3 suggestions with 1 ticked gives true, and 2 ticked gives
            // false. A single ticked suggestion gives false, and an empty list gives true.
            ShowSelectAll = CallReport.SuggestedAccountAttendees.Where(x => x.Attending).Count() <= 1 && (!(CallReport.SuggestedAccountAttendees.Count > 0 && CallReport.SuggestedAccountAttendees.All(x => x.Attending)));
        }
        /// <summary>
        /// Removes a row from everywhere. It unticks the row, drops the matching selected copy,
        /// unticks matches in suggestions and search results, then refreshes bindings. Null input
        /// is ignored.
        /// </summary>
        public async void HandleRemoveSelectedAccountAttendee(VMCallAccountEntityInHub item)
        {
            if (item == null)
            {
                return;
            }
            // The subclass hook may refuse the removal, and in that case nothing changes.
            if (!await CheckSavedUniqueAttendeeCall(item))
            {
                return;
            }
            item.Attending = false;
            this.RemoveFromSelectedAccountAttendees(item);
            this.UnSelectInSuggestedAccountAttendees(item);
            this.UnSelectInSearchResultAttendees(item);
            RaisePropertiesChanged();
        }

        /// <summary>
        /// Returns false when the call has no action items. Otherwise it asks the call report which
        /// new action items the selected account ids would make available, and returns true when
        /// the existing action items do not already hold all of them uncompleted.
        /// </summary>
        public virtual bool ShouldShowActionItemWarning()
        {
            if (CallReport.VMCallActionItems == null)
            {
                return false;
            }

            HashSet<string> potentiallySelectedAccountIDs = SelectedAccountAttendees.Select(x => x.Account.id).ToHashSet<string>();

            var availableActionItems = CallReport.GetNewAvailableActionItems(potentiallySelectedAccountIDs);
            var missingItems = !CallReport.VMCallActionItems.HasAllUncompletedSelectedItems(availableActionItems);

            return missingItems;
        }

        /// <summary>
        /// Commits the selection in three phases. First it clears person-account attendees that are
        /// no longer selected. Then it marks kept ones attending. Finally it loads and appends
        /// entities for newly selected account ids, then applies the attendee limit and updates the
        /// report.
        /// </summary>
        public virtual void OnAccountAttendeesDoneButtonClicked()
        {
            foreach (var item in CallReport.Attendees)
            {
                // Matching uses the id-and-child-account rule, so an attendee with a different
                // child account than the selected row counts as unselected and goes through
                // RemoveAttendee.
                if (item.EntityType == eCallEntityType.Person_Account && SelectedAccountAttendees.FirstOrDefault(x => this.FindVMCallEntity(x, item)) == null)
                {
                    RemoveAttendee(item);
                }
            }
            HashSet<string> newAccountIds = new HashSet<string>();
            foreach (VMCallAccountEntityInHub item in SelectedAccountAttendees)
            {
                // The lookup here is by account id only. The first attendee with that id is marked
                // attending and takes the selected row's child account when one is set.
                VMCallEntity nAccount = CallReport.Attendees.FirstOrDefault(x => x.Entity.id == item.Account.id);
                if (nAccount != null)
                {
                    nAccount.Attending = true;
                    if (item.ChildAccount != null)
                    {
                        nAccount.ChildAccount = item.ChildAccount;
                    }
                    this.CheckUniqueInitAttendeeCall(nAccount);
                }
                else if (item.Account.id != CallReport.Call.account__v)
                {
                    newAccountIds.Add(item.Account.id);
                }
            }
            // All new ids are loaded in one call. An empty set simply yields no new entities
            // below.
            List<MAccount> lakpdata = RepoCallReports.LoadAccountDetail(newAccountIds);

            List<VMCallEntity> newCallEntityList = new List<VMCallEntity>();
            foreach (MAccount acc in lakpdata)
            {
                // The child account is taken from the first selected row with this account id.
                VMCallAccountEntityInHub findData = SelectedAccountAttendees.FirstOrDefault(x => x.Account.id == acc.id);
                MChildAccount chdAcc = null;
                if (findData != null && findData.ChildAccount != null)
                {
                    chdAcc = findData.ChildAccount;
                }
                // New entities are created attending and passed through the same hook as kept
                // attendees.
                var newAcc = new VMCallEntity(CallReport, acc, chdAcc) { Attending = true };
                this.CheckUniqueInitAttendeeCall(newAcc);
                newCallEntityList.Add(newAcc);
            }
            // New entities are sorted among themselves and appended after the existing attendees,
            // whose order is left unchanged.
            newCallEntityList.Sort();
            CallReport.Attendees.AddRange(newCallEntityList);
            // Caps person-account attendees at 100 through the base class once all additions are
            // in.
            EnforceAttendeeLimit(eCallEntityType.Person_Account, 100);
            CallReport.UpdateAttendees();
        }

        /// <summary>
        /// Recomputes ShowSelectAll with the same rule as InitAttendees, then announces the
        /// collections and derived properties. Every selection change in this class ends with this
        /// call.
        /// </summary>
        public void RaisePropertiesChanged()
        {
            ShowSelectAll = CallReport.SuggestedAccountAttendees.Where(x => x.Attending).Count() <= 1 && (!(CallReport.SuggestedAccountAttendees.Count > 0 && CallReport.SuggestedAccountAttendees.All(x => x.Attending)));
            RaisePropertyChanged(nameof(SelectedAccountAttendees));
            RaisePropertyChanged(nameof(HasSelectedAccountAttendees));
            RaisePropertyChanged(nameof(SearchResultAttendees));
            RaisePropertyChanged(nameof(SelectedAttendeesNumberText));
            RaisePropertyChanged(nameof(HasSuggestedAccountAttendees));
        }

        /// <summary>
        /// Treats two hub rows as the same when the account ids are equal. When the child-account
        /// setting is on and either side has a child account, both must have one with the same id.
        /// For example, account A with child 7 against account A with no child matches only when
        /// the setting is off.
        /// </summary>
        protected Func<VMCallAccountEntityInHub, VMCallAccountEntityInHub, bool> FindVMCallAccountEntityInHub = (x, y) =>
        {
            bool isFind = (x.Account.id == y.Account.id);
            if (isFind)
            {
                if (TortenexSettings.EnableChildAccount)
                {
                    if (x.ChildAccount != null || y.ChildAccount != null)
                    {
                        isFind = x.ChildAccount != null && y.ChildAccount != null && x.ChildAccount.id == y.ChildAccount.id;
                    }
                }
            }
            return isFind;
        };

        /// <summary>
        /// The same matching rule as above, comparing a hub row with a call entity through the
        /// entity's id and its child account.
        /// </summary>
        protected Func<VMCallAccountEntityInHub, VMCallEntity, bool> FindVMCallEntity = (x, y) =>
        {
            bool isFind = (x.Account.id == y.Entity.id);
            if (isFind)
            {
                if (TortenexSettings.EnableChildAccount)
                {
                    if (x.ChildAccount != null || y.ChildAccount != null)
                    {
                        isFind = x.ChildAccount != null && y.ChildAccount != null && x.ChildAccount.id == y.ChildAccount.id;
                    }
                }
            }
            return isFind;
        };

        /// <summary>
        /// Returns false when the row or its account is null, so only loaded accounts flagged
        /// do-not-call fail.
        /// </summary>
        private bool IsDoNotCall(VMCallAccountEntityInHub accountAttendee)
        {
            if (accountAttendee != null && accountAttendee.Account != null && accountAttendee.Account.DoNotCall())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// On failure it shows a warning and resets the Attending flag that the caller already set
        /// to true.
        /// </summary>
        private bool CheckDoNotCallPass(VMCallAccountEntityInHub item)
        {
            if (IsDoNotCall(item))
            {
                string warningMsg = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ACCOUNT_NOT_VALIDATED, MessageCatalogConstants.MSG_CAT_CALLREPORT, MessageCatalogConstants.DEF_MSG_CALLREPORT_ACCOUNT_NOT_VALIDATED);
                this.ShowWarningPopup(warningMsg);
                item.Attending = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks by account id only, ignoring the child account, so the same account with another
        /// child account is refused. On success this method itself adds the selected copy, so
        /// callers must not add it again.
        /// </summary>
        private bool CheckDuplicateSelectedPass(VMCallAccountEntityInHub item)
        {
            VMCallAccountEntityInHub selectedItem = SelectedAccountAttendees.FirstOrDefault(x => x.Account.id == item.Account.id);
            if (selectedItem != null)
            {
                string warningMsg = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_DUPLICATE_CHILD_ACCOUNT, MessageCatalogConstants.MSG_CAT_CALLREPORT, MessageCatalogConstants.DEF_MSG_CALLREPORT_DUPLICATE_CHILD_ACCOUNT);
                this.ShowWarningPopup(string.Format(warningMsg, item.Account.formatted_name__v));
                item.Attending = false;
                return false;
            }
            else
            {
                VMCallAccountEntityInHub accountAttendee = new VMCallAccountEntityInHub
                {
                    ChildAccount = item.ChildAccount,
                    Attending = true,
                    Account = item.Account,
                    Removable = true
                };
                SelectedAccountAttendees.Add(accountAttendee);
                return true;
            }
        }

        /// <summary>
        /// The popup is given the message and a null second argument and is shown through Show.
        /// </summary>
        private void ShowWarningPopup(string msg)
        {
            var tortenexWarningOKCancel = new TortenexWarningOKCancel(msg, null);
            tortenexWarningOKCancel.Show();
        }
        /// <summary>
        /// Input is trimmed only when advanced search is off. Empty input hides results. A single
        /// character searches only if it matches the CJK pattern, so "a" hides results while one
        /// CJK character runs a search.
        /// </summary>
        public async Task SearchAccountAttendeesHub()
        {
            string _searchDetail = TortenexSettings.IsAdvancedSearchEnabled ? SearchDetail : SearchDetail.Trim();
            if (_searchDetail.Length == 0)
            {
                ShowSearchResult = false;
                return;
            }

            bool isCJK = AppConst.CjkRegex.IsMatch(_searchDetail);
            if (_searchDetail.Length < 2 && !isCJK)
            {
                ShowSearchResult = false;
                return;
            }
            // Search
            ShowSearchResult = true;
            await SearchAccountAttendees(_searchDetail, isCJK);
        }
        /// <summary>
        /// Builds an extra filter, then searches either with child accounts or with person accounts
        /// only. The filter is built only when a business-professional object type id exists and
        /// the call has an account. Advanced search needs the "Account." prefix on field names,
        /// while the plain search uses bare names.
        /// </summary>
        private async Task SearchAccountAttendees(string searchString, bool isCJK)
        {
            SearchResultAttendees.Clear();
            StringBuilder sb = new StringBuilder();
            string businessObjectTypeId = _metadataProvider.GetActiveBusinessProfessionalObjectTypeId();
            if (businessObjectTypeId != string.Empty)
            {
                if (CallReport.Account != null)
                {
                    if (TortenexSettings.IsAdvancedSearchEnabled)
                    {
                        if (CallReport.Account.IsBussinesProfessional)
                        {
                            // When the call's account is itself a business professional, the
                            // search is limited to business professionals sharing its primary
                            // parent.
                            sb.Append($"Account.object_type__v = '{businessObjectTypeId}' and Account.primary_parent__v = '{CallReport.Account.primary_parent__v}'");
                        }
                        else if (CallReport.IsGroupCall())
                        {
                            sb.Append($"Account.object_type__v = '{businessObjectTypeId}' and Account.primary_parent__v = '{CallReport.Account.id}'");
                        }
                        else
                        {
                            // For a non-group call, the first attending location becomes the
                            // parent filter. Without one, business professionals are excluded
                            // entirely.
                            var attendingLocation = CallReport.Locations.FirstOrDefault(x => x.Attending);
                            if (attendingLocation != null)
                            {
                                sb.Append($"Account.object_type__v = '{businessObjectTypeId}' and Account.primary_parent__v = '{attendingLocation.Entity.id}'");
                            }
                            else
                            {
                                sb.Append($"Account.object_type__v != '{businessObjectTypeId}'");
                            }
                        }
                    }
                    else
                    {
                        if (CallReport.Account.IsBussinesProfessional)
                        {
                            sb.Append($"object_type__v = '{businessObjectTypeId}' and primary_parent__v = '{CallReport.Account.primary_parent__v}'");
                        }
                        else if (CallReport.IsGroupCall())
                        {
                            sb.Append($"object_type__v = '{businessObjectTypeId}' and primary_parent__v = '{CallReport.Account.id}'");
                        }
                        else
                        {
                            var attendingLocation = CallReport.Locations.FirstOrDefault(x => x.Attending);
                            if (attendingLocation != null)
                            {
                                sb.Append($"object_type__v = '{businessObjectTypeId}' and primary_parent__v = '{attendingLocation.Entity.id}'");
                            }
                            else
                            {
                                sb.Append($"object_type__v != '{businessObjectTypeId}'");
                            }
                        }
                    }
                }
            }
            bool enableChildAccount = TortenexSettings.EnableChildAccount;

            List<VMCallAccountEntityInHub> accountAttendees = new List<VMCallAccountEntityInHub>();
            HashSet<string> accountIdList = new HashSet<string>();
            IFullTextSearch ftsService = null;
            // The service is always resolved here, since the variable starts as null.
            ftsService ??= ServiceLocator.Current.GetInstance<IFullTextSearch>();
            if (enableChildAccount)
            {
                // The full-text service is used only when advanced search is on and its
                // initialization has finished. Otherwise the account search is called directly.
                // This path allows up to 200 ids, and the filter built above is not applied.
                if (TortenexSettings.IsAdvancedSearchEnabled && ftsService.IsInitializationCompleted)
                {
                    accountIdList = await ftsService.SearchAccountAsync(searchString, personOnly: false, limit: 200);
                }
                else
                {
                    accountIdList = MAccount.SearchAccount(searchString, isCJK, personOnly: false, 200, extraFields: true);
                }
                // The business id scoping child accounts is the call's account for group calls,
                // else the first attending location. It stays null when there is neither.
                string businessId = null;
                if (CallReport.IsGroupCall())
                {
                    businessId = CallReport.Account.id;
                }
                else
                {
                    var attendingLocation = CallReport.Locations.FirstOrDefault(x => x.Attending);
                    if (attendingLocation != null)
                    {
                        businessId = attendingLocation.Entity.id;
                    }
                }

                // Child accounts are returned grouped by account id for the found ids.
                Dictionary<string, List<MChildAccount>> companyChildAccountDictionary = MChildAccount.SearchAttendeeAllChildAccounts(accountIdList, businessId);

                List<VMCallAccountEntityInHub> accounts = GetAccountLookupsForChildAccounts(companyChildAccountDictionary);
                // Rows are ordered by the child-account furigana comparison before the 50-row cap
                // is applied.
                accounts.Sort(VMAccountLookup.CompareByChildAccountFurigana);
                foreach (var item in accounts)
                {
                    if (CheckMassModeExistInSuggested(item))
                    {
                        // A row already selected is shown ticked and takes the selected copy's
                        // Removable, so locked attendees stay locked in the results.
                        var selected_account = SelectedAccountAttendees.FirstOrDefault(x => this.FindVMCallAccountEntityInHub(x, item));
                        if (selected_account != null)
                        {
                            item.Attending = true;
                            item.Removable = selected_account.Removable;
                        }
                        // Rows matching an earlier result by id and child account are skipped. The
                        // loop stops once 50 rows are shown.
                        if (SearchResultAttendees.FirstOrDefault(x => this.FindVMCallAccountEntityInHub(x, item)) == null)
                        {
                            SearchResultAttendees.Add(item);
                            if (SearchResultAttendees.Count >= 50)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                if (TortenexSettings.IsAdvancedSearchEnabled && ftsService.IsInitializationCompleted)
                {
                    // The person-only path passes the filter built above and limits ids to 50.
                    accountIdList = await ftsService.SearchAccountAsync(searchString, personOnly: true, limit: 50, extraWhere: sb.ToString());
                }
                else
                {
                    accountIdList = MAccount.SearchAccount(searchString, isCJK, personOnly: true, 50, extraFields: false, sb.ToString());
                }
                accountAttendees = GetAccountLookups(accountIdList.ToList());
                foreach (var attendee in accountAttendees)
                {
                    if (CheckMassModeExistInSuggested(attendee))
                    {
                        // Here matching is by account id only, since child accounts are not in
                        // play on this path.
                        if (SelectedAccountAttendees.FirstOrDefault(x => x.Account.id == attendee.Account.id) != null)
                        {
                            attendee.Attending = true;
                            attendee.Removable = SelectedAccountAttendees.FirstOrDefault(x => x.Account.id == attendee.Account.id).Removable;
                        }
                        if (SearchResultAttendees.FirstOrDefault(x => x.Account.id == attendee.Account.id) == null)
                        {
                            SearchResultAttendees.Add(attendee);
                            if (SearchResultAttendees.Count >= 50)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Loads the accounts named by the dictionary keys, keeping only person accounts, with
        /// their address and territory child rows. It returns one hub row per child account and
        /// skips the call's own account. Any exception ends the work and returns the rows built so
        /// far, which is an empty list if the query failed.
        /// </summary>
        internal List<VMCallAccountEntityInHub> GetAccountLookupsForChildAccounts(Dictionary<string, List<MChildAccount>> childAccountDictionary)
        {
            List<VMCallAccountEntityInHub> result = new List<VMCallAccountEntityInHub>();

            try
            {
                var accountIDs = childAccountDictionary.Keys.ToList();
                IDataService accountDataService = DataServiceFactory.GetInstance();
                accountDataService.ObjectName = "account__v";
                // Optional fields are requested only when metadata reports them, so the query does
                // not name columns that are absent.
                var completeAddressFieldAvailable = _metadataProvider.GetObjectField("account_identifier__v", "account__v", true) != null;

                HashSet<string> accountSelectFields = new HashSet<string> { "id", "formatted_name__v", "furigana__v", "primary_parent__v", "object_type__v", "do_not_call__v", "ispersonaccount__v" };
                if (completeAddressFieldAvailable)
                {
                    accountSelectFields.Add("account_identifier__v");
                }
                if (_metadataProvider.DoesFieldExist("account__v", "restricted_products__v"))
                {
                    accountSelectFields.Add("restricted_products__v");
                }
                accountDataService.SelectFields = accountSelectFields;
                accountDataService.WhereClause = $"id in {StringUtils.ToCommaSeperated(accountIDs)} and ispersonaccount__v = 'true'";

                IDataService addressDataService = DataServiceFactory.GetInstance();
                addressDataService.ObjectName = "address__v";
                addressDataService.SelectFields = new HashSet<string> { "id", "name__v", "street_address_2_cda__v", "city_cda__v", "state_province__v", "postal_code_cda__v", "license_expiration_date__v", "primary_cda__v" };
                if (CallReport.HasZvodAddressSample)
                {
                    addressDataService.SelectFields.Add("sample_status__v");
                }
                // Addresses are fetched as the address__vr child relation of each account.
                accountDataService.AddChild("address__vr", addressDataService);

                // The variable is reused for the territory query. The territory where clause set
                // below applies to tsf__v, not to addresses.
                addressDataService = DataServiceFactory.GetInstance();
                addressDataService.ObjectName = "tsf__v";
                addressDataService.SelectFields = new HashSet<string> { "address__v", "preferred_account__v", "modified_date__v", "territory__v", "territory_name__v" };
                accountDataService.AddChild("tsf__vr", addressDataService);

                HashSet<string> myTerritoryName = new HashSet<string>();
                foreach (ITerritoryObject item in RepoTerritory.GetUserTerritories(_metadataProvider.IsFieldOnEditLayout("call2__v", string.Empty, "territory__v")))
                {
                    myTerritoryName.Add(item.Name);
                }
                // One territory gives an equality filter and several give an in-list. With none,
                // territory rows are not filtered.
                if (myTerritoryName.Count == 1)
                {
                    addressDataService.WhereClause = $"territory_name__v = '{myTerritoryName.ElementAt(0)}'";
                }
                else if (myTerritoryName.Count > 1)
                {
                    addressDataService.WhereClause = $"territory_name__v in {StringUtils.ToCommaSeperated(myTerritoryName)}";
                }
                accountDataService.Execute(true);
                var accounts = MAccount.Sort(accountDataService.GetSObjects().OfType<MAccount>());
                foreach (var account in accounts)
                {
                    if (CallReport.Call.account__v == account.id) continue;

                    // Every returned account id came from the dictionary keys through the where
                    // clause, so the indexer finds an entry. Each child account yields its own
                    // row, sharing one account.
                    foreach (var childAccount in childAccountDictionary[account.id])
                    {
                        // Preferred-address lookup is off here, so the location comes from the
                        // primary parent and the address from the primary or first address.
                        var accountAttendee = ToVMAccountLookup(account, false);
                        accountAttendee.ChildAccount = childAccount;
                        result.Add(accountAttendee);
                    }
                }
            }
            catch (Exception) { }
            return result;
        }
        /// <summary>
        /// Runs the same query as the child-account variant for a list of ids. It returns one row
        /// per person account, excluding the call's own account, with preferred territory address
        /// lookup on. Exceptions return the rows built so far.
        /// </summary>
        internal List<VMCallAccountEntityInHub> GetAccountLookups(List<string> ids)
        {
            var result = new List<VMCallAccountEntityInHub>();
            try
            {
                IDataService accountDataService = DataServiceFactory.GetInstance();
                accountDataService.ObjectName = "account__v";
                var completeAddressFieldAvailable = _metadataProvider.GetObjectField("account_identifier__v", "account__v", true) != null;

                HashSet<string> accountSelectFields = new HashSet<string> { "id", "formatted_name__v", "furigana__v", "primary_parent__v", "object_type__v", "do_not_call__v", "ispersonaccount__v" };
                if (completeAddressFieldAvailable)
                {
                    accountSelectFields.Add("account_identifier__v");
                }
                if (_metadataProvider.DoesFieldExist("account__v", "restricted_products__v"))
                {
                    accountSelectFields.Add("restricted_products__v");
                }
                accountDataService.SelectFields = accountSelectFields;
                accountDataService.WhereClause = $"id in {StringUtils.ToCommaSeperated(ids)} and ispersonaccount__v = 'true'";

                IDataService addressDataService = DataServiceFactory.GetInstance();
                addressDataService.ObjectName = "address__v";
                addressDataService.SelectFields = new HashSet<string> { "id", "name__v", "street_address_2_cda__v", "city_cda__v", "state_province__v", "postal_code_cda__v", "license_expiration_date__v", "primary_cda__v" };
                if (CallReport.HasZvodAddressSample)
                {
                    addressDataService.SelectFields.Add("sample_status__v");
                }
                accountDataService.AddChild("address__vr", addressDataService);

                addressDataService = DataServiceFactory.GetInstance();
                addressDataService.ObjectName = "tsf__v";
                addressDataService.SelectFields = new HashSet<string> { "address__v", "preferred_account__v", "modified_date__v", "territory__v", "territory_name__v" };
                accountDataService.AddChild("tsf__vr", addressDataService);

                HashSet<string> myTerritoryName = new HashSet<string>();
                foreach (ITerritoryObject item in RepoTerritory.GetUserTerritories(_metadataProvider.IsFieldOnEditLayout("call2__v", string.Empty, "territory__v")))
                {
                    myTerritoryName.Add(item.Name);
                }
                if (myTerritoryName.Count == 1)
                {
                    addressDataService.WhereClause = $"territory_name__v = '{myTerritoryName.ElementAt(0)}'";
                }
                else if (myTerritoryName.Count > 1)
                {
                    addressDataService.WhereClause = $"territory_name__v in {StringUtils.ToCommaSeperated(myTerritoryName)}";
                }

                accountDataService.Execute(true);
                var accounts = new List<MAccount>();
                foreach (SObject item in accountDataService.GetSObjects())
                {
                    accounts.Add(item as MAccount);
                }
                // Rows are built in MAccount.Sort order, which is the order the search list shows.
                foreach (var account in MAccount.Sort(accounts))
                {
                    if (CallReport.Call.account__v == account.id) continue;
                    var accountAttendee = ToVMAccountLookup(account, true);
                    result.Add(accountAttendee);
                }
            }
            catch (Exception) { }
            return result;
        }
        /// <summary>
        /// Builds a removable hub row for an account. Addresses are sorted by id descending. With
        /// checkPreferredAddress, the territory row first by territory name supplies the location
        /// name from its preferred account and the address matching its address__v.
        /// </summary>
        private VMCallAccountEntityInHub ToVMAccountLookup(SObject sobj, bool checkPreferredAddress)
        {
            MAccount obj = sobj as MAccount;
            var result = new VMCallAccountEntityInHub { Account = obj };
            result.Removable = true;
            MAddress address = null;

            List<MAddress> addresses = obj.GetChild("address__vr").OfType<MAddress>().ToList();
            addresses.Sort(SObject.CompareByIdDesc);

            if (checkPreferredAddress)
            {
                List<MTSF> myTerritoryAccounts = sobj.GetChild("tsf__vr").OfType<MTSF>().OrderBy(x => x.territory_name__v).ToList();
                MTSF preferredTSF = null;
                if (myTerritoryAccounts.Count > 0)
                {
                    preferredTSF = myTerritoryAccounts.First();
                    // This runs a separate lookup per account to read only the preferred account's
                    // formatted name.
                    SObject preferredAccount = DataServiceUtils.GetObjectFromId("account__v", preferredTSF.preferred_account__v, new string[] { "formatted_name__v" });
                    if (preferredAccount != null)
                    {
                        result.Location = (preferredAccount as MAccount).formatted_name__v;
                    }
                    if (preferredTSF.address__v != null)
                    {
                        address = addresses.FirstOrDefault(x => x.id == preferredTSF.address__v);
                    }
                }
            }
            // When no preferred location was found, the primary parent's formatted name is used
            // instead.
            if (string.IsNullOrEmpty(result.Location))
            {
                MAccount acc = DataServiceUtils.GetObjectFromId("account__v", obj.primary_parent__v, new string[] { "formatted_name__v" }) as MAccount;
                if (acc != null)
                {
                    result.Location = acc.formatted_name__v;
                }
            }
            if (address == null)
            {
                // Fallback address: the first one flagged primary, else the first after the
                // descending id sort. For example, ids 3 and 9 with no primary flag pick 9. With
                // no addresses at all, Address is left unset.
                address = addresses.FirstOrDefault(x => x.primary_cda__v) ?? addresses.FirstOrDefault();
            }
            if (address != null)
                result.Address = address;
            return result;
        }

        /// <summary>
        /// Created once on first access and then reused.
        /// </summary>
        public RelayCommand SelectAllSuggestedAccountAttendees
        {
            get
            {
                if (_selectAllSuggestedAccountAttendees == null)
                {
                    _selectAllSuggestedAccountAttendees = new RelayCommand(OnSelectAllSuggestedAccountAttendees);
                }
                return _selectAllSuggestedAccountAttendees;
            }
        }

        /// <summary>
        /// Works in two modes chosen by ShowSelectAll. Deselect unticks every ticked suggestion
        /// and, if the hook allows, removes it from the selection and search results. Select ticks
        /// every unticked suggestion that is not do-not-call and not already selected by account
        /// id.
        /// </summary>
        private async void OnSelectAllSuggestedAccountAttendees()
        {
            var invalidDoNotCallAttendees = new List<VMCallAccountEntityInHub>();
            var existingAttendees = new List<VMCallAccountEntityInHub>();

            if (!ShowSelectAll)
            {
                foreach (VMCallAccountEntityInHub item in CallReport.SuggestedAccountAttendees)
                {
                    if (item.Attending)
                    {
                        // The suggestion is unticked before the hook runs, so it stays unticked
                        // even when the hook returns false.
                        item.Attending = false;
                        if (await CheckSavedUniqueAttendeeCall(item))
                        {
                            this.RemoveFromSelectedAccountAttendees(item);
                            this.UnSelectInSearchResultAttendees(item);

                        }
                    }
                }
            }
            else
            {
                foreach (VMCallAccountEntityInHub item in CallReport.SuggestedAccountAttendees)
                {
                    if (item.Attending == false)
                    {
                        if (IsDoNotCall(item))
                        {
                            invalidDoNotCallAttendees.Add(item);
                        }
                        else if (SelectedAccountAttendees.FirstOrDefault(x => x.Account.id == item.Account.id) != null)
                        {
                            existingAttendees.Add(item);
                        }
                        else
                        {
                            // Passing rows are ticked, get a new removable selected copy, and are
                            // mirrored into the search results.
                            item.Attending = true;
                            VMCallAccountEntityInHub accountAttendee = new VMCallAccountEntityInHub
                            {
                                ChildAccount = item.ChildAccount,
                                Attending = true,
                                Account = item.Account,
                                Removable = true
                            };
                            SelectedAccountAttendees.Add(accountAttendee);
                            this.SelectInSearchResultAttendees(item);
                        }
                    }
                }
            }
            // Bindings are refreshed before any warning, so the lists reflect the changes even
            // while the popup shows.
            this.RaisePropertiesChanged();
            // At most one warning appears, and duplicates take precedence over do-not-call. Names
            // are joined with ", ". Duplicates show formatted_name__v while do-not-call rows show
            // name__v.
            if (existingAttendees.Count > 0)
            {
                string warningAttendeesNames = string.Join(", ", existingAttendees.Select(x => x.Account.formatted_name__v));
                string warningMsg = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_DUPLICATE_CHILD_ACCOUNT, MessageCatalogConstants.MSG_CAT_CALLREPORT,
                    string.Format(MessageCatalogConstants.DEF_MSG_CALLREPORT_DUPLICATE_CHILD_ACCOUNT, warningAttendeesNames), warningAttendeesNames);

                this.ShowWarningPopup(warningMsg);
            }
            else if (invalidDoNotCallAttendees.Count > 0)
            {
                string warningAttendeesNames = string.Join(", ", invalidDoNotCallAttendees.Select(x => x.Account.name__v));
                string warningMsg = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_INVALID_ATTENDEES, MessageCatalogConstants.MSG_CAT_CALLREPORT,
                    string.Format(MessageCatalogConstants.DEF_MSG_CALLREPORT_INVALID_ATTENDEES, warningAttendeesNames), warningAttendeesNames);

                this.ShowWarningPopup(warningMsg);
            }
        }

        /// <summary>
        /// Toggles one row from either visible list. Non-removable rows ignore clicks. Ticking runs
        /// the do-not-call and duplicate checks, the second of which adds the selected copy.
        /// Unticking asks the hook, then removes the copy. Either way the flag is mirrored into the
        /// other list.
        /// </summary>
        public async void OnAcctAttendeeItemClick(VMCallAccountEntityInHub item)
        {
            if (item != null)
            {
                #region we should not reomve default attendees and new
                if (!item.Removable)
                {
                    return;
                }
                #endregion
                // The flag is flipped first. The checks below reset it to false themselves when
                // they refuse.
                item.Attending = !item.Attending;
                if (item.Attending)
                {
                    if (!this.CheckDoNotCallPass(item))
                    {
                        return;
                    }
                    if (!this.CheckDuplicateSelectedPass(item))
                    {
                        return;
                    }
                    // The tapped row is in the list on screen, so the same account is mirrored
                    // in the other list.
                    if (this.ShowSearchResult)
                    {
                        this.SelectInSuggestedAccountAttendees(item);
                    }
                    else
                    {
                        this.SelectInSearchResultAttendees(item);
                    }
                }
                else
                {
                    if (!await CheckSavedUniqueAttendeeCall(item))
                    {
                        return;
                    }
                    this.RemoveFromSelectedAccountAttendees(item);
                    // The untick is mirrored into whichever list is not on screen, as on the tick
                    // path.
                    if (this.ShowSearchResult)
                    {
                        this.UnSelectInSuggestedAccountAttendees(item);
                    }
                    else
                    {
                        this.UnSelectInSearchResultAttendees(item);
                    }
                }
                RaisePropertiesChanged();
            }
        }

        /// <summary>
        /// Unticks only the first suggestion matching by id and child account. A missing match is
        /// ignored.
        /// </summary>
        private void UnSelectInSuggestedAccountAttendees(VMCallAccountEntityInHub item)
        {
            VMCallAccountEntityInHub need_unselect_item = CallReport.SuggestedAccountAttendees.FirstOrDefault<VMCallAccountEntityInHub>(x => this.FindVMCallAccountEntityInHub(x, item));
            if (need_unselect_item != null)
            {
                need_unselect_item.Attending = false;
            }
        }

        /// <summary>
        /// Unticks only the first matching search row, if there is one.
        /// </summary>
        private void UnSelectInSearchResultAttendees(VMCallAccountEntityInHub item)
        {
            VMCallAccountEntityInHub need_unselect_item = SearchResultAttendees.FirstOrDefault<VMCallAccountEntityInHub>(x => this.FindVMCallAccountEntityInHub(x, item));
            if (need_unselect_item != null)
            {
                need_unselect_item.Attending = false;
            }
        }

        /// <summary>
        /// Removes the first selected copy that matches by account and child account.
        /// </summary>
        private void RemoveFromSelectedAccountAttendees(VMCallAccountEntityInHub item)
        {
            VMCallAccountEntityInHub selectedItem = SelectedAccountAttendees.FirstOrDefault(x => this.FindVMCallAccountEntityInHub(x, item));
            if (selectedItem != null)
            {
                SelectedAccountAttendees.Remove(selectedItem);
            }
        }

        /// <summary>
        /// Ticks the first matching search row, if there is one.
        /// </summary>
        private void SelectInSearchResultAttendees(VMCallAccountEntityInHub item)
        {
            VMCallAccountEntityInHub need_selected_item = SearchResultAttendees.FirstOrDefault<VMCallAccountEntityInHub>(x => this.FindVMCallAccountEntityInHub(x, item));
            if (need_selected_item != null)
            {
                need_selected_item.Attending = true;
            }
        }

        /// <summary>
        /// Ticks the first matching suggestion, if there is one.
        /// </summary>
        private void SelectInSuggestedAccountAttendees(VMCallAccountEntityInHub item)
        {
            VMCallAccountEntityInHub need_selected_item = CallReport.SuggestedAccountAttendees.FirstOrDefault<VMCallAccountEntityInHub>(x => this.FindVMCallAccountEntityInHub(x, item));
            if (need_selected_item != null)
            {
                need_selected_item.Attending = true;
            }
        }

        /// <summary>
        /// Default hook allows every removal. Overrides can await a check and return false to keep
        /// the row.
        /// </summary>
        protected virtual async Task<bool> CheckSavedUniqueAttendeeCall(VMCallAccountEntityInHub item)
        {
            return true;
        }

        /// <summary>
        /// Default removal only clears the attending and sample-receiver flags, so the entity stays
        /// in CallReport.Attendees.
        /// </summary>
        protected virtual void RemoveAttendee(VMCallEntity item)
        {
            item.Attending = false;
            item.SampleReceiver = false;
        }

        /// <summary>
        /// Empty hook, called for each attendee kept or added when Done commits.
        /// </summary>
        protected virtual void CheckUniqueInitAttendeeCall(VMCallEntity item)
        {
        }

        /// <summary>
        /// Default keeps every search row. Overrides can drop rows before they are shown.
        /// </summary>
        protected virtual bool CheckMassModeExistInSuggested(VMCallAccountEntityInHub attendee)
        {
            return true;
        }
        #endregion
    }
}
