/*
 * Wraps one MChildAccount record as a row for account lists. It resolves the record's parent and
 * child account references into AccountDetail objects, each with one chosen address, and decides
 * whether the pair counts as in territory. The full constructor stores the view's query flag, the
 * user's territory ids and the header data, then runs InitData. InitData loads product metrics,
 * picks one child-account TSF record, builds both details, computes IsInTerritory and fills
 * DisplayColumnFields. The short constructor runs InitRelatedAccountsData, which builds the same
 * details but sets IsInTerritory from record ids alone. Display properties read mostly from
 * child_account__vr, fall back to child_account__v, and change behaviour under
 * TortenexSettings.EnableChildAccount.
 */
using CommunityToolkit.Mvvm.Input;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Microsoft.UI.Xaml.Media.Imaging;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.ViewModel.MyAccounts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeltaVo.ViewModel
{
    /// <summary>
    /// Most members read from child_account__vr, which stays null until an init method resolves a
    /// child reference that has a non-empty id, so every reader null-checks it first.
    /// </summary>
    public class ChildAccountDetail : IAccountViewItem
    {
        #region member
        /// <summary>
        /// Used only to check whether child_account__v defines parent_child_furigana__v before the
        /// zoom names read that field.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Both resolved details are null when the matching reference is missing, is not an
        /// MAccount, or has an empty id.
        /// </summary>
        public AccountDetail parent_account__vr { get; private set; }
        public AccountDetail child_account__vr { get; private set; }
        /// <summary>
        /// Set only by InitData, and only when the record has child_account_tsfs__vr children; the
        /// short constructor leaves it null.
        /// </summary>
        public MChildAccountTSF childaccount_tsf__v{ get; private set; }
        public MChildAccount child_account__v { get; private set; }
        /// <summary>
        /// Keyed by products__v; when two metrics share a product the first one is kept; stays null
        /// when the record has no metrics.
        /// </summary>
        public Dictionary<String, MProductMetrics> product_metrics__v { get; set; }

        /// <summary>
        /// Null when the view definition is null; InitData then returns at once, so the row keeps
        /// only child_account__v and IsInTerritory stays false.
        /// </summary>
        private bool? _queryTerrIsAll = null;
        /// <summary>
        /// Keys of the user-owned territories; stays empty when none are passed, which makes
        /// InitData skip the territory match for TSF records.
        /// </summary>
        private List<String> _terrIds = new List<String>();
        private DataListViewHeader _headerData;
        private List<SObject> listTSF = null;

        /// <summary>
        /// False until an init method reaches its territory branch; a record with no References
        /// leaves it false.
        /// </summary>
        private bool _isInTerritory = false;
        public bool IsInTerritory
        {
            get => _isInTerritory;
            private set => _isInTerritory = value;
        }

        /// <summary>
        /// True only for out-of-territory rows when child-account mode is off and network customer
        /// master mode is on; the settings provider is fetched from the service locator on every
        /// read.
        /// </summary>
        public bool ShowAddAccount => !IsInTerritory && !TortenexSettings.EnableChildAccount && CommonServiceLocator.ServiceLocator.Current.GetInstance<ITortenexAccountSettingsProvider>().IsNetworkCustomerMasterModeEnabled;

        /// <summary>
        /// Prefers the resolved child's icon; an out-of-territory row with no resolved icon falls
        /// back to the icon for child_record_type__v; an in-territory row without one gets null.
        /// </summary>
        public Uri AccountIconSource
        {
            get
            {
                if (child_account__vr != null && child_account__vr.Account != null && child_account__vr.Account.IconUri != null )
                {
                    return child_account__vr.Account.IconUri;
                }
                else if (!IsInTerritory && child_account__v != null)
                {
                    return MAccount.GetOutOfTerritoryAccountIconUri(child_account__v.child_record_type__v);
                }
                return null;
            }
        }

        /// <summary>
        /// Same order as AccountIconSource; the ContainsKey check makes an empty or unlisted record
        /// type return null instead of throwing.
        /// </summary>
        public SvgImageSource AccountImageSource
        {
            get
            {
                if (child_account__vr != null && child_account__vr.Account != null && child_account__vr.Account.IconSource != null)
                {
                    return child_account__vr.Account.IconSource;
                }
                else if (!IsInTerritory && child_account__v != null && !string.IsNullOrEmpty(child_account__v.child_record_type__v)
                    && MAccount.ListOutOfTerritoryAccountIconSources.ContainsKey(child_account__v.child_record_type__v))
                {
                    return MAccount.ListOutOfTerritoryAccountIconSources[child_account__v.child_record_type__v];
                }
                return null;
            }
        }

        public bool HasRelatedAccounts => child_account__vr != null && child_account__vr.HasRelatedAccounts;

        public string AccountDisplayName
        {
            get
            {
                if (child_account__v != null)
                {
                    return child_account__v.parent_child_name__v;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads parent_child_furigana__v only when child-account mode is on and the metadata has
        /// that field; otherwise it returns parent_child_name__v, and it returns empty when there
        /// is no record.
        /// </summary>
        public string AccountDisplayNameZoom 
        { 
            get
            {
                if(child_account__v != null)
                {
                    if (TortenexSettings.EnableChildAccount && _metadataProvider.DoesFieldExist("child_account__v", "parent_child_furigana__v"))
                    {
                        return child_account__v.parent_child_furigana__v;
                    }
                    else
                    {
                        return child_account__v.parent_child_name__v;
                    }
                }
                return string.Empty;
            }
        }

        public int AccountDisplayNameMaxLines => 2;

        /// <summary>
        /// In child-account mode it returns the combined parent_child_name__v; otherwise it prefers
        /// the resolved child's display name, then child_name__v from the raw record.
        /// </summary>
        public string RelatedAccountDisplayName 
        {
            get
            {
                if (TortenexSettings.EnableChildAccount)
                {
                    return AccountDisplayName;
                }
                else if (child_account__vr != null)
                {
                    return child_account__vr.AccountDisplayName;
                }
                else if (child_account__v != null)
                {
                    return child_account__v.child_name__v;
                }
                return string.Empty;
            }
        }


        /// <summary>
        /// When child-account mode is on but the furigana field is missing, this falls through to
        /// the resolved child's name, whereas RelatedAccountDisplayName would return
        /// parent_child_name__v in that case.
        /// </summary>
        public string RelatedAccountDisplayNameZoom
        {
            get
            {
                if (TortenexSettings.EnableChildAccount && _metadataProvider.DoesFieldExist("child_account__v", "parent_child_furigana__v"))
                {
                    return AccountDisplayNameZoom;
                }
                if (child_account__vr != null)
                {
                    return child_account__vr.AccountDisplayName;
                }
                else if (child_account__v != null)
                {
                    return child_account__v.child_name__v;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// This row never shows a primary parent of its own, so RelatedAccountPrimaryParentName is
        /// always empty in child-account mode.
        /// </summary>
        public bool ShowPrimaryParentName => false;

        public string PrimaryParentName => string.Empty;

        /// <summary>
        /// One line when EnableAccountParentDisplay is on, otherwise two.
        /// </summary>
        public int RelatedAccountDisplayNameMaxLines
        {
            get
            {
                if (TortenexSettings.EnableAccountParentDisplay())
                {
                    return 1;
                }
                return 2;
            }
        }

        /// <summary>
        /// True only when a parent name exists, parent display is enabled and the resolved child is
        /// not IsBussinesProfessional; in child-account mode the name is empty, so this is false.
        /// </summary>
        public bool ShowRelatedAccountPrimaryParentName => 
            !string.IsNullOrEmpty(RelatedAccountPrimaryParentName) && 
            !((child_account__vr != null && child_account__vr.Account != null && child_account__vr.Account.IsBussinesProfessional) || !TortenexSettings.EnableAccountParentDisplay());

        public string RelatedAccountPrimaryParentName
        {
            get
            {
                if (TortenexSettings.EnableChildAccount)
                {
                    return PrimaryParentName;
                }
                else if (child_account__vr != null)
                {
                    return child_account__vr.PrimaryParentName;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// These display strings come from the resolved child and are empty when it, its Account or
        /// its address is missing.
        /// </summary>
        public string DisplayAddress => child_account__vr != null && child_account__vr.address__v != null ? child_account__vr.address__v.AddressStringNoCountry : string.Empty;
        public string DisplaySpecility => child_account__vr != null && child_account__vr.Account != null ? child_account__vr.Account.account_identifier__v : string.Empty;
        public string DisplayPhone => child_account__vr != null && child_account__vr.Account != null ? child_account__vr.Account.office_phone_cda__v : string.Empty;
        /// <summary>
        /// Delegates to EmailSource, which receives this row as the source of the email.
        /// </summary>
        public EmailInfo DisplayEmail => EmailSource.GetAccountDisplayEmail(this);
        /// <summary>
        /// Active only when the resolved child has an email_cda__v value, approved email can be
        /// sent, and the AccountDetail entry point is allowed.
        /// </summary>
        public bool IsEmailLinkActive
        {
            get
            {
                if(child_account__vr == null || child_account__vr.Account == null)
                {
                    return false;
                }
                if(string.IsNullOrEmpty(child_account__vr.Account.email_cda__v))
                {
                    return false;
                }
                if(ApprovedEmailUtils.IsAbleToSendEmail() && ApprovedEmailUtils.IsEntryPointAllowed(ApprovedEmailEntryPoint.AccountDetail))
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Created on first read and then reused, so bindings always get the same command instance.
        /// </summary>
        private RelayCommand? _NavigateToAECommand;
        public RelayCommand NavigateToAECommand
        {
            get
            {
                _NavigateToAECommand ??= new RelayCommand(NavigateToAE);
                return _NavigateToAECommand;
            }
        }

        public bool Selectable => false;

        public bool IsSelected { get; set; }
        public bool IsRowHovered { get; set; }
        /// <summary>
        /// A row without a resolved child counts as do-not-call, and call and media actions are
        /// reported as disabled.
        /// </summary>
        public bool DoNotCall => child_account__vr == null || child_account__vr.DoNotCall;
        public bool IsCallEnabled => child_account__vr != null && child_account__vr.IsCallEnabled;
        public bool IsMediaEnabled => child_account__vr != null && child_account__vr.IsMediaEnabled;
        /// <summary>
        /// Loaded once per type; InitData compares column values against this text to blank out
        /// cells that would show it.
        /// </summary>
        private static readonly string _unavailableMsg = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_NOT_AVAILABLE, MessageCatalogConstants.MSG_CAT_TABLET, "Not Available");

        /// <summary>
        /// Maps header Field to display text; it is filled only by InitData, and only for
        /// in-territory rows that have header columns, so in any other case it stays empty.
        /// </summary>
        public IDictionary<string, string> DisplayColumnFields
        {
            get
            {
                return _displayColumnFields;
            }
            set
            {
                _displayColumnFields = value;
            }
        }
        private IDictionary<string, string> _displayColumnFields = new Dictionary<string, string>();
        #endregion

        #region Constructor
        /// <summary>
        /// Fields must be assigned before InitData because it reads _queryTerrIsAll, _terrIds and
        /// _headerData; a null viewDefn makes InitData do nothing.
        /// </summary>
        public ChildAccountDetail(MChildAccount childAccount, AccountViewDefn viewDefn, List<KeyValuePair<string, string>>? userOwnedTerritories, DataListViewHeader headerData, HashSet<string> acctsInTerritory)
        {
            this.child_account__v = childAccount;
            _queryTerrIsAll = viewDefn?.QueryTerrIsAll;
            this._headerData = headerData;
            if (userOwnedTerritories != null && userOwnedTerritories.Count > 0)
            {
                _terrIds = userOwnedTerritories.Select(kvp => kvp.Key).ToList();
            }
            InitData(acctsInTerritory);
        }

        /// <summary>
        /// No view definition, territories or headers are given, so no TSF, product metrics or
        /// column values are loaded and territory depends on record ids only.
        /// </summary>
        public ChildAccountDetail(MChildAccount childAccount)
        {
            this.child_account__v = childAccount;
            InitRelatedAccountsData();
        }
        
        /// <summary>
        /// After this call the display properties fall back to empty strings, nulls and false;
        /// IsInTerritory and DisplayColumnFields are left as they were.
        /// </summary>
        public void CleanUpReferences()
        {
            _headerData = null;
            parent_account__vr = null;
            child_account__vr = null;
            childaccount_tsf__v = null;
            child_account__v = null;
            product_metrics__v = null;
        }
        #endregion

        #region methods
        /// <summary>
        /// Reloads the child account by id and returns silently if it is not found; it preselects
        /// DisplayEmail when that address is among the account's emails, then opens the approved
        /// email page for this single account.
        /// </summary>
        private void NavigateToAE(){
            var account = DataServiceUtils.GetObjectFromId("account__v", child_account__vr.Account.id) as MAccount;
            if(account == null){
                return;
            }
            var accountEmail = new AccountEmailInfo(account, true);
            if(accountEmail.Emails.Contains(DisplayEmail)){
                accountEmail.SelectedEmail = DisplayEmail;
            }
            var emailAccounts = new List<AccountEmailInfo>(){accountEmail};
            ApprovedEmailUtils.ToApprovedEmailPage(emailAccounts, new ApprovedEmailEntryModule(ApprovedEmailEntryPoint.AccountDetail, null, null, true, null), null, true, null, null, null, null);
        }

        /// <summary>
        /// Init Related Accounts Data
        /// </summary>
        private void InitRelatedAccountsData()
        {
            // The short constructor may receive a null record; the row then keeps every default.
            if (child_account__v == null)
                return;

            // For each reference key the last matching entry wins; a value that is not an MAccount
            // becomes null.
            if (child_account__v.References != null && child_account__v.References.Count > 0)
            {
                MAccount? parent_account = null;
                MAccount? child_account = null;
                foreach (var kvp in child_account__v.References)
                {
                    if (kvp.Key == "parent_account__vr")
                    {
                        parent_account = kvp.Value as MAccount;
                    }
                    if (kvp.Key == "child_account__vr")
                    {
                        child_account = kvp.Value as MAccount;
                    }
                }
                // Every TSF whose address__v is found among the parent's addresses overwrites
                // accountDetail, so the last match wins; for TSFs A(addr1), B(empty), C(addr3)
                // with both addresses present, the detail uses C and addr3.
                if (parent_account != null && !string.IsNullOrEmpty(parent_account.id))
                {
                    // MyAccount
                    AccountDetail accountDetail = null;
                    List<SObject> addressList = parent_account.GetChild("tsf__vr");
                    List<SObject> parentAddressList = parent_account.GetChild("address__vr");
                    foreach (MTSF tsf in addressList)
                    {
                        string relatedAddressId = tsf.address__v;
                        if (string.IsNullOrEmpty(relatedAddressId))
                            continue;

                        MAddress relatedAddress = FindInSObjList(parentAddressList, relatedAddressId) as MAddress;
                        if (relatedAddress != null)
                        {
                            accountDetail = new AccountDetail(parent_account, relatedAddress, tsf);
                        }
                    }

                    // Find first address for parent account without TSF
                    if (accountDetail == null)
                    {
                        // Without a usable TSF it takes the first primary_cda__v address, then the
                        // first address of any kind; an empty list gives a detail with a null
                        // address.
                        var primaryAddress = parentAddressList.Where(x => x is MAddress y && y.primary_cda__v).FirstOrDefault() as MAddress;
                        if (primaryAddress == null)
                        {
                            primaryAddress = parentAddressList.FirstOrDefault() as MAddress;
                        }
                        accountDetail = new AccountDetail(parent_account, primaryAddress);
                    }

                    // set parent_account__vr
                    this.parent_account__vr = accountDetail;
                }
                if (child_account != null && !string.IsNullOrEmpty(child_account.id))
                {

                    MAddress? child_account_address = null;
                    List<SObject> childAddressList = child_account.GetChild("address__vr");
                    // The list is sorted with SObject.CompareByIdDesc before the pick, so that
                    // order decides which primary or fallback address is used; lists of zero or
                    // one item skip the sort.
                    if (childAddressList != null && childAddressList.Count > 1)
                    {
                        childAddressList.Sort(SObject.CompareByIdDesc);
                    }
                    if (childAddressList != null && childAddressList.Count > 0)
                    {
                        var primaryAddress = childAddressList.Where(x => (x as MAddress).primary_cda__v).FirstOrDefault() as MAddress;
                        if (primaryAddress == null)
                        {
                            primaryAddress = childAddressList.FirstOrDefault() as MAddress;
                        }
                        child_account_address = primaryAddress;
                    }
                    // set child_account__vr
                    this.child_account__vr = new AccountDetail(child_account, child_account_address);
                    // Links the resolved detail back to the raw child-account record.
                    this.child_account__vr.ChildAccount = this.child_account__v;
                }
                // In territory means every reference that is present has a non-empty id, and the
                // result is also true when neither reference is an MAccount; for example, a parent
                // with an id and a child without one gives false.
                if (parent_account != null && child_account != null)
                {
                    if (!string.IsNullOrEmpty(parent_account.id) && !string.IsNullOrEmpty(child_account.id))
                    {
                        IsInTerritory = true;
                    }
                    else
                    {
                        IsInTerritory = false;
                    }
                }
                else if (parent_account == null && child_account != null)
                {
                    if (!string.IsNullOrEmpty(child_account.id))
                    {
                        IsInTerritory = true;
                    }
                    else
                    {
                        IsInTerritory = false;
                    }
                }
                else if (parent_account != null && child_account == null)
                {
                    if (!string.IsNullOrEmpty(parent_account.id))
                    {
                        IsInTerritory = true;
                    }
                    else
                    {
                        IsInTerritory = false;
                    }
                }
                else IsInTerritory = true;
            }
        }

        /// <summary>
        /// find the address record according to id
        /// </summary>
        private SObject FindInSObjList(IList<SObject> list, string id)
        {
            // Linear scan that returns the first object whose id equals the given id, or null when
            // none matches.
            SObject result = null;
            foreach (SObject obj in list)
            {
                if (obj.id.Equals(id))
                {
                    result = obj;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// The whole load runs inside a try block, so an exception partway through leaves the
        /// fields set so far and only logs the failure.
        /// </summary>
        private void InitData(HashSet<string> acctsInTerritory)
        {
            try
            {
                if (this._queryTerrIsAll == null) { return; }
                if (child_account__v != null)
                {
                    /* 1. Load product_metrics__vr */
                    List<SObject> product_metrics = child_account__v.GetChild("product_metrics__vr");
                    // Non-MProductMetrics children are skipped, and the dictionary is created only
                    // when at least one child exists.
                    if (product_metrics != null && product_metrics.Count > 0)
                    {
                        this.product_metrics__v = new Dictionary<String, MProductMetrics>();
                        foreach (SObject product in product_metrics)
                        {
                            MProductMetrics metric = product as MProductMetrics;
                            if (metric != null && !this.product_metrics__v.ContainsKey(metric.products__v))
                            {
                                this.product_metrics__v.Add(metric.products__v, metric);
                            }
                        }
                    }
                    if (child_account__v.References != null && child_account__v.References.Count > 0)
                    {
                        MAccount parent_account = null;
                        MAccount child_account = null;
                        // When the view queries all territories and the user owns some, the first
                        // TSF in one of the user's territories is chosen, else the first TSF;
                        // otherwise the first TSF is taken directly, and an empty list gives null.
                        if (child_account__v.Children != null && child_account__v.Children.Count > 0 && child_account__v.Children.ContainsKey("child_account_tsfs__vr"))
                        {
                            listTSF = child_account__v.Children["child_account_tsfs__vr"];
                            // by default a child account can only have a single child_account_tsf__v record per territory, there cannot be more than one child_account_tsf__v record between a specific pair of parent and child accounts in the same workspace
                            if (_queryTerrIsAll.Value && _terrIds.Any())
                            {
                                var userTSF = listTSF.Where(x => _terrIds.Contains((x as MChildAccountTSF).territory__v)).FirstOrDefault();
                                if (userTSF != null)
                                {
                                    childaccount_tsf__v = userTSF as MChildAccountTSF;
                                }
                                else
                                {
                                    childaccount_tsf__v = listTSF.FirstOrDefault() as MChildAccountTSF;
                                }
                            }
                            else
                            {
                                childaccount_tsf__v = listTSF.FirstOrDefault() as MChildAccountTSF;
                            }
                        }

                        foreach (var kvp in child_account__v.References)
                        {
                            if (kvp.Key == "parent_account__vr")
                            {
                                parent_account = kvp.Value as MAccount;
                            }
                            if (kvp.Key == "child_account__vr")
                            {
                                child_account = kvp.Value as MAccount;
                            }
                        }
                        // Parent and child details are chosen by the same rules as in
                        // InitRelatedAccountsData.
                        if (parent_account != null && !string.IsNullOrEmpty(parent_account.id))
                        {
                            AccountDetail accountDetail = null;
                            List<SObject> addressList = parent_account.GetChild("tsf__vr");
                            List<SObject> parentAddressList = parent_account.GetChild("address__vr");
                            foreach (MTSF tsf in addressList)
                            {
                                String relatedAddressId = tsf.address__v;
                                if (string.IsNullOrEmpty(relatedAddressId))
                                    continue;

                                MAddress relatedAddress = FindInSObjList(parentAddressList, relatedAddressId) as MAddress;
                                if (relatedAddress != null)
                                {
                                    accountDetail = new AccountDetail(parent_account, relatedAddress, tsf);
                                }
                            }

                            // Find first address for parent account without TSF
                            if (accountDetail == null)
                            {
                                var primaryAddress = parentAddressList.Where(x => x is MAddress y && y.primary_cda__v).FirstOrDefault() as MAddress;
                                if (primaryAddress == null)
                                {
                                    primaryAddress = parentAddressList.FirstOrDefault() as MAddress;
                                }
                                accountDetail = new AccountDetail(parent_account, primaryAddress);
                            }
                            // set parent_account__vr
                            this.parent_account__vr = accountDetail;
                        }
                        if (child_account != null && !string.IsNullOrEmpty(child_account.id))
                        {

                            MAddress? child_account_address = null;
                            List<SObject> childAddressList = child_account.GetChild("address__vr");
                            if (childAddressList != null && childAddressList.Count > 1)
                            {
                                childAddressList.Sort(SObject.CompareByIdDesc);
                            }
                            if (childAddressList != null && childAddressList.Count > 0)
                            {
                                var primaryAddress = childAddressList.Where(x => (x as MAddress).primary_cda__v).FirstOrDefault() as MAddress;
                                if (primaryAddress == null)
                                {
                                    primaryAddress = childAddressList.FirstOrDefault() as MAddress;
                                }
                                child_account_address = primaryAddress;
                            }
                            // set child_account__vr
                            this.child_account__vr = new AccountDetail(child_account, child_account_address);
                            this.child_account__vr.ChildAccount = this.child_account__v;
                        }
                        //If the ChildAccount includes a ParentAccount and a ChildAccount, and one of these is outside user's territory, display an icon to show
                        if (parent_account != null && child_account != null)
                        {
                            // Non-empty ids are always required; acctsInTerritory is consulted
                            // only when _queryTerrIsAll is false. For example, with the flag
                            // false, parent P in the set and child C not in it, the result is
                            // false.
                            IsInTerritory = (!string.IsNullOrEmpty(parent_account.id) && !string.IsNullOrEmpty(child_account.id))
                                            && (_queryTerrIsAll.Value || acctsInTerritory.Contains(parent_account.id) && acctsInTerritory.Contains(child_account.id));
                        }
                        else if (parent_account == null && child_account != null)
                        {
                            IsInTerritory = (!string.IsNullOrEmpty(child_account.id))
                                            && (_queryTerrIsAll.Value || acctsInTerritory.Contains(child_account.id));
                        }
                        else if (parent_account != null && child_account == null)
                        {
                            IsInTerritory = (!string.IsNullOrEmpty(parent_account.id))
                                            && (_queryTerrIsAll.Value || acctsInTerritory.Contains(parent_account.id));
                        }
                        else IsInTerritory = true;

                        // Column values are built only for in-territory rows whose header has at
                        // least one column; DataHeader is then read through
                        // dataHeader.GetValueString for this row.
                        if (IsInTerritory && _headerData != null && _headerData.DataHeader != null && _headerData.DataHeader.Count > 0)
                        {
                            //clear up before add new field for MyAccounts tab sorting
                            DisplayColumnFields.Clear();
                            foreach (HeaderColumn dataHeader in _headerData.DataHeader)
                            {
                                if (!string.IsNullOrEmpty(dataHeader.Field))
                                {
                                    // A Text cell equal to the unavailable message becomes empty;
                                    // a Link cell becomes empty only when it also has no key id.
                                    var displayString = dataHeader.GetValueString(this);
                                    if (dataHeader.ColumnType == ColumnHeaderType.Text && displayString == _unavailableMsg)
                                    {
                                        displayString = string.Empty;
                                    }
                                    if (dataHeader.ColumnType == ColumnHeaderType.Link && string.IsNullOrEmpty(dataHeader.GetKeyId(this)) && displayString == _unavailableMsg)
                                    {
                                        displayString = string.Empty;
                                    }
                                    // sorting might need one of the display field sorted include parent child address, should not be skip any field all the fields can be used repeated
                                    if (!DisplayColumnFields.ContainsKey(dataHeader.Field))
                                    {
                                        DisplayColumnFields.Add(dataHeader.Field, displayString);
                                    }
                                    else
                                    {
                                        DisplayColumnFields[dataHeader.Field] = displayString;
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the row stays in whatever state the
                // load had reached.
                Logger.Critical($"InitData method in {nameof(ChildAccountDetail)}", ex.Message);
            }
        }
        #endregion
    }
}
