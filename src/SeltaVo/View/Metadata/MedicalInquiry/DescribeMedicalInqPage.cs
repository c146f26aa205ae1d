/*
 * Describes the medical inquiry page and passes layout-driven settings to its view model. When
 * sections are created, detail sections become DescribeMedicalInqDetailSection, and field names
 * from every section that is not multi-product are gathered into CommonFields. Detail-button setup
 * adds sign and submit actions depending on view mode. InitViewModel reads the delivery method
 * control's properties into the view model's allow-new and enable flags, sets the multi-product
 * flags, and hands the gathered field sets to the view model.
 */
using Metadata;
using Metadata.SeltaVo.Metadata.VaultLayout;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Settings;
using SeltaVo.View.MedicalInquiry;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Metadata.MedicalInquiry
{
    internal class DescribeMedicalInqPage : DescribePageConfigBase
    {
        private ISet<VMField> _addressSectionFields = new HashSet<VMField>();

        private ISet<string> _CommonFields = new HashSet<string>();

        public DescribeMedicalInqPage(string objectName, string objectType, DescribeLayout layout, bool viewMode) : base(objectName, objectType, layout, viewMode)
        {
            // True when any detail section item names delivery_method__v as its field; computed
            // once from the layout passed in.
            HasDeliveryMethodFieldOnPageLayout = layout.DetailSections.Any(sec => sec.Items.Any(item => item.Field == "delivery_method__v"));
        }

        public bool HasDeliveryMethodFieldOnPageLayout { get; }
        protected override DescribeSectionConfig? CreateSectionConfig(DescribeLayoutSection? section)
        {
            // A null section gives null, and a null from the base factory is passed on the same
            // way, so callers must skip nulls.
            if(section == null)
            {
                return null;
            }
            DescribeSectionConfig? sectionConfig;
            bool multiProduct = false;
            if (section is DescribeLayoutDetailSection descSection)
            {
                var miSection = new DescribeMedicalInqDetailSection(this, descSection);
                sectionConfig = miSection;
                // Only detail sections can be multi-product; other sections always count as
                // single-product here.
                multiProduct = miSection.MultiProductEnabled;
            }
            else
            {
                sectionConfig =  base.CreateSectionConfig(section);
            }
            if(sectionConfig == null)
            {
                return null;
            }

            // Fields of multi-product sections and the delivery method field are kept out of the
            // common fields. The set collapses duplicates, so a field that appears in two sections
            // is stored once.
            if (!multiProduct)
            {
                foreach (var fieldConfig in sectionConfig.PageFields)
                {
                    string fieldName = fieldConfig.GetFieldName();
                    if (!string.IsNullOrEmpty(fieldName) && fieldName != "delivery_method__v")
                    {
                        CommonFields.Add(fieldName);
                    }
                }
            }
            return sectionConfig;
        }

        public override bool ShowSaveButton()
        {
            // The save button appears only when some detail section item carries the
            // medical_inquiry_save__v control.
            return Layout.DetailSections.Any(section => section.Items.Any(item => item.ControlName == "medical_inquiry_save__v"));
        }

        protected override void InitLegacyDetailButtons()
        {
            base.InitLegacyDetailButtons();
            // In edit mode a custom sign action is always added, and submit is copied from the
            // layout's actions when the base has not already added it.
            if (!ViewMode)
            {
                DescribeLayoutActions.Add(new DescribeLayoutAction
                {
                    Name = "sign__v",
                    Label = MessageManager.getMessageCatalogWithDefault("SIGN", "TABLET", "Sign"),
                    IsCustom = true
                });
                if (DescribeLayoutActions.All(i => i.Name != "submit__v"))
                {
                    var submitAction1 = Layout.Actions.FirstOrDefault(i => i.Name == "submit__v");
                    if (submitAction1 != null)
                    {
                        DescribeLayoutActions.Add(submitAction1);
                        return;
                    }
                }
            }
            else
            {
                // In view mode no sign action is added. Submit is added the same way, and the send
                // email and clone actions, when present, are marked as not custom.
                if (DescribeLayoutActions.All(i => i.Name != "submit__v"))
                {
                    var submitAction2 = Layout.Actions.FirstOrDefault(i => i.Name == "submit__v");
                    if (submitAction2 != null)
                    {
                        DescribeLayoutActions.Add(submitAction2);
                    }
                }

                var sendEmailAction = DescribeLayoutActions.FirstOrDefault(x => x.Name == "sent_email_action__v");
                if (sendEmailAction != null)
                {
                    sendEmailAction.IsCustom = false;
                }

                var cloneAction = DescribeLayoutActions.FirstOrDefault(x => x.Name == "clone__v");
                if (cloneAction != null)
                {
                    cloneAction.IsCustom = false;
                }
            }
        }

        public override TortenexPage CreateTortenexPage(VMBase? vm = null)
        {
            return new SeltaVo.View.MedicalInquiry.VMedicalInqPage(this);
        }

        public override void InitViewModel(VMBase vmbase)
        {
            base.InitViewModel(vmbase);
            // A view model of any other type gets only the base initialization.
            var medInquiryVM = vmbase as VMMedicalInquiry;
            if (medInquiryVM == null)
            {
                return;
            }

            // Only the first item that references delivery_method_field_control__v, across all
            // detail sections, is read.
            var deliveryMethodField = Layout.DetailSections.SelectMany(i => i.Items).FirstOrDefault(i => i.Reference == "delivery_method_field_control__v");
            if (deliveryMethodField != null && deliveryMethodField.Properties.Any())
            {
                foreach (var kv in deliveryMethodField.Properties)
                {
                    var signalType = global::Metadata.SeltaVo.Metadata.Utilities.SectionSignalTranslator.Translate(kv.Key);
                    if (signalType == SectionSignalType.NONE)
                    {
                        continue;
                    }
                    // A bool is used as it is. A string counts as true only when it lower-cases to
                    // true, so True gives true, while yes, null or any other type gives false.
                    bool value = kv.Value is bool ? (bool)kv.Value : (kv.Value as string)?.ToLower() == "true";
                    // Each translated signal sets one view-model flag; a later property with the
                    // same signal overwrites an earlier one.
                    switch (signalType)
                    {
                        case SectionSignalType.AddNewAddress:
                            medInquiryVM.Allow_new_mail = value;
                            break;
                        case SectionSignalType.AddNewPhone:
                            medInquiryVM.Allow_new_phone = value;
                            break;
                        case SectionSignalType.AddNewEmail:
                            medInquiryVM.Allow_new_Email = value;
                            break;
                        case SectionSignalType.AddNewFax:
                            medInquiryVM.Allow_new_fax = value;
                            break;
                        case SectionSignalType.MailOptional:
                            medInquiryVM.Enable_Mail = value;
                            break;
                        case SectionSignalType.EmailOptional:
                            medInquiryVM.Enable_Eamil = value;
                            break;
                        case SectionSignalType.FaxOptional:
                            medInquiryVM.Enable_Fax = value;
                            break;
                        case SectionSignalType.PhoneOptional:
                            medInquiryVM.Enable_Phone = value;
                            break;
                    }
                }
            }

            // The first multi-product detail section sets the flags. The delivery method is shared
            // across products when that section has no delivery method field of its own.
            var multiProductSection = VSections.OfType<DescribeMedicalInqDetailSection>().FirstOrDefault(i => i.MultiProductEnabled);
            if(multiProductSection != null) 
            {
                medInquiryVM.Multi_Products = true;
                medInquiryVM.ShareDeliveryMethod = !multiProductSection.HasDeliveryMethodField;
            }
            // The view model receives these same set instances, not copies, so CommonFields holds
            // whatever CreateSectionConfig had collected by this point.
            medInquiryVM.AddressSectionFields = AddressSectionFields;
            medInquiryVM.CommonFields = CommonFields;
        }

        public ISet<VMField> AddressSectionFields {  
            get
            {
                return _addressSectionFields;
            }
            set
            {
                _addressSectionFields = value;
            }
        }
        public ISet<string> CommonFields
        {
            get
            {
                return _CommonFields;
            }
            set
            {
                _CommonFields = value;
            }
        }
    }
}
