/*
 * Holds the state of an order-management view model: the order itself, its inventory monitoring
 * records, the pricing and delivery rules that apply to it, catalog and address data, and the
 * bindable collections of order lines, warnings and reports. The constructor registers a long list
 * of field names in CloneIgnoreFields and then merges in the call-report keep and ignore lists, so
 * cloning an order leaves out catalog data, rules, commands and selection state. Property setters
 * raise change notifications only when the value actually changes. The one exception is
 * Recalculate, which re-evaluates payment-option visibility on every set. That update is pushed
 * down to each order line, brand discount and group discount.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.OrderManagement;
using SeltaVo.ViewModel.Email;
using SeltaVo.ViewModel.MyInsights;
using SeltaVo.ViewModel.OrderManagement.OrderLine;

namespace SeltaVo.ViewModel.OrderManagement
{
    public partial class VMOrder : VMBase, IEmailReceiptVM
    {
        private bool _orderPropertyEventHandled;

        /// <summary>
        /// Format string whose {0} placeholder is filled by string formatting before display. The
        /// message blocks submitting or signing until the related inventory monitoring record is
        /// submitted.
        /// </summary>
        public const string OM_IM_NEED_SUBMIT_DEFAULT = "The related Inventory Monitoring {0} must be submitted before this order may be submitted or signed";

        private MOrder _order;

        /// <summary>
        /// Read-only outside this type through LastInvMon, and listed in the clone ignore list, so
        /// a cloned view model does not carry it.
        /// </summary>
        private MInventoryMonitoring _imMon;

        /// <summary>
        /// Exposed as InvMonForPricingRules and kept separate from _imMon, so the record used for
        /// pricing rules can differ from the latest monitoring record.
        /// </summary>
        private MInventoryMonitoring _imMonRules;

        /// <summary>
        /// Backing value for Recalculate. Changing it also drives the ShowPaymentOptions and
        /// AllowPaymentTextEdit notifications.
        /// </summary>
        private bool _recalculate;

        private string _linesLabel;

        private bool _showReportsTab;

        private string _reportsLabel;

        private string _reportsError;

        private bool _isProductSelectorChecked;

        private string _msgLinesLabel;

        private VMOrderXPage _vmOrderXPage;

        private OrderReport _selectedReport;

        private VMSmartEditWarning _vmSmartEdit;

        private MObjectType _orderType;

        /// <summary>
        /// Smart-edit state is held in plain internal fields with no change notification, so
        /// bindings never observe these flags or messages directly.
        /// </summary>
        internal MObjectType OrderLineRecordType;
        internal bool DeleteLinesOnly;
        public bool SmartEditRecordTypeChanged;
        internal bool SmartEditCampaignChanged;
        internal bool SmartEditContractChanged;
        internal string MsgProductAdded;
        internal string MsgProductRemoved;
        internal string MsgOMContractChanged;
        internal string MsgOMCampaignChanged;

        private RelayCommand _accountChangedCommand;

        private RelayCommand _recordTypeChangedCommand;

        private TouchEntryMode _touchEntryMode;

        private MAddress _billingAddress;

        private bool _useCustomShipAddress;

        private bool _origVMShipReq;

        private bool _useCustomBillAddress;

        private bool _origVMBillReq;

        /// <summary>
        /// Limit rules come in pairs: one for the whole order and one per delivery. There are pairs
        /// for quantity, list amount and net amount, and every one of the six is excluded from
        /// cloning.
        /// </summary>
        private OrderRule _qtyLimit;
        private OrderRule _deliveryQtyLimit;
        private OrderRule _listAmtLimit;
        private OrderRule _deliveryListAmtLimit;
        private OrderRule _netAmtLimit;
        private OrderRule _deliveryNetAmtLimit;

        private bool _discountOverLimit;

        private string _discountOverLimitMsg;

        private bool _showPaymentOptions;

        private bool _allowPaymentTextEdit;

        /// <summary>
        /// Public field that starts false; being a field, setting it raises no property-changed
        /// event.
        /// </summary>
        public bool ForSign = false;

        private LanguagesDisclaimers _languageDisclaimer;

        private List<SignaturePageLanguage> _languages;

        // Disclaimers and signature page language
        private SignaturePageLanguage _selectedLanguage;

        private string _logoImage;

        private bool _showRequestReceipt;

        private string _companyName;

        private string _rawSignature;

        private RelayCommand _acceptSignatureCommand;

        private RelayCommand _cancelSignatureCommand;

        private VMOrderLine _selectedLine;

        private VMOrderLine _rlSelectedLine;

        private OrderProduct _selectedProduct;

        private VMOrderLine _selectedProductLine;

        private bool _areLinesExpanded;

        private string _productFilterId;

        /// <summary>
        /// Nullable on purpose, so the initial null is a third state distinct from an explicit
        /// false.
        /// </summary>
        private bool? _enhancedBundleSupported = null;

        private RelayCommand _commandSign;

        private bool _goToSignaturePage;

        private bool _saveCalledFromSubmit;

        private RelayCommand _commandVoid;

        private RelayCommand _commandMemorySave;

        private RelayCommand<VMOrderLine> _commandDeleteLine;
        
        private RelayCommand _commandSplit;

        private RelayCommand _commandSaveDeliveryOrders;

        /// <summary>
        /// Each of these change-in-progress flags is a bare internal field, readable and writable
        /// from other code in the assembly. None of them raises a notification when it flips.
        /// </summary>
        internal bool WholeSalerChangeInProgress;
        internal bool ContractChangeInProgress;
        internal bool DateChangeInProgress;
        internal bool CampaignChangeInProgress;
        internal bool RecordTypeChangeInProgress;
        internal bool SmartEditInProgress;
        internal bool CurrencyChangeInProgress;
        internal bool AccountChangeInProgress;
        internal bool AssortmentChangeInProgress;

        private InMemoryDataService _memoryService;

        private bool _inValidation;

        private ScrollableDialogBox _noProductWarning;

        private bool _autoAddExecuted;

        private bool _accountGroupChanged;

        private bool _initializedOverlay;

        private List<MOrder> _deliveryOrders;

        private bool _enableSplit;

        private bool _inOldSplit;

        private bool _unlockDeliveryOrders;

        private RelayCommand _showManageEmailPopupCommand;

        private RelayCommand<EmailInfo> _emailSelectedCommand;

        private RelayCommand<FrameworkElement> _showEmailFlyout;

        private FrameworkElement _receiptSelection;

        private EmailInfo _selectedEmailInfo;

        private const string SELECTED_EMAIL_INFO_PARAM = "SelectedEmailInfo";

        private bool _reloadEntryButtons;

        private bool _displayProductEntryPanel;

        private RelayCommand _oldSplitDatesCancelCommand;

        private RelayCommand _oldSplitDatesSaveCommand;

        private bool _showSplitDatesControl;
        private RelayCommand _addOldSplitDateCommand;
        private RelayCommand _oldSplitShowSplitDatesCommand;
        private RelayCommand<DeliveryDate> _oldSplitRemoveDateCommand;
        private RelayCommand _dateFlyoutClosed;
        private RelayCommand _oldSplitPageCancelCommand;

        private List<OrderRule> _orderDeliveryWindowRule;

        private OrderRule _orderDeliveryMinWindowRule;

        private int _numberOfDeliveries;

        private string _labelDate;

        private string _labelShipTo;

        private bool _oldSplitAddedFirstDate;

        /// <summary>
        /// Both field initializers run before the constructor body, so ServiceLocator.Current must
        /// already be configured when any VMOrder is created.
        /// </summary>
        private readonly IAuthProvider _authProvider = ServiceLocator.Current.GetInstance<IAuthProvider>();
        private readonly IMetadataDbService _metadataDbService = ServiceLocator.Current.GetInstance<IMetadataDbService>();

        /// <summary>
        /// Get-only and initialized once, so the collection instance never changes. Views bound to
        /// it stay attached while only its contents are replaced.
        /// </summary>
        public ObservableCollection<VMOrderLine> FilteredLines { get; } = [];

        /// <summary>
        /// Holds mixed item types under TortenexObservableObject, so line and non-line entries can
        /// share one display list.
        /// </summary>
        public BatchObservableCollection<TortenexObservableObject> DisplayLines { get; } = [];

        public ObservableCollection<VMOrderLine> OrderLines { get; } = [];

        /// <summary>
        /// Unlike the other line collections it has a private setter, so code inside this class can
        /// swap the whole instance. When it does, bindings must be re-notified.
        /// </summary>
        public ObservableCollection<VMBundlePackOrderLine> BundlePackLines { get; private set; } = [];

        /// <summary>
        /// Backing set for OldTotalOrderRules. Only reference changes to it raise a notification.
        /// </summary>
        private HashSet<OrderRule> _oldTotalOrderRules = [];

        /// <summary>
        /// Keyed by delivery date. Each date maps to the distinct set of rules whose limits
        /// produced a warning for that delivery.
        /// </summary>
        public Dictionary<DateTime, HashSet<OrderRule>> OrderDeliveryLimitWarning { get; } = [];

        public ObservableCollection<string> DeliveryWarnings { get; } = [];

        public ObservableCollection<string> DeliveryRecordErrors { get; set; } = [];

        public ObservableCollection<OrderReport> OrderReports { get; } = [];

        private readonly List<MContractLine> _validContractLines = [];

        public List<MObjectType> OrderTypes { get; } = [];

        internal HashSet<MProduct> SmartEditRemovedProducts = [];

        internal HashSet<MProduct> SmartEditAddedProducts = [];

        /// <summary>
        /// Starts at the CampaignNone sentinel rather than null. Code reading the selection without
        /// a null check works before any campaign is chosen.
        /// </summary>
        private MOrderCampaign _orderCampaign = MOrderCampaign.CampaignNone;

        public ObservableCollection<MOrderCampaign> OrderCampaigns { get; private set; } = [];

        /// <summary>
        /// Same sentinel pattern as the campaign: ContractNone stands in until a real contract is
        /// picked.
        /// </summary>
        private MContract _orderContract = MContract.ContractNone;

        public ObservableCollection<MContract> OrderContracts { get; } = [];

        public List<MAccount> WholeSalers { get; } = [];

        public ObservableCollection<MAccountPartner> ActivePriceBooks { get; } = [];

        /// <summary>
        /// The price book defaults to the AccountAll sentinel, while the payer, delivery address
        /// and wholesaler partners below default to AccountNone.
        /// </summary>
        private MAccountPartner _priceBook = MAccountPartner.AccountAll;

        /// <summary>
        /// Keyed by string, mapping each key to the partner price books that belong to it.
        /// </summary>
        private readonly Dictionary<string, List<MAccountPartner>> _wholesalerPriceBooks = [];

        private MAccountPartner _apPayer = MAccountPartner.AccountNone;

        private MAccountPartner _apDeliveryAddress = MAccountPartner.AccountNone;

        private MAccountPartner _apWholesaler = MAccountPartner.AccountNone;

        public ObservableCollection<MAddress> BillingAddresses { get; } = [];

        public ObservableCollection<MAddress> ShipAddresses { get; } = [];

        private MAddress _shipAddress;

        /// <summary>
        /// Custom addresses start as objects with an empty id instead of null, so members can be
        /// set on them without allocating first.
        /// </summary>
        private MAddress _customBillAddress = new MAddress { id = string.Empty};

        private MAddress _customShipAddress = new MAddress { id = string.Empty };

        /// <summary>
        /// Catalog products keyed by string id. Like the other catalog collections it is excluded
        /// from cloning.
        /// </summary>
        public Dictionary<string, OrderProduct> Products { get; } = [];

        public List<GroupProduct> GroupProducts { get; } = [];

        public List<BundleGroup> Bundles { get; } = [];

        public List<MProduct> BrandProducts { get; } = [];

        public List<OrderProduct> OrderCatalog { get; } = [];

        internal List<OrderBrand> BrandDiscounts { get; } = [];

        internal Dictionary<string, OrderGroup> GroupDiscounts { get; } = [];

        internal HashSet<OrderRule> CrossProductLimitRules { get; } = [];

        internal List<Tuple<DateTime, OrderRule>> DeliveryMinimumDays { get; } = [];

        internal Dictionary<DateTime, HashSet<OrderRule>> DeliveryOrderWindow { get; } = [];

        internal List<PaymentOption> TortenexPaymentValues = [];

        internal HashSet<OrderRule> PaymentTerms { get; } = [];

        private ObservableCollection<ProductViewGroup> _productViewGroups = [];

        internal HashSet<OrderRule> CrossProductRebates = [];

        internal HashSet<OrderRule> ChainRulesForSuggestion = [];

        internal HashSet<OrderRule> ApplicableChainRules = [];

        public ObservableCollection<string> Warnings { get; } = [];

        /// <summary>
        /// Starts as an empty string, so comparisons against the original status never see null.
        /// </summary>
        private string _orignalStatus = string.Empty;

        public List<OrderAssortment> Assortments { get; } = [];

        public ObservableCollection<OrderAssortment> ActiveAssortments { get; } = [];

        /// <summary>
        /// Defaults to the AssortmentNone sentinel so an assortment selection always exists.
        /// </summary>
        private OrderAssortment _selectedAssortment = OrderAssortment.AssortmentNone;

        /// <summary>
        /// Created once with IsBound set, and reused for bundle warnings instead of being rebuilt
        /// each time.
        /// </summary>
        private readonly VMWarningPopup _bundleWarning = new() { IsBound = true };

        internal HashSet<string> AddedProducts { get; } = [];

        public ObservableCollection<DeliveryDate> DeliveryDates { get; } = [];

        /// <summary>
        /// Read-only set of strings, so each value is recorded at most once.
        /// </summary>
        private readonly HashSet<string> _deliveryskipMe = [];

        private ObservableCollection<DeliveryDate> _oldSplitDeliveryDates = [];

        public VMOrder()
        {
            MaxDiscountOverride = 1;

            // Names identify fields by their type, and auto-properties are listed by their
            // backing-field names. Entries prefixed with VMOrderLine cover the line view models as
            // well as the order.
            string[] ignoredFields =
            {
                "VMOrder._memoryService",
                "VMOrder.<Products>k__BackingField",
                "VMOrder.<GroupProducts>k__BackingField",
                "VMOrder.<Bundles>k__BackingField",
                "VMOrder.<Rules>k__BackingField",
                "VMOrder.<GroupDiscounts>k__BackingField",
                "VMOrder.<Assortments>k__BackingField",
                "VMOrder.<BrandProducts>k__BackingField",
                "VMOrder.<OrderCatalog>k__BackingField",
                "VMOrder.<ProductSearch>k__BackingField",
                "VMOrder.<ActiveAssortments>k__BackingField",
                "VMOrder.<Account>k__BackingField",
                "VMOrder.<OrderContracts>k__BackingField",
                "VMOrder.<OrderTypes>k__BackingField",
                "VMOrder.<WholeSalers>k__BackingField",
                "VMOrder._wholesalerPriceBooks",
                "VMOrder.<BrandDiscounts>k__BackingField",
                "VMOrder.TortenexPaymentValues",
                "VMOrder.<PaymentTerms>k__BackingField",
                "VMOrder.<ActiveAssortments>k__BackingField",
                "VMOrder.<FilteredLines>k__BackingField",
                "VMOrder.<DisplayLines>k__BackingField",
                "VMOrder.<BundlePackLines>k__BackingField",
                "VMOrder.<OrderReports>k__BackingField",
                "VMOrder.<OrderCampaigns>k__BackingField",
                "VMOrder.<ActivePriceBooks>k__BackingField",
                "VMOrder.<BillingAddresses>k__BackingField",
                "VMOrder.<ShipAddresses>k__BackingField",
                "VMOrder.<PaymentOptions>k__BackingField",
                "VMOrder._imMon",
                "VMOrder._imMonRules",
                "VMOrder._oldTotalOrderRules",
                "VMOrder.<OrderDeliveryLimitWarning>.k__BackingField",
                "VMOrder.<DeliveryWarnings>.k__BackingField",
                "VMOrder._vmOrderXPage",
                "VMOrder._selectedReport",
                "VMOrder._validContractLines",
                "VMOrder.<RelatedlistSortCmdParam>.k__BackingField",
                "VMOrder._vmSmartEdit",
                "VMOrder._orderCampaign",
                "VMOrder._orderContract",
                "VMOrder._priceBook",
                "VMOrder._apPayer",
                "VMOrder._apDeliveryAddress",
                "VMOrder._apWholesaler",
                "VMOrder.<BillingAddresses>.k__BackingField",
                "VMOrder._shipAddress",
                "VMOrder._customBillAddress",
                "VMOrder._customShipAddress",
                "VMOrder.<RuleEngine>.k__BackingField",
                "VMOrder.<QtyDiscount>.k__BackingField",
                "VMOrder.<ListAmtDiscount>.k__BackingField",
                "VMOrder.<NetAmtDiscount>.k__BackingField",
                "VMOrder._qtyLimit",
                "VMOrder._deliveryQtyLimit",
                "VMOrder._listAmtLimit",
                "VMOrder._deliveryListAmtLimit",
                "VMOrder._netAmtLimit",
                "VMOrder._deliveryNetAmtLimit",
                "VMOrder.<CrossProductLimitRules>.k__BackingField",
                "VMOrder.<DeliveryMinimumDays>.k__BackingField",
                "VMOrder.<DeliveryOrderWindow>.k__BackingField",
                "VMOrder.TortenexPaymentValues",
                "VMOrder.<PaymentTerms>.k__BackingField",
                "VMOrder.<PaymentOptions>.k__BackingField",
                "VMOrder._productViewGroups",
                "VMOrder.CrossProductRebates",
                "VMOrder.ChainRulesForSuggestion",
                "VMOrder.ApplicableChainRules",
                "VMOrder._selectedLine",
                "VMOrder._rlSelectedLine",
                "VMOrder._selectedProduct",
                "VMOrder._selectedProductLine",
                "VMOrder._selectedAssortment",
                "VMOrder.<VMAssortment>.k__BackingField",
                "VMOrder._bundleWarning",
                "VMOrderLine.<IMLine>k__BackingField",
                "VMOrderLine.<OrdBrand>k__BackingField",
                "VMOrderLine.<OrdGroup>k__BackingField",
                "VMOrderLine.<Product>k__BackingField",
                "VMOrderLine.DiscountRuleIds",
                "VMOrderLine.FreeGoodsRuleIds",
                "VMOrderLine.PaymentRuleIds",
                "VMOrderLine.<Parent>k__BackingField",
                "VMOrderLine.<DiscountRules>k__BackingField",
                "VMOrderLine.<PaymentTerms>k__BackingField",
                "VMOrderLine.<FreeGoodsRules>k__BackingField",
                "VMOrderLine.<ProductQtyLimt>k__BackingField",
                "VMOrderLine.<ProductListAmtLimit>k__BackingField",
                "VMOrderLine.<ProductNetAmtLimit>k__BackingField",
                "VMOrderLine.<CrossProductLimits>k__BackingField",
                "VMOrderLine.<DeliveryWarning>k__BackingField",
                "VMOrderLine.<LineInformation>k__BackingField",
                "VMOrderLine.<BundlePackConflicts>k__BackingField",
                "VMOrderLine.<PaymentOptions>k__BackingField",
                "VMOrderLine.<OverrideErrors>k__BackingField",
                "VMOrderLine.<DisplayErrors>k__BackingField",
                "VMOrderLine.<Errors>k__BackingField",
                "VMOrderLine.<Warnings>k__BackingField",
                "VMOrderLine.<Suggestions>k__BackingField",
                "VMOrderLine.<IMChainRulesDescriptions>k__BackingField",
                "VMOrderLine._contractLine",
                "VMOrderLine._dependentPicklistEnabled",
                "VMOrderLine.<SplitListAmount>k__BackingField",
                "VMOrderLine.<SpiltNeAmount>k__BackingField",
                "VMOrderLine.<SplitFreeGoods>k__BackingField",
                "VMOrderLine._splitQuantity",
                "VMOrderLine.<RawSplitQuantityDescription>k__BackingField",
                "VMOrderLine.<RawSplitFreeGoodsDescription>k__BackingField",
                "VMOrderLine.<SplitQuantityDescription>k__BackingField",
                "VMOrderLine.<SplitQuantity>k__BackingField",
                "VMOrderLine.<BundleSplits>k__BackingField",
                "VMOrderLine.<DisplayErrors>k__BackingField",
                "VMOrderLine.OrderLine._assortmentLine",
                "VMOrderLine._rlItemSelectedCommand",
                "VMOrderLine._rlItemSelectedColumnCommand",
                "VMOrderLine._deleteLineCommand",
                "VMOrderLine._cmdDelete"
            };

            // Every name is passed to CloneIgnoreFields.Add one at a time, in the order written.
            foreach (var field in ignoredFields)
            {
                CloneIgnoreFields.Add(field);
            }

            // The call-report keep and ignore lists are merged after the order-specific names, so
            // cloning an order also follows the shared call-report rules.
            CloneFieldsToKeep.AddAll(VMCallReport.CallCloneFieldsToKeep);
            CloneIgnoreFields.AddAll(VMCallReport.CallCloneIgnoreFields);
        }

        /// <summary>
        /// Compared by reference: assigning the same instance does nothing, while assigning an
        /// equal but different object still raises Order.
        /// </summary>
        public MOrder Order
        {
            get => _order;
            set
            {
                if (!ReferenceEquals(_order, value))
                {
                    _order = value;
                    RaisePropertyChanged(nameof(Order));
                }
            }
        }

        public MInventoryMonitoring LastInvMon => _imMon;

        public MInventoryMonitoring InvMonForPricingRules => _imMonRules;

        /// <summary>
        /// The payment-option refresh sits outside the change check, so it runs on every
        /// assignment, including one that sets the current value again.
        /// </summary>
        public bool Recalculate
        {
            get => _recalculate;
            set
            {
                if (_recalculate != value)
                {
                    _recalculate = value;
                    RaisePropertyChanged(nameof(Recalculate));
                }
                UpdateShowPaymentOptions();
            }
        }

        /// <summary>
        /// Notifies the two order-level payment properties first. It then asks each line, each
        /// brand discount and each group discount to re-evaluate its own payment display.
        /// </summary>
        private void UpdateShowPaymentOptions()
        {
            RaisePropertyChanged(nameof(ShowPaymentOptions));
            RaisePropertyChanged(nameof(AllowPaymentTextEdit));
            // Iterates a copy of OrderLines, so a line callback that adds or removes lines cannot
            // invalidate this enumeration.
            foreach (var line in SafeOrderLines)
            {
                line.UpdateShowPaymentOptions();
            }
            foreach (var brand in BrandDiscounts)
            {
                brand.UpdateShowPaymentOptions();
            }
            foreach (var group in GroupDiscounts.Values)
            {
                group.UpdateShowPaymentOptions();
            }
        }

        public OrderAccount Account { get; set; }

        /// <summary>
        /// Every access builds a new list from OrderLines. Callers get a snapshot that later
        /// changes to OrderLines do not affect, at the cost of a copy per read.
        /// </summary>
        public IEnumerable<VMOrderLine> SafeOrderLines => OrderLines.ToList();

        public string LinesLabel
        {
            get => _linesLabel;
            set
            {
                if (_linesLabel != value)
                {
                    _linesLabel = value;
                    RaisePropertyChanged(nameof(LinesLabel));
                }
            }
        }

        public bool ShowReportsTab
        {
            get => _showReportsTab;
            set
            {
                if (_showReportsTab != value)
                {
                    _showReportsTab = value;
                    RaisePropertyChanged(nameof(ShowReportsTab));
                }
            }
        }

        /// <summary>
        /// Loaded lazily from the message catalog on first read and cached afterwards, with
        /// "Report" as the fallback text. An empty cached value triggers another lookup on the next
        /// read.
        /// </summary>
        public string ReportsLabel
        {
            get
            {
                if (string.IsNullOrEmpty(_reportsLabel))
                {
                    _reportsLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_ORDERS_REPORT, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Report");
                }
                return _reportsLabel;
            }
        }

        /// <summary>
        /// Same lazy caching as ReportsLabel, falling back to "No report found". No setter exists,
        /// so the value can only come from the catalog.
        /// </summary>
        public string ReportsError
        {
            get
            {
                if (string.IsNullOrEmpty(_reportsError))
                {
                    _reportsError = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_ORDERS_REPORT_ERROR, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "No report found");
                }
                return _reportsError;
            }
        }

        public bool IsProductSelectorChecked
        {
            get => _isProductSelectorChecked;
            set
            {
                if (_isProductSelectorChecked != value)
                {
                    _isProductSelectorChecked = value;
                    RaisePropertyChanged(nameof(IsProductSelectorChecked));
                }
            }
        }

        /// <summary>
        /// Compared by reference, so adding to or removing from the current set in place raises no
        /// notification. Only assigning a different set does.
        /// </summary>
        internal HashSet<OrderRule> OldTotalOrderRules
        {
            get => _oldTotalOrderRules;
            set
            {
                if (!ReferenceEquals(_oldTotalOrderRules, value))
                {
                    _oldTotalOrderRules = value;
                    RaisePropertyChanged(nameof(OldTotalOrderRules));
                }
            }
        }
    }
}
