/*
 * Backs the screens where accounts and users are searched for and added as attendees of a call
 * report. VMAttendeeSearch turns a list of account ids into VMAccountLookup rows through one
 * data-service query that also pulls each account's addresses and territory records. For each row
 * it picks a location and an address, and it disables or pre-marks the row against the call's
 * primary account and current attendees. It then adds the row to a bound, de-duplicated collection
 * whose selected count and hit count feed header labels. VMBaseAttendeeHub holds shared hub labels
 * and trims attendees to a limit, and VMCallUserEntityInHub wraps a user with a name sort.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using SQLite;
using Tortenex.CrmDesktop.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.View.Controls.Call;
using SeltaVo.View;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.DetailEntries;
using SeltaVo.View.Controls.MyAccounts;

namespace SeltaVo.ViewModel.Call
{
    /// <summary>
    /// Pairs a display name with a call sample and keeps a lot suffix to show beside the name.
    /// </summary>
    public class SampleItem
    {
        public SampleItem() { }

        /// <summary>
        /// Accepts a null sample; in that case only DisplayName is set and LotText stays null.
        /// </summary>
        public SampleItem(string displayName, CallSample sample)
        {
            DisplayName = displayName;
            CallSample = sample;
            // LotText gets a leading comma so it can be appended straight to the name, e.g. lot
            // "L42" gives ",L42". It stays null when the lot is empty or equals "No_Lot_vod".
            if (sample != null && !String.IsNullOrEmpty(sample.Sample.lot__v) && sample.Sample.lot__v != "No_Lot_vod")
                LotText = "," + sample.Sample.lot__v;
        }

        public string DisplayName { get; set; }
        public CallSample CallSample { get; set; }
        public String LotText { get; set; }
    }

    /// <summary>
    /// Backs the attendee search list: the account rows, the users, header texts, the selected
    /// count and the mode flags that choose the title and the back button.
    /// </summary>
    public class VMAttendeeSearch : INotifyPropertyChanged
    {
        private void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public VMCallReport CallReport { get; set; }

        public bool ShowIdentifier { get; set; }

        public ObservableCollection<VMAccountLookup> Accounts
        {
            get { return _accounts; }
        }

        public ObservableCollection<VMUser> Users
        {
            get { return _users; }
        }

        public string ColumnName
        {
            get { return _columnName; }
            set
            {
                if (_columnName != value)
                {
                    _columnName = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("ColumnName"));
                }
            }
        }

        /// <summary>
        /// Resolved once per instance from the service locator and used for every field, label and
        /// layout lookup below.
        /// </summary>
        private Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
        private ObservableCollection<VMAccountLookup> _accounts = new ObservableCollection<VMAccountLookup>();
        private ObservableCollection<VMUser> _users = new ObservableCollection<VMUser>();
        private string _columnName;
        private string _error;
        private string _strAddSelected;
        private int _nSelected;
        private string _title;
        private string _addAcctText;

        /// <summary>
        /// Upper bound on the Accounts collection, applied only when AddAccountLookup is called
        /// with enforceMaxAttendeeLimit set.
        /// </summary>
        private const int MAX_CALL_ATTENDEES = 100;

        /// <summary>
        /// Unlike the other setters, this one raises a change notice even when the value is
        /// unchanged.
        /// </summary>
        public string Error
        {
            get { return _error; }
            set
            {
                _error = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Error"));
            }
        }

        public bool ShowSampleStatus { get; set; }

        public string StrAddSelected
        {
            get { return _strAddSelected; }
            set
            {
                if (_strAddSelected != value)
                {
                    _strAddSelected = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("StrAddSelected"));
                }
            }
        }

        public int SelectedCount
        {
            get { return _nSelected; }
            set
            {
                if (_nSelected != value)
                {
                    _nSelected = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("SelectedCount"));
                }
            }
        }

        /// <summary>
        /// Template holding a "{0}" placeholder that UpdateSelectedCount fills in; the constructor
        /// sets it before calling InitView, which depends on it.
        /// </summary>
        private string _msgAddSelected;
        public string TitleAccounts;
        public string TitleUsers;
        private string _nameFieldLabel;
        private string _userNameFieldLabel;

        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Title"));
                }
            }
        }

        /// <summary>
        /// Zero width hides the user identifier column; the constructor widens it to one star when
        /// the user object has a user_identifier__v field.
        /// </summary>
        private GridLength _identifierColumnLength = new GridLength(0);
        /// <summary>
        /// Counts the rows whose Selected is true and writes that count into the add button text.
        /// With 3 rows selected and the default template, StrAddSelected becomes "Add Selected
        /// (3)". _msgAddSelected must be set before this runs.
        /// </summary>
        internal void UpdateSelectedCount()
        {
            SelectedCount = (from x in _accounts where x.Selected == true select x).Count();
            StrAddSelected = _msgAddSelected.Replace("{0}", SelectedCount.ToString());
        }

        /// <summary>
        /// Resets the column header to the account name label and appends the row count only when
        /// there are rows and showCount is true. For example, 12 rows give "Name (12)".
        /// </summary>
        internal void UpdateHitCount(bool showCount)
        {
            ColumnName = _nameFieldLabel;
            if (_accounts.Count > 0 && showCount) ColumnName += " (" + _accounts.Count.ToString() + ")";
        }

        /// <summary>
        /// Setting this raises no change notice, so bound views pick up a new width only when they
        /// read it again.
        /// </summary>
        public GridLength IdentifierWidth
        {
            get { return _identifierColumnLength; }
            set { _identifierColumnLength = value; }
        }

        public string AddAcctText
        {
            get { return _addAcctText; }
            set
            {
                if (_addAcctText != value)
                {
                    _addAcctText = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("AddAcctText"));
                }
            }
        }

        /// <summary>
        /// These public fields back the notifying properties below; writing them directly skips the
        /// change notices.
        /// </summary>
        public bool _isGroupUniqueSelectMode;
        public bool _inSearchStatus;
        public bool _isAddAccountMode;

        public string SelectAllLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MYACCOUNTS_SELECTALL, MessageCatalogConstants.MSG_CAT_MYACCOUNTS, "Select All");
            }
        }

        public string DeselectAllLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DESELECT_ALL, MessageCatalogConstants.MSG_CAT_COMMON, "Deselect All");
            }
        }

        /// <summary>
        /// Returns an empty string when account__v has no account_identifier__v field or when that
        /// field has no label.
        /// </summary>
        public string ColumnIdentifier
        {
            get
            {
                Field @field = _metadataProvider.GetObjectField("account_identifier__v", "account__v");
                return @field != null ? @field.Label ?? string.Empty : string.Empty;
            }
        }

        public string ColumnLocation
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_LOCATION, MessageCatalogConstants.MSG_CAT_CALENDAR, "Location"); }
        }
        public string ColumnAddress
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_ADDRESS, MessageCatalogConstants.MSG_CAT_TABLET, "Address"); }
        }
        public string ColumnCompany { get; set; }
        public bool IsClm { get; set; }
        public string CancelLabel { get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"); } }

        public VMAttendeeSearch() { }

        /// <summary>
        /// The steps run in a fixed order. IsGroupUniqueSelectMode and _msgAddSelected must be set
        /// before InitView, because InitView reads the mode to choose the title and calls
        /// UpdateSelectedCount, which fills the template.
        /// </summary>
        public VMAttendeeSearch(VMCallReport callReport, bool isGroupUniqueSelectMode)
        {
            CallReport = callReport;

            // The identifier column is shown only when account__v defines account_identifier__v;
            // GetAccountLookups makes the same check to decide whether to fetch that field.
            ShowIdentifier = _metadataProvider.GetObjectField("account_identifier__v", "account__v") != null;
            ShowSampleStatus = CallReport.HasZvodAddressSample;
            Field fieldLabel = _metadataProvider.GetObjectField("name__v", "account__v");
            _nameFieldLabel = fieldLabel.Label;

            TitleAccounts = _metadataProvider.GetDescribeObjectResult("account__v")?.LabelPlural ?? string.Empty;

            IsGroupUniqueSelectMode = isGroupUniqueSelectMode;

            AddAcctText = MessageManager.getMessageCatalogWithDefault("ADD_ACCOUNT", MessageCatalogConstants.MSG_CAT_CLM, "Add Account");

            // The user labels, company column, identifier width and users title are loaded only
            // when the call report shows users as attendees. Otherwise they keep their defaults.
            if (callReport.Attendees_ShowUser)
            {
                fieldLabel = _metadataProvider.GetObjectField("name__v", "user__sys");
                if (fieldLabel != null) _userNameFieldLabel = fieldLabel.Label;
                fieldLabel = _metadataProvider.GetObjectField("company__sys", "user__sys");
                if (fieldLabel != null) ColumnCompany = fieldLabel.Label;

                fieldLabel = _metadataProvider.GetObjectField("user_identifier__v", "user__sys");
                if (fieldLabel != null)
                {
                    _identifierColumnLength = new GridLength(1.0, GridUnitType.Star);
                }

                TitleUsers = _metadataProvider.GetDescribeObjectResult("user__sys")?.LabelPlural ?? string.Empty;
            }

            _msgAddSelected = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MA_ADD_SELECTED, MessageCatalogConstants.MSG_CAT_IPAD, "Add Selected ({0})");

            InitView(true, false);
        }

        /// <summary>
        /// The account and user arguments are not read. Each call empties the account rows, clears
        /// the error and resets the header and selected count.
        /// </summary>
        internal void InitView(bool account, bool user)
        {
            ColumnName = _nameFieldLabel;
            // The title follows the modes in priority order: group unique select shows the call's
            // account name, add account mode shows the "Add Account" text, and any other case
            // shows the plural account label.
            if (IsGroupUniqueSelectMode)
            {
                Title = CallReport.Account.DisplayName;
            }
            else if (IsAddAccountMode)
            {
                Title = MessageManager.getMessageCatalogWithDefault("ADD_ACCOUNT", MessageCatalogConstants.MSG_CAT_CLM, "Add Account");
            }
            else
            {
                Title = TitleAccounts;
            }
            _accounts.Clear();
            Error = string.Empty;
            UpdateSelectedCount();
        }

        /// <summary>
        /// Loads the given accounts as rows. When the call already has an attendee for the same
        /// account, that attendee's ChildAccount is copied onto the new row so an existing child
        /// selection survives the reload.
        /// </summary>
        public void ShowDefaultInitialAccounts(List<MAccount> accts)
        {
            List<string> ids = accts.Select(x => x.id).ToList();
            var newAccounts = GetAccountLookups(ids);
            foreach (var attendee in newAccounts)
            {
                if (this.CallReport != null)
                {
                    var existing = CallReport.Attendees.FirstOrDefault(x => x.Entity.id == attendee.Account.id);
                    if (existing is not null && existing.ChildAccount is not null)
                        attendee.ChildAccount = existing.ChildAccount;
                }
                // The row is added without the attendee limit; duplicates are still skipped by
                // AddAccountLookup.
                AddAccountLookup(attendee);
            }
        }

        /// <summary>
        /// Runs one query for person accounts with the given ids and their address and territory
        /// children, then converts each account into a row in the order MAccount.Sort returns. If
        /// any step throws, the exception is dropped and the rows gathered so far are returned.
        /// </summary>
        public List<VMAccountLookup> GetAccountLookups(List<string> ids)
        {
            var accountLookups = new List<VMAccountLookup>();
            try
            {
                IDataService dbAccounts = DataServiceFactory.GetInstance();
                dbAccounts.ObjectName = "account__v";

                // Optional fields are requested only when the metadata defines them, so the select
                // list always matches the account object.
                var hasAccountIdentifier = _metadataProvider.GetObjectField("account_identifier__v", "account__v") != null;

                var fields = new HashSet<string>{"id", "formatted_name__v", "furigana__v", "primary_parent__v", "object_type__v", "do_not_call__v", "ispersonaccount__v"};

                if (hasAccountIdentifier)
                    fields.Add("account_identifier__v");

                if (_metadataProvider.DoesFieldExist("account__v", "restricted_products__v"))
                    fields.Add("restricted_products__v");

                dbAccounts.SelectFields = fields;

                var mobileIdField = _metadataProvider.GetObjectField("mobile_id__v", "account__v");
                // Ids longer than 20 characters are also matched against mobile_id__v. For ids
                // "A1" and a 36-character value, the filter becomes id in both OR mobile_id__v in
                // the long one, still limited to person accounts.
                if (mobileIdField != null)
                {
                    if (ids.Any(x => x != null && x.Length > 20))
                    {
                        var idsForIn = StringUtils.ToCommaSeperated(ids);
                        var idsForMobileId = StringUtils.ToCommaSeperated(ids.Where(x => x != null && x.Length > 20));
                        dbAccounts.WhereClause = $"(id in {idsForIn} OR mobile_id__v IN {idsForMobileId}) and ispersonaccount__v = 'true'";
                    }
                    else
                    {
                        dbAccounts.WhereClause = "id in " + StringUtils.ToCommaSeperated(ids) + " and ispersonaccount__v = 'true'";
                    }
                }
                else
                {
                    dbAccounts.WhereClause = "id in " + StringUtils.ToCommaSeperated(ids) + " and ispersonaccount__v = 'true'";
                }

                IDataService dbAddresses = DataServiceFactory.GetInstance();
                dbAddresses.ObjectName = "address__v";
                dbAddresses.SelectFields = new HashSet<string>() { "id", "name__v", "street_address_2_cda__v", "city_cda__v", "state_province__v", "postal_code_cda__v", "license_expiration_date__v", "primary_cda__v" };
                if (CallReport.HasZvodAddressSample)
                    dbAddresses.SelectFields.Add("sample_status__v");
                // Addresses and territory records are attached as child queries, so one Execute
                // fetches them together with the accounts; ToVMAccountLookup reads them back
                // through the address__vr and tsf__vr names.
                dbAccounts.AddChild("address__vr", dbAddresses);

                IDataService dbTSF = DataServiceFactory.GetInstance();
                dbTSF.ObjectName = "tsf__v";
                dbTSF.SelectFields = new HashSet<string>() { "address__v", "preferred_account__v", "modified_date__v", "territory__v", "territory_name__v" };
                dbAccounts.AddChild("tsf__vr", dbTSF);

                // Limits the territory records to the user's territories: one territory uses an
                // equality test, several use an in-list, and none leaves the territory records
                // unfiltered.
                HashSet<string> userTerritories = new HashSet<string>();
                foreach (ITerritoryObject terr in RepoTerritory.GetUserTerritories(_metadataProvider.IsFieldOnEditLayout("call2__v", string.Empty, "territory__v")))
                {
                    userTerritories.Add(terr.Name);
                }
                if (userTerritories.Count == 1)
                {
                    dbTSF.WhereClause = "territory_name__v = '" + userTerritories.ElementAt(0) + "'";
                }
                else if (userTerritories.Count > 1)
                {
                    dbTSF.WhereClause = "territory_name__v in " + StringUtils.ToCommaSeperated(userTerritories);
                }

                dbAccounts.Execute(true);
                List<MAccount> accounts = new List<MAccount>();
                foreach (SObject sobj in dbAccounts.GetSObjects())
                {
                    accounts.Add(sobj as MAccount);
                }

                foreach (MAccount mAccount in MAccount.Sort(accounts))
                {
                    var lookup = ToVMAccountLookup(mAccount);
                    accountLookups.Add(lookup);
                }
            }
            catch (Exception) { }
            return accountLookups;
        }

        /// <summary>
        /// Builds one row. The location comes from the first territory record's preferred account
        /// and otherwise from the primary parent. The address is the one that record names,
        /// otherwise the first primary address, otherwise the first address. Finally the row is
        /// enabled or disabled against the call.
        /// </summary>
        private VMAccountLookup ToVMAccountLookup(SObject sobj)
        {
            MAccount account = sobj as MAccount;
            var lookup = new VMAccountLookup()
            {
                Account = account
            };

            // Territory records are ordered by territory name, so when an account has several, the
            // alphabetically first one supplies the preferred account and address.
            var tsfs = sobj.GetChild("tsf__vr").OrderBy(x => ((MTSF)x).territory_name__v);
            var addresses = account.GetChild("address__vr");
            // Sorting with CompareByIdDesc fixes which address counts as "first" in the fallbacks
            // further down.
            addresses.Sort(SObject.CompareByIdDesc);
            SObject address = null;
            MTSF preferredTSF = null;
            if (tsfs.Count() > 0)
            {
                preferredTSF = tsfs.ElementAt(0) as MTSF;
                SObject parent = DataServiceUtils.GetObjectFromId("account__v", preferredTSF.preferred_account__v, new string[] { "formatted_name__v" });
                if (parent != null)
                {
                    lookup.Location = ((MAccount)parent).formatted_name__v;
                }
                // The named address is looked up only among the child addresses fetched with the
                // account; if it is not there, address stays null and the fallback below applies.
                if (preferredTSF.address__v != null)
                {
                    address = addresses.FirstOrDefault(x => x.id == preferredTSF.address__v);
                }
            }

            // The primary parent is consulted only when the territory record gave no location, or
            // gave one with an empty formatted name.
            if (String.IsNullOrEmpty(lookup.Location))
            {
                var parent = DataServiceUtils.GetObjectFromId("account__v", account.primary_parent__v, new string[] { "formatted_name__v" });
                if (parent != null)
                {
                    lookup.Location = ((MAccount)parent).formatted_name__v;
                }
            }

            if (address == null) // If we didn't find an address through the TSFs, select the first primary address OR the first address
            {
                address = addresses.FirstOrDefault(x => ((MAddress)x).primary_cda__v);
                if (address == null && addresses.Count > 0) address = addresses[0];
            }

            if (address != null)
            {
                lookup.Address = address as MAddress;
            }

            // The call's primary account can never be picked again. An account that is already
            // attending is disabled when neither CLM nor child accounts are on, and is pre-marked
            // as attending when child accounts are on. With CLM on and child accounts off, the row
            // is left as built.
            if (CallReport.Call.account__v == account.id)
            {
                // If the account is the call Primary, disable it
                lookup.Enabled = false;
            }
            else if (CallReport.Attendees.FirstOrDefault(x => x.Attending && x.Entity.id == account.id) != null)
            {
                if (!IsClm && !TortenexSettings.EnableChildAccount)
                {
                    // If the sobj is already an attendee, disable it if we're adding a call-level attendee
                    lookup.Enabled = false;
                }
                else if (TortenexSettings.EnableChildAccount)
                {
                    // If there is Child Account, the Attendee must be selected
                    lookup.Attending = true;
                }
            }

            return lookup;
        }

        /// <summary>
        /// Adds a row unless the limit applies and is reached, the row is null, or an equal Account
        /// already has a row. With the limit on and 100 rows present, the call does nothing.
        /// Exceptions are logged and not rethrown.
        /// </summary>
        public void AddAccountLookup(VMAccountLookup acctLookupToAdd, bool enforceMaxAttendeeLimit = false)
        {
            try
            {
                if (enforceMaxAttendeeLimit && Accounts.Count >= MAX_CALL_ATTENDEES)
                {
                    return;
                }

                if (acctLookupToAdd != null)
                {
                    // Duplicates are detected by the Account object's equality, not by the row, so
                    // two rows built for the same account object are never both added.
                    if (!Accounts.Select(x => x.Account).Contains(acctLookupToAdd.Account))
                    {
                        Accounts.Add(acctLookupToAdd);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException("AddAccountLookup", ex);
            }
        }

        public bool SwitchView { get; set; }

        /// <summary>
        /// ShowBackBtn is computed from this flag, so its change notice is raised together with
        /// this one.
        /// </summary>
        public bool IsGroupUniqueSelectMode
        {
            get
            {
                return _isGroupUniqueSelectMode;
            }
            set
            {
                _isGroupUniqueSelectMode = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsGroupUniqueSelectMode"));
                OnPropertyChanged(new PropertyChangedEventArgs("ShowBackBtn"));
            }
        }

        /// <summary>
        /// The setter also raises notices for ShowAddAllBtn and ShowRemoveAllBtn so bound views
        /// read them again whenever the search state changes.
        /// </summary>
        public bool InSearchStatus
        {
            get
            {
                return _inSearchStatus;
            }
            set
            {
                _inSearchStatus = value;
                OnPropertyChanged(new PropertyChangedEventArgs("InSearchStatus"));
                OnPropertyChanged(new PropertyChangedEventArgs("ShowAddAllBtn"));
                OnPropertyChanged(new PropertyChangedEventArgs("ShowRemoveAllBtn"));
            }
        }

        /// <summary>
        /// Also raises a ShowBackBtn notice, because the back button depends on this mode as well.
        /// </summary>
        public bool IsAddAccountMode
        {
            get
            {
                return _isAddAccountMode;
            }
            set
            {
                _isAddAccountMode = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsAddAccountMode"));
                OnPropertyChanged(new PropertyChangedEventArgs("ShowBackBtn"));
            }
        }

        public bool DoNotShowBackBtn { get; set; }
        /// <summary>
        /// Shown in group unique select or add account mode, unless DoNotShowBackBtn suppresses it.
        /// </summary>
        public bool ShowBackBtn
        {
            get
            {
                return !DoNotShowBackBtn && (IsGroupUniqueSelectMode || IsAddAccountMode);
            }
        }
    }

    /// <summary>
    /// Base for the attendee hubs. It supplies the common labels and search state, and it trims
    /// attendance of one entity type to a limit.
    /// </summary>
    public class VMBaseAttendeeHub : TortenexObservableObject
    {
        public VMBaseAttendeeHub() { }
        /// <summary>
        /// InitAttendees is called only after CallReport and Parent are set, so derived overrides
        /// can use both.
        /// </summary>
        internal VMBaseAttendeeHub(VMCallReport callData, VMCallAttendees parent)
        {
            CallReport = callData;
            Parent = parent;
            InitAttendees();
        }

        public VMCallReport CallReport { get; set; }
        public VMCallAttendees Parent { get; set; }

        public String SearchWaterMark { get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SEARCH, MessageCatalogConstants.MSG_CAT_COMMON, "Search"); } }
        public String CancelButtonText { get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"); } }
        protected String SelectAllText { get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_SELECT_ALL, MessageCatalogConstants.MSG_CAT_TABLET, "Select All"); } }
        protected String DeSelectAllText { get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DESELECT_ALL, MessageCatalogConstants.MSG_CAT_COMMON, "Deselect All"); } }

        public virtual string SelectedAttendeesNumberText { get { return string.Empty; } }
        public virtual string AttendeeHubTitle { get { return string.Empty; } }
        public string SearchResultsText
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_SEARCH_RESULTS, MessageCatalogConstants.MSG_CAT_TABLET, "Search Results");
            }
        }

        private bool showSearchResult;
        public bool ShowSearchResult
        {
            get
            {
                return showSearchResult;
            }
            set
            {
                if (showSearchResult != value)
                {
                    showSearchResult = value;
                    RaisePropertyChanged("ShowSearchResult");
                }
            }
        }
        /// <summary>
        /// The backing field is public, so writing it directly skips the SearchDetail notice.
        /// </summary>
        public string searchDetail;
        public string SearchDetail
        {
            get
            {
                return searchDetail;
            }
            set
            {
                if (searchDetail != value)
                {
                    searchDetail = value;
                    RaisePropertyChanged("SearchDetail");
                }
            }
        }

        /// <summary>
        /// Hook for derived hubs to fill their attendee lists; the base version does nothing.
        /// </summary>
        protected virtual void InitAttendees()
        {
        }

        /// <summary>
        /// Counts the attending entries of every other type, subtracts that from maxAttendees, and
        /// lets at most the rest of this type stay attending, in list order. With max 100 and 30
        /// others attending, the first 70 attending entries of this type keep attending and later
        /// ones are switched off. When others reach the max, the allowance is clamped to 0 and all
        /// of this type are switched off.
        /// </summary>
        public void EnforceAttendeeLimit(eCallEntityType entityType, int maxAttendees = 100)
        {
            var numNewAttendees = CallReport.Attendees.Count(x => x.Attending && x.EntityType != entityType);
            var numAttendeesAllowed = Math.Max(0, maxAttendees - numNewAttendees);
            var attendeesOfType = CallReport.Attendees.Where(x => x.EntityType == entityType);
            int numAllowed = 0;
            foreach(var attendee in attendeesOfType)
            {
                // Entries that were not attending stay off; the slot count grows only for entries
                // still attending after the check.
                attendee.Attending = numAllowed < numAttendeesAllowed && attendee.Attending;
                if (attendee.Attending)
                {
                    numAllowed += 1;
                }
            }
        }
    }

    /// <summary>
    /// An account row in the hub that adds a flag for whether the user may remove it.
    /// </summary>
    public class VMCallAccountEntityInHub : VMAccountLookup
    {
        public bool Removable { get; set; }
    }

    /// <summary>
    /// Wraps a user in the hub with an Attending flag that raises a change notice only on a real
    /// change.
    /// </summary>
    public class VMCallUserEntityInHub : TortenexObservableObject
    {
        private bool _attending;
        public bool Attending
        {
            get
            {
                return _attending;
            }
            set
            {
                if (_attending != value)
                {
                    _attending = value;
                    RaisePropertyChanged("Attending");
                }
            }
        }

        public SeltaVo.Model.MUser User { get; set; }
        /// <summary>
        /// Formatted as "Last, First"; empty when no user is set.
        /// </summary>
        public string LastNameFirstName
        {
            get
            {
                if (this.User != null)
                {
                    return this.User.last_name__sys + ", " + this.User.first_name__sys;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Comparison for sorting users by that name. An entry with a null or empty name sorts
        /// after the other entry, and other names compare ordinally ignoring case, so "smith, a"
        /// and "Smith, A" compare equal. When y is null or empty, the result is -1 whatever x is.
        /// </summary>
        internal static int CompareByName(VMCallUserEntityInHub x, VMCallUserEntityInHub y)
        {
            if ((y == null || String.IsNullOrEmpty(y.LastNameFirstName)))
            {
                return -1;
            }
            else if ((x == null || String.IsNullOrEmpty(x.LastNameFirstName)))
            {
                return 1;
            }
            else
            {
                return String.Compare(x.LastNameFirstName, y.LastNameFirstName, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
