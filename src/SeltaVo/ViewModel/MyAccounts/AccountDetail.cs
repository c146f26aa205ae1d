/*
 * Wraps one account, optionally paired with one address, TSF, object type and a per-key map of
 * product metrics, as a bindable row for account lists. GetObjectAfterCriteriaCheck checks a view
 * definition's criteria against the account's child records. It then builds one row, or one row
 * per address, through the two-argument constructor. Display properties read through to Account
 * and address__v and return empty values when those are absent. Call, email and media flags
 * combine settings with metadata provider checks. Sorting reads the value named by the static
 * sortProperty and sortBaseObject, which all instances share, so changing them affects every row
 * at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media.Imaging;
using SeltaVo.Constants;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.Utils.SQLIndexBuilder;
using SeltaVo.ViewModel.UI;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.ViewModel.MyAccounts
{
    public class AccountDetail : TortenexObservableObject, IAccountViewItem
    {
        /// <summary>
        /// Resolved from the service locator when each instance is created, so the locator must be
        /// set up before any AccountDetail is built. It serves the business professional type, call
        /// type and call describe lookups.
        /// </summary>
        private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
        
        public MAccount Account { get; set; }
        /// <summary>
        /// Alias of Account under the record-style name; reading or writing it reads or writes
        /// Account.
        /// </summary>
        public MAccount account__v
        {
            get { return this.Account; }
            set { this.Account = value; }
        }

        public MChildAccount ChildAccount { get; set; }

        public MAddress address__v { get; set; }
        public MTSF tsf__v { get; set; }
        public MObjectType objectType { get; set; }
        public bool PreferredAddressRecord { get; set; }

        /// <summary>
        /// Keyed by detail group and product, or by product alone, and holds the newest metric for
        /// each key. It stays null when the account has no product metrics children.
        /// </summary>
        public Dictionary<string, MProductMetrics> product_metrics__v { get; set; }

        public Uri AccountIconSource
        {
            get
            {
                if (Account != null && Account.IconUri != null)
                    return this.Account.IconUri;
                else
                    return null;
            }
        }

        public SvgImageSource AccountImageSource
        {
            get
            {
                if(Account != null)
                    return Account.IconSource;
                else
                    return null;
            }
        }

        public bool HasRelatedAccounts
        {
            get { return this.Account != null && this.Account.HasRelatedAccounts; }
        }

        public string AccountDisplayName
        {
            get
            {
                if (this.Account != null)
                    return this.Account.formatted_name__v;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gives the name one line less when the primary parent name is also shown.
        /// </summary>
        public int AccountDisplayNameMaxLines
        {
            get
            {
                if(ShowPrimaryParentName)
                    return 2;
                return 3;
            }
        }

        /// <summary>
        /// Hidden when there is no parent name, when the account is a business professional, or
        /// when the account parent display setting is off. With a null Account only the name check
        /// applies, and it sees an empty string.
        /// </summary>
        public bool ShowPrimaryParentName
        {
            get
            {
                if (string.IsNullOrEmpty(this.PrimaryParentName) 
                        || (this.Account != null && this.Account.IsBussinesProfessional)
                        || !TortenexSettings.EnableAccountParentDisplay())
                    return false;    
                return true;
            }
        }

        public string PrimaryParentName
        {
            get
            {
                if (this.Account != null)
                    return this.Account.PrimaryParentNameNoAddress;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Prefers the paired address without its country, then the account's lookup address, then
        /// an empty string.
        /// </summary>
        public string DisplayAddress
        {
            get
            {
                if (address__v != null)
                {
                    return address__v.AddressStringNoCountry;
                }
                else if (account__v?.LookupAddress != null)
                {
                    return account__v.LookupAddress;
                }
                return string.Empty;
            }
        }

        public string DisplaySpecility
        {
            get
            {
                if (this.Account != null)
                    return this.Account.account_identifier__v;
                else
                    return string.Empty;
            }
        }

        public string DisplayPhone
        {
            get
            {
                if (this.Account != null)
                    return this.Account.office_phone_cda__v;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Computed by EmailSource on every read rather than cached, so each access fetches the
        /// email again.
        /// </summary>
        public EmailInfo DisplayEmail
        {
            get
            {
                return EmailSource.GetAccountDisplayEmail(this);
            }
        }

        /// <summary>
        /// Active only when there is an account, the display email has text, sending approved email
        /// is possible and the account detail entry point is allowed. Any failed check returns
        /// false.
        /// </summary>
        public bool IsEmailLinkActive
        {
            get
            {
                if (this.Account == null)
                    return false;
                
                if(DisplayEmail == null || string.IsNullOrEmpty(DisplayEmail.Email))
                    return false;
                
                if (ApprovedEmailUtils.IsAbleToSendEmail() && ApprovedEmailUtils.IsEntryPointAllowed(ApprovedEmailEntryPoint.AccountDetail))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Static, so one sort setting is shared by all rows; SortValue reads it with reflection.
        /// </summary>
        public static PropertyInfo sortProperty = null;
        public static string sortBaseObject = null;

        private RelayCommand _NavigateToAECommand;
        /// <summary>
        /// Created on first read and reused afterwards, so bindings always get the same command
        /// instance.
        /// </summary>
        public RelayCommand NavigateToAECommand
        {
            get
            {
                if (_NavigateToAECommand == null)
                {
                    _NavigateToAECommand = new RelayCommand(NavigateToAE);
                }
                return _NavigateToAECommand;
            }
        }

        public bool Selectable { get => true; }

        private bool _isSelected = false;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                SetProperty(ref _isSelected, value);
            }
        }

        private bool _isRowHovered = false;
        public bool IsRowHovered
        {
            get { return _isRowHovered; }
            set
            {
                SetProperty(ref _isRowHovered, value);
            }
        }

        /// <summary>
        /// Reads sortProperty from Account when sortBaseObject is "account__v", or from the paired
        /// address when it is "Address". Any other base object, a missing property or a null value
        /// yields an empty string. For example, with base object "Address" and no paired address,
        /// the row sorts by "".
        /// </summary>
        public string SortValue
        {
            get
            {
                object sortValue = null;
                if(sortProperty != null && !string.IsNullOrEmpty(sortBaseObject))
                {
                    if (sortBaseObject.Equals("account__v"))
                    {
                        sortValue = sortProperty.GetValue(this.Account);
                    }
                    else if (sortBaseObject.Equals("Address"))
                    {
                        if (address__v != null)
                        {
                            sortValue = sortProperty.GetValue(address__v);
                        }
                    }
                }
                if (sortValue == null)
                    return "";
                else
                    return sortValue.ToString();
            }
        }

        /// <summary>
        /// Uses the child account's parent-child name when child accounts are enabled and that name
        /// is set; otherwise it uses the account's own display name.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return TortenexSettings.EnableChildAccount && ChildAccount != null && ChildAccount.parent_child_name__v != null
                    ? ChildAccount.parent_child_name__v :
                    Account.DisplayName;
            }
        }

        /// <summary>
        /// Returns null when a criterion fails; the TSF, address and product metrics checks run in
        /// that order and stop at the first missing child relation. When all pass and the scope is
        /// "mine", it yields one row with the primary address, or the last address when none is
        /// primary, or a null address when there are none. Otherwise it yields one row per address,
        /// or an empty list when there are none.
        /// </summary>
        public static List<AccountDetail> GetObjectAfterCriteriaCheck(AccountViewDefn viewDef, MAccount acct)
        {
            List<AccountDetail> accountDetailList = null;
            bool allCriteriaMatched = true;
            
            if (viewDef.HasCriteriaTSF)
            {
                allCriteriaMatched = acct.HasChild("tsf__vr");
            }
            if(allCriteriaMatched && viewDef.HasCriteriaAddress)
            {
                allCriteriaMatched = acct.HasChild("address__vr");
            }
            if (allCriteriaMatched && viewDef.HasCriteriaProdMetrics)
            {
                allCriteriaMatched = acct.HasChild("product_metrics__vr");
            }
            
            if (allCriteriaMatched)
            {
                accountDetailList = [];
                MAddress addr = null;
                if(viewDef.AddressScopeMine)
                {
                    foreach (var item in acct.GetChild("address__vr"))
                    {
                        addr = item as MAddress;
                        if (addr.primary_cda__v)
                            break;
                    }
                    accountDetailList.Add(new AccountDetail(acct, addr));
                }
                else
                {
                    foreach (var item in acct.GetChild("address__vr"))
                    {
                        addr = item as MAddress;
                        accountDetailList.Add(new AccountDetail(acct, addr));
                    }
                }
            }
            return accountDetailList;
        }

        /// <summary>
        /// Takes the TSF as given instead of choosing one from the account's children. Object type
        /// and product metrics are then filled the same way as in the two-argument constructor.
        /// </summary>
        public AccountDetail(MAccount acct, MAddress addr, MTSF tsf)
        {
            Account = acct;
            address__v = addr;
            this.tsf__v = tsf;
            
            // A missing address counts as preferred.
            if (addr?._DisplayAsPreferredAddress == null || addr._DisplayAsPreferredAddress)
                this.PreferredAddressRecord = true;
            else
                this.PreferredAddressRecord = false;

            // Only the first object type child is used; the loop breaks after one item.
            foreach (var item in acct.GetChild("object_type__v"))
            {
                objectType = item as MObjectType;
                break;
            }

            List<SObject> productMetricsList = acct.GetChild("product_metrics__vr");
            if (productMetricsList != null && productMetricsList.Count > 0)
            {
                product_metrics__v = [];
                // NOTE: Prepare to sort detail_group__v and product__v in descending order by modified date
                // Within each query, VQL won't allow GROUPBY and ORDERBY in same query, so sorting column
                // is being utilized to sort detail_group__v in the query
                // using product__v only in second part of key to ensure latest modified detail_group__v stay on top and remove duplicated older ones excluded
                // Example:
                // detail_group__v-15458|detail_group__v							
                // 2024-08-20 05:44:32.8820000		// Sorted detail group: June
                //
                // key   | value
                // June  |PRODUCT-A, newly reference product
                // July  |PRODUCT-B, newly reference product
                // June  |PRODUCT-A, old reference product
                // March |PRODUCT-C, old reference product
                foreach (var metric in productMetricsList
                        .OfType<MProductMetrics>()
                        .OrderByDescending(productMetric => productMetric?.modified_date__v))
                {
                    // key: detail_group__v-product__v; value: MProductMetrics
                    string key = StringExtensions.IsSomething(metric.detail_group__v, true) ? $"{metric.detail_group__v}-{metric.products__v}" : metric.products__v;
                    
                    // NOTE: totalCalls, lastCallDateTime, and callLastModifiedDate sum and update require below sorting to be true
                    if (!this.product_metrics__v.ContainsKey(key))
                    {
                        // Because the metrics are iterated newest first, the first metric seen for
                        // a key wins and older ones with the same key are dropped. For example,
                        // two metrics for group G and product P both map to "G-P", and only the
                        // one modified later is stored.
                        product_metrics__v.Add(key, metric);
                    }
                }
            }

            // Falls back to the object_type__v reference when no object type child was found.
            if (acct.References != null && acct.References.Count > 0 && objectType == null)
            {
                foreach (var reference in acct.References)
                {
                    if (reference.Key == "object_type__v")
                    {
                        objectType = reference.Value as MObjectType;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a row from the account's own children and chooses the TSF itself.
        /// </summary>
        public AccountDetail(MAccount acct, MAddress addr)
        {
            Account = acct;
            address__v = addr;
            if (addr?._DisplayAsPreferredAddress == null || addr._DisplayAsPreferredAddress)
                this.PreferredAddressRecord = true;
            else
                this.PreferredAddressRecord = false;

            // Compared with the account's object type to decide how the TSF is chosen.
            string bpTypeId = _metadataProvider.GetActiveBusinessProfessionalObjectTypeId();
            List<SObject> tsfList = acct.GetChild("tsf__vr");
            if (tsfList != null && tsfList.Count > 0)
            {
                // Sorted in place with SObject.CompareByLastModifiedDate before a TSF is picked,
                // so the pick depends on that order.
                tsfList.Sort(SObject.CompareByLastModifiedDate);
                // For a business professional, the chosen TSF must name the account's primary
                // parent as its preferred account; if none does, tsf__v stays null. Other accounts
                // take the first TSF in sorted order.
                if (acct.object_type__v == bpTypeId)
                {
                    SObject tsf = tsfList.FirstOrDefault(x => ((MTSF)x).preferred_account__v == acct.primary_parent__v);
                    if (tsf != null)
                    {
                        tsf__v = tsf as MTSF;
                    }
                }
                else if (tsfList.Count > 0)
                {
                    tsf__v = tsfList[0] as MTSF;
                }
            }

            foreach (var item in acct.GetChild("object_type__v"))
            {
                objectType = item as MObjectType;
                break;
            }

            // Uses the same newest-first deduplication as the three-argument constructor: metrics
            // are ordered by modified date descending, and only the first one per key is kept.
            List<SObject> productMetricsList = acct.GetChild("product_metrics__vr");
            if (productMetricsList != null && productMetricsList.Count > 0)
            {
                product_metrics__v = [];
                // NOTE: Prepare to sort detail_group__v and product__v in descending order by modified date
                // Within each query, VQL won't allow GROUPBY and ORDERBY in same query, so sorting column
                // is being utilized to sort detail_group__v in the query
                // using product__v only in second part of key to ensure latest modified detail_group__v stay on top and remove duplicated older ones excluded
                // Example:
                // detail_group__v-15458|detail_group__v							
                // 2024-08-20 05:44:32.8820000		// Sorted detail group: June
                //
                // key   | value
                // June  |PRODUCT-A, recently added product
                // July  |PRODUCT-B, recently added product
                // June  |PRODUCT-A, old product
                // March |PRODUCT-C, old product
                foreach (var metric in productMetricsList
                        .OfType<MProductMetrics>()
                        .OrderByDescending(productMetric => productMetric?.modified_date__v))
                {
                    // key: detail_group__v-product__v; value: MProductMetrics
                    string key = StringExtensions.IsSomething(metric.detail_group__v, true) ? $"{metric.detail_group__v}-{metric.products__v}" : metric.products__v;

                    // NOTE: totalCalls, lastCallDateTime, and callLastModifiedDate sum and update require below sorting to be true
                    if (!this.product_metrics__v.ContainsKey(key))
                    {
                        product_metrics__v.Add(key, metric);
                    }           
                }
            }

            if (acct.References != null && acct.References.Count > 0 && objectType == null)
            {
                foreach (var reference in acct.References)
                {
                    if (reference.Key == "object_type__v")
                    {
                        objectType = reference.Value as MObjectType;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Two rows are equal when their accounts are equal, whatever their addresses, so rows for
        /// different addresses of one account compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            AccountDetail detail = obj as AccountDetail;
            if (detail == null)
                return false;
            return this.Account.Equals(detail.Account);
        }

        /// <summary>
        /// Reloads the account by id instead of using the row's copy, and does nothing if the
        /// lookup does not return an MAccount. The row's display email is preselected only when it
        /// is among the reloaded account's emails. The approved email page then opens for this
        /// single account with the account detail entry point.
        /// </summary>
        private void NavigateToAE()
        {
            if (DataServiceUtils.GetObjectFromId("account__v", this.Account.id, null) is not MAccount account)
            {
                return;
            }
            AccountEmailInfo accountEmailInfo = new AccountEmailInfo(account, true);
            if (accountEmailInfo.Emails.Contains(DisplayEmail))
            {
                accountEmailInfo.SelectedEmail = DisplayEmail;                
            }
            ApprovedEmailUtils.ToApprovedEmailPage([accountEmailInfo], new ApprovedEmailEntryModule(ApprovedEmailEntryPoint.AccountDetail));
        }

        /// <summary>
        /// Hashes the account id, so rows of one account that has an id share a hash. Without an
        /// account or id, it uses the default object hash.
        /// </summary>
        public override int GetHashCode()
        {
            if (this.Account != null && !String.IsNullOrEmpty(this.Account.id))
                return this.Account.id.GetHashCode();
            else
                return base.GetHashCode();
        }

        /// <summary>
        /// True only when the call2__v describe result exists and is creatable; it is looked up
        /// again on every read.
        /// </summary>
        public bool EnableCall
        {
            get
            {
                global::Metadata.SeltaVo.Metadata.VaultObject.DescribeObjectResult describeObjectResult = _metadataProvider.GetDescribeObjectResult("call2__v");
                return describeObjectResult != null && describeObjectResult.Creatable;
            }
        }
        /// <summary>
        /// A missing account counts as do-not-call.
        /// </summary>
        public bool DoNotCall
        {
            get { return this.Account == null || this.Account.DoNotCall(); }
        }
        /// <summary>
        /// Requires call creation to be allowed and the account not to be marked do-not-call. When
        /// the account has an object type, the metadata provider must also supply a default call
        /// object type for it; otherwise calls are off.
        /// </summary>
        public bool IsCallEnabled
        {
            get
            {
                if (EnableCall && !DoNotCall)
                {
                    if (Account?.object_type__v != null)
                    {
                        if (_metadataProvider.GetDefaultCallObjectTypeId(Account?.object_type__v) == null)
                            return false;
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns true is CLM is enabled and this account's allowed call types include at least one CLM call type
        /// </summary>
        private bool IsClmAvailableForAccount()
        {
            // Only display CLM button if CLM is enabled
            if (!ViewModel.CLM.VMCLM.IsClmEnabled())
                return false;
            // Additional checks to ensure there is at least one clm call type available for this account
            if (Account == null || Account.object_type__v.IsNothing(true))
                return false;

            // For business accounts, returns true only if IsFieldOnLayout reports false for
            // zvod_unique_group_activities__v on at least one allowed call object type. An empty
            // list of allowed types gives false. Person accounts skip this check.
            if(!Account.ispersonaccount__v)
            {
                // Businness Account
                IEnumerable<global::Metadata.SeltaVo.Metadata.VaultObject.ObjectType> callObjectTypes = CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>().GetAllowedCallObjectTypes(Account.object_type__v);
                bool clmFlag = false;
                foreach (var callType in callObjectTypes)
                {
                    if (!CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>().IsFieldOnLayout("call2__v", callType.id, "zvod_unique_group_activities__v", true))
                    {
                        clmFlag = true;
                        break;
                    }
                }

                if (!clmFlag)
                    return false;
            }
                       
            // Person Account
            return true;
        }

        /// <summary>
        /// Requires both a CLM-capable account and IsCallEnabled; the CLM check runs first.
        /// </summary>
        public bool IsMediaEnabled
        {
            get
            {
                return IsClmAvailableForAccount() && IsCallEnabled;
            }
        }
    }
}
