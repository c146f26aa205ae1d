/*
 * Drives the signature page for content acknowledgements: it shows one acknowledgement at a time
 * from a list, lets the user edit received quantities and receiver details, and checks the record
 * before signing. The two-argument constructor picks the current acknowledgement by a 1-based
 * index and then runs the init steps. Those steps default the received quantities, fill the
 * receiver name and title from the account, choose the disclaimer language and pick the logo image
 * from product attachments. Most visibility flags and labels come from field metadata, and
 * InitLabels fills them from the current acknowledgement. OpenNextAOC steps through the list by
 * building a new instance for the next index, and goes back after the last one.
 */
namespace SeltaVo.ViewModel.AOC
{
    using System;
    using System.Text;
    using System.Linq;
    using System.Collections.Generic;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Controls.Primitives;
    using Microsoft.UI.Xaml;
    using SeltaVo.Localization;
    using SeltaVo.Model;
    using SeltaVo.Settings;
    using SeltaVo.Utils;
    using SeltaVo.View.AOC;
    using SeltaVo.View.Controls;
    using SeltaVo.View.Controls.AOC;
    using SeltaVo.View.Utility;
    using CommunityToolkit.Mvvm.Input;
    using Tortenex.CrmDesktop.Common.Features;
    using Tortenex.CrmDesktop.Common.Interfaces.Core;
    using Tortenex.CrmDesktop.Common.Interfaces.Providers;
    using CommonServiceLocator;
    
    public class VMAOCSignature : TortenexObservableObject
    {
        #region fields

        /// <summary>
        /// Metadata source for field existence, editability, precision, labels and picklists; it is
        /// resolved from the service locator in both constructors.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider;

        /// <summary>
        /// A single flyout that is reused for every received-quantity edit; editRcvdQuantity
        /// replaces its content each time it opens.
        /// </summary>
        private Flyout _extCtrlNumberFlyout;
        /// <summary>
        /// Popup for editing the receiver; its Closed event is wired in the two-argument
        /// constructor so the displayed receiver name refreshes afterwards.
        /// </summary>
        private Popup _RcvdFlyout;
        /// <summary>
        /// 1-based position of the current acknowledgement in _vmAOCList; OpenNextAOC compares it
        /// against the list count.
        /// </summary>
        private int _index;
        private VMAOC _vmAOC;
        private IList<VMAOC> _vmAOCList;
        /// <summary>
        /// Message-catalog disclaimer, used only when no signature_page__v metadata is described.
        /// </summary>
        private string _disclaimer;
        private bool _requestReceipt;
        private string _logoImage;
        private string _signeeName;
        private string _countText;
        private bool _enableSignatureCapture;
        private SignaturePageLanguage _SelectedLanguage;
        /// <summary>
        /// Per-language disclaimer source for the account; only the two-argument constructor
        /// creates it, and Disclaimer, Languages and initDisclaimer rely on it.
        /// </summary>
        private LanguagesDisclaimers _languageDisclaimer;
        private List<SignaturePageLanguage> _languages;
        private List<MAttachment> _productImages;
        private bool _skipNavigationCheck;
        private bool _skipNavigationDateCheck;
        private bool _showOrderNumber;
        private string _orderNumberLabel;
        private bool _showShipLicense;
        private string _shipLicenseLabel;
        private bool _showShipDea;
        private string _shipDeaLabel;
        private bool _showShipDate;
        private string _shipDateLabel;
        private bool _showDeliveryDate;
        private string _deliveryDateLabel;
        private bool _showShipCds;
        private string _shipCdsLabel;
        private bool _showShipAddress;
        private string _shipAddressLabel;
        private bool _showShipStateDist;
        private string _shipStateDistLabel;
        private string _notReceivedLabel;
        private string _receivedByLabel;
        /// <summary>
        /// Combined with _enableSignatureCapture in EnableAction, so actions are enabled only when
        /// both are true.
        /// </summary>
        private bool _enableAction;

        #endregion

        /// <summary>
        /// Items of the current acknowledgement, filled once by initSampleProductList;
        /// initLogoImage reads their parent products.
        /// </summary>
        public List<VMAOCItem> ProductSampleList { get; }

        public VMAOC VMAOC
        {
            get { return _vmAOC; }
            set
            {
                // SetProperty returns true only on an actual change, so the derived receiver and
                // shipping texts are re-raised only when the acknowledgement is replaced.
                if (SetProperty(ref _vmAOC, value))
                {
                    RaisePropertyChanged(nameof(this.ReceiverName));
                    RaisePropertyChanged(nameof(AOCShipLocation));
                    RaisePropertyChanged(nameof(AOCShipAddressLine1));
                    RaisePropertyChanged(nameof(AOCShipAddressLine2));
                    RaisePropertyChanged(nameof(AOCShipAddressCityStateZip));
                    RaisePropertyChanged(nameof(ShipTime));
                    RaisePropertyChanged(nameof(DeliveryTime));
                }
            }
        }

        #region X26 Changes

        public IList<VMAOC> VMAOCList
        {
            get
            {
                return _vmAOCList;
            }
        }

        #endregion

        public string Disclaimer
        {
            // With signature_page__v metadata present, the text follows SelectedLanguage, and no
            // selected language gives an empty string; without that metadata it falls back to the
            // catalog text from initDisclaimer.
            get
            {
                // Check metadata record
                if (_metadataProvider.GetDescribeObjectResult("signature_page__v") != null)
                {
                    if (_SelectedLanguage != null)
                    {
                        return _languageDisclaimer.GetDisclaimerByLanguage(_SelectedLanguage.LanguageCode);
                    }
                    else
                    {
                        return string.Empty;
                    }
                }

                return _disclaimer;
            }
        }

        public bool RequestReceipt
        {
            get
            {
                return _requestReceipt;
            }
            set
            {
                SetProperty(ref _requestReceipt, value);
            }
        }

        public string SwapLanguageTitle
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TITLE_SWAP_DISCLAIMER_LANGUAGE, MessageCatalogConstants.MSG_CAT_COMMON, "Swap Language");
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

        public string ShipTime
        {
            get
            {
                // Returns an empty string when no ship date is set; otherwise it formats the date
                // with the app's localization culture.
                if (_vmAOC.AOC.ship_date__v.HasValue)
                {
                    return LocalizationUtils.DateToString(_vmAOC.AOC.ship_date__v.Value, LocalizationUtils.Culture);
                }
                return "";
            }
        }

        public string DeliveryTime
        {
            get
            {
                if (_vmAOC.AOC.delivery_date__v.HasValue)
                {
                    // Same rule as ShipTime: empty when no delivery date, otherwise a
                    // culture-formatted date.
                    return LocalizationUtils.DateToString(_vmAOC.AOC.delivery_date__v.Value, LocalizationUtils.Culture);
                }
                return "";
            }
        }

        public string ReceiverName
        {
            get
            {
                // X26 support for Received Title as Picklist in ACKL
                var nameBuilder = new StringBuilder();
                nameBuilder.Append(this.VMAOC.AOC.received_by__v);
                if (this.VMAOC.AOC.received_title__v != null && this.VMAOC.AOC.received_title__v.Length > 0)
                {
                    var picklistLabel = _metadataProvider.GetPicklistLabel(this.VMAOC.AOC.received_title__v, "account__v", "credentials__v");
                    if (!String.IsNullOrEmpty(picklistLabel))
                    {
                        nameBuilder.Append(", ").Append(picklistLabel);
                    }
                    else
                    {
                        nameBuilder.Append(", ").Append(this.VMAOC.AOC.received_title__v);
                    }
                }
                return nameBuilder.ToString();
            }
        }

        public string CountText
        {
            get
            {
                return _countText;
            }
            set
            {
                SetProperty(ref _countText, value);
            }
        }

        public bool ShowCount
        {
            get
            {
                // The counter is shown only when more than one acknowledgement is being signed in
                // sequence.
                return _vmAOCList.Count > 1;
            }
        }

        public bool EnableSignatureCapture
        {
            get
            {
                return _enableSignatureCapture;
            }
            set
            {
                // EnableAction depends on this flag, so a change here also notifies bindings of
                // EnableAction.
                if (SetProperty(ref _enableSignatureCapture, value))
                {
                    RaisePropertyChanged(nameof(EnableAction));
                }
            }
        }

        public SignaturePageLanguage SelectedLanguage
        {
            get
            {
                return _SelectedLanguage;
            }
            set
            {
                if (_SelectedLanguage != value)
                {
                    // Changing the language changes the disclaimer text, so bindings on Disclaimer
                    // are notified too.
                    if (SetProperty(ref _SelectedLanguage, value))
                    {
                        RaisePropertyChanged(nameof(Disclaimer));
                    }
                }
            }
        }

        public List<SignaturePageLanguage> Languages
        {
            get
            {
                // Loaded lazily on first read and cached; initDisclaimer reads it during
                // construction, so the list is fetched at that point.
                if (_languages == null)
                {
                    _languages = _languageDisclaimer.GetLanguages();
                }

                return _languages;
            }
        }

        public bool LanguageIconVisibility
        {
            get
            {
                // The language switcher appears only when signature-page metadata exists and at
                // least one disclaimer language is configured.
                return _metadataProvider.GetDescribeObjectResult("signature_page__v") != null && Languages.Count > 0;
            }
        }

        public string SignatureLanguageMessage
        {
            get
            {
                return CommonMessageManager.GetLanguageMessage();
            }
        }

        public string ClearSignatureLabel
        {
            get
            {
                return CommonMessageManager.GetButtonClearSignatureMessage();
            }
        }

        public string AcceptLabel
        {
            get
            {
                return TabletMessageManager.GetAcceptMessage();
            }
        }

        public string CancelLabel
        {
            get
            {
                return CommonMessageManager.GetCancelMessage();
            }
        }

        public string SignLabel
        {
            get
            {
                return TabletMessageManager.GetSignMessage();
            }
        }

        public List<MAttachment> ProductImages
        {
            get
            {
                return _productImages;
            }
        }

        public bool SkipNavigationCheck
        {
            get
            {
                return _skipNavigationCheck;
            }
            set
            {
                SetProperty(ref _skipNavigationCheck, value);
            }
        }

        public bool SkipNavigationDateCheck
        {
            get
            {
                return _skipNavigationDateCheck;
            }
            set
            {
                SetProperty(ref _skipNavigationDateCheck, value);
            }
        }

        public bool ShowOrderNumber
        {
            get
            {
                return _showOrderNumber;
            }
            set
            {
                SetProperty(ref _showOrderNumber, value);
            }
        }
        public string OrderNumberLabel
        {
            get
            {
                return _orderNumberLabel;
            }
            set
            {
                SetProperty(ref _orderNumberLabel, value);
            }
        }
        public bool ShowShipLicense
        {
            get
            {
                return _showShipLicense;
            }
            set
            {
                SetProperty(ref _showShipLicense, value);
            }
        }
        public string ShipLicenseLabel
        {
            get
            {
                return _shipLicenseLabel;
            }
            set
            {
                SetProperty(ref _shipLicenseLabel, value);
            }
        }
        public bool ShowShipDea
        {
            get
            {
                return _showShipDea;
            }
            set
            {
                SetProperty(ref _showShipDea, value);
            }
        }
        public string ShipDeaLabel
        {
            get
            {
                return _shipDeaLabel;
            }
            set
            {
                SetProperty(ref _shipDeaLabel, value);
            }
        }
        public bool ShowShipDate
        {
            get
            {
                return _showShipDate;
            }
            set
            {
                SetProperty(ref _showShipDate, value);
            }
        }
        public string ShipDateLabel
        {
            get
            {
                return _shipDateLabel;
            }
            set
            {
                SetProperty(ref _shipDateLabel, value);
            }
        }
        public bool ShowDeliveryDate
        {
            get
            {
                return _showDeliveryDate;
            }
            set
            {
                SetProperty(ref _showDeliveryDate, value);
            }
        }
        public string DeliveryDateLabel
        {
            get
            {
                return _deliveryDateLabel;
            }
            set
            {
                SetProperty(ref _deliveryDateLabel, value);
            }
        }

        public bool ShowShipCds
        {
            get
            {
                return _showShipCds;
            }
            set
            {
                SetProperty(ref _showShipCds, value);
            }
        }

        public string ShipCdsLabel
        {
            get
            {
                return _shipCdsLabel;
            }
            set
            {
                SetProperty(ref _shipCdsLabel, value);
            }
        }

        public bool ShowShipAddress
        {
            get
            {
                return _showShipAddress;
            }
            set
            {
                SetProperty(ref _showShipAddress, value);
            }
        }

        public string ShipAddressLabel
        {
            get
            {
                return _shipAddressLabel;
            }
            set
            {
                SetProperty(ref _shipAddressLabel, value);
            }
        }

        public bool ShowShipStateDist
        {
            get
            {
                return _showShipStateDist;
            }
            set
            {
                SetProperty(ref _showShipStateDist, value);
            }
        }

        public string ShipStateDistLabel
        {
            get
            {
                return _shipStateDistLabel;
            }
            set
            {
                SetProperty(ref _shipStateDistLabel, value);
            }
        }

        public string NotReceivedLabel
        {
            get
            {
                return _notReceivedLabel;
            }
            set
            {
                SetProperty(ref _notReceivedLabel, value);
            }
        }

        public string ReceivedByLabel
        {
            get
            {
                return _receivedByLabel;
            }
            set
            {
                SetProperty(ref _receivedByLabel, value);
            }
        }

        public RelayCommand Commandcancel__v
        {
            get
            {
                // Each read of a command property builds a new RelayCommand instance.
                return new RelayCommand(new Action(cancelAction));
            }
        }

        private void cancelAction()
        {
            // Leaves the page without saving anything from here, after clearing the title bar.
            TitlebarUtils.Clear();
            this.VMAOC.NavigationService.GoBack();
        }

        public RelayCommand<Microsoft.UI.Xaml.Controls.Button> CommandEditRcvdQuantity
        {
            get
            {
                return new RelayCommand<Microsoft.UI.Xaml.Controls.Button>(new Action<Microsoft.UI.Xaml.Controls.Button>(editRcvdQuantity));
            }
        }

        private void editRcvdQuantity(Microsoft.UI.Xaml.Controls.Button button)
        {
            // The button's DataContext must be the VMAOCItem row the user tapped; the keypad is
            // configured from that row's product and item.
            var param = button.DataContext as VMAOCItem;
            var extNumVm = new VMGeneralQuantityControl();
            var field = _metadataProvider.GetObjectField("received_quantity__v", "content_acknowledgement_item__v", true);
            // Digit limit comes from the received_quantity__v field precision, with 18 used when
            // the field is not described.
            extNumVm.MaxDigits = field == null ? 18 : field.Precision;

            // Products with a positive quantity per case get the case/box keypad; a missing or
            // zero value falls through to the plain integer keypad.
            if (param.Product.quantity_per_case__v.HasValue && param.Product.quantity_per_case__v.Value > 0)
            {
                extNumVm.KeypadType = View.Controls.ExtCtrNumber.ExtCtrNumberType.CaseBox;
                extNumVm.AllowNegativeNumber = false;
                extNumVm.LabelBox = param.AOCItem.u_m__v;
                extNumVm.LabelCase = MessageManager.getMessageCatalogWithDefault("CASE", "SAMPLES_MGMT", "Case");
                extNumVm.ValueNumber = param.AOCItem.received_quantity__v.HasValue ? param.AOCItem.received_quantity__v.Value : null;

                string quantityPerCase = MessageManager.getMessageCatalogWithDefault("QUANTITY_PER_CASE", "SAMPLES_MGMT", "({0} per case)");
                // With the default template and 12 per case this yields "(12 per case)".
                extNumVm.LabelCaseSecondary = String.Format(quantityPerCase, param.Product.quantity_per_case__v.Value);
                // The per-case multiplier is handed to the keypad as an int for its case-to-box
                // arithmetic.
                extNumVm.ValueBoxPerCase = Convert.ToInt32(param.Product.quantity_per_case__v.Value);
                extNumVm.CaseCalculatorText = MessageManager.getMessageCatalogWithDefault("CASE_CALCULATOR", "SAMPLES_MGMT", "Case Calculator"); ;
            }
            else
            {
                extNumVm.KeypadType = View.Controls.ExtCtrNumber.ExtCtrNumberType.Integer;
                extNumVm.AllowNegativeNumber = false;
                extNumVm.ValueNumber = param.AOCItem.received_quantity__v.HasValue ? param.AOCItem.received_quantity__v.Value : null;
            }

            // The item is passed as the control's parent view model so OnDoneClick can find which
            // row to update.
            var vm = new View.Controls.GeneralQuantityControl(extNumVm, param);
            // A handler is attached to each new control, and OnDoneClick casts the sender back to
            // that control.
            vm.OnDoneClicked += OnDoneClick;
            _extCtrlNumberFlyout.Content = vm;
            _extCtrlNumberFlyout.FlyoutPresenterStyle = Microsoft.UI.Xaml.Application.Current.Resources["SunriseFlyoutStyle"] as Microsoft.UI.Xaml.Style;
            _extCtrlNumberFlyout.Placement = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Right;
            _extCtrlNumberFlyout.ShowAt(button);
        }

        private void OnDoneClick(object sender, EventArgs e)
        {
            var ctrl = (sender as View.Controls.GeneralQuantityControl);
            var vm = ctrl.ParentVM as VMAOCItem;
            // Writes the keypad value back as an int into the item's received quantity, then
            // closes the shared flyout.
            vm.AOCItem.received_quantity__v = Convert.ToInt32(ctrl.NumberPad.ValueNumber);
            _extCtrlNumberFlyout.Hide();
        }

        public RelayCommand CommandEditRcvd
        {
            get
            {
                return new RelayCommand(new Action(EditRcvd));
            }
        }

        public void EditRcvd()
        {
            // The child view model receives this instance so its edits land on the current
            // acknowledgement.
            VMFlyoutReceiverEdit vmChildDetails = new VMFlyoutReceiverEdit(this);

            // The popup opens before its child control is assigned; the control takes the popup so
            // it can close it itself.
            _RcvdFlyout.IsOpen = true;
            EditReceiverCtrl ctrl = new EditReceiverCtrl(_RcvdFlyout);
            ctrl.SetDataContext(vmChildDetails);
            _RcvdFlyout.Child = ctrl;
        }

        internal void OpenNextAOC()
        {
            // _index is 1-based, so the next item is vmAOCs[_index] and the test is simply count
            // greater than index. With 3 records at index 2, it navigates to index 3; at index 3
            // it clears the title bar and goes back.
            if (_vmAOCList.Count > _index)
            {
                VMAOCSignature vm = new VMAOCSignature(_vmAOCList, _index + 1);
                // The next page is marked to skip its navigation check, as it is reached by
                // stepping through the sequence rather than by fresh navigation.
                vm.SkipNavigationCheck = true;
                VMAOC.NavigationService.Navigate(typeof(AOCSignaturePage), vm);
            }
            else
            {
                TitlebarUtils.Clear();
                this.VMAOC.NavigationService.GoBack();
            }
        }

        public VMAOCSignature()
        {
            // Parameterless setup: empty lists and no current acknowledgement or language source,
            // so the members that read them are not ready after this constructor.
            _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
            _extCtrlNumberFlyout = new Flyout { AreOpenCloseAnimationsEnabled = false };
            _RcvdFlyout = new Popup { XamlRoot = SeltaVo.App.XamlRoot };
            _index = 1;
            ProductSampleList = new List<VMAOCItem>();
            _vmAOCList = new List<VMAOC>();
            _productImages = new List<MAttachment>();
            _enableAction = true;
        }

        /// <summary>
        /// index is 1-based: index 1 selects vmAOCs[0]. The list is kept by reference, so later
        /// pages in the sequence share it.
        /// </summary>
        public VMAOCSignature(IList<VMAOC> vmAOCs, int index)
        {
            _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
            _extCtrlNumberFlyout = new Flyout { AreOpenCloseAnimationsEnabled = false };
            _RcvdFlyout = new Popup { XamlRoot = SeltaVo.App.XamlRoot };
            _index = 1;
            ProductSampleList = new List<VMAOCItem>();
            _vmAOCList = new List<VMAOC>();
            _productImages = new List<MAttachment>();
            _enableAction = true;

            // Replaces the empty list created just above with the caller's list.
            _vmAOCList = vmAOCs;

            VMAOC = vmAOCs[index - 1];

            RequestReceipt = VMAOC.AOC.request_receipt__v;

            // Must run before initDisclaimer, which reads Languages and the default language from
            // this object.
            _languageDisclaimer = new LanguagesDisclaimers(VMAOC.Account.id, SignaturePageTypes.content_acknowledgement__v, false);

            // Order matters here: the sample list must be filled before initLogoImage, which
            // collects parent products from it. The receiver defaults are written into the
            // acknowledgement record itself.
            initSampleProductList();
            initSignee();
            initReceiver();
            initDisclaimer();
            initLogoImage();

            if (vmAOCs.Count > 1)
            {
                // The catalog text is formatted with the 1-based position as argument 0 and the
                // total as argument 1.
                CountText = string.Format(MessageManager.getMessageCatalogWithDefault("OF", MessageCatalogConstants.MSG_CAT_COMMON, "of"), index, vmAOCs.Count);
            }
            else
            {
                CountText = string.Empty;
            }
            // Set only now; it stayed at 1 while the init steps ran.
            _index = index;
            _RcvdFlyout.Closed += _RcvdFlyout_Closed;
        }

        #region X26 Signatures

        /// <summary>
        /// Sets each info-card row's visibility and label from the content_acknowledgement__v field
        /// metadata. Some rows also require a value on the current record: DEA, delivery date, CDS
        /// and state distributor. It reads _vmAOC, so it needs an acknowledgement selected first.
        /// </summary>
        public void InitLabels()
        {
            var field = _metadataProvider.GetObjectField("order_id__v", "content_acknowledgement__v", true);
            ShowOrderNumber = field != null;
            // An undescribed field hides the row and leaves its label empty rather than null.
            OrderNumberLabel = field?.Label ?? String.Empty;

            field = _metadataProvider.GetObjectField("ship_license__v", "content_acknowledgement__v", true);
            ShowShipLicense = field != null;
            ShipLicenseLabel = field?.Label ?? String.Empty;

            field = _metadataProvider.GetObjectField("ship_dea__v", "content_acknowledgement__v", true);
            ShowShipDea = (field != null && _vmAOC.AOC.ship_dea__v.IsSomething());
            ShipDeaLabel = field?.Label ?? String.Empty;

            field = _metadataProvider.GetObjectField("ship_date__v", "content_acknowledgement__v", true);
            ShowShipDate = field != null;
            ShipDateLabel = field?.Label ?? String.Empty;

            field = _metadataProvider.GetObjectField("delivery_date__v", "content_acknowledgement__v", true);
            ShowDeliveryDate = field != null && _vmAOC.AOC.delivery_date__v != null;
            DeliveryDateLabel = field?.Label ?? String.Empty;

            field = _metadataProvider.GetObjectField("ship_cds__v", "content_acknowledgement__v", true);
            ShowShipCds = (field != null && _vmAOC.AOC.ship_cds__v.IsSomething());
            ShipCdsLabel = field?.Label ?? String.Empty;

            field = _metadataProvider.GetObjectField("ship_address__v", "content_acknowledgement__v", true);
            ShowShipAddress = field != null;
            ShipAddressLabel = field?.Label ?? String.Empty;

            field = _metadataProvider.GetObjectField("ship_state_distributor__v", "content_acknowledgement__v", true);
            ShowShipStateDist = (field != null && _vmAOC.AOC.ship_state_distributor__v.IsSomething());
            ShipStateDistLabel = field?.Label ?? String.Empty;

            // These two labels fall back to the given English text when the field has no label.
            NotReceivedLabel = _metadataProvider.GetObjectFieldLabel("not_received__v", "content_acknowledgement__v", "Not Received");
            ReceivedByLabel = _metadataProvider.GetObjectFieldLabel("received_by__v", "content_acknowledgement__v", "Received By");
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The receiver popup edits the record directly, so the composed name is re-raised when it
        /// closes.
        /// </summary>
        private void _RcvdFlyout_Closed(object sender, object e)
        {
            RaisePropertyChanged(nameof(this.ReceiverName));
        }

        private void initSignee()
        {
            if (VMAOC.Account != null)
            {
                // Only runs when an account is attached; otherwise SigneeName stays null.
                SigneeName = VMAOC.Account.GetSigneeName();
            }
        }

        /// <summary>
        /// The parameters are ordered middle, last, first. Each present part except the first one
        /// written gets a leading space. For example, first "Ann" and last "Lee" give "Ann Lee",
        /// and a last name matching the CJK pattern gives last name first, as "Lee Ann". A missing
        /// first name in Western order leaves the string starting with a space.
        /// </summary>
        private void SetAOCReceivedBy(String middleName, String lastName, String firstName)
        {
            string middleNameToAdd = string.IsNullOrEmpty(middleName) ? string.Empty : string.Format(" {0}", middleName);
            string lastNameToAdd = string.IsNullOrEmpty(lastName) ? string.Empty : string.Format(" {0}", lastName);
            string firstNameToAdd = string.IsNullOrEmpty(firstName) ? string.Empty : string.Format(" {0}", firstName);

            // if language is japanese or chinese
            if (!string.IsNullOrEmpty(lastName) && AppConst.CjkRegex.IsMatch(lastName))
            {
                VMAOC.AOC.received_by__v = lastName + middleNameToAdd + firstNameToAdd;
            }
            else
            {
                VMAOC.AOC.received_by__v = firstName + middleNameToAdd + lastNameToAdd;
            }
        }

        private void initReceiver()
        {
            if (VMAOC.Account != null)
            {
                // Defaults only empty values, so anything already on the record, from data or an
                // earlier edit, is kept.
                if (string.IsNullOrEmpty(VMAOC.AOC.received_title__v))
                {
                    VMAOC.AOC.received_title__v = VMAOC.Account.AccountCredentialsLabel;
                }

                // X20 R4.1 person first/middle/last name
                if (string.IsNullOrEmpty(VMAOC.AOC.received_by__v))
                {
                    // With separate first/last name fields editable, the full name is composed
                    // from the record's own name parts if any exist, else from the account's name
                    // parts; otherwise the account's name__v is used as a single value.
                    if (ShowReceivedByFirstLastNames)
                    {
                        if ((!string.IsNullOrEmpty(VMAOC.AOC.received_by_middle__v)) || (!string.IsNullOrEmpty(VMAOC.AOC.received_by_lastname__v)) || (!string.IsNullOrEmpty(VMAOC.AOC.received_by_firstname__v)))
                        {
                            SetAOCReceivedBy(VMAOC.AOC.received_by_middle__v, VMAOC.AOC.received_by_lastname__v, VMAOC.AOC.received_by_firstname__v);
                        }
                        else
                        {
                            SetAOCReceivedBy(VMAOC.Account.middle_name_cda__v, VMAOC.Account.last_name_cda__v, VMAOC.Account.first_name_cda__v);
                        }
                    }
                    else
                    {
                        VMAOC.AOC.received_by__v = VMAOC.Account.name__v;
                    }
                }

                // After the combined name is settled, each empty name part is filled from the
                // account so the split fields start populated.
                if (string.IsNullOrEmpty(VMAOC.AOC.received_by_firstname__v))
                {
                    VMAOC.AOC.received_by_firstname__v = VMAOC.Account.first_name_cda__v;
                }
                if (string.IsNullOrEmpty(VMAOC.AOC.received_by_middle__v))
                {
                    VMAOC.AOC.received_by_middle__v = VMAOC.Account.middle_name_cda__v;
                }
                if (string.IsNullOrEmpty(VMAOC.AOC.received_by_lastname__v))
                {
                    VMAOC.AOC.received_by_lastname__v = VMAOC.Account.last_name_cda__v;
                }
            }
        }

        private void initDisclaimer()
        {
            // Catalog disclaimer, used when signature-page metadata is absent; an empty string is
            // the default.
            _disclaimer = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_AOC_DISCLAIMER, MessageCatalogConstants.MSG_CAT_AOC, "");

            var defaultLanguageCode = _languageDisclaimer.GetDefaultDisclaimerLanguage();
            // Assigns the field directly, so no change is raised during construction; if the
            // default code matches no language this stays null and Disclaimer is empty.
            _SelectedLanguage = Languages.FirstOrDefault(x => x.LanguageCode == defaultLanguageCode);
        }

        private void initLogoImage()
        {
            // Resets the image and the list so the choice is rebuilt from the current items.
            LogoImage = null;
            _productImages.Clear();

            // use parent ids to look for attachment
            List<string> parentIds = new List<string>();

            // First, check if this ACO has any product AOCs, and get the parent product of each product
            foreach (VMAOCItem aocProduct in ProductSampleList)
            {
                string parentProductId = aocProduct.Product.parent_product__v;
                // Keeps parent ids distinct while preserving item order, which later sets the
                // order of _productImages.
                if (!parentIds.Contains(parentProductId))
                {
                    parentIds.Add(parentProductId);
                }
            }

            var attachments =
                AttachmentAndContentDocumentUtil.GetSignatureGraphic(parentIds).OrderByDescending(x => x.modified_date__v).ToList();
            foreach (String parentId in parentIds)
            {
                foreach (MAttachment attachment in attachments.Where(x => x.ParentId == parentId))
                {
                    // Attachments named with a .swf extension, in any case, are skipped; unnamed
                    // attachments are kept.
                    if (String.IsNullOrEmpty(attachment.name__v) || !attachment.name__v.ToUpper().EndsWith(".SWF"))
                    {
                        setImageName(attachment, Repository.RepoCallReports.GetCallProduct(parentId));
                        _productImages.Add(attachment);
                    }
                }
            }

            if (_productImages.Count > 0)
            {
                // If there's already an image specified for this AOC (e.g. data file), and we find it, use that
                if (!String.IsNullOrEmpty(VMAOC.AOC.signature_page_image__v))
                {
                    MAttachment match = _productImages.FirstOrDefault(x => VMAOC.AOC.signature_page_image__v == x.ContentPath);
                    if (match != null)
                    {
                        LogoImage = match.ContentPath;
                    }
                }
                // Otherwise, choose the most recently modifed
                if (LogoImage == null)
                {
                    // _productImages is grouped by parent in item order, so this is the newest
                    // image of the first parent that has any.
                    LogoImage = _productImages[0].ContentPath;
                }
            }
        }

        /**
          * Sets attachment ProductName to product name passed in, with additional parsing
          * for backwards compatibility with old SFA file structure.
          **/
        private static void setImageName(MAttachment attach, MProduct product)
        {
            // Without a product the attachment keeps its existing ProductName.
            if (product == null)
                return;
            attach.ProductName = product.name__v;

            // "signature_graphic_" is 18 characters, so the check requires something after the
            // prefix. For example, "signature_graphic_abc.png" gives "Name: abc": the text between
            // the prefix and the last dot is appended.
            if (attach.name__v != null && attach.name__v.StartsWith("signature_graphic_", StringComparison.OrdinalIgnoreCase)
                && attach.name__v.Length > 18)
            {
                // parse Base64 name from iPhone done prior to P2 2013R2 in order to have a decent descriptive name for the image
                int i = attach.name__v.LastIndexOf(".");
                if (i != -1)
                {
                    attach.ProductName = attach.ProductName + ": " + attach.name__v.Substring(18, i - 18);
                }
                else
                {
                    // Without a dot, everything after the prefix is appended.
                    attach.ProductName = attach.ProductName + ": " + attach.name__v.Substring(18);
                }
            }
        }

        private void initSampleProductList()
        {
            foreach (var aocItem in VMAOC.AOCItems)
            {
                // An unset received quantity defaults to the shipped quantity, so most items
                // already pass ValidateSigning's quantity check.
                if (!aocItem.AOCItem.received_quantity__v.HasValue)
                {
                    aocItem.AOCItem.received_quantity__v = aocItem.AOCItem.ship_quantity__v;
                }
                ProductSampleList.Add(aocItem);
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns false when a required receiver field is empty or any item lacks a received
        /// quantity. Which name fields are required depends on whether the split first/last name
        /// fields are shown; the title is required in both modes.
        /// </summary>
        internal bool ValidateSigning()
        {
            if (ShowReceivedByFirstLastNames)
            {
                if (string.IsNullOrEmpty(VMAOC.AOC.received_by_lastname__v) ||
                    string.IsNullOrEmpty(VMAOC.AOC.received_title__v) ||
                    string.IsNullOrEmpty(VMAOC.AOC.received_by_firstname__v))
                    return false;
            }
            else
            {
                if (string.IsNullOrEmpty(VMAOC.AOC.received_by__v) ||
                    string.IsNullOrEmpty(VMAOC.AOC.received_title__v))
                    return false;
            }

            bool rcvQtyFlag = false;
            // When the shipment is marked not received, item quantities are not checked.
            if (!VMAOC.AOC.not_received__v)
            {
                foreach (var item in VMAOC.AOCItems)
                {
                    if (!item.AOCItem.received_quantity__v.HasValue)
                    {
                        rcvQtyFlag = true;
                        break;
                    }
                }
            }

            if (rcvQtyFlag)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region X26 Receiver

        public bool ShowReceivedByField
        {
            get
            {
                global::Metadata.SeltaVo.Metadata.VaultObject.Field @field = _metadataProvider.GetObjectField("received_by__v", "content_acknowledgement__v", true);
                // The single combined name field is shown only when it is editable and the split
                // name fields are not in use.
                return @field != null && @field.Editable && !ShowReceivedByFirstLastNames;
            }
        }

        public bool ShowReceivedByFirstName
        {
            get
            {
                global::Metadata.SeltaVo.Metadata.VaultObject.Field @field = _metadataProvider.GetObjectField("received_by_firstname__v", "content_acknowledgement__v", true);
                return @field != null && @field.Editable;
            }
        }

        public bool ShowReceivedByLastName
        {
            get
            {
                global::Metadata.SeltaVo.Metadata.VaultObject.Field @field = _metadataProvider.GetObjectField("received_by_lastname__v", "content_acknowledgement__v", true);
                return @field != null && @field.Editable;
            }
        }

        public bool ShowReceivedByFirstLastNames
        {
            get
            {
                // Split-name mode needs both the first and the last name fields to be described
                // and editable.
                return ShowReceivedByFirstName && ShowReceivedByLastName;
            }
        }

        public bool ShowReceivedByMiddleName
        {
            get
            {
                global::Metadata.SeltaVo.Metadata.VaultObject.Field @field = _metadataProvider.GetObjectField("received_by_middle__v", "content_acknowledgement__v", true);
                // The middle name is shown only in split-name mode, and only when its own field is
                // editable.
                return @field != null && @field.Editable && ShowReceivedByFirstLastNames;
            }
        }
        #endregion

        #region X26 Info Card

        public string AOCShipToAddress
        {
            get
            {
                // Null-safe: no acknowledgement gives an empty string instead of an exception.
                if (VMAOC?.AOC == null)
                    return String.Empty;

                var cityState = String.Join(" ", (new List<String> { VMAOC.AOC.ship_city__v, VMAOC.AOC.ship_state__v, VMAOC.AOC.ship_zip__v })
                    .Where(x => x.IsSomething()));

                return String.Join(", ", (new List<String> { VMAOC.AOC.ship_address_line_1__v, VMAOC.AOC.ship_address_line_2__v, cityState })
                    .Where(x => x.IsSomething()));
            }
        }

        public string AOCShipLocation
        {
            get
            {
                if (VMAOC == null || VMAOC.AOC == null)
                {
                    return String.Empty;
                }
                else
                {
                    if (String.IsNullOrEmpty(VMAOC.AOC.ship_location__v))
                    {
                        return String.Empty;
                    }
                    else
                    {
                        return VMAOC.AOC.ship_location__v;
                    }
                }
            }
        }

        public string AOCShipAddressLine1
        {
            get
            {
                if (VMAOC == null || VMAOC.AOC == null)
                {
                    return String.Empty;
                }
                else
                {
                    if (String.IsNullOrEmpty(VMAOC.AOC.ship_address_line_1__v))
                    {
                        return String.Empty;
                    }
                    else
                    {
                        return VMAOC.AOC.ship_address_line_1__v;
                    }
                }
            }
        }

        public string AOCShipAddressLine2
        {
            get
            {
                if (VMAOC == null || VMAOC.AOC == null)
                {
                    return String.Empty;
                }
                else
                {
                    if (String.IsNullOrEmpty(VMAOC.AOC.ship_address_line_2__v))
                    {
                        return String.Empty;
                    }
                    else
                    {
                        return VMAOC.AOC.ship_address_line_2__v;
                    }
                }
            }
        }

        public string AOCShipAddressCityStateZip
        {
            get
            {
                if (VMAOC == null || VMAOC.AOC == null)
                {
                    return String.Empty;
                }
                else
                {
                    // Unlike AOCShipToAddress, the parts here are separated by ", ", and only when
                    // something precedes them. City "X" with zip "9" and no state gives "X, 9".
                    string cityStateZip = string.Empty;
                    if (!String.IsNullOrEmpty(VMAOC.AOC.ship_city__v))
                    {
                        cityStateZip = cityStateZip + VMAOC.AOC.ship_city__v;
                    }
                    if (!String.IsNullOrEmpty(VMAOC.AOC.ship_state__v))
                    {
                        cityStateZip = cityStateZip + (String.IsNullOrEmpty(cityStateZip) ? "" : ", ") + VMAOC.AOC.ship_state__v;
                    }
                    if (!String.IsNullOrEmpty(VMAOC.AOC.ship_zip__v))
                    {
                        cityStateZip = cityStateZip + (String.IsNullOrEmpty(cityStateZip) ? "" : ", ") + VMAOC.AOC.ship_zip__v;
                    }
                    return cityStateZip;
                }
            }
        }

        public bool EnableAction
        {
            get
            {
                // True only when actions are allowed and signature capture is enabled.
                return _enableAction && _enableSignatureCapture;
            }
            set
            {
                SetProperty(ref _enableAction, value);
            }
        }
        #endregion
    }
}
