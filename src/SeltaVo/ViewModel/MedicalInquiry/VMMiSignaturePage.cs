/*
 * Builds the signature page for a medical inquiry. The constructor creates a per-account
 * LanguagesDisclaimers source and picks the default disclaimer language, then fills the logo, the
 * inquiry rows, the signee name and the disclaimer text, in that order. Where the signature page
 * feature is active, the disclaimer follows SelectedLanguage and is rewritten whenever the
 * language changes; otherwise it comes from the inquiry or a settings default. SignNow hands the
 * signature, together with the disclaimer text current at that moment, to the parent inquiry view
 * model.
 */
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Shapes;
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.MedicalInquiry;
using static Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider;
namespace SeltaVo.ViewModel.MedicalInquiry
{
    public class VMMISignaturePage : TortenexObservableObject
    {
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        
        /// <summary>
        /// Disclaimer and language source scoped to the inquiry's account and the medical inquiry
        /// signature page type. Languages reads from it lazily, so it must be assigned before
        /// Languages is first read.
        /// </summary>
        private LanguagesDisclaimers _languageDisclaimer;

        public VMMISignaturePage() {
            _disclaimerFlyout = new Microsoft.UI.Xaml.Controls.Flyout { AreOpenCloseAnimationsEnabled = false };
            InquiryList = new List<InquiryDetail>();
        }

        private Flyout _disclaimerFlyout;
        
        public VMMISignaturePage(VMMedicalInquiry vmMI)
        {
            _disclaimerFlyout = new Microsoft.UI.Xaml.Controls.Flyout { AreOpenCloseAnimationsEnabled = false };

            InquiryList = new List<InquiryDetail>();
            VMMI = vmMI;
            // Created before the Languages check below, because that getter loads its list from
            // this object.
            _languageDisclaimer = new LanguagesDisclaimers(vmMI.MedicalInquiry.account__v, SignaturePageTypes.medical_inquiry__v);
            // With no languages, SelectedLanguage stays null. Otherwise the default language code
            // is matched. When nothing matches, FirstOrDefault gives null and SetProperty sees no
            // change, so updateDisclaimer is not called, and initDisclaimer later leaves the
            // disclaimer empty when the feature is active.
            if (Languages.Count > 0)
            {
                SelectedLanguage = Languages.FirstOrDefault(x => x.LanguageCode == _languageDisclaimer.GetDefaultDisclaimerLanguage());
            }
            // initDisclaimer runs last, so its result replaces any disclaimer already set when
            // SelectedLanguage was assigned above.
            initLogoImage();
            initInquiryList();
            initSigneeName();
            initDisclaimer();
        }

        /// <summary>
        /// One row for the main inquiry, followed by one row per sibling inquiry that is not
        /// removed; filled once by initInquiryList.
        /// </summary>
        public List<InquiryDetail> InquiryList { get; }
        public VMMedicalInquiry VMMI { get; set; }
        public string SigneeName { get; set; }

        public string LabelClear
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_BUTTON_CLEAR_SIGNATURE, MessageCatalogConstants.MSG_CAT_COMMON, "Clear Signature"); }
        }

        public string LabelAccept
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_ACCEPT, MessageCatalogConstants.MSG_CAT_TABLET, "Accept"); }
        }

        public string LabelCancel
        {

            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"); }
        }

        public string LabelSign
        {

            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_SIGN, MessageCatalogConstants.MSG_CAT_TABLET, "Sign"); }
        }
        private bool _canClearSignature;
        public bool CanClearSignature
        {
            get { return _canClearSignature; }
            set { SetProperty(ref _canClearSignature, value); }
        }

        private String _logoImage;
        public String LogoImage
        {
            get { return _logoImage; }
            set { SetProperty(ref _logoImage, value); }
        }

        private String _disclaimer;
        public String Disclaimer
        {
            get { return _disclaimer; }
            set { SetProperty(ref _disclaimer, value); }
        }

        /// <summary>
        /// True when metadata defines the request_receipt__v field on medical_inquiry__v, so the
        /// receipt option appears only where that field exists.
        /// </summary>
        public bool ShowRequestReceipt => _metadataProvider.GetFieldDefn("medical_inquiry__v", "request_receipt__v") != null;

        public string SignatureLanguageMessage
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_LANGUAGE_FILTER, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Language"); }
        }


        public string SwapLanguageTitle
        {

            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TITLE_SWAP_DISCLAIMER_LANGUAGE, MessageCatalogConstants.MSG_CAT_COMMON, "Swap Language"); }
        }
        private List<SignaturePageLanguage> _languages;
        /// <summary>
        /// Loaded on first read and cached for the life of the view model, so later reads return
        /// the same list.
        /// </summary>
        public List<SignaturePageLanguage> Languages
        {
            get
            {
                if (_languages == null)
                {
                    _languages = _languageDisclaimer.GetLanguages();
                }
                return _languages;
            }
        }

        private SignaturePageLanguage _selectedLanguage;
        public SignaturePageLanguage SelectedLanguage
        {
            get { return _selectedLanguage; }
            set
            {
                // SetProperty returns true only when the value actually changes, so selecting the
                // same language again does not rebuild the disclaimer.
                if (SetProperty(ref _selectedLanguage, value))
                {
                    updateDisclaimer();
                }
            }
        }

        public bool languageIconVisibility
        {
            get
            {
                // Needs both a metadata description of the signature page object and at least one
                // language to choose from.
                return _metadataProvider.GetDescribeObjectResult(MSignaturePage.sObjectName) != null && Languages.Count > 0;
            }
        }


        /// <summary>
        /// A null selection clears the text to an empty string rather than leaving the previous
        /// language's disclaimer in place.
        /// </summary>
        private void updateDisclaimer()
        {
            if (SelectedLanguage != null)
            {
                Disclaimer = _languageDisclaimer.GetDisclaimerByLanguage(SelectedLanguage.LanguageCode);
            }
            else
            {
                Disclaimer = string.Empty;
            }
        }
        
        protected void initLogoImage()
        {
            // Skips the lookup if a logo is already set. Missing user info gives an empty profile
            // and a missing attachment or path gives an empty string, so LogoImage is not null
            // after this runs.
            if (LogoImage != null) return;
            String appProfile = _metadataProvider.GetUserInfo()?.applicationProfile ?? string.Empty;
            MAttachment attachment = RepoAttachment.GetMISignatureLogo(appProfile);

            LogoImage = attachment?.ContentPath ?? string.Empty; 
        }

        private void initDisclaimer()
        {
            // With the signature page feature off, the inquiry's own disclaimer__v is used when it
            // has text; otherwise the disclaimer_mi__v setting is used, falling back to the
            // literal shown.
            if (!LanguagesDisclaimers.IsSignaturePageActive())
            {
                if (!string.IsNullOrEmpty(VMMI.MedicalInquiry.disclaimer__v))
                {
                    Disclaimer = VMMI.MedicalInquiry.disclaimer__v;
                }
                else
                {
                    Disclaimer = TortenexSettings.GetTextWithDefault("disclaimer_mi__v", "Disclaimer Text", "tortenex_settings__v");
                }    
            }
            else //Signature Page ON
            {
                // With the feature on, the text comes only from the selected language; with no
                // selection, including when no languages exist, it ends up empty.
                if (Languages.Count == 0)
                {
                    Disclaimer = string.Empty;
                }
                if (SelectedLanguage != null)
                {
                    Disclaimer = _languageDisclaimer.GetDisclaimerByLanguage(SelectedLanguage.LanguageCode);
                }
                else
                {
                    Disclaimer = string.Empty;
                }
            }

        }
        private void initInquiryList()
        {
            InquiryDetail _inquiryDetail = new InquiryDetail();
            // Picklist values become display labels through metadata, and the delivery detail is
            // formatted with the parent's address section fields and country picklist entries.
            _inquiryDetail.DeliveryMethod = _metadataProvider.GetPicklistLabel(VMMI.MedicalInquiry.delivery_method__v, MMedicalInquiry.sObjectName, nameof(MMedicalInquiry.delivery_method__v));
            _inquiryDetail.DeliveryDetail = VMMI.MedicalInquiry.GetDeliveryDetail(VMMI.AddressSectionFields, VMMI.CountryPicklistEntries);
            _inquiryDetail.InquiryText = VMMI.MedicalInquiry.inquiry_text__v;
            _inquiryDetail.Product = _metadataProvider.GetPicklistLabel(VMMI.MedicalInquiry.product__v, MMedicalInquiry.sObjectName, nameof(MMedicalInquiry.product__v));
            InquiryList.Add(_inquiryDetail);
            // Siblings flagged IsRemoved are skipped; each kept sibling is formatted with the main
            // view model's address fields and country entries.
            foreach (var item in VMMI.SilbingMIs)
            {
                if (!item.IsRemoved)
                {
                    InquiryDetail _inquiryDetailSiblings = new InquiryDetail();
                    _inquiryDetailSiblings.DeliveryMethod = _metadataProvider.GetPicklistLabel(item.MedicalInquiry.delivery_method__v, MMedicalInquiry.sObjectName, nameof(MMedicalInquiry.delivery_method__v));
                    _inquiryDetailSiblings.DeliveryDetail = item.MedicalInquiry.GetDeliveryDetail(VMMI.AddressSectionFields, VMMI.CountryPicklistEntries);
                    _inquiryDetailSiblings.InquiryText = item.MedicalInquiry.inquiry_text__v;
                    _inquiryDetailSiblings.Product = _metadataProvider.GetPicklistLabel(item.MedicalInquiry.product__v, MMedicalInquiry.sObjectName, nameof(MMedicalInquiry.product__v));
                    InquiryList.Add(_inquiryDetailSiblings);
                }
            }
        }
        private void initSigneeName()
        {
            // SigneeName stays null when there is no inquiry or when the account id is null, empty
            // or whitespace.
            if (VMMI != null && VMMI.MedicalInquiry != null)
            {
                String acctID = VMMI.MedicalInquiry.account__v;
                if (!string.IsNullOrWhiteSpace(acctID))
                {
                    SigneeName = AccountUtils.getFormattedNamewithSaluationCredential(acctID);
                }
            }
        }
        /// <summary>
        /// Passes the disclaimer text current at signing time along with the signature; does
        /// nothing when the parent view model or its inquiry is missing.
        /// </summary>
        internal void SignNow(String signature)
        {
            if (VMMI != null && VMMI.MedicalInquiry != null)
            {
                VMMI.SignNow(signature, this.Disclaimer);
            }
        }
        
    }
    /// <summary>
    /// XML-serializable holder for the lines drawn as a signature.
    /// </summary>
    [System.Xml.Serialization.XmlRoot]
    public class Signature
    {
        [System.Xml.Serialization.XmlAttribute]
        public System.Collections.Generic.List<Line> signatureObj { get; set; }
    }
    /// <summary>
    /// Display row for one inquiry on the signature page; picklist fields hold labels, not raw
    /// values.
    /// </summary>
    public class InquiryDetail
    {
        public string Product { get; set; }
        public string DeliveryMethod { get; set; }
        public string DeliveryDetail { get; set; }
        public string InquiryText { get; set; }
    }
}
