/*
 * Builds the field layout for a new-account wizard as a set of section controls, each holding
 * cloned field configs taken from the account, child account, affiliation, TSF, territory and
 * address page configs. CreatePageControl constructs the page and calls Init, which runs the
 * section builders in a fixed order. InitEnableParentAccountWizard must run first because the
 * account, affiliation and address builders read the wizard flags it sets. Each builder picks
 * fields by their required and read-only flags, their DCR field type, fixed include and exclude
 * lists, and per-record-type settings. It then appends the section to the shared
 * _descSectionControls list or stores it in a dedicated section property. GetRequredFiledsNames
 * reuses the account-section logic without Init to list the names of the fields that section would
 * hold.
 */
using CommonServiceLocator;
using Metadata;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.View.Metadata.Account;
using SeltaVo.View.Metadata.Address;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Services.Interfaces;
using SeltaVo.Metadata;

namespace SeltaVo.View.Metadata.NAW
{
    /// <summary>
    /// Describe page detail
    /// </summary>
    class DescribeNAWDetailPage : DescribePageConfigBase
    {
        /// <summary>
        /// Resolved once per instance when the page is constructed; the static label getters cannot
        /// reach it, so they use the static MetadataProvider property instead.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Account record type id given to the constructor; it drives the DCR mode lookups, the
        /// person-type checks and the record type name comparisons in every builder.
        /// </summary>
        private string _accountRecordTypeId;

        /// <summary>
        /// Sections appended in Init order: the account section (only if it has fields), the
        /// affiliation role section, then the territory section and finally the TSF section; the
        /// child, primary parent, address and license sections are kept in their own properties and
        /// never land here.
        /// </summary>
        private List<DescribeSectionConfig> _descSectionControls = new List<DescribeSectionConfig>();

        /// <summary>
        /// Set only by GetDescribeAccountSection, when territory__v qualifies for the account
        /// section but is kept out of it by ExcludedAccountFields.
        /// </summary>
        private bool _territoryRequired;
        /// <summary>
        /// Name of the in-memory territory field built by GetTerritoryDescribe; it is not read from
        /// the metadata provider.
        /// </summary>
        private const string territoryFieldName = "NAW_Territory_vod__c";

        /// <summary>
        /// Label caches shared by all instances; an empty value means not loaded, so when the field
        /// definition is missing the lookup is repeated on every access.
        /// </summary>
        private static String _billingLabel = "";
        private static String _businessLabel = "";
        private static String _homeLabel = "";
        private static String _mailingLabel = "";
        private static String _shippingLabel = "";

        /// <summary>
        /// Account fields that never enter the account section even when required;
        /// primary_parent__v gets its own section and territory__v only sets _territoryRequired.
        /// </summary>
        private static readonly List<string> ExcludedAccountFields = new() { "territory__v", "primary_parent__v", "business_professional__v" };
        /// <summary>
        /// TSF fields left out of the TSF section even when the layout marks them required.
        /// </summary>
        private static readonly List<string> ExcludedTSFFields = new() { "name__v", "account__v", "territory__v" };
        /// <summary>
        /// Address fields kept out of the address section; the two license fields among them can
        /// still reach the license section.
        /// </summary>
        private static readonly List<string> ExcludedAddressFields = new() { "account__v", "license__v", "license_expiration_date__v" };

        /// <summary>
        /// Address fields placed in the address section whatever their required flag says.
        /// </summary>
        private static readonly List<string> MandatoryAddressFields = new() { "name__v", "street_address_2_cda__v", "city_cda__v", "state_province__v", "postal_code_cda__v", "country_code__v" };
        /// <summary>
        /// Fields routed to the license section when they were not placed in the address section
        /// and the license section is not hidden.
        /// </summary>
        private static readonly List<string> MandatoryLicenseFields = new() { "license__v", "license_expiration_date__v" };

        /// <summary>
        /// Dedicated section slots; each stays null until its builder creates it, so callers must
        /// check for null.
        /// </summary>
        private DescribeNAWSectionControl _descPrimaryAccountSection;
        private DescribeNAWSectionControl _descAddressSection;
        private DescribeNAWSectionControl _descLicenseSection;
        private DescribeNAWSectionControl _descChildAccountSection;
        /// <summary>
        /// Set by InitEnableParentAccountWizard and read by InitAccountSection,
        /// InitAffiliationSection and InitAddressSection, which is why that method runs first in
        /// Init.
        /// </summary>
        private bool _isParentAccountWizardEnabled;
        private bool _isPAWOptionEnabled;
        /// <summary>
        /// The constructor always overwrites this default.
        /// </summary>
        private bool _bEntryPointAccountDetail = true;

        /// <summary>
        /// Resolves the provider on every access so that the static label properties can use it
        /// without an instance.
        /// </summary>
        private static IMetadataProvider MetadataProvider
        {
            get { return ServiceLocator.Current.GetInstance<IMetadataProvider>(); }
        }

        public bool TerritoryFieldRequired => _territoryRequired;

        /// <summary>
        /// Set by InitTSFSection when at least one TSF field is kept, and read by
        /// GetTerritoryDescribe to decide whether the territory field is required.
        /// </summary>
        public bool TSFHasFields { get; set; }

        public static string BillingLabel
        {
            get
            {
                // Lazy load: the first read queries the billing_cda__v field of address__v and
                // caches its label; later reads return the cached value unless the label was
                // empty.
                if (string.IsNullOrEmpty(_billingLabel))
                {
                    var @field = MetadataProvider.GetFieldDefn("address__v", "billing_cda__v", true);
                    if (@field != null)
                    {
                        _billingLabel = @field.Label;
                    }
                }

                return _billingLabel;
            }
        }

        public static string BusinessLabel
        {
            get
            {
                // Same lazy pattern as BillingLabel, using the business_cda__v address field.
                if (string.IsNullOrEmpty(_businessLabel))
                {
                    var @field = MetadataProvider.GetFieldDefn("address__v", "business_cda__v", true);
                    if (@field != null)
                    {
                        _businessLabel = @field.Label;
                    }
                }

                return _businessLabel;
            }
        }

        public static string HomeLabel
        {
            get
            {
                // Same lazy pattern, using the home_cda__v address field.
                if (string.IsNullOrEmpty(_homeLabel))
                {
                    var @field = MetadataProvider.GetFieldDefn("address__v", "home_cda__v", true);
                    if (@field != null)
                    {
                        _homeLabel = @field.Label;
                    }
                }

                return _homeLabel;
            }
        }

        public static string MailingLabel
        {
            get
            {
                // Same lazy pattern, using the mailing__v address field.
                if (string.IsNullOrEmpty(_mailingLabel))
                {
                    var @field = MetadataProvider.GetFieldDefn("address__v", "mailing__v", true);
                    if (@field != null)
                    {
                        _mailingLabel = @field.Label;
                    }
                }

                return _mailingLabel;
            }
        }

        public static string ShippingLabel
        {
            get
            {
                // Same lazy pattern, using the shipping_cda__v address field.
                if (string.IsNullOrEmpty(_shippingLabel))
                {
                    var @field = MetadataProvider.GetFieldDefn("address__v", "shipping_cda__v", true);
                    if (@field != null)
                    {
                        _shippingLabel = @field.Label;
                    }
                }

                return _shippingLabel;
            }
        }

        public DescribeNAWSectionControl DescPrimaryAccountSection => _descPrimaryAccountSection;

        public DescribeNAWSectionControl DescAddressSection => _descAddressSection;

        public DescribeNAWSectionControl DescLicenseSection => _descLicenseSection;

        public DescribeNAWSectionControl DescChildAccountSection => _descChildAccountSection;

        public string AccountRecordTypeId => _accountRecordTypeId;

        public List<DescribeSectionConfig> DescribeSectionControls => _descSectionControls;

        public bool IsParentAccountWizardEnabled => _isParentAccountWizardEnabled;

        public bool EntryPointAccountDetail => _bEntryPointAccountDetail;

        public bool IsPAWOptionEnabled => _isPAWOptionEnabled;

        /// <summary>
        /// Set by InitAddressSection when license__v is placed in the license section.
        /// </summary>
        public bool HasLicenseField { get; set; }

        internal bool IsPersonType
        {
            get 
            {
                // A null or empty record type id yields false without calling AccountUtils.
                return !string.IsNullOrEmpty(_accountRecordTypeId) && AccountUtils.isPersonType(_accountRecordTypeId);
            }
        }

        /// <summary>
        /// Passed to the page builder and to every DCR mode lookup, so the layouts and modes are
        /// chosen per country.
        /// </summary>
        public string CountryCode { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="recordTypeId"></param>
        /// <param name="countryCode"></param>
        public DescribeNAWDetailPage(string recordTypeId, bool bEntryPointAccountDetail, string countryCode)
            : base(string.Empty, recordTypeId, new DescribeLayout(), false)
        {
            // The base page is given an empty name and a blank layout; no sections exist until
            // Init runs.
            _accountRecordTypeId = recordTypeId;
            _bEntryPointAccountDetail = bEntryPointAccountDetail;
            CountryCode = countryCode;
        }

        /// <summary>
        /// Create Page Controls
        /// </summary>
        /// <returns></returns>
        /// <param name="recordType"></param>
        /// <param name="bEntryPointAccountDetail"></param>
        internal static DescribeNAWDetailPage CreatePageControl(string recordType, bool bEntryPointAccountDetail, string countryCode)
        {
            // Init must follow construction; without it every section list is empty and every
            // section slot is null.
            DescribeNAWDetailPage descrPageNAW = new DescribeNAWDetailPage(recordType, bEntryPointAccountDetail, countryCode);
            descrPageNAW.Init();
            return descrPageNAW;
        }

        /// <summary>
        /// Get all required field names Used to validate NAW before from child account
        /// </summary>
        /// <param name="recordType"></param>
        /// <param name="country"></param>
        /// <param name="bEntryPointAccountDetail"></param>
        /// <returns></returns>

        internal static List<string> GetRequredFiledsNames(string recordType, bool bEntryPointAccountDetail, string country)
        {
            // No Init is called here, so the wizard flags keep their defaults;
            // GetDescribeAccountSection does not read them, and its only side effect,
            // _territoryRequired, lands on this throwaway instance.
            var basePage = new DescribeNAWDetailPage(recordType, bEntryPointAccountDetail, country);
            var (descrPage, sectionControl) = basePage.GetDescribeAccountSection();

            // Returns an empty list rather than null when the account page cannot be built or the
            // section holds no fields.
            if (descrPage is null || sectionControl is null or {PageFields: { Count : 0 }})
            {
                return new List<string>();
            }

            var result = new List<string>();
            foreach (DescribeBaseConfig describeBaseConfig in sectionControl.PageFields)
            {
                // Every entry is listed, compound and spacer configs included, in section order.
                result.Add(describeBaseConfig.GetFieldName());
            }
            return result;
        }

        /// <summary>
        /// Initialize
        /// </summary>
        internal override void Init()
        {
            // Order matters: the wizard flags come first, and InitTSFSection must follow the
            // account section because it adds the territory and TSF sections after the account and
            // role sections in the shared list.
            InitEnableParentAccountWizard();
            InitAccountSection();
            // When the setting is off, _descChildAccountSection stays null.
            if (TortenexSettings.IsChildAccountSectionEnabledInWizards)
            {
                InitChildAccountSection();
            }
            InitAffiliationSection();
            // Also builds the territory section, which is added even when no TSF section is
            // created.
            InitTSFSection(); 
            InitAddressSection();
        }

        /// <summary>
        /// Initialize Parent Account Wizard Status
        /// </summary>
        internal void InitEnableParentAccountWizard()
        {
            // Entering from account detail forces the wizard on and the option off without
            // consulting any setting.
            if (_bEntryPointAccountDetail)
            {
                _isParentAccountWizardEnabled = true;
                _isPAWOptionEnabled = false;
                return;
            }
            // Lower-cased so that the comparisons against the lower-cased setting lists ignore
            // case.
            string parentAcctRecordTypeName = _metadataProvider.GetObjectTypeApiNameById(_accountRecordTypeId, 
                 "account__v", ObjectTypeFilter.MostSpecificObjectTypeOnly).ToLower();

            // A comma- or semicolon-separated list of account type API names; for example
            // "Type_A__v; type_b__v" becomes "type_a__v" and "type_b__v".
            string disablePAWAccountTypes = TortenexSettings.GetSetting("disable_parent_wizard_acct_types__v");
            List<String> disableAcctTypes = new List<string>();
            List<String> enableOptAcctTypesList = new List<string>();
           
            if (!String.IsNullOrEmpty(disablePAWAccountTypes))
            {
                foreach (string disableType in disablePAWAccountTypes.Split(new char[] { ',', ';' }))
                {
                    disableAcctTypes.Add(disableType.ToLower().Trim());

                }
            }
            // Enabled only when the global setting is on and the record type name is absent from
            // the disable list; an empty disable list disables nothing.
            _isParentAccountWizardEnabled = TortenexSettings.GetBooleanWithDefault("enable_parent_account_wizard__v")
                                        && (string.IsNullOrEmpty(disablePAWAccountTypes) || !disableAcctTypes.Contains(parentAcctRecordTypeName));

            // Offline Parent Account Wizard - Option to Create a new Child Account during DCR
            string tempOptionList = TortenexSettings.GetSetting("enable_parent_wizard_opt_acct_types__v");
            string finalOptionList = String.Empty;
            if (!String.IsNullOrEmpty(tempOptionList))
            {
                // A raw value containing ";;" is read again through GetText, and that result is
                // used as the list instead.
                if (tempOptionList.Contains(";;"))
                {
                    finalOptionList = TortenexSettings.GetText("enable_parent_wizard_opt_acct_types__v");
                }
                else
                {
                    finalOptionList = tempOptionList;
                }
            }

            if (!String.IsNullOrEmpty(finalOptionList))
            {
                foreach (string option in finalOptionList.Split(new char[] { ',', ';' }))
                {
                    // Empty entries, such as those between doubled separators, are skipped here,
                    // unlike in the disable list.
                    if(!string.IsNullOrEmpty(option))
                        enableOptAcctTypesList.Add(option.ToLower().Trim());
                }
            }
            // The child-creation option requires the wizard itself to be enabled; for example,
            // type_a__v in the option list still gives false when the wizard is disabled for
            // type_a__v.
            _isPAWOptionEnabled = _isParentAccountWizardEnabled && enableOptAcctTypesList.Contains(parentAcctRecordTypeName);
        }

        /// <summary>
        /// Initialize Account Section
        /// </summary>
        private void InitAccountSection()
        {
            // Builds the account section and keeps the full account page for the primary parent
            // section.
            var (descrPage, sectionControl) = GetDescribeAccountSection();
            if (descrPage == null || sectionControl == null)
            {
                return;
            }
            
            // An account section with no fields is dropped, but the primary parent section can
            // still be built.
            if (sectionControl.PageFields.Count > 0)
            {
                _descSectionControls.Add(sectionControl);
            }

            if (_isParentAccountWizardEnabled)
            {
                InitPrimaryParentSection(descrPage);
            }
        }

        /// <summary>
        /// Clones the chosen fields from the new-record account layout into a fresh section, so the
        /// layout's own field configs are never changed; returns (null, null) when the builder does
        /// not produce a DescribeAccountPage.
        /// </summary>
        public (DescribeAccountPage, DescribeNAWSectionControl) GetDescribeAccountSection()
        {
            DescribeAccountPage accountDescrPageControl = DescribePageBuilder.CreatePageConfig("account__v",
                _accountRecordTypeId, eObjectState.New, CountryCode) as DescribeAccountPage;
            if (accountDescrPageControl == null)
            {
                return (null, null);
            }
            bool isPersonType = AccountUtils.isPersonType(_accountRecordTypeId);
            DescribeNAWSectionControl accountFields = new DescribeNAWSectionControl(accountDescrPageControl)
            {
                SObjectName = "account__v"
            };
            accountFields.Title = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_ACCOUNT_REQUIRED_INFO, MessageCatalogConstants.MSG_CAT_TABLET);

            // The DCR mode for this record type and country decides, together with
            // CreateAccountObject, whether the DCR rules below apply.
            RTManageMode mode = TortenexSettingsHelper.GetAccountDCRModeByRecordType(_accountRecordTypeId, CountryCode);

            foreach (DescribeSectionConfig section in accountDescrPageControl.VSections)
            {
                foreach (DescribeBaseConfig fieldToAdd in section.PageFields)
                {
                    if (fieldToAdd is DescribeFieldConfig fieldConfig)
                    {
                        DescribeFieldConfig newFieldToAdd = fieldConfig.Clone() as DescribeFieldConfig;
                        var fieldName = fieldConfig.DefnField.Name;

                        // Users who cannot create accounts see first name only if it is listed
                        // among the DCR field types; it is then made required unless
                        // disable_first_name_required__v is set.
                        if (fieldName == "first_name_cda__v")
                        {
                            if (!MAccount.CreateAccountObject) //Mobile User
                            {
                                if (accountDescrPageControl.DCRFieldTypes.FirstOrDefault(x => 
                                        x.field_api_name__v.Equals("first_name_cda__v")) == null)
                                {
                                    continue;
                                }
                            }
                            if (!TortenexSettings.GetBooleanWithDefault("disable_first_name_required__v"))
                            {
                                newFieldToAdd.Required = true;
                            }
                        }

                        bool isDCRField = false;
                        // The DCR rules apply when the user cannot create accounts directly or the
                        // record type is managed in RecordType mode.
                        if (!MAccount.CreateAccountObject || mode == RTManageMode.RecordType)
                        {
                            // A user-assigned DCR type, new or old, makes the field required and
                            // editable whatever the layout says.
                            var fieldType = accountDescrPageControl.DCRFieldTypes.FirstOrDefault(x => x.field_api_name__v.Equals(fieldName));
                            //For user assigned and not null field
                            if (fieldType != null &&
                                (fieldType.DCRFieldType == DCRFieldType.NewUserAssigned ||
                                 fieldType.DCRFieldType == DCRFieldType.OldUserAssigned))
                            {
                                newFieldToAdd.Required = true;
                                newFieldToAdd.ReadOnly = false;
                                isDCRField = true;
                            }
                            else
                            {
                                // Otherwise only the original layout flags count: editable and
                                // required keeps the field as a DCR field, while any other case
                                // clears Required, including a Required set earlier for first
                                // name.
                                if (fieldConfig.ReadOnly == false &&
                                   fieldConfig.Required == true)
                                {
                                    newFieldToAdd.Required = true;
                                    newFieldToAdd.ReadOnly = false;
                                    isDCRField = true;
                                }
                                else
                                {
                                    newFieldToAdd.Required = false;
                                }
                            }
                        }

                        //Remove read only fields
                        if ((newFieldToAdd.Required || isDCRField) ||
                              fieldName.Equals("object_type__v") ||
                              (fieldName.Equals("salutation__v") && isPersonType))
                        {
                            // A field is kept when it is required or a DCR field, when it is
                            // object_type__v, or when it is salutation__v on a person account, and
                            // only if it is not in ExcludedAccountFields.
                            if (!ExcludedAccountFields.Contains(fieldName))
                            {
                                newFieldToAdd.SetDataBinding();
                                if (fieldName.Equals("object_type__v"))
                                {
                                    // The object type is shown but can never be edited.
                                    newFieldToAdd.ReadOnly = true;
                                }
                                accountFields.PageFields.Add(newFieldToAdd);
                            }
                            else if (((fieldToAdd as DescribeFieldConfig).DefnField.Name.Equals("territory__v")))
                            {
                                // territory__v is not shown in this section; the flag tells the
                                // wizard that a territory is required.
                                _territoryRequired = true;
                            }
                        }
                    }
                    else if (fieldToAdd is DescribeCompoundConfig)
                    {
                        // A compound is added only when it contains first_name_cda__v; subfields
                        // before first name, such as salutation, are adjusted in the clone first.
                        // For example, [salutation, first, last] hides the salutation if it is not
                        // a DCR field, makes first name editable and adds the compound once.
                        DescribeCompoundConfig newCompoundFieldToAdd = fieldToAdd.Clone() as DescribeCompoundConfig;

                        foreach (DescribeFieldConfig describeFieldConfig in newCompoundFieldToAdd.DescribeFieldControls)
                        {
                            if (describeFieldConfig.DefnField.Name == "salutation__v")
                            {
                                if (!MAccount.CreateAccountObject)
                                {
                                    if (accountDescrPageControl.DCRFieldTypes.FirstOrDefault(x => x.field_api_name__v.Equals("salutation__v")) == null)
                                    {
                                        // Without a DCR entry the salutation subfield is hidden
                                        // rather than removed, so the compound keeps its shape.
                                        describeFieldConfig.DescribeField.CtrlType = ControlType.Hidden;
                                    }
                                    else
                                    {
                                        describeFieldConfig.ReadOnly = false;
                                    }
                                }
                            }
                            else if (describeFieldConfig.DefnField.Name == "first_name_cda__v")
                            {
                                if (!MAccount.CreateAccountObject)
                                {
                                    if (accountDescrPageControl.DCRFieldTypes.FirstOrDefault(x => x.field_api_name__v.Equals("first_name_cda__v")) == null)
                                    {
                                        // This break drops the whole compound, because the Add
                                        // below is never reached.
                                        break;
                                    }
                                }
                                if (!TortenexSettings.GetBooleanWithDefault("disable_first_name_required__v"))
                                {
                                    describeFieldConfig.Required = true;
                                }
                                describeFieldConfig.ReadOnly = false;
                                accountFields.PageFields.Add(newCompoundFieldToAdd);
                                break;
                            }
                        }
                    }
                    else if (fieldToAdd is DescribeSpacerFieldConfig)
                    {
                        // Spacers are added as new instances so that the gaps in the layout
                        // survive in the section.
                        accountFields.PageFields.Add(new DescribeSpacerFieldConfig());
                    }
                }
            }
            // Only DescribeAccountField entries can match, so name__v held inside a compound is
            // never found here.
            var nameField = accountFields.PageFields.FirstOrDefault(f => (f as SeltaVo.View.Metadata.Account.DescribeAccountField)?.DefnField?.Name == "name__v") as SeltaVo.View.Metadata.Account.DescribeAccountField;
            if (nameField != null)
            {
                 // Writable Account screens in Network Orgs except person_account record type has "Primary Account Name" fields.
                if (isPersonType) 
                {
                    accountFields.PageFields.Remove(nameField);
                }
            }
            // Person accounts show object type, salutation, first name and last name as the first
            // four rows, in that order.
            if (isPersonType)
            {
                // Person Account
                SetRowIndex(0, "object_type__v", accountFields.PageFields);
                SetRowIndex(1, "salutation__v", accountFields.PageFields);
                SetRowIndex(2, "first_name_cda__v", accountFields.PageFields);
                SetRowIndex(3, "last_name_cda__v", accountFields.PageFields);
            }
            return (accountDescrPageControl, accountFields);
        }

        /// <summary>
        /// Moves the named field to the given row, capped at the last index after removal; nothing
        /// happens if the field is missing or the list holds one entry or none. For example, with
        /// five fields and object_type__v at index 2, row 0 removes it and reinserts it at index 0.
        /// </summary>
        private void SetRowIndex(int row, string fieldName, List<DescribeBaseConfig> pageFields)
        {
            var field = pageFields?.FirstOrDefault(f => (f as SeltaVo.View.Metadata.Account.DescribeAccountField)?.DefnField?.Name == fieldName);
            if (field != null && pageFields?.Count>1)
            {
                pageFields?.Remove(field);
                row = Math.Min(row, pageFields.Count - 1);
                pageFields?.Insert(row, field);
            }
        }
        /// <summary>
        /// Builds a single-field section for the affiliation role; users who cannot create accounts
        /// never get it.
        /// </summary>
        internal void InitAffiliationSection()
        {
            if (!MAccount.CreateAccountObject)
                return;

            // For Non DCR Record types we should not display the affiliation screen
            // to create Affiliations
            if (TortenexSettings.IsRecordTypeBasedNetworkOrg() && MAccount.CreateAccountObject 
                && !TortenexSettingsHelper.IsCRMManagedRecordType(_accountRecordTypeId, CountryCode))
            {
                return;
            }

            //Ability to hide Parent and Primary Parent
            bool isHideParentFieldSetup = false;
            // With this setting on, no role section is built.
            if(TortenexSettings.GetBooleanWithDefault("disable_affiliation_autocreate__v")) {
                isHideParentFieldSetup = true; 
            }

            Field roleDefn = _metadataProvider.GetObjectField("role__v", "affiliation__v", true);
            Field mobileIdDefn = _metadataProvider.GetObjectField("mobile_id__v", "affiliation__v", true);

            // All conditions must hold: the wizard is on, autocreate is not disabled, and
            // affiliation__v, its mobile_id__v field and its role__v field are all creatable.
            if (_isParentAccountWizardEnabled
                 && !isHideParentFieldSetup && _metadataProvider.CanCreate("affiliation__v", true)
                 && mobileIdDefn != null && mobileIdDefn.Creatable
                 && roleDefn != null && roleDefn.Creatable)
            {
                DescribePageConfigBase descAffiliationsPageControl = DescribePageBuilder.CreatePageConfig("affiliation__v", null, eObjectState.New);
                Field field = _metadataProvider.GetObjectField("role__v", "affiliation__v", true);
                
                if (field != null)
                {
                    DescribeNAWSectionControl roleSection = new DescribeNAWSectionControl(descAffiliationsPageControl)
                    {
                        SObjectName = "affiliation__v"
                    };
                    // The role field is always required, whatever the affiliation layout says.
                    DescribeFieldConfig descrRoleField = new DescribeFieldConfig(field, null, roleSection)
                    {
                        Required = true
                    };
                    descrRoleField.SetDataBinding();
                    roleSection.PageFields.Add(descrRoleField);
                    _descSectionControls.Add(roleSection);
                }
            }
        }

        /// <summary>
        /// Initializes the TSF section
        /// </summary>
        internal void InitTSFSection()
        {
            // For Non DCR Record types we should not display the TSF screen
            if (!MAccount.CreateAccountObject)
            {
                // Users who cannot create accounts get only the territory section, never a TSF
                // section.
                InitTerritorySection();
                return;
            }
            //Otherwise we should still create the TSF screen for DCR record types
            // Get the TSF record type
            string accountObjectTypeApiName = _metadataProvider.GetObjectTypeApiNameById(_accountRecordTypeId, "account__v", ObjectTypeFilter.MostSpecificObjectTypeOnly);
            string recordTypeId = _metadataProvider.GetObjectTypeByApiName(accountObjectTypeApiName, "tsf__v",
                ObjectTypeFilter.MostSpecificObjectTypeOnly)?.id;

            DescribePageConfigBase descTSFPageControl = DescribePageBuilder.CreatePageConfig("tsf__v", 
                recordTypeId, eObjectState.New);

            Field mobileIdDefn = _metadataProvider.GetObjectField("mobile_id__v", "tsf__v", true);

            DescribeNAWSectionControl tsfSection = null;
            if (descTSFPageControl != null
                && _metadataProvider.CanCreate("tsf__v", true)
                && mobileIdDefn != null && mobileIdDefn.Creatable)
            {
                tsfSection = new DescribeNAWSectionControl(descTSFPageControl)
                {
                    SObjectName = "tsf__v"
                };

                foreach (DescribeSectionConfig section in descTSFPageControl.VSections)
                {
                    foreach (DescribeFieldConfig fieldToAdd in section.PageFields.OfType<DescribeFieldConfig>())
                    {
                        // Only fields the TSF layout marks required are copied, minus
                        // ExcludedTSFFields; nothing is forced or made editable here.
                        if (fieldToAdd.Required)
                        {
                            DescribeFieldConfig newFieldToAdd = fieldToAdd.Clone() as DescribeFieldConfig;

                            if (!ExcludedTSFFields.Contains(fieldToAdd.DefnField.Name))
                            {
                                newFieldToAdd.SetDataBinding();
                                tsfSection.PageFields.Add(newFieldToAdd);
                            }
                        }
                    }
                }

                // An empty TSF section is not added and leaves TSFHasFields unchanged.
                if (tsfSection.PageFields.Count > 0)
                {
                    TSFHasFields = true;
                }
            }

            // Runs after TSFHasFields is set, because that flag decides whether the territory
            // field is required; the territory section therefore precedes the TSF section in the
            // list.
            InitTerritorySection();

            if (tsfSection != null && TSFHasFields)
            {
                _descSectionControls.Add(tsfSection);
            }
        }

        internal void InitTerritorySection()
        {
            // The section is built on this page and is always added, even when
            // GetTerritoryDescribe returns null and the section has no fields.
            DescribeNAWSectionControl territorySection = new DescribeNAWSectionControl(this)
            {
                SObjectName = "NAW_Territory_vod"
            };
            var territoryControl = GetTerritoryDescribe(territorySection);
            if (territoryControl != null)
            {
                territorySection.PageFields.Add(territoryControl);
            }

            _descSectionControls.Add(territorySection);
        }

        private DescribeFieldConfig GetTerritoryDescribe(DescribeSectionConfig section)
        {
            // The territory field is offered when account_territory_loader__v is creatable for a
            // user who can create accounts, or whenever the record type is in RecordType mode.
            var describeAccountTerritory = _metadataProvider.GetDescribeObjectResult("account_territory_loader__v");
            RTManageMode mode = TortenexSettingsHelper.GetAccountDCRModeByRecordType(_accountRecordTypeId, CountryCode);

            // For UAT the territory section should always appear after the TSF section, but only *editable* for mobile users. Not editable for Network users
            if ((describeAccountTerritory?.Creatable == true && MAccount.CreateAccountObject) || mode == RTManageMode.RecordType)
            {
                // For example, in RecordType mode with no TSF fields, the territory field is still
                // required.
                var tsfHasFields = TSFHasFields || mode == RTManageMode.RecordType;
                // Built in memory rather than read from metadata; it can be edited only when the
                // user-assigned territory setting is on.
                return new DescribeFieldConfig(new Field
                {
                    Name = territoryFieldName,
                    Type = FieldType.Territory,
                    Label = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MYACCOUNTS_TERRITORY, MessageCatalogConstants.MSG_CAT_MYACCOUNTS, "Territory"),
                    Editable = TortenexSettings.IsEnableUserAssignedTerr()
                }, null, section)
                { Required = tsfHasFields };
            }

            return null;
        }

        /// <summary>
        /// Initializes the Child Account Section
        /// </summary>
        internal void InitChildAccountSection(string primaryParentRecordType = null)
        {
            // Init calls this without a parent record type, so only the account's own mode is
            // checked.
            var childAccountDescrPageControl =
                DescribePageBuilder.CreatePageConfig("child_account__v", null, eObjectState.New, CountryCode) as DescribeChildAccountPage;
            if (childAccountDescrPageControl is null)
            {
                return;
            }
            _descChildAccountSection = new DescribeNAWSectionControl(childAccountDescrPageControl)
            {
                SObjectName = "child_account__v",
                Title = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CHILD_ACCOUNT_SECTION_TITLE,
                    MessageCatalogConstants.MSG_CAT_ACCOUNT, "Child Account Information")
            };
            // Network mode means the DCR rules apply; with a parent record type given, both the
            // account and the parent must be in that mode.
            bool networkMode = IsNetworkMode(_accountRecordTypeId, CountryCode);
            if (!String.IsNullOrWhiteSpace(primaryParentRecordType))
            {
                networkMode &= IsNetworkMode(primaryParentRecordType, CountryCode);
            }


            foreach (DescribeSectionConfig section in childAccountDescrPageControl.VSections)
            {
                foreach (var fieldToAdd in section.PageFields)
                {
                    if (fieldToAdd is DescribeSpacerFieldConfig)
                    {
                        _descChildAccountSection.PageFields.Add(new DescribeSpacerFieldConfig());
                        continue;
                    }

                    if (fieldToAdd is not DescribeFieldConfig describeFieldConfig)
                    {
                        continue;
                    }

                    var fieldName = describeFieldConfig.DefnField.Name;
                    var includeField = false;
                    // Relationship fields, formula fields, rollup fields and auto-number fields
                    // are never offered.
                    if (fieldName == "parent_account__v" || fieldName == "child_account__v" || describeFieldConfig.DefnField.FormulaField || describeFieldConfig.DefnField.Rollup || describeFieldConfig.DefnField.AutoNumber)
                    {
                        continue;
                    }

                    // Required fields are included by default; network mode adds user-assigned DCR
                    // fields, while outside network mode any field listed among the DCR field
                    // types is excluded, even if it is required.
                    if (describeFieldConfig.Required)
                    {
                        includeField = true;
                    }

                    if (networkMode)
                    {
                        if (IsRequiredDCRField(childAccountDescrPageControl, fieldName))
                        {
                            includeField = true;
                        }
                    }
                    else if (IsDCRField(childAccountDescrPageControl, fieldName))
                    {
                        includeField = false;
                    }

                    if (!includeField)
                    {
                        continue;
                    }

                    // The clones are added without SetDataBinding, unlike the fields in the other
                    // sections.
                    var newFieldToAdd = describeFieldConfig.Clone() as DescribeFieldConfig;
                    _descChildAccountSection.PageFields.Add(newFieldToAdd);
                }
            }
        }

        /// <summary>
        /// Empties the child section and clears the slot; calling it again when the slot is already
        /// null does nothing.
        /// </summary>
        internal void RemoveChildAccountSection()
        {
            if (_descChildAccountSection == null)
                return;

            else
            {
                _descChildAccountSection.PageFields.Clear();
            }

            _descChildAccountSection = null;
        }

        private static bool IsNetworkMode(string accountRecordTypeId, string countryCode)
        {
            RTManageMode mode = TortenexSettingsHelper.GetAccountDCRModeByRecordType(accountRecordTypeId, countryCode);
            // True whenever the user cannot create accounts, or when the record type is in
            // RecordType mode.
            return !MAccount.CreateAccountObject || mode == RTManageMode.RecordType;
        }

        private static bool IsRequiredDCRField(DescribeChildAccountPage childAccountDescrPage, string fieldName)
        {
            // Only the user-assigned types, new or old, count as required; any other DCR type, or
            // no entry at all, gives false.
            var fieldType = childAccountDescrPage.DCRFieldTypes.FirstOrDefault(x => x.field_api_name__v.Equals(fieldName));
            if (fieldType is not null)
            {
                //For user assigned and not null field
                if (fieldType.DCRFieldType == DCRFieldType.NewUserAssigned ||
                    fieldType.DCRFieldType == DCRFieldType.OldUserAssigned)
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsDCRField(DescribeChildAccountPage childAccountDescrPage, string fieldName)
        {
            // Any entry for the field in the DCR field types counts, whatever its type.
            var fieldType = childAccountDescrPage.DCRFieldTypes.FirstOrDefault(x => x.field_api_name__v.Equals(fieldName));
            return fieldType is not null;
        }
        internal void InitPrimaryParentSection(DescribePageConfigBase accountDescrPageControl)
        {
            // Builds a section holding only a required primary parent field, when that field is
            // creatable or DCR records can be created for accounts.
            var fieldMetadata = _metadataProvider.GetObjectField("primary_parent__v", "account__v", true);
            if ((fieldMetadata?.Creatable == true) || ServiceLocator.Current.GetInstance<IDataChangeRequestService>().CanCreateDCRRecords(VObjectTypeName.Account))
            {
                _descPrimaryAccountSection = new DescribeNAWSectionControl(accountDescrPageControl)
                {
                    SObjectName = "account__v"
                };
                var descrPrimaryParentField = new DescribeAccountField(fieldMetadata, null, _descPrimaryAccountSection);
                descrPrimaryParentField.SetDataBinding();
                descrPrimaryParentField.Required = true;
                _descPrimaryAccountSection.PageFields.Add(descrPrimaryParentField);
            }
        }
        internal void InitAddressSection()
        {
            //DCR for care coordinator implementation for Address LicenseInfo section - If the feild is on edit layout , show the section otherwise not.
            var addressObjectTypeApiName = _metadataProvider.GetDefaultObjectTypeId("address__v");

            // Use the setting new_acc_types_disable_license_info__v to allow users to disable Licsense Info
            var disableLicenseInfo = TortenexSettings.GetTextWithDefault("new_acc_types_disable_license_info__v", "", "tortenex_settings__v");

            bool bHideLicenseSection = false;
            Field licenesField = _metadataProvider.GetObjectField("license__v", "address__v", true);
            Field licenseExpirationField = _metadataProvider.GetObjectField("license_expiration_date__v", "address__v", true);

            bool licenseOnlayout = _metadataProvider.IsFieldOnEditLayout("address__v", addressObjectTypeApiName, "license__v");
            bool licesneExpirationOnLayout = _metadataProvider.IsFieldOnEditLayout("address__v", addressObjectTypeApiName, "license_expiration_date__v");
         
            var descAddressPageControl = DescribePageBuilder.CreatePageConfig("address__v", 
                addressObjectTypeApiName, eObjectState.New, CountryCode) as DescribeAddressPage;

            // When address DCRs cannot be created, the license section needs both license fields
            // to exist, be creatable and be on the edit layout.
            if (!ServiceLocator.Current.GetInstance<IDataChangeRequestService>().CanCreateDCRRecords(VObjectTypeName.Address))
            {
                if (licenesField == null || licenseExpirationField == null 
                    || !licenesField.Creatable || !licenseExpirationField.Creatable 
                    || !licesneExpirationOnLayout || !licenseOnlayout)
                {
                    bHideLicenseSection = true;                    
                }
            }

            // Accounts that are not person accounts never get license fields.
            if (!IsPersonType)
            {
                bHideLicenseSection = true;
            }


            // For example, a setting of "type_a__v, type_b__v" hides the license section for
            // record type type_b__v.
            if (!bHideLicenseSection && !String.IsNullOrEmpty(disableLicenseInfo))
            {
                String parentAcctRecordTypeName = _metadataProvider.GetObjectTypeApiNameById(_accountRecordTypeId,
                    "account__v", ObjectTypeFilter.MostSpecificObjectTypeOnly);

                String[] disableLicenseInfoArray = disableLicenseInfo.Split(','); ;
                for (int i = 0; i < disableLicenseInfoArray.Length; i++)
                {
                    if (disableLicenseInfoArray[i].Trim().Equals(parentAcctRecordTypeName))
                    {
                        bHideLicenseSection = true;
                        break;
                    }
                }

            }

            var field = _metadataProvider.GetObjectField("mobile_id__v", "address__v", true);
            // Nothing is built, and both address slots stay null, when there is no address page or
            // address__v is not creatable.
            if (descAddressPageControl != null
                && _metadataProvider.CanCreate("address__v", true))
            {
                // With the wizard on and the child option off, no address section is made, so
                // address fields can only reach the license section.
                if (!_isParentAccountWizardEnabled || _isPAWOptionEnabled)
                {
                    _descAddressSection = new DescribeNAWSectionControl(descAddressPageControl)
                    {
                        SObjectName = "address__v"
                    };
                }
                // The license section is always created in this branch, even when it is hidden and
                // stays empty.
                _descLicenseSection = new DescribeNAWSectionControl(descAddressPageControl)
                {
                    Title = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_LICENSE_INFO, MessageCatalogConstants.MSG_CAT_TABLET),
                    SObjectName = "address__v"
                };

                RTManageMode mode = TortenexSettingsHelper.GetAccountDCRModeByRecordType(_accountRecordTypeId, CountryCode);
                foreach (DescribeSectionConfig section in descAddressPageControl.VSections)
                {
                    foreach (DescribeFieldConfig fieldToAdd in section.PageFields.OfType<DescribeFieldConfig>())
                    {
                        var fieldName = fieldToAdd.DefnField.Name;
                        DescribeFieldConfig newFieldToAdd = fieldToAdd.Clone() as DescribeFieldConfig;

                        var isDCRField = false;
                        // The DCR rules apply when the user cannot create addresses, or can create
                        // accounts with the record type in RecordType mode.
                        if (!MAddress.CreateAddressObject || 
                            (MAccount.CreateAccountObject && mode == RTManageMode.RecordType))
                        {
                            var fieldType = descAddressPageControl.DCRFieldTypes.FirstOrDefault(x => x.field_api_name__v.Equals(fieldName));
                            //For user assigned and not null field
                            if (fieldType != null &&
                                (fieldType.DCRFieldType == DCRFieldType.NewUserAssigned ||
                                 fieldType.DCRFieldType == DCRFieldType.OldUserAssigned))
                            {
                                newFieldToAdd.Required = true;
                                newFieldToAdd.ReadOnly = false;
                                isDCRField = true;
                            }
                            else
                            {
                                // Unlike the account section, an editable required field keeps its
                                // flags here without being forced.
                                if (newFieldToAdd.ReadOnly == false &&
                                    newFieldToAdd.Required == true)
                                {
                                    isDCRField = true;
                                }
                                else
                                {
                                    newFieldToAdd.Required = false;
                                }
                            }
                        }

                        // Placement order: the address section comes first, when it exists;
                        // otherwise a license field goes to the license section. For example, a
                        // required license__v is in ExcludedAddressFields, so it lands in the
                        // license section unless that section is hidden.
                        if ((newFieldToAdd.Required || MandatoryAddressFields.Contains(fieldName) || isDCRField) 
                            && !ExcludedAddressFields.Contains(fieldName) && _descAddressSection != null)
                        {
                            newFieldToAdd.SetDataBinding();
                            _descAddressSection.PageFields.Add(newFieldToAdd);
                        }
                        else if (!bHideLicenseSection && MandatoryLicenseFields.Contains(fieldName))
                        {
                            // Only license__v sets the flag, and only when its metadata field
                            // exists; the expiration date never does.
                            if (_metadataProvider.GetObjectField(fieldName, "address__v",true)?.Name.Equals("license__v") ?? false)
                            {
                                HasLicenseField = true;
                            }

                            // License fields are always editable in the wizard.
                            newFieldToAdd.ReadOnly = false;
                            newFieldToAdd.SetDataBinding();
                            _descLicenseSection.PageFields.Add(newFieldToAdd);
                        }
                    }
                }
            }
        }
    }
}
