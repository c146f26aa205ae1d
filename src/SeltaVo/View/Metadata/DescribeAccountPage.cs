/*
 * Builds the account-specific page configuration on top of DescribePageConfigBase. It arranges the
 * detail-page action buttons, creates the section and control configs for the account layout, and
 * loads the dynamic attribute sections. CreateControlConfig records which special control sections
 * the layout holds (dynamic attributes, ratings, sphere of influence, territory fields) in flags.
 * InitLegacyDetailButtons reads HasSOI, SOITitle and HasRatings, so the sphere-of-influence and
 * ratings buttons appear only if control configs were created before the buttons. Init runs the
 * base initialization, borrows HasTSF from the detail-mode config when in edit mode, and rebuilds
 * DASections. InitViewModel hands HasTSF to a VMAccountDetail.
 */
using System;
using System.Collections.Generic;
using AutoMapper;
using CommonServiceLocator;
using Metadata;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.ViewModel;
using SeltaVo.Model;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using SeltaVo.Metadata;
using SeltaVo.Model.Network;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.ViewModel.Account;
using SeltaVo.View.AccountDetail;

namespace SeltaVo.View.Metadata
{
    /// <summary>
    /// Account page config whose flags are set while sections and controls are created, and read
    /// later by button setup and the view model.
    /// </summary>
    internal class DescribeAccountPage : DescribePageConfigBase
    {
        #region properties
        private ITortenexAccountSettingsProvider _tortenexSettingsProvider;
        /// <summary>
        /// Backing cache for DCRFieldTypes. It is filled by ??= on first read, so a null mapping
        /// result is not kept and the service is queried again on the next read. A null login user
        /// passes a null country code.
        /// </summary>
        private List<MDCRFieldType> _dcrFieldTypes;
        /// <summary>
        /// The DCR field types of this object for the login user's country and this page's object type, read once.
        /// </summary>
        public List<MDCRFieldType> DCRFieldTypes => _dcrFieldTypes ??= _autoMapper.Map<List<MDCRFieldType>>(
            ServiceLocator.Current.GetInstance<global::Tortenex.CrmDesktop.Services.Interfaces.IDataChangeRequestService>()
                .GetDCRFieldTypesByCountryCode(global::Tortenex.CrmDesktop.Common.Features.VObjectName.Account, ObjectType, global::SeltaVo.Model.MUser.LoginUser?.country_code__v));
        /// <summary>
        /// Set to true by CreateControlConfig when the layout has a dynamic attribute control
        /// section; nothing in this class sets it back to false.
        /// </summary>
        public bool HasDynamicAttributes { get; set; }
        /// <summary>
        /// Set by CreateControlConfig for a ratings section and read by InitLegacyDetailButtons to
        /// append the Ratings button.
        /// </summary>
        public bool HasRatings { get; set; }
        /// <summary>
        /// True only when a sphere-of-influence section exists and affiliation__v with its role__v
        /// field is described; it gates the button that uses SOITitle.
        /// </summary>
        public bool HasSOI { get; set; }
        internal bool HasFormularyForRep { get; set; }
        internal bool HasFormulary { get; set; }
        public string SOITitle { get; set; }
        /// <summary>
        /// Raised either by a territory field control section or, in edit mode, by Init copying it
        /// from the detail config; then passed to VMAccountDetail.
        /// </summary>
        public bool HasTSF { get; set; }
        internal IList<Account.DescribeDynamicAttributeSection> DASections => _daSections;
        /// <summary>
        /// Resolved from the service locator on first use and then reused; in this class it is only
        /// read for the new account button check.
        /// </summary>
        private ITortenexAccountSettingsProvider TortenexSettingsProvider => _tortenexSettingsProvider ?? (_tortenexSettingsProvider = ServiceLocator.Current.GetInstance<ITortenexAccountSettingsProvider>());
        /// <summary>
        /// Becomes true as soon as CreateSectionConfig builds any section that reports ToRender.
        /// </summary>
        public bool HadSetFirstSectionForTerrLink { get; private set; } = false;
        public List<string> SectionsBeforeDynamicAttributes { get; } = new List<string>();

        /// <summary>
        /// Live list exposed through DASections; Init clears and refills it when dynamic attribute
        /// configurations exist.
        /// </summary>
        private  IList<Account.DescribeDynamicAttributeSection> _daSections = new List<Account.DescribeDynamicAttributeSection>();
        /// <summary>
        /// Both services are resolved from the service locator when the instance is created.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private readonly IMapper _autoMapper = ServiceLocator.Current.GetInstance<IMapper>();

        #endregion properties

        /// <summary>
        /// All arguments go unchanged to the base config.
        /// </summary>
        public DescribeAccountPage(string objectName, string objectType, DescribeLayout layout, bool viewMode) : base(objectName, objectType, layout, viewMode) { }

        #region MainOverrides
        /// <summary>
        /// Initializes the detail buttons.
        /// partially legacy
        /// </summary>
        protected override void InitLegacyDetailButtons()
        {
           
            /*new way*/
            base.InitLegacyDetailButtons();


            /*old custom logic*/
            DescribeObjectResult desobjs;
            DescribeLayoutAction launchMediaButton;
           

            // Insertion cursor. Each button promoted to the front goes in at this index and then
            // advances it, so promoted buttons keep the order of the steps below, ahead of the
            // layout's own buttons. For example, if the record call button is kept it lands at 0
            // and the cursor becomes 1, so Start Media then lands at 1 and the cursor becomes 2.
            int indexItemsPosition = 0;

            var recordButton = DescribeLayoutActions.FirstOrDefault(x => x.Name == "record_call__v");
            if (recordButton != null)
            {
                // The record call button is always taken out. It is put back at the very front
                // only when call2__v records can be created; otherwise it is dropped from the
                // list.
                DescribeLayoutActions.Remove(recordButton);
                if (_metadataProvider.CanCreate("call2__v",true))
                {
                    DescribeLayoutActions.Insert(0, recordButton);
                    indexItemsPosition++;
                }
            }

            var describeObjectResult = _metadataProvider.GetDescribeObjectResult("clm_presentation__v");
            // Start Media is added only when clm_presentation__v is described and retrievable and
            // call2__v is creatable.
            if (describeObjectResult != null && describeObjectResult.Retrieveable && _metadataProvider.CanCreate("call2__v",true))
            {
                launchMediaButton = new DescribeLayoutAction();
                launchMediaButton.Name = "launch_media__v";
                launchMediaButton.Label = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_START_MEDIA, MessageCatalogConstants.MSG_CAT_COMMON, "Start Media");
                launchMediaButton.IsCustom = true;
                DescribeLayoutActions.Insert(indexItemsPosition, launchMediaButton);
                indexItemsPosition++;
            }
            // The following buttons are arranged only in view mode; in edit mode the medical
            // insight and inquiry buttons stay where the layout put them.
            if (ViewMode)
            {
                var createMedicalInsightButton = DescribeLayoutActions.FirstOrDefault(x => x.Name == "create_medical_insight__v");
                if (createMedicalInsightButton != null)
                {
                    // Removed first, so it is either relabelled and reinserted at the cursor or
                    // dropped when medical_insight__v is missing, not retrievable or not
                    // creatable.
                    DescribeLayoutActions.Remove(createMedicalInsightButton);
                    desobjs = _metadataProvider.GetDescribeObjectResult("medical_insight__v");
                    if (desobjs != null && desobjs.Retrieveable && _metadataProvider.CanCreate("medical_insight__v", true))
                    {
                        // The label is the common create-record message filled with the object's
                        // own label.
                        createMedicalInsightButton.Label = MessageManager.getMessageCatalog(
                            MessageCatalogConstants.MSG_COMMON_CREATE_RECORD,
                            MessageCatalogConstants.MSG_CAT_COMMON,
                            desobjs.Label);
                        DescribeLayoutActions.Insert(indexItemsPosition, createMedicalInsightButton);
                        indexItemsPosition++;
                    }
                }

                var createMedicalInquiryButton = DescribeLayoutActions.FirstOrDefault(x => x.Name == "create_medical_inquiry__v");
                if (createMedicalInquiryButton != null)
                {
                    // Same remove-then-reinsert rule as the medical insight button, checked
                    // against medical_inquiry__v.
                    DescribeLayoutActions.Remove(createMedicalInquiryButton);
                    desobjs = _metadataProvider.GetDescribeObjectResult("medical_inquiry__v");
                    if (desobjs != null && desobjs.Retrieveable && _metadataProvider.CanCreate("medical_inquiry__v", true))
                    {
                        createMedicalInquiryButton.Label = MessageManager.getMessageCatalog(
                            MessageCatalogConstants.MSG_COMMON_CREATE_RECORD,
                            MessageCatalogConstants.MSG_CAT_COMMON,
                            desobjs.Label);
                        DescribeLayoutActions.Insert(indexItemsPosition, createMedicalInquiryButton);
                        indexItemsPosition++;
                    }
                }

                // Needs create permission on both the order and its line object. The ?. means an
                // undescribed order__v yields a null label argument instead of an exception.
                if (_metadataProvider.CanCreate("order__v",true) && _metadataProvider.CanCreate("order_line__v",true))
                {
                    var orderButton = new DescribeLayoutAction();
                    orderButton.Name = "new_order__v";
                    orderButton.Label = MessageManager.getMessageCatalog(
                        MessageCatalogConstants.MSG_COMMON_CREATE_RECORD,
                        MessageCatalogConstants.MSG_CAT_COMMON,
                        _metadataProvider.GetDescribeObjectResult("order__v")?.Label);
                    orderButton.IsCustom = true;
                    DescribeLayoutActions.Insert(indexItemsPosition, orderButton);
                    indexItemsPosition++;
                }
                if (_metadataProvider.CanCreate("inventory_monitoring__v",true) && _metadataProvider.CanCreate("inventory_monitoring_line__v", true))
                {
                    // Beyond the permissions, the page must also have an inventory_monitoring__v
                    // related list, or no button is added.
                    var inventoryRelated = VRelatedLists.FirstOrDefault(x => x.ObjectName == "inventory_monitoring__v");
                    if (inventoryRelated != null)
                    {
                        var inventoryMonitoringButton = new DescribeLayoutAction();
                        inventoryMonitoringButton.Name = "new_inventory_monitoring__v";
                        inventoryMonitoringButton.Label = MessageManager.getMessageCatalog(
                            MessageCatalogConstants.MSG_COMMON_CREATE_RECORD,
                            MessageCatalogConstants.MSG_CAT_COMMON,
                            _metadataProvider.GetDescribeObjectResult("inventory_monitoring__v")?.Label);
                        inventoryMonitoringButton.IsCustom = true;
                        DescribeLayoutActions.Insert(indexItemsPosition, inventoryMonitoringButton);
                        indexItemsPosition++;
                    }
                }
                // When the layout has no edit__v, a non-custom edit__v action is built from the
                // edit_account__v label if ObjectName is updatable. The edit_account__v action
                // itself stays in the list.
                if(DescribeLayoutActions.FirstOrDefault(x => x.Name == "edit__v") == null)
                {
                    var accountEditButton = DescribeLayoutActions.FirstOrDefault(x => x.Name == "edit_account__v");
                    if (accountEditButton != null)
                    {
                        if (_metadataProvider.CanUpdate(ObjectName, false))
                        {
                            var editButton = new DescribeLayoutAction("edit__v", accountEditButton.Label, false);
                            DescribeLayoutActions.Insert(indexItemsPosition, editButton);
                            indexItemsPosition++;
                        }
                    }
                }

            }

            
            var viewHierarchy = DescribeLayoutActions.FirstOrDefault(x => x.Name == "view_hierarchy__v");
            if (viewHierarchy != null)
            {
                // Moved to the cursor only when child_account__v is described. Otherwise it keeps
                // its layout position and the cursor does not advance.
                if (_metadataProvider.GetDescribeObjectResult("child_account__v") != null)
                {
                    DescribeLayoutActions.Remove(viewHierarchy);
                    DescribeLayoutActions.Insert(indexItemsPosition, viewHierarchy);
                    indexItemsPosition++;
                }
            }

            var accountSummaryButton = DescribeLayoutActions.FirstOrDefault(x => x.Name == "account_summary__v");
            if (accountSummaryButton != null)
            {
                // The account summary button is always moved to the cursor when the layout has it.
                DescribeLayoutActions.Remove(accountSummaryButton);
                DescribeLayoutActions.Insert(indexItemsPosition, accountSummaryButton);
                indexItemsPosition++;
            }

            // The custom reports action is added only in view mode and only when
            // VMAccountXPage.CheckAccountHTML passes.
            if (ViewMode && VMAccountXPage.CheckAccountHTML())
            {
                var refreshButton = new DescribeLayoutAction();
                refreshButton.Name = "custom_reports__v";
                refreshButton.Label = MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_ANALYTICS_CUSTOM_REPORTS,
                    MessageCatalogConstants.MSG_CAT_ANALYTICS,
                    "Custom Reports");
                refreshButton.IsCustom = true;
                DescribeLayoutActions.Insert(indexItemsPosition, refreshButton);
                indexItemsPosition++;
            }
            var consentCaptureAction = DescribeLayoutActions.FirstOrDefault(x => x.Name == "consent_capture_action__v");
            if(consentCaptureAction != null && ApprovedEmailUtils.IsConsentCaptureEnabledInEmailSetting() && ApprovedEmailUtils.HasMCConsentUpdateFLS() && ViewMode) {
                DescribeLayoutActions.Remove(consentCaptureAction);
                // Post-increment inserts at the current cursor and then advances it, the same as
                // the separate increments elsewhere.
                DescribeLayoutActions.Insert(indexItemsPosition++, consentCaptureAction);
            }
            if (ViewMode && _metadataProvider.CanCreate("contract_line__v",true) && _metadataProvider.CanCreate("contract_partner__v",true))
            {
                // Requires contract__v to be Creatable, plus create and delete rights on both
                // contract_line__v and contract_partner__v.
                var objRes = _metadataProvider.GetDescribeObjectResult("contract__v");
                bool hasContractObjectPerm = objRes?.Creatable == true && _metadataProvider.CanCreate("contract_line__v",true)
                    && _metadataProvider.CanCreate("contract_partner__v",true) && _metadataProvider.CanDelete("contract_line__v") && _metadataProvider.CanDelete("contract_partner__v");
                if (hasContractObjectPerm)
                {
                    var newContractButton = DescribeLayoutActions.FirstOrDefault(x => x.Name == "new_contract__v");
                    var agreementField = _metadataProvider.GetObjectField("agreement__v", "contract__v", true);
                    var statusField = _metadataProvider.GetObjectField("contract_status__v", "contract__v", true);
                    // The layout must already hold new_contract__v, and contract__v must expose
                    // the agreement__v and contract_status__v fields; a new custom action with
                    // that name is then inserted at the cursor.
                    if (newContractButton != null && agreementField != null && statusField != null)
                    {
                        var contractButton = new DescribeLayoutAction();
                        contractButton.Name = "new_contract__v";
                        contractButton.Label = MessageManager.getMessageCatalog(
                            MessageCatalogConstants.MSG_COMMON_CREATE_RECORD,
                            MessageCatalogConstants.MSG_CAT_COMMON,
                            objRes.Label);
                        contractButton.IsCustom = true;
                        DescribeLayoutActions.Insert(indexItemsPosition, contractButton);
                        indexItemsPosition++;
                    }
                }
            }
            
            var multichannel_calendar_button = DescribeLayoutActions.FirstOrDefault(x => x.Name == "multichannel_calendar__v");
            if (multichannel_calendar_button != null)
            {
                // Multichannel calendar is the last button placed by the cursor.
                DescribeLayoutActions.Remove(multichannel_calendar_button);
                DescribeLayoutActions.Insert(indexItemsPosition, multichannel_calendar_button);
                indexItemsPosition++;
            }

            // The buttons from here on are appended at the end of the list, after everything
            // placed by the cursor; the SOI label is the section title captured in
            // CreateControlConfig.
            if (HasSOI)
            {
                /*out of band code that is late to the party (old code ported)*/
                var soiBtn = new DescribeLayoutAction();
                soiBtn.Name = "sphereofinfluence__v";
                soiBtn.Label = SOITitle;
                soiBtn.IsCustom = true;
                DescribeLayoutActions.Add(soiBtn);
            }

            if (HasRatings)
            {
                var ratingButton = new DescribeLayoutAction();
                // Ratings follows the SOI button when both are present.
                ratingButton.Name = "ratings__v";
                ratingButton.Label = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_RATINGS_RATINGS, MessageCatalogConstants.MSG_CAT_RATINGS, "Ratings");
                ratingButton.IsCustom = true;

                DescribeLayoutActions.Add(ratingButton);

            }

            /// Add in custom like actions
            AddEmailRelatedButtonsToDetailButtons(DescribeLayoutActions, DescribeLayoutActions);

            // The AOC button is appended after the email buttons. Then, if any action name
            // contains _New, a new_account__v button is appended when accounts are creatable or
            // the settings require redirecting to account search.
            AddAOCButtonsToDetailButtons();
            if (DescribeLayoutActions.FirstOrDefault(x => x.Name.Contains("_New")) != null)
            {
                if (_metadataProvider.CanCreate("account__v",true) || TortenexSettingsProvider.IsRedirectToAccountSearchRequired)
                {
                    var createAccountButton = new DescribeLayoutAction();
                    createAccountButton.Name = "new_account__v";
                    var accDesObjs = _metadataProvider.GetDescribeObjectResult("account__v");
                    createAccountButton.Label = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_COMMON_CREATE_RECORD,
                        MessageCatalogConstants.MSG_CAT_COMMON, accDesObjs.Label);
                    createAccountButton.IsCustom = true;
                    DescribeLayoutActions.Add(createAccountButton);
                }
            }

            // The sample opt-in action is handled only in view mode, and only when the
            // sample_consent__v object type exists on multichannel_consent__v.
            if (ViewMode && _metadataProvider.GetObjectTypeByApiName("sample_consent__v", "multichannel_consent__v", ObjectTypeFilter.None) != null)
            {
                //make sure this matches the apiname contants in VMAccountDetail
                var sampleOptInButton = DescribeLayoutActions.FirstOrDefault(x => x.Name.Contains("sample_opt_in__v"));
                if(sampleOptInButton != null)
                {
                    // insertPos stays -1 when there is no new_account__v, and the action is then
                    // appended. Otherwise the action takes that index and pushes new_account__v
                    // down one place: with new_account__v at 7, sample opt-in goes to 7 and new
                    // account to 8. Both the >0 and ==0 branches insert at insertPos.
                    int insertPos = -1;
                    var newAccountButton = DescribeLayoutActions.FirstOrDefault(x => x.Name == "new_account__v");
                    if(newAccountButton != null)
                    {
                        insertPos = DescribeLayoutActions.IndexOf(newAccountButton);
                    }
                    
                    var createAccountButton = new DescribeLayoutAction();
                    createAccountButton.Name = "sample_opt_in__v";
                    createAccountButton.Label = sampleOptInButton.Label;
                    createAccountButton.IsCustom = true;
                    if (insertPos > 0)
                        DescribeLayoutActions.Insert(insertPos, createAccountButton);
                    else if (insertPos == 0)
                        DescribeLayoutActions.Insert(0, createAccountButton);
                    else
                        DescribeLayoutActions.Add(createAccountButton);
                }
            }
        }

        /// <summary>
        /// InitLegacyDetailButtons passes the same DescribeLayoutActions list as both arguments.
        /// Each email action found in custom is moved to the end of main; if it is not found, a new
        /// action is created with its ApprovedEmailUtils label and appended. Nothing is added when
        /// the matching setting check fails.
        /// </summary>
        private void AddEmailRelatedButtonsToDetailButtons(IEnumerable<DescribeLayoutAction> custom, List<DescribeLayoutAction> main) {
            if(ApprovedEmailUtils.IsAbleToSendEmail() && ApprovedEmailUtils.IsEntryPointAllowed(ApprovedEmailEntryPoint.AccountDetail)){
                var approvedEmailAction = custom.FirstOrDefault(x => x.Name == "send_approved_email__v");
                if (approvedEmailAction != null) {
                    main.Remove(approvedEmailAction);
                    main.Add(approvedEmailAction);
                } else {
                    var sendApprovedEmailButton = new DescribeLayoutAction();
                    sendApprovedEmailButton.Name = "send_approved_email__v";
                    sendApprovedEmailButton.Label = ApprovedEmailUtils.SendEmailLabel;
                    sendApprovedEmailButton.IsCustom = true;
                    main.Add(sendApprovedEmailButton);
                }
            }
           
            // Email opt-in is handled independently of the approved email check above, so it can
            // appear on its own.
            if(ApprovedEmailUtils.IsEmailOptInEnabledInEmailSetting()) {
                var optInAction = custom.FirstOrDefault(x => x.Name == "email_opt_in_action__v");
                if(optInAction != null) {
                    main.Remove(optInAction);
                    main.Add(optInAction);
                } else {
                    var optInButton = new DescribeLayoutAction();
                    optInButton.Name = "email_opt_in_action__v";
                    optInButton.Label = ApprovedEmailUtils.EmailOptInLabel;
                    optInButton.IsCustom = true;
                    main.Add(optInButton);
                }
            }
        }

        private void AddAOCButtonsToDetailButtons()
        {
            var describeObjectResult = _metadataProvider.GetDescribeObjectResult("content_acknowledgement__v");
            // The AOC button needs content_acknowledgement__v to be described and Editable; it is
            // always appended to the end.
            if (describeObjectResult != null && describeObjectResult.Editable)
            {
                var aocButton = new DescribeLayoutAction();
                aocButton.Name = "sign_aoc__v";
                aocButton.Label = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_AOC_BUTTON
                    , MessageCatalogConstants.MSG_CAT_AOC, "Acknowledgement of Content");
                aocButton.IsCustom = true;
                DescribeLayoutActions.Add(aocButton);
            }
        }

        /// <summary>
        /// Every layout section is wrapped in an account section. Once any section reports
        /// ToRender, HadSetFirstSectionForTerrLink becomes true, and nothing here sets it back.
        /// </summary>
        protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
        {
            var sectionConfig = new Account.DescribeAccountSection(this, section);
            if (sectionConfig.ToRender)
            {
                HadSetFirstSectionForTerrLink = true;
            }

            return sectionConfig;
        }

        protected override DescribeControlConfig CreateControlConfig(DescribeLayoutControlSection section)
        {
            // Dynamic attribute and territory sections get an account control config. Ratings and
            // sphere of influence only set flags and return null, leaving their buttons to
            // InitLegacyDetailButtons. Any other type goes to the base.
            switch (section.ControlSectionType)
            {
                case ControlSectionType.dynamic_attributes_section__v:
                    HasDynamicAttributes = true;
                    return new Account.DescribeAccountControlConfig(this, section);
                case ControlSectionType.ratings__v:
                    HasRatings = true;
                    break;
                case ControlSectionType.sphere_of_influence_section__v:
                    // SOITitle is stored even when HasSOI comes out false because affiliation__v
                    // or its role__v field is missing.
                    HasSOI = _metadataProvider.GetDescribeObjectResult("affiliation__v") != null && _metadataProvider.GetObjectField("role__v", "affiliation__v", true) != null;
                    SOITitle = section.Title; //metadata title
                    break;
                case ControlSectionType.territory_field_section__v:
                    HasTSF = true;
                    return new Account.DescribeAccountControlConfig(this, section);
                default:
                    return base.CreateControlConfig(section);
            }

            return null;
        }

        public override TortenexPage CreateTortenexPage(VMBase vm = null)
        {
            // The vm argument is ignored; the page is built from this config alone.
            return new VAccountDetailPage(this);
        }

        public override void InitViewModel(VMBase vm)
        {
            base.InitViewModel(vm);

            // Only a VMAccountDetail receives HasTSF; any other view model gets just the base
            // initialization.
            if (!(vm is VMAccountDetail s))
                return;

            s.HasTSF = HasTSF;
        }
        /// <summary>
        /// Ovvride to Init base and make necessary account specific changes 
        /// </summary>
        internal override void Init()
        {
            base.Init();
            // An edit layout may lack the territory control. The detail (view-mode) page config for
            // the same object type is built only to learn whether it has one.
            if (!ViewMode)
            {
                // The config is built for account__v with this page's ObjectType in the Detail
                // state. HasTSF is only raised here and never lowered.
                if (DescribePageBuilder.CreatePageConfig("account__v", ObjectType, eObjectState.Detail) is DescribeAccountPage detPage && detPage.HasTSF)
                {
                    HasTSF = true;
                }
            }
            /*load da stuff*/
            /* Associating dynamic attribute fields to their respective sections */
            var attributeConfigs = RepoDynamicAttribute.GetDynamicAttributeConfigurations(
                this.ObjectType);
            // Configurations are grouped by section_name__v, giving one dynamic attribute section
            // per distinct name. When the repository returns null or no configurations,
            // _daSections keeps what it held before.
            var configGroupBySection = attributeConfigs?.GroupBy(x => x.section_name__v);
            if (configGroupBySection != null && configGroupBySection.Count() > 0)
            {
                // Cleared before rebuilding so a repeated Init does not duplicate sections.
                _daSections.Clear();
                foreach (var config in configGroupBySection)
                {
                    // Each group becomes a two-column detail section titled with the group's
                    // section name.
                    var dAttributeSection = new Account.DescribeDynamicAttributeSection(this, new DescribeLayoutDetailSection()
                    {
                        Columns = 2
                    }
                    );
                    dAttributeSection.Title = config.Key;
                    foreach (var attribute in config.ToList())
                    {
                        // Each field is built from the repository field for its configuration and
                        // takes its read-only flag from read_only__v before its data binding is
                        // set. Fields are added in the group's configuration order.
                        var dAttribute = new Account.DescribeDynamicAttributeField(RepoDynamicAttribute.GetFieldByDynamicAttributeConfiguration(attribute), dAttributeSection);
                           
                        dAttribute.ReadOnly = attribute.read_only__v;

                        dAttribute.SetDataBinding();

                        dAttributeSection.DAFields.Add(dAttribute);
                    }

                    _daSections.Add(dAttributeSection);
                }
            }
        }

        #endregion
    }
}
