/*
 * Builds the page configuration for a call report layout. As the base class walks the layout,
 * CreateControlConfig turns each control section's signals into boolean flags and picks its
 * control config. CreateSectionConfig picks a buttons or call section config and derives attendee,
 * sample and unique-person flags, some of them from flags CreateControlConfig has already set, so
 * the order in which sections are processed matters. The two action methods fill
 * DescribeLayoutActions and the MoreActions list from layout buttons, layout actions and metadata
 * permissions. InitViewModel copies the collected flags onto a VMCallReport, and
 * CreateTortenexPage picks the page view from the view model's mode.
 */
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Metadata;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using SeltaVo.Metadata;
using SeltaVo.Navigation.Core;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View;
using SeltaVo.View.Call;
using SeltaVo.View.Metadata.Call;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Command;

namespace SeltaVo.View.Metadata.Call {

    public class DescribeCallPageConfig : DescribePageConfigBase {

        /// <summary>
        /// Each Samples_, Attendees_, Detailing_ and Address_ flag is true only when its control
        /// section lists the matching signal with Value true. It is overwritten each time that
        /// section's control config is created, and keeps its default of false when the section is
        /// not on the layout, unless something outside this class sets it.
        /// </summary>
        public bool Samples_EnableSignature { get; set; }
        public bool Samples_NoSampleOrSuppressRecipient { get; set; }
        public bool Samples_NoPromoItems { get; set; }
        public bool Samples_NoOtherProduction { get; set; }
        public bool Samples_NoBRC { get; set; }
        public bool Samples_NoSampleLicense { get; set; }
        public bool Samples_NoSamplingLicenseNoSignature { get; set; }
        public bool Samples_GroupPicklists { get; set; }
        public bool Samples_NonPDMASampling { get; set; }
        public bool Samples_NoAlternativeSamples { get; set; }
        public bool Samples_NoHighValuePromotional { get; set; }
        public bool Samples_SelectBusinessLocation { get; set; }
        public bool Attendees_AttendeesOptional { get; set; }
        public bool Attendees_PersonAccountAttendees { get; set; }
        public bool Attendees_SearchUsers { get; set; }
        public bool Attendees_AttendeeTargetFilter { get; set; }
        public bool Attendees_NoSampleOrSuppressRecipient { get; set; }
        public bool Detailing_SignForDetails { get; set; }
        public bool Detailing_RequireDetails { get; set; }
        public bool Detailing_HighlightTargetProducts { get; set; }
        public bool Address_NoNewAddressPerson { get; set; }
        public bool Address_NoNewAddressBusiness { get; set; }

        /// <summary>
        /// Key_Messages_Categories and HasZvodKeyMessages are set only when the key messages
        /// section is on the layout and the call2_key_message__v object can be described.
        /// </summary>
        public bool Key_Messages_Categories { get; set; }
        public bool ClmDetails_DisableEdetailDelete { get; set; }
        public bool HasZvodKeyMessages { get; set; }
        public bool HasZvodAddressSample { get; set; }
        public bool HasZvodMedicalInquiry { get; set; }
        public bool HasZvodSampleOptIn { get; set; }
        public bool HasZvodBusinessAccount { get; set; }

        /// <summary>
        /// Both action-building methods add to this list, so it can collect entries from both.
        /// InitLegacyDetailButtons adds the more_actions__v button only when the list is non-empty.
        /// </summary>
        internal List<MoreAction> MoreActions = [];

        /// <summary>
        /// Set by CreateSectionConfig when a call section named exactly attendee_specific_fields__c
        /// is built. It stays null when the layout has no such section.
        /// </summary>
        internal DescribeCallSectionConfig AttendeeSpecificFields;
        /// <summary>
        /// Set in Init to the first call section named unique_person_fields_vod__c, or null if
        /// there is none.
        /// </summary>
        internal DescribeCallSectionConfig UniquePersonFields;
        internal bool TotalExpenseAttendeesCountOnLayout;
        /// <summary>
        /// Becomes true when incurred_expense__v is among the attendee specific section's field
        /// configs.
        /// </summary>
        internal bool IncurredExpenseInASF;
        /// <summary>
        /// True only when that section holds a person-related field and the person account attendee
        /// signal is already true.
        /// </summary>
        internal bool ShowPersonalCallASFPAAFields;
        internal bool ShowExpenseNote;

        /// <summary>
        /// Set from the attendee section's field names, not from a signal. It is copied to the view
        /// model only outside mass detail mode.
        /// </summary>
        internal bool HasUniqueGroupDetails;
        /// <summary>
        /// Becomes true when any call section has a samples__v field and reports a send status.
        /// </summary>
        internal bool HasZvodSampleSendStatus;
        /// <summary>
        /// Copies the Required flag of sample_card_reason__v from the unique person or child-only
        /// section.
        /// </summary>
        internal bool UniqueChildSampleReasonRequired;

        /// <summary>
        /// Resolved in the field initializer, which runs for both constructors, so the service
        /// locator must be configured before any instance is created.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public DescribeCallPageConfig(string objectName, string objectType, DescribeLayout layout, bool viewMode)
            : base(objectName, objectType, layout, viewMode) {
            // Both constructors set this flag, so every instance of this type sets it to true.
            UsesLayoutActions = true;
        }

        public DescribeCallPageConfig() {
            UsesLayoutActions = true;
        }

        protected override DescribeControlConfig CreateControlConfig(
            DescribeLayoutControlSection section) {
            switch (section.ControlSectionType) {
                case ControlSectionType.call_details_section__v: {
                    // Any over the section's signals means a signal that is missing, or listed
                    // with Value false, yields false. For example, signals [SignForDetails:false,
                    // RequireDetails:true] give SignForDetails false and RequireDetails true.
                    Detailing_SignForDetails = section.SectionSignals.Any(signal =>
                        signal.Value && signal.SectionSignalType == SectionSignalType.SignForDetails);
                    Detailing_RequireDetails = section.SectionSignals.Any(signal =>
                        signal.Value && signal.SectionSignalType == SectionSignalType.RequireDetails);
                    Detailing_HighlightTargetProducts = section.SectionSignals.Any(signal =>
                        signal.Value && signal.SectionSignalType ==
                        SectionSignalType.HighlightTargetProducts);
                    // Call-specific sections get a DescribeCallControlConfig that spans the full
                    // row. Other types fall through to the base config.
                    return new DescribeCallControlConfig(this, section) { SpanAllColumns = true };
                }

                // The new address flags are recorded here, but the control keeps the base config,
                // so it gets no full-row span.
                case ControlSectionType.NEW_ADDRESS: {
                    Address_NoNewAddressPerson = section.SectionSignals.Any(signal =>
                        signal.Value && signal.SectionSignalType == SectionSignalType.NoNewAddressPerson);
                    Address_NoNewAddressBusiness = section.SectionSignals.Any(signal =>
                        signal.Value && signal.SectionSignalType == SectionSignalType.NoNewAddressBusiness);
                    return base.CreateControlConfig(section);
                }
                case ControlSectionType.samples_section__v: {
                    // This reads the NoSampleOrSuppressRecipient signal, the same one
                    // Attendees_NoSampleOrSuppressRecipient reads from the attendee list section.
                    Samples_NoSampleOrSuppressRecipient = section.SectionSignals.Any(signal =>
                        signal.Value && signal.SectionSignalType == SectionSignalType.NoSampleOrSuppressRecipient);
                    // The remaining sample flags follow the same Any rule, one signal each. Every
                    // flag is reassigned, so a second samples section would replace the first
                    // section's values.
                    Samples_NoPromoItems = section.SectionSignals.Any(signal =>
                        signal.Value && signal.SectionSignalType ==
                        SectionSignalType.NoPromoItems);
                    Samples_NoOtherProduction = section.SectionSignals.Any(signal =>
                        signal.Value && signal.SectionSignalType == SectionSignalType.NoOtherProduction);
                    Samples_NoBRC = section.SectionSignals.Any(signal =>
                        signal.Value && signal.SectionSignalType == SectionSignalType.NoBRC);
                    Samples_EnableSignature = section.SectionSignals.Any(signal =>
                        signal.Value && signal.SectionSignalType == SectionSignalType.EnableSignature);
                    Samples_NoSampleLicense = section.SectionSignals.Any(signal =>
                        signal.Value && signal.SectionSignalType == SectionSignalType.NoSampleLicense);
                    Samples_NoSamplingLicenseNoSignature = section.SectionSignals.Any(signal =>
                        signal.Value && signal.SectionSignalType ==
                        SectionSignalType.NoSamplingLicenseNoSignature);
                    Samples_GroupPicklists = section.SectionSignals.Any(signal =>
                        signal.Value && signal.SectionSignalType ==
                        SectionSignalType.GroupPicklists);
                    Samples_NonPDMASampling = section.SectionSignals.Any(signal =>
                        signal.Value && signal.SectionSignalType ==
                        SectionSignalType.NonPDMASampling);
                    Samples_NoAlternativeSamples = section.SectionSignals.Any(signal =>
                        signal.Value && signal.SectionSignalType ==
                        SectionSignalType.NoAlternativeSamples);
                    Samples_NoHighValuePromotional = section.SectionSignals.Any(signal =>
                        signal.Value && signal.SectionSignalType ==
                        SectionSignalType.NoHighValuePromotional);
                    Samples_SelectBusinessLocation = section.SectionSignals.Any(signal =>
                        signal.Value && signal.SectionSignalType ==
                        SectionSignalType.SelectBusinessLocation);
                    return new DescribeCallControlConfig(this, section) { SpanAllColumns = true };
                }

                case ControlSectionType.key_messages_section__v: {
                    // When the key message object cannot be described, the section yields null,
                    // and HasZvodKeyMessages and Key_Messages_Categories keep their previous
                    // values.
                    if (_metadataProvider.GetDescribeObjectResult("call2_key_message__v") == null)
                        return null;

                    HasZvodKeyMessages = true;
                    Key_Messages_Categories = section.SectionSignals.Any(signal =>
                        signal.Value && signal.SectionSignalType ==
                        SectionSignalType.Categories);
                    return new DescribeCallControlConfig(this, section) { SpanAllColumns = true };
                }

                case ControlSectionType.call_attendees_section__v: {
                    // Attendees_PersonAccountAttendees, set here, is read later by
                    // CreateSectionConfig. If the attendee specific section is built before this
                    // control, that check still sees false.
                    Attendees_AttendeesOptional = section.SectionSignals.Any(signal =>
                        signal.Value && signal.SectionSignalType == SectionSignalType.AttendeesOptional);
                    Attendees_PersonAccountAttendees = section.SectionSignals.Any(signal =>
                        signal.Value && signal.SectionSignalType ==
                        SectionSignalType.PersonAccountAttendees);
                    Attendees_SearchUsers = section.SectionSignals.Any(signal =>
                        signal.Value &&
                        signal.SectionSignalType ==
                        SectionSignalType.SearchUsers);
                    Attendees_AttendeeTargetFilter = section.SectionSignals.Any(signal =>
                        signal.Value && signal.SectionSignalType ==
                        SectionSignalType.AttendeeTargetFilter);
                    Attendees_NoSampleOrSuppressRecipient = section.SectionSignals.Any(signal =>
                        signal.Value &&
                        signal.SectionSignalType == SectionSignalType.NoSampleOrSuppressRecipient);
                    // Exact match on a field name in the section's field list.
                    HasUniqueGroupDetails = section.FieldNames.Contains(
                        "zvod_unique_group_activities__v");
                    return new DescribeCallControlConfig(this, section) { SpanAllColumns = true };
                }

                case ControlSectionType.clmdetails_section__v: {
                    ClmDetails_DisableEdetailDelete = section.SectionSignals.Any(signal =>
                        signal.Value && signal.SectionSignalType ==
                        SectionSignalType.DisableEDetailDelete);
                    return new DescribeCallControlConfig(this, section) { SpanAllColumns = true };
                }
                // This section type always yields null. HasZvodAddressSample is not set anywhere
                // in this method.
                case ControlSectionType.ADDRESS_SAMPLE: {
                    return null;
                }
                case ControlSectionType.medical_inquiry_section__v: {
                    // Set by the presence of the section alone; no signal is checked.
                    HasZvodMedicalInquiry = true;
                    return new DescribeCallControlConfig(this, section) { SpanAllColumns = true };
                }
                // These section types only get a full-row call control config and set no flags.
                case ControlSectionType.RTE:
                case ControlSectionType.call_attachments_section__v:
                case ControlSectionType.SIGNATURE:
                case ControlSectionType.FEEDBACKREQUEST:
                case ControlSectionType.CONCURRENT:
                case ControlSectionType.ATTENDEE_ADDITIONAL:
                case ControlSectionType.attachments_section__v:
                case ControlSectionType.ATTACHMENTS_NEW:
                case ControlSectionType.TRANSCRIPTS: {
                    return new DescribeCallControlConfig(this, section) { SpanAllColumns = true };
                }
                default:
                    return base.CreateControlConfig(section);
            }
        }

        protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection describeLayoutSection) {
            DescribeSectionConfig describeSectionConfig;
            // The match is a case-insensitive prefix, so a section named Buttons__c_top also
            // becomes the buttons config and skips every check in the else branch.
            if (describeLayoutSection.Name.StartsWithIgnoreCase("buttons__c")) {
                describeSectionConfig = new DescribeCallButtonsSectionConfig(this, describeLayoutSection);
            } else {
                describeSectionConfig = new DescribeCallSectionConfig(this, describeLayoutSection);
                // Exact, case-sensitive name match. The null-conditional operator leaves the
                // comparison false when DescrSection is null.
                if (describeSectionConfig.DescrSection?.Name == "attendee_specific_fields__c") {
                    AttendeeSpecificFields = (DescribeCallSectionConfig)describeSectionConfig;
                    var isPersonFieldOnLayout = false;
                    // The scan stops at incurred_expense__v, which also marks a person field.
                    // Fields before it can mark a person field on their own. For example,
                    // [expense_attendee_type__v, incurred_expense__v] sets both flags, while
                    // [zvod_tsf_x] sets only isPersonFieldOnLayout.
                    foreach (var config in AttendeeSpecificFields.PageFields.OfType<DescribeFieldConfig>()) {
                        if (config.DefnField.Name == "incurred_expense__v") {
                            IncurredExpenseInASF = true;
                            isPersonFieldOnLayout = true;
                            break;
                        }

                        if (config.DefnField.Name == "expense_attendee_type__v" ||
                            config.DefnField.Name.StartsWith("zvod_acc_") ||
                            config.DefnField.Name.StartsWith("zvod_tsf_"))
                            isPersonFieldOnLayout = true;
                    }

                    // Both conditions must hold. A person field with person account attendees
                    // turned off leaves ShowPersonalCallASFPAAFields unchanged.
                    if (isPersonFieldOnLayout && Attendees_PersonAccountAttendees)
                        ShowPersonalCallASFPAAFields = true;
                }

                // The cast cannot fail here because this branch always creates a
                // DescribeCallSectionConfig. It is evaluated only once a samples__v field is
                // found. The flag is only ever raised, so one matching section is enough.
                if (describeSectionConfig.GetDescribeFieldConfig("samples__v") != null &&
                    ((DescribeCallSectionConfig)describeSectionConfig).HasZvodSampleSendStatus)
                    HasZvodSampleSendStatus = true;
            }

            // The && binds tighter than ||, so this reads as (Title is
            // unique_person_fields_vod__c) or (the section holds a child-only control type). The
            // check applies to button sections as well.
            if (describeSectionConfig.Title != null && describeSectionConfig.Title.Equals("unique_person_fields_vod__c")
                                                    || describeSectionConfig.ContainsControlType(
                                                        describeSectionConfig.DescrSection.Name,
                                                        CallControlSection.zvodChildOnlyControlTypes)) {
                // Only the first sample_card_reason__v field counts. If no qualifying section has
                // it, UniqueChildSampleReasonRequired keeps its last value.
                foreach (var config in describeSectionConfig.PageFields) {
                    if (config.GetFieldName() == "sample_card_reason__v") {
                        UniqueChildSampleReasonRequired = config.Required;
                        break;
                    }
                }
            }

            return describeSectionConfig;
        }

        internal override void Init() {
            base.Init();
            // Evaluated after base.Init, so this overridden check replaces whatever value the base
            // may have set.
            IsAttachmentOnLayout = CheckAttachmentSectionOnLayout();
            UniquePersonFields =
                VSections.OfType<DescribeCallSectionConfig>().FirstOrDefault(section =>
                    section.DescrSection.Name == "unique_person_fields_vod__c");
        }

        protected override bool CheckAttachmentSectionOnLayout() {
            // With no Layout this returns false without querying the provider. Otherwise either an
            // attachments section or a transcripts section on the object's page layout counts as
            // an attachment section.
            return Layout != null && (_metadataProvider.IsControlSectionOnPageLayout(ObjectName, ObjectType,
                                          ControlSectionType.attachments_section__v) ||
                                      _metadataProvider.IsControlSectionOnPageLayout(ObjectName, ObjectType,
                                          ControlSectionType.TRANSCRIPTS));
        }

        protected override void InitDescribeLayoutActions() {
            base.InitDescribeLayoutActions();

            // Buttons with the None control reference are skipped. The more actions entry is not
            // added as a button; it only enables the extra actions below.
            var hasCustomActions = false;
            // Only the first buttons section is read. If none exists, or its DescrSection is not a
            // detail section, no buttons are added and hasCustomActions stays false.
            var callButtonsCfg = VSections.OfType<DescribeCallButtonsSectionConfig>().FirstOrDefault();
            if (callButtonsCfg != null && callButtonsCfg.DescrSection is DescribeLayoutDetailSection callButtonsSection)
                foreach (var buttonItem in callButtonsSection.Items.Where(x => x.KnownControlReference !=
                                                                               KnownControlReference.None)) {
                    // Each other button becomes an action whose Name and Label are both the
                    // button's reference string.
                    if (buttonItem.KnownControlReference == KnownControlReference.MoreActions) {
                        hasCustomActions = true;
                    }
                    else
                        DescribeLayoutActions.Add(new DescribeLayoutAction {
                            Name = buttonItem.Reference,
                            Label = buttonItem.Reference
                        });
                }

            // The extra actions are offered only in edit mode and only when the buttons section
            // holds a more actions entry.
            if (!ViewMode && hasCustomActions) {
                var emailDescribeObject =
                    _metadataProvider.GetObjectTypeByApiName("call__v",
                        "sent_email__v");
                // Email is offered when the sent_email__v object type on call__v is creatable and
                // the approved email helper allows both the call entry point and sending. A null
                // object type fails the == true test.
                if (emailDescribeObject?.Creatable == true &&
                    ApprovedEmailUtils.IsEntryPointAllowed(ApprovedEmailEntryPoint.CALL) &&
                    ApprovedEmailUtils.IsAbleToSendEmail()) {
                    MoreActions.Add(new MoreAction {
                        ObjectName = "sent_email__v", Label = ApprovedEmailUtils.SendEmailLabel
                    });
                }

                var describeObjectResult =
                    _metadataProvider.GetDescribeObjectResult("medical_insight__v");
                // Each create action needs the object to be described and creatable. The label
                // comes from the create-record catalog entry with the object's label as its
                // argument, falling back to the given default text.
                if (describeObjectResult != null &&
                    _metadataProvider.CanCreate("medical_insight__v")) {
                    MoreActions.Add(new MoreAction {
                        ObjectName = "medical_insight__v",
                        Label = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CREATE_RECORD,
                            MessageCatalogConstants.MSG_CAT_COMMON, "Create Medical Insight", describeObjectResult.Label),
                        CommandProperty = "CommandNew"
                    });
                }

                var medicalInquiryDescribeObjectResult =
                    _metadataProvider.GetDescribeObjectResult("medical_inquiry__v");
                if (medicalInquiryDescribeObjectResult != null &&
                    _metadataProvider.CanCreate("medical_inquiry__v")) {
                    MoreActions.Add(new MoreAction {
                        ObjectName = "medical_inquiry__v",
                        Label = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CREATE_RECORD,
                            MessageCatalogConstants.MSG_CAT_COMMON, "Create Medical Inquiry",
                            medicalInquiryDescribeObjectResult.Label),
                        CommandProperty = "CommandNew"
                    });
                }

                var orderDescribeObjectResult =
                    _metadataProvider.GetDescribeObjectResult("order__v");
                // An order also needs create rights on order_line__v. Its label uses the catalog
                // call without a default.
                if (orderDescribeObjectResult != null &&
                    _metadataProvider.CanCreate("order__v") &&
                    _metadataProvider.CanCreate("order_line__v")) {
                    MoreActions.Add(new MoreAction {
                        ObjectName = "order__v",
                        Label = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_COMMON_CREATE_RECORD, MessageCatalogConstants.MSG_CAT_COMMON, orderDescribeObjectResult.Label),
                        CommandProperty = "CommandNew"
                    });
                }
            }
        }

        protected override void InitLegacyDetailButtons() {
            base.InitLegacyDetailButtons();

            // The sign action is added in edit mode unless all four suppressing flags are true.
            // For example, Samples_NoBRC true with the other three false still adds it.
            if (!ViewMode) {
                if (!Samples_NoBRC || !Samples_NoSampleOrSuppressRecipient || !Samples_NoAlternativeSamples ||
                    !Samples_NoHighValuePromotional)
                    DescribeLayoutActions.Add(new DescribeLayoutAction {
                        Name = "sign__v",
                        Label = MessageManager.getMessageCatalogWithDefault("SIGN",
                            "TABLET", "Sign"), IsCustom = true
                    });
            }

            var launchMediaObject = _metadataProvider.GetDescribeObjectResult("clm_presentation__v");
            // Launch media is added in both view and edit mode, whenever the presentation object
            // is described and retrievable.
            if (launchMediaObject != null && launchMediaObject.Retrieveable) {
                var launchMedia = new DescribeLayoutAction();
                launchMedia.Name = "launch_media__v";
                launchMedia.Label =
                    MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_START_MEDIA,
                        MessageCatalogConstants.MSG_CAT_COMMON, "Start Media");
                launchMedia.IsCustom = true;
                DescribeLayoutActions.Add(launchMedia);
            }

            if (!ViewMode) {
                // Inserting at index 0 puts submit ahead of every action added so far, including
                // the sign and launch media actions.
                if (Layout.Actions.Any(x => x.Name == "submit_call__v"))
                    DescribeLayoutActions.Insert(0,
                        new DescribeLayoutAction("submit_call__v",
                            MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_CALLREPORT_SUBMIT_BTN,
                                MessageCatalogConstants.MSG_CAT_CALLREPORT)));
            }

            // These create actions are driven by actions named on the layout and also need the
            // object to be described and creatable. Unlike the layout-actions path, this path does
            // not depend on ViewMode.
            if (Layout.Actions.Any(x => x.Name == "create_medical_insight__v")) {
                var describeObjectResult =
                    _metadataProvider.GetDescribeObjectResult("medical_insight__v");
                if (describeObjectResult != null &&
                    _metadataProvider.CanCreate("medical_insight__v"))
                    MoreActions.Add(new MoreAction {
                        ObjectName = "medical_insight__v",
                        Label = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_COMMON_CREATE_RECORD,
                            MessageCatalogConstants.MSG_CAT_COMMON, describeObjectResult.Label),
                        CommandProperty = "CommandNew"
                    });
            }

            if (Layout.Actions.Any(x => x.Name == "create_medical_inquiry__v")) {
                var describeObjectResult =
                    _metadataProvider.GetDescribeObjectResult("medical_inquiry__v");
                if (describeObjectResult != null &&
                    _metadataProvider.CanCreate("medical_inquiry__v"))
                    MoreActions.Add(new MoreAction {
                        ObjectName = "medical_inquiry__v",
                        Label = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_COMMON_CREATE_RECORD,
                            MessageCatalogConstants.MSG_CAT_COMMON, describeObjectResult.Label),
                        CommandProperty = "CommandNew"
                    });
            }

            //static email action
            if (ApprovedEmailUtils.IsEntryPointAllowed(ApprovedEmailEntryPoint.CALL) &&
                ApprovedEmailUtils.IsAbleToSendEmail()) {
                // This email action depends only on the approved email checks. It is not tied to
                // ViewMode or to a layout action.
                MoreActions.Add(new MoreAction {
                    ObjectName = "sent_email__v", Label = ApprovedEmailUtils.SendEmailLabel
                });
            }

            // The more_actions__v entry is added last, and only when at least one more action was
            // collected.
            if (MoreActions?.Any() == true)
                DescribeLayoutActions.Add(new DescribeLayoutAction("more_actions__v",
                    MessageManager.getMessageCatalogWithDefault("CALL_MORE_ACTIONS",
                        MessageCatalogConstants.MSG_CAT_CALLREPORT, "More Actions"), true));
        }

        /// <summary>
        /// The override has an empty body, so no verification runs for this configuration through
        /// this method.
        /// </summary>
        internal override void VerifyConfiguration() {
        }

        protected override TortenexButton BindRelayCommand(DescribeLayoutAction describeLayoutAction) {
            // The more actions and cancel actions get a bare TortenexButton, without the base
            // binding. Every other action goes through base.BindRelayCommand.
            if (describeLayoutAction.Name == "more_actions__v" ||
                describeLayoutAction.Name == "cancel__v")
                return new TortenexButton(describeLayoutAction);
            return base.BindRelayCommand(describeLayoutAction);
        }

        public override TortenexPage CreateTortenexPage(VMBase vm) {
            // Child call mode is checked before mass detail mode, so a view model in both modes
            // gets the attendee page. A view model that is not a VMCallReport still gets the
            // standard call report page.
            if (vm is VMCallReport callReport) {
                if (callReport.IsChildCallMode)
                    return new VAttendeeCallReportPage(this);
                if (callReport.IsMassDetailMode)
                    return new VMassRecordCallReportPage(this);
                return new VCallReportPage(this);
            }

            return new VCallReportPage(this);
        }

        public override void InitViewModel(VMBase vm) {
            // The base initialization runs first. View models that are not call reports then get
            // nothing more from this override.
            base.InitViewModel(vm);

            if (vm is not VMCallReport callReportVm)
                return;

            //Key Message Extension
            callReportVm.ShowKeyMsgReaction =
                _metadataProvider.GetObjectField(ConstantsAPI.FLD_REACTION,
                    "call2_key_message__v", true) != null;
            // When the vehicle field is not found, ShowKeyMsgVehicle is left unassigned and keeps
            // the value the view model already has.
            if (_metadataProvider.GetObjectField(ConstantsAPI.FLD_VEHICLE, "call2_key_message__v",
                    true) != null)
                callReportVm.ShowKeyMsgVehicle = Key_Messages_Categories;
            callReportVm.HasKeyMessageCategories = Key_Messages_Categories;

            //Set attendee
            callReportVm.Attendees_PersonAllowAttendee = Attendees_PersonAccountAttendees;

            //unique
            if (!callReportVm.IsMassDetailMode)
                callReportVm.HasGroupUniqueDetail = HasUniqueGroupDetails;
            else
                callReportVm.HasGroupUniqueDetail = true;

            callReportVm.HasZvodMedicalInquiry = HasZvodMedicalInquiry;
            callReportVm.HasZvodSampleSendStatus = HasZvodSampleSendStatus;

            callReportVm.Samples_sbl = Samples_SelectBusinessLocation;
            // Only the first buttons section is inspected. A SampleOptIn item counts even when the
            // property flag is false.
            var callCtrlCfg =
                VSections.FirstOrDefault(x =>
                    x is
                        DescribeCallButtonsSectionConfig);

            var cfgSection = false;
            if (callCtrlCfg != null && callCtrlCfg.DescrSection is DescribeLayoutDetailSection callButtonsSection) {
                cfgSection = callButtonsSection.Items.Any(x =>
                    x.KnownControlReference == KnownControlReference.SampleOptIn);
            }

            callReportVm.HasZvodSampleOptIn = HasZvodSampleOptIn || cfgSection;
            callReportVm.Attendees_ShowUser = Attendees_SearchUsers;

            // In view mode none of these view model properties are assigned here, so they keep
            // their existing values.
            if (!ViewMode) {
                callReportVm.Samples_SignOptional = Samples_EnableSignature;
                callReportVm.Samples_NoSamples = Samples_NoSampleOrSuppressRecipient;
                callReportVm.Samples_NoPromotions = Samples_NoPromoItems;
                callReportVm.Samples_NoOthers = Samples_NoOtherProduction;
                callReportVm.Samples_NoBRC = Samples_NoBRC;
                callReportVm.Samples_NoAltSamples = Samples_NoAlternativeSamples;
                callReportVm.Samples_NoHighValuePromotions = Samples_NoHighValuePromotional;
                callReportVm.Samples_nsl = Samples_NoSampleLicense;
                callReportVm.Samples_nslns = Samples_NoSamplingLicenseNoSignature;
                callReportVm.Samples_npdma = Samples_NonPDMASampling;

                callReportVm.Attendees_AttendeeOptional = Attendees_AttendeesOptional;
                callReportVm.Attendees_AttendeeTargetField = Attendees_AttendeeTargetFilter;
                callReportVm.Attendees_NoSample = Attendees_NoSampleOrSuppressRecipient;
                callReportVm.Detailing_RequireDetails = Detailing_RequireDetails;
                callReportVm.Detailing_ShowHighlightDetail = Detailing_HighlightTargetProducts;
                callReportVm.Detailing_SignDetails = Detailing_SignForDetails;

                // CLMKeyMessages_Delete is only raised, never cleared. It requires that eDetail
                // deletion is not disabled and that the user can delete call2_key_message__v
                // records.
                if (!ClmDetails_DisableEdetailDelete && _metadataProvider.CanDelete("call2_key_message__v"))
                    callReportVm.CLMKeyMessages_Delete = true;
                callReportVm.HasZvodKeyMessages = HasZvodKeyMessages;
                callReportVm.HasZvodAddressSample = HasZvodAddressSample;
                callReportVm.HasZvodBusinessAccount = HasZvodBusinessAccount;
            }
        }

        /// <summary>
        /// True when any control carries the remote engage ("rem") signal.
        /// </summary>
        public virtual bool HasRemSectionSignal()
            => VControls.Any(x =>
                x.SectionSignals.Contains(SectionSignalType.EnableEngage));
    }
}
