/*
 * Backs a call signature page: it is built from a VMCallReport, and the constructor fills the
 * sample list, detail product text, signee, language disclaimers, addresses, disclaimer text and
 * product or logo images from that report. Many display properties read from NewCall when a swap
 * has created one, and from VMCallReport otherwise. The swap methods build NewCall as a copy of
 * the current call for another signee or ship-to address, validate it, and then refresh the signee
 * and addresses from it. InitLabels sets the license, DEA/CDS and shipping visibility flags, whose
 * setters raise change notifications for the joined label and value strings. RestoreOriginalValues
 * puts RequestReceipt back to the value captured at construction.
 */
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Common;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.ViewModel.Interfaces;

namespace SeltaVo.ViewModel.Call
{
    public class VMSignaturePage : TortenexObservableObject
    {
        #region properties

        /// <summary>
        /// Resolved from the service locator on every read rather than cached.
        /// </summary>
        private static ICommonFolderPathProvider CommonFolderPathProvider => ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>();

        /// <summary>
        /// Metadata lookups decide which optional fields, labels and language features the page
        /// shows; a null field or describe result means the feature is hidden.
        /// </summary>
        private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
        /// <summary>
        /// Holds regular, BRC, alternate and HV promotion samples, in that order, as filled by
        /// InitSampleProductList.
        /// </summary>
        private List<CallSample> _sampleList = new();
        /// <summary>
        /// Filled by initLogoImage with the signature graphics for sample and detail signatures; it
        /// stays empty for call acknowledgements.
        /// </summary>
        private List<MAttachment> _productImages = new();
        /// <summary>
        /// Captured at the end of the constructor so RestoreOriginalValues can undo a
        /// RequestReceipt change made on this page.
        /// </summary>
        protected bool _requestReceiptInititalValue;
        /// <summary>
        /// Swapping is offered only for sample or detail signatures that have at least two product
        /// images to choose between.
        /// </summary>
        public virtual bool CanSwapImage
        {
            get
            {
                if (VMCallReport.SignatureType == eCallSignatureType.CallAcknowlegement)
                {
                    return false;
                }
                if (_productImages != null && _productImages.Count <= 1)
                {
                    return false;
                }
                return true;
            }
        }
        public List<CallSample> ProductSampleList
        {
            get
            {
                return _sampleList;
            }
        }
        VMCallReport _vmCallReport;
        /// <summary>
        /// The setter re-raises every computed property that reads the call report, so bindings
        /// refresh when the report is replaced.
        /// </summary>
        public VMCallReport VMCallReport
        {
            get
            {
                return _vmCallReport;
            }
            set
            {
                if (SetProperty(ref _vmCallReport, value))
                {
                    RaisePropertyChanged(nameof(CanSwapImage));
                    RaisePropertyChanged(nameof(ShipToAddressText));
                    RaisePropertyChanged(nameof(MatchedCallLocationAddress));
                    RaisePropertyChanged(nameof(ShowShipToLocation));
                    RaisePropertyChanged(nameof(ShowTDDDLocationDistributor));
                    RaisePropertyChanged(nameof(ShowBusinessLocation));
                    RaisePropertyChanged(nameof(ShowTDDDShipToAddressDistributor));
                }
            }
        }
        /// <summary>
        /// Set by SwapSignee on the new child signature page, and holds the call view model the
        /// swap started from.
        /// </summary>
        internal VMCallReport OriginalVMCallReport;
        string _signeeName;
        public string SigneeName
        {
            get
            {
                return _signeeName;
            }
            set
            {
                SetProperty(ref _signeeName, value);
            }
        }
        public string _signeeNameTooltip;
        public string SigneeNameTooltip
        {
            get
            {
                return _signeeNameTooltip;
            }
            set
            {
                SetProperty(ref _signeeNameTooltip, value);
            }
        }
        string _businessLocation;
        /// <summary>
        /// CallAddressText puts this name in front of the address, so a change has to refresh that
        /// text too.
        /// </summary>
        public string BusinessLocation
        {
            get
            {
                return _businessLocation;
            }
            set
            {
                if (SetProperty(ref _businessLocation, value))
                {
                    RaisePropertyChanged(nameof(CallAddressText));
                }
            }
        }
        MAddress _callAddress;
        public MAddress CallAddress
        {
            get
            {
                return _callAddress;
            }
            set
            {
                if (SetProperty(ref _callAddress, value))
                {
                    RaisePropertyChanged(nameof(CallAddressText));
                }
            }
        }
        MAddress _receiverSampleAddr;
        /// <summary>
        /// LicenseLineValueString and DeaCdsValueString read their numbers from this address, so
        /// they are re-raised when it changes.
        /// </summary>
        public MAddress ReceiverSampleAddr
        {
            get
            {
                return _receiverSampleAddr;
            }
            set
            {
                if (SetProperty(ref _receiverSampleAddr, value))
                {
                    RaisePropertyChanged(nameof(LicenseLineValueString));
                    RaisePropertyChanged(nameof(DeaCdsValueString));
                }
            }
        }
        MAddress _shipToAddress;
        /// <summary>
        /// The shipping license, state distributor, DEA and CDS value strings all read from this
        /// address.
        /// </summary>
        public MAddress ShipToAddress
        {
            get
            {
                return _shipToAddress;
            }
            set
            {
                if (SetProperty(ref _shipToAddress, value))
                {
                    OnPropertyChanged(nameof(ShipToAddressText));
                    OnPropertyChanged(nameof(ShippingLineValueString));
                    OnPropertyChanged(nameof(ShipToDeaCdsValueString));
                }
            }
        }
        /// <summary>
        /// For example, with ShowBusinessLocation true and BusinessLocation "Main Clinic", the
        /// result is "Main Clinic" then a newline and then the address text; otherwise it is the
        /// address text alone.
        /// </summary>
        public string CallAddressText
        {
            get
            {
                string addr = string.Empty;
                if (ShowBusinessLocation)
                {
                    addr = BusinessLocation + "\n";
                }
                addr += CallAddress.ToString();
                return addr;
            }
        }
        /// <summary>
        /// The ship-to location's name is placed on its own line above the address only when
        /// ShowShipToLocation is true.
        /// </summary>
        public string ShipToAddressText
        {
            get
            {
                string addr = string.Empty;
                if (ShowShipToLocation)
                {
                    addr = VMCallReport.ShipToLocation.Name + "\n";
                }
                addr += ShipToAddress.ToString();
                return addr;
            }
        }
        /// <summary>
        /// Once a swap has produced NewCall, the matched address comes from it instead of the
        /// original report.
        /// </summary>
        public MAddress MatchedCallLocationAddress
        {
            get
            {
                return (NewCall == null ? VMCallReport : NewCall).GetMatchedCallLocationAddress();
            }
        }
        string _logoImage;
        string _productDetails;
        public string ProductDetails
        {
            get
            {
                return _productDetails;
            }
            set
            {
                SetProperty(ref _productDetails, value);
            }
        }
        public string LogoImage
        {
            get
            {
                return _logoImage;
            }
            set
            {
                SetProperty(ref _logoImage, value);
            }
        }
        public List<MAttachment> ProductImages
        {
            get
            {
                return _productImages;
            }
        }
        VMCallEntity _selectedSignee;
        public VMCallEntity SelectedSignee
        {
            get
            {
                return _selectedSignee;
            }
            set
            {
                SetProperty(ref _selectedSignee, value);
            }
        }

        #endregion

        #region Disclaimer and Language

        string _disclaimer;
        /// <summary>
        /// When the signature_page__v object has no describe result, the text from the settings
        /// (chosen in initDisclaimer) is used; otherwise the text for the selected language is
        /// used, and it is empty while no language is selected.
        /// </summary>
        public string Disclaimer
        {
            get
            {
                if (_metadataProvider.GetDescribeObjectResult("signature_page__v", null) == null)
                {
                    return _disclaimer;
                }
                return _SelectedLanguage != null ? _languageDisclaimer.GetDisclaimerByLanguage(_SelectedLanguage.LanguageCode) : string.Empty;
            }
        }

        /// <summary>
        /// CreateNewCall(VMSwapSignee) keeps the previous NewCall here before replacing it.
        /// </summary>
        internal VMCallReport LastNewCall;

        SignaturePageLanguage _SelectedLanguage;

        private LanguagesDisclaimers _languageDisclaimer;
        private List<SignaturePageLanguage> _languages;
        #endregion

        /// <summary>
        /// Shown only when the request_receipt__v field exists on call2__v in the metadata.
        /// </summary>
        public bool ShowRequestReceipt
        {
            get
            {
                return _metadataProvider.GetObjectField("request_receipt__v", "call2__v", true) != null;
            }
        }

        /// <summary>
        /// MAccount.AccountNone acts as an empty ship-to location, so it is treated like null.
        /// </summary>
        public bool ShowShipToLocation
        {
            get
            {
                return VMCallReport.ShipToLocation != null && VMCallReport.ShipToLocation != MAccount.AccountNone;
            }
        }

        #region swap signee, ship to address support
        VMCallReport _newCall;
        /// <summary>
        /// The setter re-raises the properties that choose between NewCall and VMCallReport,
        /// because setting NewCall changes which call they read.
        /// </summary>
        public VMCallReport NewCall
        {
            get
            {
                return _newCall;
            }
            set
            {
                if (SetProperty(ref _newCall, value))
                {
                    RaisePropertyChanged("MatchedCallLocationAddress");
                    RaisePropertyChanged(nameof(ShowTDDDLocationDistributor));
                    RaisePropertyChanged(nameof(ShowBusinessLocation));
                    RaisePropertyChanged(nameof(ShowTDDDShipToAddressDistributor));
                }
            }
        }
        #endregion

        /// <summary>
        /// Each label below asks the message catalog for a key and category and falls back to the
        /// given English text.
        /// </summary>
        public string SignatureLanguageMessage
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_LANGUAGE_FILTER,
                    MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Language");
            }
        }

        public string ClearSignatureLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("CLEAR_SIGNATURE_BUTTON",
                    MessageCatalogConstants.MSG_CAT_EM, "Clear Signature");
            }
        }

        public string AcceptLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_TABLET_ACCEPT, MessageCatalogConstants.MSG_CAT_TABLET, "Accept");
            }
        }
        public string CancelLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
            }
        }

        public string SignLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_TABLET_SIGN, MessageCatalogConstants.MSG_CAT_TABLET, "Sign");
            }
        }

        public string SwapSigneeLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_TABLET_SWAP_SIGNEE, MessageCatalogConstants.MSG_CAT_TABLET, "Swap Signee");
            }
        }

        /// <summary>
        /// The disclaimer depends on the selected language, so changing the language refreshes it.
        /// </summary>
        public SignaturePageLanguage SelectedLanguage
        {
            get
            {
                return _SelectedLanguage;
            }
            set
            {
                if (SetProperty(ref _SelectedLanguage, value))
                {
                    RaisePropertyChanged(nameof(Disclaimer));
                }
            }
        }

        /// <summary>
        /// Fetched once from _languageDisclaimer and then cached; _languageDisclaimer is only
        /// created by the constructor that takes a call report.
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
        /// <summary>
        /// The language picker is shown only when the signature_page__v object exists and at least
        /// one language is available.
        /// </summary>
        public bool LanguageIconVisibility
        {
            get
            {
                return _metadataProvider.GetDescribeObjectResult("signature_page__v", null) != null
                    && Languages.Count > 0;
            }
        }
        #region Constructor Image Signature Page Swap
        public VMSignaturePage()
        { }
        /// <summary>
        /// The page type defaults to call acknowledgement and is changed to detail or sample from
        /// the call's signature type. The order of the init calls matters: initSignee must run
        /// before the disclaimer object is built because its id comes from the signee,
        /// initDisclaimer needs that object, and initLogoImage reads the sample list filled by
        /// InitSampleProductList.
        /// </summary>
        public VMSignaturePage(VMCallReport vmCallReport)
        {
            VMCallReport = vmCallReport;
            SignaturePageTypes signaturePageType = SignaturePageTypes.call_acknowledgement__v;
            if (VMCallReport.SignatureType == eCallSignatureType.DetailOnlySignature)
            {
                signaturePageType = SignaturePageTypes.call_detail__v;
            }
            else if (VMCallReport.SignatureType == eCallSignatureType.SampleSignature)
            {
                signaturePageType = SignaturePageTypes.call_sample__v;
            }
            InitSampleProductList();
            initDetailProducts();
            initSignee(VMCallReport);
            // The disclaimers are looked up for the signee's entity, or for the call's account
            // when no signee was found.
            string id = SelectedSignee != null ? SelectedSignee.Entity.id : VMCallReport.Account.id;
            _languageDisclaimer = new LanguagesDisclaimers(id, signaturePageType, false);
            initParentName();
            initAddresses(VMCallReport);
            initDisclaimer();
            initLogoImage();
            // A null call report gives false here.
            _requestReceiptInititalValue = VMCallReport?.RequestReceipt ?? false;
        }
        /// <summary>
        /// LogoImage is reset to null and the image list cleared first, so calling this again does
        /// not duplicate images and the later null check can tell that no saved image was matched.
        /// </summary>
        protected void initLogoImage()
        {
            LogoImage = null;
            _productImages.Clear();
            if (VMCallReport.SignatureType == eCallSignatureType.CallAcknowlegement)
            {
                // Acknowledgement pages show one graphic chosen by the user's application profile
                // name; when none is found, LogoImage becomes an empty string instead of null.
                string profileName = _metadataProvider.GetUserInfo()?.applicationProfile ?? string.Empty;
                MAttachment image = RepoAttachment.GetCallAcknowledgement(profileName);
                LogoImage = image?.ContentPath ?? string.Empty;
            }
            else if (VMCallReport.SignatureType == eCallSignatureType.SampleSignature || VMCallReport.SignatureType == eCallSignatureType.DetailOnlySignature)
            {
                // The set joins detail product ids with the parent product ids of the samples, so
                // a product that is both detailed and sampled is looked up only once.
                HashSet<string> productIds = new ();
                productIds.UnionWith(VMCallReport.CallDetails.Select(x => x.Product.id));
                productIds.UnionWith(_sampleList.Select(x => x.Product.Product.parent_product__v));
                // Newest attachments come first, so each product's images are added newest first.
                List<MAttachment> allAttachments = AttachmentAndContentDocumentUtil.GetSignatureGraphic(productIds).OrderByDescending(x => x.modified_date__v).ToList();

                foreach (string productId in productIds)
                {
                    foreach (MAttachment image in allAttachments.Where(x => x.ParentId == productId))
                    {
                        // Flash (.SWF) graphics are skipped, with the extension compared in upper
                        // case, while unnamed images are kept.
                        if (string.IsNullOrEmpty(image.name__v) || !image.name__v.ToUpper().EndsWith(".SWF"))
                        {
                            setImageName(image, RepoCallReports.GetCallProduct(productId));
                            _productImages.Add(image);
                        }
                    }
                }

                if (_productImages.Count > 0)
                {
                    // An image saved earlier on the call is reselected when its content path is
                    // still among the loaded images.
                    if (!string.IsNullOrEmpty(VMCallReport.Call.signature_page_image__v))
                    {
                        MAttachment attach = _productImages.FirstOrDefault(x => VMCallReport.Call.signature_page_image__v == x.ContentPath);
                        if (attach != null)
                        {
                            LogoImage = attach.ContentPath;
                        }
                    }

                    if (LogoImage == null)
                    {
                        //First product will be the default call image signature page
                        LogoImage = _productImages[0].ContentPath;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the image's display name to the product name, followed by the part of the file name
        /// after the prefix. For example, product "Alpha" and name "signature_graphic_Front.png"
        /// give "Alpha: Front". When product is null, the attachment is left unchanged.
        /// </summary>
        static private void setImageName(MAttachment attach, MProduct product)
        {
            if (product == null)
            {
                return;
            }

            attach.ProductName = product.name__v;
            // A null name gets no suffix, because initLogoImage lets unnamed images through.
            if (attach.name__v != null && attach.name__v.StartsWith("signature_graphic_", StringComparison.OrdinalIgnoreCase) && attach.name__v.Length > 18)
            {
                // The prefix has no dot, so any dot that is found is at index 18 or later and the
                // substring length is never negative.
                int indexpos = attach.name__v.LastIndexOf(".");
                if (indexpos != -1)
                {
                    attach.ProductName += ": " + attach.name__v.Substring(18, indexpos - 18);
                }
                else
                {
                    attach.ProductName += ": " + attach.name__v.Substring(18);
                }
            }
        }

        /// <summary>
        /// Reads the settings disclaimer key that matches the signature type, with an empty
        /// default; any other signature type leaves the text null.
        /// </summary>
        private void initDisclaimer()
        {
            string disclaimer = null;

            switch (VMCallReport.SignatureType)
            {
                case eCallSignatureType.SampleSignature:
                    disclaimer = TortenexSettings.GetTextWithDefault("disclaimer__v", string.Empty,
                        "tortenex_settings__v");
                    break;

                case eCallSignatureType.DetailOnlySignature:
                    disclaimer = TortenexSettings.GetTextWithDefault("disclaimer_detail_only__v", string.Empty,
                    "tortenex_settings__v");

                    break;

                case eCallSignatureType.CallAcknowlegement:
                    disclaimer = TortenexSettings.GetTextWithDefault("disclaimer_call_ack__v", string.Empty,
                    "tortenex_settings__v");
                    break;
            }
            _disclaimer = disclaimer;

            string defaultLanguageCode = _languageDisclaimer.GetDefaultDisclaimerLanguage();

            // The backing field is set directly, so no change notification is raised; the result
            // is null when no language has the default code.
            _SelectedLanguage = Languages.FirstOrDefault(x => x.LanguageCode == defaultLanguageCode);
        }

        #endregion

        /// <summary>
        /// The manufacturer label comes from the product__v manufacturer__v field; when that field
        /// is missing, the label stays null and InitSampleInfo does not set ManufacturedBy.
        /// </summary>
        private void InitSampleProductList()
        {
            string labelManufacturer = null;
            var fieldManufacture = _metadataProvider.GetObjectField("manufacturer__v", "product__v", true);
            if (fieldManufacture != null)
            {
                labelManufacturer = fieldManufacture.Label;
            }

            // Init Samples
            foreach (CallSample sample in VMCallReport.CallSamples)
            {
                // The unit of measure comes from the lot whose name matches the sample's lot,
                // taken from the matching sample product. When no sample product matches, UMText
                // is left as it was.
                CallProduct callProduct = VMCallReport.SampleProducts.FirstOrDefault(x => x.Product.id == sample.Product.Product.id);
                if (callProduct != null)
                {
                    MSampleLot lot = callProduct.Lots.FirstOrDefault(x => x.name__v == sample.Sample.lot__v);
                    if (lot != null && !string.IsNullOrEmpty(lot.u_m__v))
                    {
                        // The picklist label gets a trailing space so it can sit right before the
                        // quantity text.
                        sample.UMText = string.Format("{0} ", _metadataProvider.GetPicklistLabel(lot.u_m__v, ConstantsAPI.OBJ_SAMPLE_LOT, "u_m__v"));
                    }
                    else
                    {
                        sample.UMText = string.Empty;
                    }
                }
                // For example, a lot label "Lot" and lot "A12" give "(Lot:A12)".
                sample.LotText = string.Format("({0}:{1})", VMCallReport.MsgLotLabel, sample.Sample.lot__v);
                InitSampleInfo(labelManufacturer, sample, false);
                _sampleList.Add(sample);
            }

            // Init BRC
            foreach (var c in VMCallReport.CallBRCSamples)
            {
                _sampleList.Add(c);
                // BRC samples take their unit from the product's sample_u_m__v picklist, without a
                // trailing space, and get BRC-style distributor text.
                c.UMText = _metadataProvider.GetPicklistLabel(c.Product.Product.sample_u_m__v, "product__v", "sample_u_m__v");
                InitSampleInfo(labelManufacturer, c, true);
            }

            // Init Alt and HVPromotion
            foreach (var c in VMCallReport.CallAltSamples.Union<CallSample>(VMCallReport.CallHVPromotions))
            {
                _sampleList.Add(c);
                c.UMText = _metadataProvider.GetPicklistLabel(c.Product.Product.sample_u_m__v, "product__v", "sample_u_m__v");
            }
        }

        /// <summary>
        /// ManufacturedBy becomes the label followed by ": " and the picklist value, or the label
        /// followed by ": " alone when the product has no manufacturer. DistributedBy stays
        /// unchanged when there is no distributor name.
        /// </summary>
        private void InitSampleInfo(string manufacturer, CallSample item, bool isBrc)
        {
            //Manufacture
            if (manufacturer != null)
            {
                string productManufacturer = string.Empty;
                if (!string.IsNullOrEmpty(item.Product.Product.manufacturer__v))
                {
                    productManufacturer = _metadataProvider.GetPicklistLabel(item.Product.Product.manufacturer__v, "product__v", "manufacturer__v");
                }
                item.ManufacturedBy = manufacturer + ": " + productManufacturer;
            }


            // BRC samples name the product's own distributor, while other samples name the user's
            // company, and only when the call report asks for distributor text.
            if (isBrc)
            {
                if (!string.IsNullOrEmpty(item.Product.Product.distributor__v))
                {
                    item.DistributedBy = VMCallReport.MsgDistributedBy + ": " + item.Product.Product.distributor__v;
                }
            }
            else if (VMCallReport.ShowDistributedBy)
            {
                // Distributer
                string distributerName = _metadataProvider.GetUserCompanyName();
                if (!string.IsNullOrEmpty(distributerName))
                {
                    item.DistributedBy = VMCallReport.MsgDistributedBy + ": " + distributerName;
                }
            }
        }

        /// <summary>
        /// Joins the detail products' text with a comma and two spaces, for example "A,  B"; with
        /// no details the result is an empty string.
        /// </summary>
        private void initDetailProducts()
        {
            StringBuilder sb = new StringBuilder();
            foreach (CallDetail detail in VMCallReport.CallDetails)
            {
                if (sb.Length > 0)
                {
                    sb.Append(",  ");
                }
                sb.Append(detail.Product);
            }
            ProductDetails = sb.ToString();
        }

        /// <summary>
        /// Called by the constructor, by AfterSwap and by a successful ship-to swap, so the shown
        /// addresses always follow the call in use.
        /// </summary>
        private void initAddresses(VMCallReport callReport)
        {
            ShipToAddress = callReport.ShipToAddress;
            // With a real ship-to location, the license, DEA and CDS numbers are copied onto the
            // ship-to address from the sample receiver's address, unless that address is null or
            // AddressNone.
            if (callReport.ShipToLocation != null && callReport.ShipToLocation != MAccount.AccountNone)
            {
                MAddress addr = callReport.CallDataSamples.GetSampleReceiverAddress(callReport.SampleReceiver, callReport.ShipToAddress);
                if (addr != null && addr != MAddress.AddressNone)
                {
                    ShipToAddress.license__v = addr.license__v;
                    ShipToAddress.dea__v = addr.dea__v;
                    ShipToAddress.cds__v = addr.cds__v;
                }
            }
            CallAddress = callReport.CallAddress;
            ReceiverSampleAddr = callReport.ReceiverSampleAddr;
        }

        /// <summary>
        /// SelectedSignee is only assigned in the matching branches, so a call with no match keeps
        /// the previous signee and signee name.
        /// </summary>
        private void initSignee(VMCallReport callReport)
        {
            switch (callReport.SignatureType)
            {
                case eCallSignatureType.SampleSignature:
                    // When there is no sample receiver, the signee is the attendee whose account
                    // matches the first HV promotion sample, and that attendee is flagged as the
                    // signee.
                    if (callReport.SampleReceiver != null)
                    {
                        SelectedSignee = callReport.SampleReceiver;
                    }
                    else if (callReport.CallHVPromotions.Count > 0)
                    {
                        SelectedSignee = callReport.Attendees.FirstOrDefault(x => x.Entity.id == callReport.CallHVPromotions[0].Sample.account__v);
                        SelectedSignee.Signee = true;
                    }
                    break;

                case eCallSignatureType.DetailOnlySignature:
                case eCallSignatureType.CallAcknowlegement:
                    SelectedSignee = callReport.AvailableSignees.FirstOrDefault(x => x.Signee);
                    break;
            }
            if (SelectedSignee != null)
            {
                // Accounts use their own signee name format, and other entities use their display
                // name.
                if (SelectedSignee.IsAccount)
                {
                    SigneeName = (SelectedSignee.Entity as MAccount)?.GetSigneeName();
                }
                else
                {
                    SigneeName = SelectedSignee.DisplayName;
                }
            }
        }

        /// <summary>
        /// BusinessLocation is set only when the call location has an entity with a non-empty id,
        /// so it stays null otherwise.
        /// </summary>
        private void initParentName()
        {
            if (VMCallReport.CallLocation != null && VMCallReport.CallLocation.Entity != null && !string.IsNullOrEmpty(VMCallReport.CallLocation.Entity.id))
            {
                BusinessLocation = VMCallReport.CallLocation.DisplayName;
            }
        }

        /// <summary>
        /// When nothing is selected, the method returns without changing vm.Error. In child call
        /// mode, an attendee of the parent call who is already attending is handled on the parent:
        /// such an attendee either gets an error or is signed on a new child page, and in those
        /// cases no NewCall is built.
        /// </summary>
        internal void SwapSignee(VMSwapSignee vm)
        {
            if(vm.SelectedAccount == null)
            {
                return;
            }

            if (VMCallReport.IsChildCallMode)
            {
                VMCallEntity existingEntity = VMCallReport.ParentVM.Attendees.FirstOrDefault(x => x.Entity.id.Equals(vm.SelectedAccount.Account.id) && x.Attending);
                if (existingEntity != null)
                {
                    // An attendee with a remote signature pending or already received gets the
                    // "does not require a signature" message, with their display name put into
                    // {0}.
                    if (existingEntity.AsyncSignaturePending || existingEntity.AsyncSignatureReceived)
                    {
                        vm.Error = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_SWAP_EXISTING_ATTENDEE_ERROR,
                                                                               MessageCatalogConstants.MSG_CAT_CALLREPORT,
                                                                               "{0} does not require a signature", existingEntity.DisplayName);
                        return;
                    }
                    else if (existingEntity.EnableSign())
                    {
                        // A signable attendee gets a new child call, which keeps this call's
                        // return-to-parent behaviour. The current call is saved before navigating,
                        // and the new page keeps it in OriginalVMCallReport.
                        VMCallReport childVM = VMCallReport.ParentVM.CreateChildCallVM(existingEntity, true, true);
                        childVM.ReturnToParentcall = VMCallReport.ReturnToParentcall;
                        childVM.ReturnToParentCallAfterSign = VMCallReport.ReturnToParentCallAfterSign;

                        childVM.CommandName = KnownCommand.Sign;
                        if (childVM.ValidateCallSignable())
                        {
                            VMCallReport.DoSave(false);
                            childVM.NavigationService.Navigate("CallSignaturePage", new VMSignaturePage(childVM) { OriginalVMCallReport = VMCallReport });
                        }
                        else
                        {
                            vm.Error = childVM.RecordErrors[0];
                        }
                        return;
                    }
                    else
                    {
                        vm.Error = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_SWAP_EXISTING_ATTENDEE_ERROR,
                                                                           MessageCatalogConstants.MSG_CAT_CALLREPORT,
                                                                           "{0} does not require a signature", existingEntity.DisplayName);
                        return;
                    }
                }
            }

            // Otherwise a new call is built for the selected account and checked against the
            // current call; on failure the first record error is shown, and on success the error
            // is cleared.
            CreateNewCall(vm);
            if (!NewCall.ValidateSwapSignee(VMCallReport))
            {
                vm.Error = NewCall.RecordErrors.ElementAt(0);
                return;
            }

            vm.Error = string.Empty;
        }

        /// <summary>
        /// Applies a successful swap: the signee and addresses are taken from NewCall, so NewCall
        /// must already be set, and the TDDD and business location flags are re-raised.
        /// </summary>
        internal void AfterSwap()
        {
            initSignee(NewCall);
            initAddresses(NewCall);
            RaisePropertyChanged("MatchedCallLocationAddress");
            RaisePropertyChanged(nameof(ShowTDDDLocationDistributor));
            RaisePropertyChanged(nameof(ShowBusinessLocation));
            RaisePropertyChanged(nameof(ShowTDDDShipToAddressDistributor));
        }

        /// <summary>
        /// Builds NewCall as a clone of the current call record for the selected account, always as
        /// a sample signature. Person calls make the selected account the call's entity, while
        /// other calls keep the original entity and add the account as an attending attendee who
        /// receives the samples.
        /// </summary>
        private void CreateNewCall(VMSwapSignee vm)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            VMCallEntity selectedNewEntity = null;

            // The previous swap result is kept in LastNewCall before it is replaced.
            if(NewCall != null)
            {
                LastNewCall = NewCall;
            }

            if (VMCallReport.IsPersonCall())
            {
                if (!VMCallReport.IsChildCallMode)
                {
                    param.Add("account__v", vm.SelectedAccount.Account.id);
                    NewCall = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "call2__v", VMCallReport.Call.object_type__v, eObjectState.New, param) as VMCallReport;

                    NewCall.InitForSwapSignee();
                    NewCall.Call = VMCallReport.Call.Clone(null) as MCall;
                    NewCall.Call.account__v = vm.SelectedAccount.Account.id;
                    // NewCall.CallAddress is read here before the next line replaces it with the
                    // selected account's address.
                    NewCall.Call.parent_address__v = NewCall.CallAddress.id;
                    NewCall.CallAddress = vm.SelectedAccount.Address;
                    NewCall.SignatureType = eCallSignatureType.SampleSignature;
                    selectedNewEntity = new VMCallEntity(NewCall, vm.SelectedAccount.Account);

                    NewCall.SetEntityForSwapping(selectedNewEntity);
                }
                else
                {
                    // Child Call Mode
                    param.Add("account__v", vm.SelectedAccount.Account.id);
                    NewCall = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "call2__v", VMCallReport.Call.object_type__v, eObjectState.New, param) as VMCallReport;

                    NewCall.InitForSwapSignee();
                    NewCall.Call = VMCallReport.Call.Clone(null) as MCall;
                    NewCall.Call.account__v = vm.SelectedAccount.Account.id;
                    // In child call mode the call address shown on this page is kept, and the new
                    // call shares the parent view model.
                    NewCall.CallAddress = CallAddress;
                    NewCall.SignatureType = eCallSignatureType.SampleSignature;
                    NewCall.IsChildCallMode = true;
                    NewCall.ParentVM = VMCallReport.ParentVM;
                    selectedNewEntity = new VMCallEntity(NewCall, vm.SelectedAccount.Account, vm.SelectedAccount.ChildAccount);

                    NewCall.SetEntityForSwapping(selectedNewEntity);
                }

                // The call location is carried over, and the state distributor address is copied
                // only when that feature is on and the new call's state matches it.
                if (VMCallReport.CallLocation != null)
                {
                    VMCallEntity location = new VMCallEntity(NewCall, VMCallReport.CallLocation.Entity);
                    NewCall.Locations.Add(location);
                    NewCall.UpdateCallLocation(location, false);

                    if (VMCallReport.IsStateDistribAddrEnabled && NewCall.CallAddress.state_province__v == VMCallReport.StateDistribAddress.state_province__v)
                    {
                        NewCall.UpdateStateDistribAddress(VMCallReport.StateDistribAddress, true);
                    }
                }
            }
            else
            {
                // For non-person calls, the new call is opened for the current signee's entity,
                // not for the selected account.
                param.Add("account__v", SelectedSignee.Entity.id);
                NewCall = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "call2__v", VMCallReport.Call.object_type__v, eObjectState.New, param) as VMCallReport;

                NewCall.InitForSwapSignee();
                NewCall.Call = VMCallReport.Call.Clone(null) as MCall;
                NewCall.CallAddress = CallAddress;
                NewCall.SignatureType = eCallSignatureType.SampleSignature;
                NewCall.SetEntityForSwapping(new VMCallEntity(NewCall, VMCallReport.Entity.Entity));

                selectedNewEntity = new VMCallEntity(NewCall, vm.SelectedAccount.Account) { CanSample = true, Attending = true };
                NewCall.Attendees.Add(selectedNewEntity);
                selectedNewEntity.SampleReceiver = true;
            }

            NewCall.PostInitForSwap(VMCallReport);
            NewCall.CommandName = KnownCommand.Sign;
        }

        /// <summary>
        /// NewCall must already exist. The chosen address is applied and validated, where
        /// validateBRCOnly passes false as the second check flag. On failure, the address is marked
        /// disabled and the first error is shown, while NewCall keeps the rejected address.
        /// </summary>
        internal void SwapShipToAddress(View.Controls.Call.VMSelectShipTo vmShipTo, bool validateBRCOnly)
        {
            if (vmShipTo.SelectedAddress == null) 
            {
                return;
            }

            vmShipTo.Error = null;
            NewCall.ShipToAddress = vmShipTo.SelectedAddress;
            NewCall.InitShipToAddresses();

            if (!NewCall.ValidateSwapAddress(true, !validateBRCOnly))
            {
                vmShipTo.SelectedAddress.Disabled = true;
                vmShipTo.Error = NewCall.RecordErrors.ElementAt(0);
                return;
            }

            initAddresses(NewCall);
            RaisePropertyChanged(nameof(ShowTDDDShipToAddressDistributor));
        }

        /// <summary>
        /// Builds NewCall for the current signee as a sample signature, copying the four sample
        /// flags that InitLabels reads, the ship-to location and clones of the BRC and regular
        /// samples. Unlike the overload, it does not keep the previous NewCall in LastNewCall and
        /// does not call InitForSwapSignee or PostInitForSwap.
        /// </summary>
        internal void CreateNewCall()
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("account__v", SelectedSignee.Entity.id);
            NewCall = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "call2__v", VMCallReport.Call.object_type__v, eObjectState.New, param) as VMCallReport;
            NewCall.Call = VMCallReport.Call.Clone(null) as MCall;
            NewCall.CallAddress = CallAddress;
            NewCall.SignatureType = eCallSignatureType.SampleSignature;
            NewCall.Samples_sbl = VMCallReport.Samples_sbl;
            NewCall.Samples_npdma = VMCallReport.Samples_npdma;
            NewCall.Samples_nsl = VMCallReport.Samples_nsl;
            NewCall.Samples_nslns = VMCallReport.Samples_nslns;
            // Person calls keep the signee as the entity and carry over child call mode and the
            // call location; other calls add the signee as an attending attendee who receives the
            // samples.
            if (VMCallReport.IsPersonCall())
            {
                NewCall.IsChildCallModeForSwap = VMCallReport.IsChildCallMode;
                NewCall.SetEntityForSwapping(new VMCallEntity(NewCall, SelectedSignee.Entity));

                if (VMCallReport.IsChildCallMode)
                {
                    NewCall.IsChildCallMode = true;
                }

                if (VMCallReport.CallLocation != null)
                {
                    VMCallEntity location = new VMCallEntity(NewCall, VMCallReport.CallLocation.Entity);
                    NewCall.Locations.Add(location);
                    NewCall.UpdateCallLocation(location, false);

                    // The state distributor address is copied only when the feature is enabled and
                    // the call address is in the same state.
                    if (VMCallReport.IsStateDistribAddrEnabled && NewCall.CallAddress.state_province__v == VMCallReport.StateDistribAddress.state_province__v)
                    {
                        NewCall.UpdateStateDistribAddress(VMCallReport.StateDistribAddress, true);
                    }
                }
            }
            else
            {
                NewCall.SetEntityForSwapping(new VMCallEntity(NewCall, VMCallReport.Entity.Entity));
                VMCallEntity newEntity = new VMCallEntity(NewCall, SelectedSignee.Entity) { CanSample = true, Attending = true };
                NewCall.Attendees.Add(newEntity);
                newEntity.SampleReceiver = true;
            }
            NewCall.ShipToLocation = VMCallReport.ShipToLocation;

            // Samples are copied from clones of their records, so edits on NewCall's samples do
            // not reach the original sample records.
            foreach (CallSample callSample in VMCallReport.CallBRCSamples)
            {
                MCallSample newSample = callSample.Sample.Clone(null) as MCallSample;
                NewCall.CallBRCSamples.Add(VMCallReport.CreateCallSample(newSample, callSample.Product));
            }

            foreach (CallSample callSample in VMCallReport.CallSamples)
            {
                MCallSample newSample = callSample.Sample.Clone(null) as MCallSample;
                NewCall.CallSamples.Add(VMCallReport.CreateCallSample(newSample, callSample.Product));
            }
            NewCall.CommandName = KnownCommand.Sign;
        }

        #region SignatureView
        /// <summary>
        /// True when TDDD sample validation is required and checking the call samples against the
        /// matched call location address gives something other than NoValidation.
        /// </summary>
        public bool ShowTDDDLocationDistributor
        {
            get
            {
                VMCallReport call = NewCall == null ? VMCallReport : NewCall;

                return call.CallDataSamples.RequireValidateTDDDSamples(false) && call.CallDataSamples.ToValidateTDDDSamples(MatchedCallLocationAddress, call.CallSamples) != TDDDValidationEnum.NoValidation;
            }
        }
        public bool ShowBusinessLocation
        {
            get
            {
                return getShowBusinessLocation(NewCall == null ? VMCallReport : NewCall);
            }
        }
        /// <summary>
        /// Like the location check, but for BRC samples checked against the ship-to address of the
        /// call in use.
        /// </summary>
        public bool ShowTDDDShipToAddressDistributor
        {
            get
            {
                VMCallReport call = NewCall == null ? VMCallReport : NewCall;
                return call.CallDataSamples.RequireValidateTDDDBRCs() && call.CallDataSamples.ToValidateTDDDSamples(call.ShipToAddress, call.CallBRCSamples) != TDDDValidationEnum.NoValidation;
            }
        }
        #endregion
        bool _showLicense;
        public bool ShowLicense
        {
            get
            {
                return _showLicense;
            }
            set
            {
                // Each flag setter re-raises the combined line, label and value properties that
                // depend on it.
                if (SetProperty(ref _showLicense, value))
                {
                    RaisePropertyChanged("ShowLicenseLine");
                    RaisePropertyChanged("LicenseLineLabel");
                    RaisePropertyChanged("LicenseLineValueString");
                }
            }
        }
        bool _showStateDistributor;
        public bool ShowStateDistributor
        {
            get
            {
                return _showStateDistributor;
            }
            set
            {
                if (SetProperty(ref _showStateDistributor, value))
                {
                    RaisePropertyChanged("ShowLicenseLine");
                    RaisePropertyChanged("LicenseLineLabel");
                    RaisePropertyChanged("LicenseLineValueString");
                }
            }
        }
        public bool ShowLicenseLine
        {
            get
            {
                return ShowLicense || ShowStateDistributor;
            }
        }
        /// <summary>
        /// Labels are joined with " / "; with both flags on and default texts, the result is
        /// "License: / State Distributor #", and with neither it is an empty string.
        /// </summary>
        public string LicenseLineLabel
        {
            get
            {
                List<string> items = new List<string>();
                if (ShowLicense)
                {
                    items.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_LICENSE,
                        MessageCatalogConstants.MSG_CAT_TABLET, "License:", string.Empty));
                }
                if (ShowStateDistributor)
                {
                    items.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_STATE_DISTRIBUTOR,
                        MessageCatalogConstants.MSG_CAT_CALLREPORT, "State Distributor #"));
                }
                return string.Join(" / ", items);
            }
        }
        /// <summary>
        /// Values are joined in the same order as the labels, so each value lines up with its
        /// label.
        /// </summary>
        public string LicenseLineValueString
        {
            get
            {
                List<string> items = new List<string>();
                if (ShowLicense)
                {
                    items.Add(ReceiverSampleAddr.license__v);
                }
                if (ShowStateDistributor)
                {
                    items.Add(MatchedCallLocationAddress.state_distributor__v);
                }
                return string.Join(" / ", items);
            }
        }
        bool _showDea;
        public bool ShowDea
        {
            get
            {
                return _showDea;
            }
            set
            {
                if (SetProperty(ref _showDea, value))
                {
                    RaisePropertyChanged("ShowDeaCdsLine");
                    RaisePropertyChanged("DeaCdsLineLabel");
                    RaisePropertyChanged("DeaCdsValueString");
                }
            }
        }
        bool _showCds;
        public bool ShowCds
        {
            get
            {
                return _showCds;
            }
            set
            {
                if (SetProperty(ref _showCds, value))
                {
                    RaisePropertyChanged("ShowDeaCdsLine");
                    RaisePropertyChanged("DeaCdsLineLabel");
                    RaisePropertyChanged("DeaCdsValueString");
                }
            }
        }
        public bool ShowDeaCdsLine
        {
            get
            {
                return ShowDea || ShowCds;
            }
        }
        public string DeaCdsLineLabel
        {
            get
            {
                List<string> items = new List<string>();
                if (ShowDea)
                {
                    items.Add(MessageManager.getMessageCatalogWithDefault("DEA",
                        MessageCatalogConstants.MSG_CAT_TABLET, "DEA", string.Empty));
                }
                if (ShowCds)
                {
                    items.Add(MessageManager.getMessageCatalogWithDefault("CDS",
                        MessageCatalogConstants.MSG_CAT_TABLET, "CDS"));
                }
                return string.Join(" / ", items);
            }
        }
        public string DeaCdsValueString
        {
            get
            {
                List<string> items = new List<string>();
                if (ShowDea)
                {
                    items.Add(ReceiverSampleAddr.dea__v);
                }
                if (ShowCds)
                {
                    items.Add(ReceiverSampleAddr.cds__v);
                }
                return string.Join(" / ", items);
            }
        }
        bool _showShippingLicense;
        public bool ShowShippingLicense
        {
            get
            {
                return _showShippingLicense;
            }
            set
            {
                if (SetProperty(ref _showShippingLicense, value))
                {
                    RaisePropertyChanged("ShowShippingLine");
                    RaisePropertyChanged("ShippingLineLabel");
                    RaisePropertyChanged("ShippingLineValueString");
                }
            }
        }
        bool _showShipStateDistributor;
        public bool ShowShipStateDistributor
        {
            get
            {
                return _showShipStateDistributor;
            }
            set
            {
                if (SetProperty(ref _showShipStateDistributor, value))
                {
                    RaisePropertyChanged("ShowShippingLine");
                    RaisePropertyChanged("ShippingLineLabel");
                    RaisePropertyChanged("ShippingLineValueString");
                }
            }
        }
        /// <summary>
        /// Shipping lines also need the shipping column to be shown.
        /// </summary>
        public bool ShowShippingLine
        {
            get
            {
                return ShowShippingColumn && (ShowShippingLicense || ShowShipStateDistributor);
            }
        }
        public string ShippingLineLabel
        {
            get
            {
                List<string> items = new List<string>();
                if (ShowShippingLicense)
                {
                    items.Add(MessageManager.getMessageCatalogWithDefault("SHIP_TO_LICENSE",
                        MessageCatalogConstants.MSG_CAT_TABLET, "Ship To License", string.Empty));
                }
                if (ShowShipStateDistributor)
                {
                    items.Add(MessageManager.getMessageCatalogWithDefault("SHIP_TO_STATE_DISTRIBUTOR",
                        MessageCatalogConstants.MSG_CAT_CALLREPORT, "Ship State Distributor#"));
                }
                return string.Join(" / ", items);
            }
        }
        public string ShippingLineValueString
        {
            get
            {
                List<string> items = new List<string>();
                if (ShowShippingLicense)
                {
                    // Shipping values come from ShipToAddress, whose license, DEA and CDS numbers
                    // initAddresses may have copied from the sample receiver.
                    items.Add(ShipToAddress.license__v);
                }
                if (ShowShipStateDistributor)
                {
                    items.Add(ShipToAddress.state_distributor__v);
                }
                return string.Join(" / ", items);
            }
        }
        bool _showShipToDea;
        public bool ShowShipToDea
        {
            get
            {
                return _showShipToDea;
            }
            set
            {
                if (SetProperty(ref _showShipToDea, value))
                {
                    RaisePropertyChanged("ShowShipToDeaCdsLine");
                    RaisePropertyChanged("ShipToDeaCdsLineLabel");
                    RaisePropertyChanged("ShipToDeaCdsValueString");
                }
            }
        }
        bool _showShipToCds;
        public bool ShowShipToCds
        {
            get
            {
                return _showShipToCds;
            }
            set
            {
                if (SetProperty(ref _showShipToCds, value))
                {
                    RaisePropertyChanged("ShowShipToDeaCdsLine");
                    RaisePropertyChanged("ShipToDeaCdsLineLabel");
                    RaisePropertyChanged("ShipToDeaCdsValueString");
                }
            }
        }
        public bool ShowShipToDeaCdsLine
        {
            get
            {
                return ShowShippingColumn && (ShowShipToDea || ShowShipToCds);
            }
        }
        public string ShipToDeaCdsLineLabel
        {
            get
            {
                List<string> items = new List<string>();
                if (ShowShipToDea)
                {
                    items.Add(MessageManager.getMessageCatalogWithDefault("SHIP_TO_DEA",
                        MessageCatalogConstants.MSG_CAT_TABLET, "Ship To DEA#", string.Empty));
                }
                if (ShowShipToCds)
                {
                    items.Add(MessageManager.getMessageCatalogWithDefault("SHIP_TO_CDS",
                        MessageCatalogConstants.MSG_CAT_TABLET, "Ship To CDS#", string.Empty));
                }
                return string.Join(" / ", items);
            }
        }
        public string ShipToDeaCdsValueString
        {
            get
            {
                List<string> items = new List<string>();
                if (ShowShipToDea)
                {
                    items.Add(ShipToAddress.dea__v);
                }
                if (ShowShipToCds)
                {
                    items.Add(ShipToAddress.cds__v);
                }
                return string.Join(" / ", items);
            }
        }
        /// <summary>
        /// Shows the call2__v field label, or an empty string when the field is not in the
        /// metadata.
        /// </summary>
        public string CallAddressLabel
        {
            get
            {
                return _metadataProvider.GetObjectField("address__v", "call2__v", true)?.Label ?? string.Empty;
            }
        }
        public string ShippingAddressLabel
        {
            get
            {
                return _metadataProvider.GetObjectField("ship_to_address__v", "call2__v", true)?.Label ?? string.Empty;
            }
        }
        bool _showShippingColumn;
        public bool ShowShippingColumn
        {
            get
            {
                return _showShippingColumn;
            }
            set
            {
                // Only the two shipping line flags depend on the column; their labels and values
                // do not.
                if (SetProperty(ref _showShippingColumn, value))
                {
                    RaisePropertyChanged("ShowShippingLine");
                    RaisePropertyChanged("ShowShipToDeaCdsLine");
                }
            }
        }
        /// <summary>
        /// Sets every visibility flag from the call in use (NewCall when a swap exists) and from
        /// the addresses set by initAddresses, so it should run after those are current. Each flag
        /// also requires its field to exist in the metadata.
        /// </summary>
        public void InitLabels()
        {
            var callReport = NewCall ?? VMCallReport;
            // Any of these three sample kinds hides all license, DEA and CDS lines, for the call
            // and for shipping alike; the ship state distributor line is not affected.
            bool isStateLicenseOrNslnsSampleReceived = callReport.Samples_nsl || callReport.Samples_nslns || callReport.Samples_npdma;

            ShowLicense = _metadataProvider.GetObjectField("license__v", "call2__v", true) != null
                && !isStateLicenseOrNslnsSampleReceived
                && !string.IsNullOrEmpty(ReceiverSampleAddr?.license__v);

            ShowStateDistributor = _metadataProvider.GetFieldDefn("call2__v", "state_distributor__v", true) != null
                && !string.IsNullOrEmpty(MatchedCallLocationAddress?.state_distributor__v) &&
                ShowTDDDLocationDistributor;

            bool hasControlledCallSample = callReport.HasControlledCallSample();
            bool needsAddressMatchOnSample = callReport.NeedsAddressMatchOnSample();
            bool hasControlledCallBRCSample = callReport.HasControlledCallBRCSample();
            bool needsAddressMatchOnBRCSample = callReport.NeedsAddressMatchOnBRCSample(ShipToAddress);

            // DEA needs a controlled sample, while CDS also shows when the sample needs an address
            // match, but only if the receiver address has a CDS number.
            ShowDea = _metadataProvider.GetObjectField("dea__v", "call2__v", true) != null
                && !isStateLicenseOrNslnsSampleReceived
                && hasControlledCallSample;

            ShowCds = _metadataProvider.GetObjectField("cds__v", "call2__v", true) != null
                && !isStateLicenseOrNslnsSampleReceived
                && (hasControlledCallSample || needsAddressMatchOnSample)
                && ReceiverSampleAddr != null && !string.IsNullOrEmpty(ReceiverSampleAddr.cds__v);

            ShowShippingLicense = _metadataProvider.GetObjectField("ship_license__v", "call2__v", true) != null
                && !isStateLicenseOrNslnsSampleReceived;

            ShowShipStateDistributor = _metadataProvider.GetFieldDefn("call2__v", "ship_state_distributor__v", true) != null
                && ShowTDDDShipToAddressDistributor;

            // The ship-to DEA and CDS flags use the BRC sample checks and the ship-to address
            // instead of the call samples and the receiver address.
            ShowShipToDea = _metadataProvider.GetObjectField("ship_dea__v", "call2__v", true) != null
                && !isStateLicenseOrNslnsSampleReceived
                && hasControlledCallBRCSample;

            ShowShipToCds = _metadataProvider.GetObjectField("ship_cds__v", "call2__v", true) != null
                && !isStateLicenseOrNslnsSampleReceived
                && (hasControlledCallBRCSample || needsAddressMatchOnBRCSample)
                && !string.IsNullOrEmpty(ShipToAddress.cds__v);

            // These labels have no setter of their own, so they are raised here to pick up
            // metadata that may have changed.
            RaisePropertyChanged("CallAddressLabel");
            RaisePropertyChanged("ShippingAddressLabel");
        }

        /// <summary>
        /// Only writes RequestReceipt back when it differs from the value captured at construction.
        /// </summary>
        public void RestoreOriginalValues()
        {
            if (VMCallReport.RequestReceipt != _requestReceiptInititalValue)
            {
                VMCallReport.RequestReceipt = _requestReceiptInititalValue;
            }
        }

        /// <summary>
        /// Shows the business location when the My Schedule call location is enabled or the TDDD
        /// location check applies. The check uses MatchedCallLocationAddress, which picks NewCall
        /// or VMCallReport by itself whatever call is passed in.
        /// </summary>
        protected bool getShowBusinessLocation(VMCallReport call)
        {
            return call.EnableMyScheduleCallLocation || (call.CallDataSamples.RequireValidateTDDDSamples(false) && call.CallDataSamples.ToValidateTDDDSamples(MatchedCallLocationAddress, call.CallSamples) != TDDDValidationEnum.NoValidation);
        }
    }
}
