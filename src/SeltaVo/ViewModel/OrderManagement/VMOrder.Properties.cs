/*
 * Bindable properties of the order view model: each setter writes its value onto the loaded Order,
 * raises change notifications and starts any follow-up work, such as rule-engine callbacks,
 * smart-edit checks, address copying or product-filter refreshes. The campaign and contract
 * properties come in two layers. The plain setter stores the value and raises events, and the UI
 * variant adds change handling that is skipped while a date, account or wholesaler change is
 * running. Most setters ignore null or unchanged values, and several call Equals on the current
 * backing field, so those fields must hold an object before the first assignment. Child view
 * models and commands are created on first read and cached in private fields; limit rules expose
 * paired Has* flags derived from null checks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using Microsoft.VisualBasic;
using Tortenex.CrmDesktop.VqlAnalyzer;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.ViewModel.Email;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using Windows.ApplicationModel.Activation;
using Windows.Storage.Streams;
using WinRT;

namespace SeltaVo.ViewModel.OrderManagement
{
    public partial class VMOrder : VMBase, IEmailReceiptVM
    {
        #region Props
        /// <summary>
        /// Each read builds a new command. When run, it calls Cleanup before the overlay controller
        /// closes the overlay, then clears RelatedObjToDisplay and SelectedLine so a reopened
        /// overlay does not show the previous related list or selection.
        /// </summary>
        public override RelayCommand CloseOverlay
        {
            get
            {
                return new RelayCommand(() =>
                {
                    var controller = ServiceLocator.Current.GetInstance<View.Utility.OverlayController>();
                    Cleanup();
                    controller.CloseOverlay();
                    RelatedObjToDisplay = string.Empty;
                    SelectedLine = null;
                });
            }
        }

        /// <summary>
        /// Created on first read with this view model as its owner and cached in _vmOrderXPage, so
        /// SelectedReport can call Init on it without a separate construction step.
        /// </summary>
        public SeltaVo.ViewModel.MyInsights.VMOrderXPage VMOrderXPage
        {
            get
            {
                if (_vmOrderXPage == null)
                    _vmOrderXPage = new SeltaVo.ViewModel.MyInsights.VMOrderXPage(this);
                return _vmOrderXPage;
            }
        }

        public OrderReport SelectedReport
        {
            get
            {
                return _selectedReport;
            }
            // Work runs only when the reference changes. A null value just clears the selection
            // and raises the notification, leaving the order reference and the stored default
            // untouched.
            set
            {
                if (_selectedReport != value)
                {
                    _selectedReport = value;
                    if (value != null)
                    {
                        // The page is initialised before the order reference is updated; the
                        // reference is written only when an order is loaded, so selecting a report
                        // with no Order still records the default option.
                        VMOrderXPage.Init(value);
                        if (Order != null)
                        {
                            Order.References["html_report__vr"] = _selectedReport.HTMLReport;
                        }
                        // Stores the chosen HTML report's id under the DEFAULTHTMLREPORT option
                        // each time a different non-null report is selected.
                        Settings.TortenexOptions.updateVodOption(Settings.TortenexOptions.DEFAULTHTMLREPORT, value.HTMLReport.id);
                    }
                    RaisePropertyChanged("SelectedReport");
                }
            }
        }
        //Record here the relatedlist sortproperty and its direction
        public RelatedlistSortCmdParam RelatedlistSortCmdParam { get; set; }

        /// <summary>
        /// Created lazily with this view model as owner and cached in _vmSmartEdit; the campaign,
        /// contract and assortment setters reach the popup flag through this getter.
        /// </summary>
        public VMSmartEditWarning VMSmartEditWarning
        {
            get
            {
                if (_vmSmartEdit == null)
                    _vmSmartEdit = new VMSmartEditWarning(this);
                return _vmSmartEdit;
            }
        }
        public decimal OrderDiscount
        {
            get
            {
                // Every read queues SetDiscountFieldError on the UI thread at low priority, so a
                // binding refresh also refreshes the discount error; the value itself comes
                // straight from the order, which must be loaded.
                ThreadingUtil.ForceOnUILow(SetDiscountFieldError);
                return Order.order_discount__v;
            }
            set
            {
                // The value is stored first and unconditionally, so an over-limit discount still
                // lands on the order; only propagation to lines and the rule engine depends on the
                // checks below. Before Initialized is set, nothing but storage and the
                // notification happens.
                Order.order_discount__v = value;

                // NOTE: UIOrderContract property processing expects new OrderDiscount changes
                // (e.g. change to default discount order discount) not to affect warnings.
                if (Initialized)
                {
                    // The limit is inclusive. With MaxDiscountOverride = 0.10, a discount of 0.10
                    // is copied to lines and reported to the rule engine, while 0.11 only
                    // refreshes the error and warnings.
                    if (Order.order_discount__v <= MaxDiscountOverride)
                    {
                        //Check  if order allows contract discounts stacking
                        foreach (var ol in SafeOrderLines)    
                        {
                            // Only lines whose CanStackDiscounts returns true receive the order
                            // discount; other lines keep their own order_discount__v.
                            if (ol.CanStackDiscounts()) 
                                ol.OrderLine.order_discount__v = Order.order_discount__v;
                        }
                        //Notify rule engine of order discount change.
                        RuleEngine.OnOrderDiscountChanged();
                        // now show any errors that were hidden
                        SetDiscountFieldError();
                        // rules may have changed a warning.
                        SetWarnings();
                    }
                    else
                    {
                        // show the error even though discount is over max.
                        SetDiscountFieldError();
                        SetWarnings();
                    }
                }
                // Raised in every case, including before initialization and when the discount is
                // over the limit.
                RaisePropertyChanged("OrderDiscount");
            }
        }
        public bool HasProductFilter
        {
            get
            {
                // Changed to Orderlines from SafeOrderLines as SafeOrderLines returns null
                if (this.OrderLines.Count == 0)
                    return false;

                // ProductSearch can still be null when the product search has not been set up,
                // which is reported as no filter.
                if (ProductSearch == null)
                    return false;

                // Text search entered
                if (!string.IsNullOrEmpty(ProductSearch.SearchString))
                    return true;

                // if the Group is not set to All or Bundles(Badge From Preferences is set to All Products or BundlesOnly)
                // Then the Bundle view has blank search string, if the setting is this then I want the Bundle 
                // badge to be left Hidden to incication no filters
                if (!(ProductSearch.SelectedGroup == GroupProduct.GroupProductAll ||
                    ProductSearch.SelectedGroup == GroupProduct.GroupProductBundle
                    )
                   )
                    return true;

                // Brand selected
                if (ProductSearch.SelectedBrand != MProduct.ProductAll)
                    return true;

                return false;
            }
        }

        public bool PurgeOldDeliveries { get; set; }
        public string RelatedIMToRemove { get; set; }
        // OrderType Attribute
        // Public Accessor
        public MObjectType OrderType
        {
            get
            {
                return _orderType;
            }
            set
            {
                // Equals is called on the current value, so _orderType must already hold an
                // object; notification is raised only for a value that differs.
                if (!_orderType.Equals(value))
                {
                    _orderType = value;
                    RaisePropertyChanged("OrderType");
                }
            }
        }

        public bool DisplaySmartEdit
        {
            get
            {
                // Recomputed on every read and never raised as a property change. Callers read it
                // right after running a change handler to decide whether to open the smart-edit
                // popup.
                return SmartEditRecordTypeChanged || SmartEditCampaignChanged || SmartEditContractChanged || SmartEditRemovedProducts.Count > 0 || SmartEditAddedProducts.Count > 0;
            }
        }

        public RelayCommand AccountChangedCommand
        {
            get
            {                
                // Created once on first read and cached, so every binding gets the same command
                // instance.
                return _accountChangedCommand ?? (_accountChangedCommand = new RelayCommand(TriggerAccountChanged));
            }
        }

        public RelayCommand RecordTypeChangedCommand
        {
            get
            {
                return _recordTypeChangedCommand ?? (_recordTypeChangedCommand = new RelayCommand(TriggerRecordTypeChanged));
            }
        }

        // OrderCampaign Attribute 

        public MOrderCampaign OrderCampaign
        {
            get { return _orderCampaign; }
            // Null and equal values are ignored. A new campaign is stored and its events raised,
            // but no change handling or smart edit runs here; UIOrderCampaign adds that.
            set
            {
                if (value == null)
                    return;
                if (!_orderCampaign.Equals(value))
                {
                    _orderCampaign = value;
                    RaiseCampaignChangedEvents();
                }
            }
        }

        public MOrderCampaign UIOrderCampaign
        {
            get { return _orderCampaign; }

            // Entry point for user changes. The value is stored through OrderCampaign, and change
            // handling then runs unless a date or account change is already in progress, so a
            // campaign set as a side effect of those changes does not start a second round.
            set
            {
                if (value == null)
                    return;
                if (!_orderCampaign.Equals(value))
                {
                    OrderCampaign = value;

                    // NOTE: UIOrderCampaign property processing expects new OrderCampaign changes
                    // (e.g. change due to add_products rule action on campaign change) not to affect warnings.
                    if (DateChangeInProgress || AccountChangeInProgress)
                        return;

                    // Set before OnOrderCampaignChanged runs and not cleared in this setter.
                    CampaignChangeInProgress = true;

                    OnOrderCampaignChanged();

                    // The popup opens only when the handling left a record-type, campaign or
                    // contract change flag set or any added or removed products.
                    if (DisplaySmartEdit)
                        VMSmartEditWarning.ShowSmartEditPopup = true;
                }
            }
        }

        // OrderContract Attribute
        public MContract OrderContract
        {
            get { return _orderContract; }
            // Null and equal values are ignored. After storing, the contract events are raised
            // before UpdateContractLines, so listeners see the new contract before the lines are
            // updated.
            set
            {
                // $$ This should not be allow to be set to null, but depending on Rule actions that could happen, so for now we cover it up here.
                if (value == null)
                    return;
                if (_orderContract.Equals(value))
                    return;
                _orderContract = value;
                RaiseContractChangedEvents();
                UpdateContractLines();
            }
        }

        public MContract UIOrderContract
        {
            get { return _orderContract; }
            // Same pattern as UIOrderCampaign. Change handling is additionally skipped while
            // WholeSalerChangeInProgress is set, which the wholesaler setter sets before running
            // its own handler.
            set
            {
                if (value == null)
                    return;
                if (_orderContract.Equals(value))
                    return;

                OrderContract = value;

                // NOTE: UIOrderContract property processing expects new OrderContract changes
                // (e.g. change due to add_products rule action on contract change) not to affect warnings.
                if ( WholeSalerChangeInProgress || DateChangeInProgress || AccountChangeInProgress)
                    return;

                // Set before OnOrderContractChanged runs and not cleared in this setter.
                ContractChangeInProgress = true;

                OnOrderContractChanged();

                if (DisplaySmartEdit)
                    VMSmartEditWarning.ShowSmartEditPopup = true;
            }
        }

        // Payers
        // Backing Variable
        public List<MAccountPartner> Payers { get { return Account.PartnerPayers; } }
        // Backing Variable
        public List<MAccountPartner> PartnerWholeSalers { get { return Account.PartnerWholeSalers; } }

        // Backing Variable
        public List<MAccountPartner> PartnerDeliveryLocations { get { return Account.PartnerDeliveryLocations; } }


        // PriceBook Attribute 
        public MAccountPartner PriceBook
        {
            get { return _priceBook; }
            // Only null is rejected; there is no equality check. Setting the same partner again
            // still rewrites price_book__v, reruns PriceBookSmartEdit and raises the notification.
            set
            {
                if (value == null)
                    return;

                _priceBook = value;
                // The id is written to the order before PriceBookSmartEdit runs, so the order
                // already carries the new price book at that point.
                Order.price_book__v = value.id;
                
                PriceBookSmartEdit();
              
                RaisePropertyChanged("PriceBook");
            }
        }

        // AccountPartnerPayer

        public MAccountPartner AccountPartnerPayer
        {
            get { return _apPayer; }
            // Null values are ignored, and Equals is called on _apPayer, so that field must be
            // non-null. A change writes the partner id to payer__v.
            set
            {
                if (value != null)
                {
                    if (!_apPayer.Equals(value))
                    {
                        _apPayer = value;
                        Order.payer__v = value.id;
                        RaisePropertyChanged("AccountPartnerPayer");
                    }
                }
            }
        }

        // AccountPartnerDeliveryLocation

        public MAccountPartner AccountPartnerDeliveryAdddress
        {
            get { return _apDeliveryAddress; }
            // Same rules as the payer: a non-null, different partner is stored and its id written
            // to delivery_location__v.
            set
            {
                if (value != null)
                {
                    if (!_apDeliveryAddress.Equals(value))
                    {
                        _apDeliveryAddress = value;
                        Order.delivery_location__v = value.id;
                        RaisePropertyChanged("AccountPartnerDeliveryAdddress");
                    }
                }
            }
        }

        // AccountPartnerWholesaler

        public MAccountPartner AccountPartnerWholesaler
        {
            get { return _apWholesaler; }
            // A non-null, different partner is stored and its id written to
            // wholesaler_account_partner__v before the wholesaler change handler runs.
            set
            {
                if (value != null)
                {
                    if (!_apWholesaler.Equals(value))
                    {
                        _apWholesaler = value;
                        Order.wholesaler_account_partner__v = value.id;

                        // While this flag is set, UIOrderContract stores a contract without
                        // running contract-change handling. The flag is set before
                        // OnAPWholesalerChanged and not cleared here.
                        WholeSalerChangeInProgress = true;
                        OnAPWholesalerChanged();
                        RaisePropertyChanged("AccountPartnerWholesaler");
                    }
                }
            }
        }

        public bool KitComponentsFixed { get; private set; }
        public bool RestrictiveAddressSelector { get; private set; }
        public bool UseGroupOverride { get; private set; }
        /// <summary>
        /// Read-only view of _touchEntryMode, which OpenHelicopterViewByDefault and
        /// SelectedAssortment test.
        /// </summary>
        internal Settings.TouchEntryMode TouchEntryMode { get { return _touchEntryMode; } }
        public MAddress BillingAddress
        {
            get { return _billingAddress; }
            // Null and equal addresses are ignored. A new address raises the notification first
            // and then calls CopyBillAddressFields.
            set
            {
                if (value == null)
                    return;

                if (!_billingAddress.Equals(value))
                {
                    _billingAddress = value;
                    RaisePropertyChanged("BillingAddress");
                    CopyBillAddressFields();
                }
            }
        }
        public MAddress ShipAddress
        {
            get { return _shipAddress; }
            // Same rules as BillingAddress; a new address raises the notification, then calls
            // CopyShipAddressFields.
            set
            {
                if (value == null)
                    return;

                if (!_shipAddress.Equals(value))
                {
                    _shipAddress = value;
                    RaisePropertyChanged("ShipAddress");
                    CopyShipAddressFields();
                }
            }
        }
        public bool UseCustomShipAddress
        {
            get { return _useCustomShipAddress; }
            // Work runs only on an actual toggle. Turning on selects a custom address that is
            // added to ShipAddresses if missing and relaxes the required flag; turning off
            // restores both.
            set
            {
                if (_useCustomShipAddress != value)
                {
                    if (value == true)
                    {
                        // setup a custom address with preceding shipping address information

                        PopulateCustomShipAddress();

                        // if custom ship address is not in the collection add it
                        if (!ShipAddresses.Contains(CustomShippingAddress))
                        {
                            ShipAddresses.Add(CustomShippingAddress);
                        }

                        // select the custom ship address
                        ShipAddress = CustomShippingAddress;

                        // Set after ShipAddress is assigned, so the custom address is already
                        // selected when the flag reads true.
                        _useCustomShipAddress = true;

                        if (VMFields.ContainsKey("ship_to_address__v"))
                        {
                            // The previous required flag is saved so the off branch can restore
                            // it. If the field key is absent, nothing is saved, changed or
                            // restored.
                            _origVMShipReq = VMFields["ship_to_address__v"].IsRequired;
                            VMFields["ship_to_address__v"].IsRequired = false;
                        }
                    }
                    else
                    {
                        // just need to clear the Custom Address
                        // make the selected address equal to the first one in the collection
                        _useCustomShipAddress = false;
                        // ShipAddresses must hold at least one entry here, otherwise the indexer
                        // throws ArgumentOutOfRangeException. The first entry is selected before
                        // the custom address is removed from the collection.
                        ShipAddress = ShipAddresses[0];

                        // if custom ship address is in the collection remove it
                        if (ShipAddresses.Contains(CustomShippingAddress))
                        {
                            ShipAddresses.Remove(CustomShippingAddress);
                        }

                        if (VMFields.ContainsKey("ship_to_address__v"))
                        {
                            // Restores the flag saved when the custom address was turned on, or by
                            // SetVMFields if the fields were replaced meanwhile.
                            VMFields["ship_to_address__v"].IsRequired = _origVMShipReq;
                        }
                    }

                    RaisePropertyChanged("UseCustomShipAddress");
                }
            }
        }

        public bool UseCustomBillAddress
        {
            get { return _useCustomBillAddress; }
            // Mirrors UseCustomShipAddress for the billing side, using BillingAddresses,
            // CustomBillingAddress, _origVMBillReq and the billing_address__v field.
            set
            {
                if (_useCustomBillAddress != value)
                {
                    if (value == true)
                    {
                        // setup a custom address with preceding billing address information
                        PopulateCustomBillAddress();

                        // if customer bill address is not in collection add it
                        if (!BillingAddresses.Contains(CustomBillingAddress))
                        {
                            BillingAddresses.Add(CustomBillingAddress);
                        }

                        // select custom bill address
                        BillingAddress = CustomBillingAddress;

                        // Set after BillingAddress is assigned, so the custom address is already
                        // selected when the flag reads true.
                        _useCustomBillAddress = true;
                        if (VMFields.ContainsKey("billing_address__v"))
                        {

                            // this control is required and we are displaying a custom element in the control.  Checking for Require will never pass and the UI will not update.
                            _origVMBillReq = VMFields["billing_address__v"].IsRequired;
                            VMFields["billing_address__v"].IsRequired = false;
                        }

                    }
                    else
                    {
                        // just need to clear the Custom Address
                        // make the selected address equal to the first one in the collection
                        _useCustomBillAddress = false;
                        // BillingAddresses must hold at least one entry, or the indexer throws;
                        // the first entry is selected before the custom address is removed.
                        BillingAddress = BillingAddresses[0];;

                        // if customer bill address is in collection remove it
                        if (BillingAddresses.Contains(CustomBillingAddress))
                        {
                            BillingAddresses.Remove(CustomBillingAddress);
                        }

                        if (VMFields.ContainsKey("billing_address__v"))
                        {
                            VMFields["billing_address__v"].IsRequired = _origVMBillReq;
                        }

                    }

                    RaisePropertyChanged("UseCustomBillAddress");
                }
            }
        }

        internal override void SetVMFields(IDictionary<String, VMField> fields, bool keepErrors = false)
        {
            // The base call installs a new field set whose required flags come fresh from its
            // definitions. While a custom address is active, the original flag is captured again
            // and cleared, so the off branch of the toggle restores the value from the new fields.
            base.SetVMFields(fields, keepErrors);

            // Begin Validation control setting
            if ( UseCustomBillAddress == true )
            {
                if (VMFields.ContainsKey("billing_address__v"))
                {
                    // Initial setting only.
                    _origVMBillReq = VMFields["billing_address__v"].IsRequired;
                    VMFields["billing_address__v"].IsRequired = false;
                }
            }

            if ( UseCustomShipAddress == true )
            {
                if (VMFields.ContainsKey("ship_to_address__v"))
                {
                    _origVMShipReq = VMFields["ship_to_address__v"].IsRequired;
                    VMFields["ship_to_address__v"].IsRequired = false;
                }
            }
            // End Validation control setting
            UpdatePriceBookEntries(null, false);
        }
        public MAddress CustomBillingAddress
        {
            get { return _customBillAddress; }
            set
            {
                // Equals is called on the current custom address, so _customBillAddress must be
                // non-null; notification is raised only on change.
                if (!_customBillAddress.Equals(value))
                {
                    _customBillAddress = value;
                    RaisePropertyChanged("CustomBillingAddress");
                }
            }
        }
        public MAddress CustomShippingAddress
        {
            get { return _customShipAddress; }
            set
            {
                // Equals is called on the current custom address, so _customShipAddress must be
                // non-null; notification is raised only on change.
                if (!_customShipAddress.Equals(value))
                {
                    _customShipAddress = value;
                    RaisePropertyChanged("CustomShippingAddress");
                }
            }
        }
        public override string RelatedObjToDisplay
        {
            get { return base.RelatedObjToDisplay; }
            set
            {
                // The base value is always set; the discount check below runs only in overlay
                // mode.
                base.RelatedObjToDisplay = value;
                // The limit is shown as a percentage with Scale - 2 decimals, floored at zero. For
                // example, 0.125m has scale 3 and formats with "p1" as 12.5%, while 0.10m formats
                // with "p0" as 10%. The error is set only when the discount is strictly above the
                // limit.
                if (IsInOverlayMode)
                {
                    // NOTE: To prevent these changes from causing a false dirty flag, 
                    // we do not set the values of the VM fields.
                    // Instead we directly set the errors.

                    // Populate order discount error message.
                    var discountMsg = MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_COMMON_OVER_MAX, // key
                        MessageCatalogConstants.MSG_CAT_COMMON, // category
                        "Limit (max): {0}", // default message
                        MaxDiscountOverride.ToString("p" + Math.Max(0, MaxDiscountOverride.Scale - 2), LocalizationUtils.Culture));

                    // If discount exceeds limit, show error message.
                    if (Order.order_discount__v > MaxDiscountOverride)
                        SetFieldError("order_discount__v", discountMsg);
                    else
                        ClearFieldError("order_discount__v", discountMsg);
                }
            }
        }
        public OrderProductSearch ProductSearch { get; private set; }
        public PricingRuleEngine RuleEngine { get; private set; }
        public RulesForOrder Rules { get; private set; }
        /// <summary>
        /// Inclusive upper bound for the order discount, used by the OrderDiscount setter and by
        /// the overlay check in RelatedObjToDisplay.
        /// </summary>
        internal decimal MaxDiscountOverride { get; set; }
        internal OrderRule QtyDiscount { get; set; }
        internal OrderRule ListAmtDiscount { get; set; }
        internal OrderRule NetAmtDiscount { get; set; }

        // QtyLimit Attribute

        public OrderRule QtyLimit
        {
            get
            {
                return _qtyLimit;
            }
            // Compared with ==, so assigning the same rule does nothing. HasQtyLimit is computed
            // from the field and has no notification of its own, so it is raised here as well.
            set
            {
                if (_qtyLimit == value)
                {
                    return;
                }
                _qtyLimit = value;
                RaisePropertyChanged("QtyLimit");
                RaisePropertyChanged("HasQtyLimit");
            }
        }

        // DeliveryQtyLimit Attribute

        public OrderRule DeliveryQtyLimit
        {
            get
            {
                return _deliveryQtyLimit;
            }
            // Same pattern as QtyLimit: a new rule raises both DeliveryQtyLimit and the derived
            // HasDeliveryQtyLimit.
            set
            {
                if (_deliveryQtyLimit == value)
                {
                    return;
                }

                _deliveryQtyLimit = value;

                RaisePropertyChanged("DeliveryQtyLimit");
                RaisePropertyChanged("HasDeliveryQtyLimit");
            }
        }


        /// <summary>
        /// Has DeliveryQtyLimit Attribute
        /// </summary>
        public bool HasDeliveryQtyLimit
        {
            get
            {
                // True whenever any rule object is assigned, whatever its contents.
                return _deliveryQtyLimit != null;
            }
        }

        /// <summary>
        /// Has QtyLimit Attribute
        /// </summary>
        public bool HasQtyLimit
        {
            get
            {
                return _qtyLimit != null;
            }
        }

        // ListAmtLimit Attribute

        public OrderRule ListAmtLimit
        {
            get
            {
                return _listAmtLimit;
            }
            // A new rule raises ListAmtLimit and the derived HasListAmtLimit; the same rule
            // assigned again raises nothing.
            set
            {
                if (_listAmtLimit == value)
                {
                    return;
                }
                _listAmtLimit = value;
                RaisePropertyChanged("ListAmtLimit");
                RaisePropertyChanged("HasListAmtLimit");
            }
        }

        /// <summary>
        /// Has ListAmtLimit Attribute
        /// </summary>
        public bool HasListAmtLimit
        {
            get
            {
                return _listAmtLimit != null;
            }
        }

        // DeliveryListAmtLimit Attribute

        public OrderRule DeliveryListAmtLimit
        {
            get
            {
                return _deliveryListAmtLimit;
            }
            // A new rule raises DeliveryListAmtLimit and the derived HasDeliveryListAmtLimit.
            set
            {
                if (_deliveryListAmtLimit == value)
                {
                    return;
                }
                _deliveryListAmtLimit = value;
                RaisePropertyChanged("DeliveryListAmtLimit");
                RaisePropertyChanged("HasDeliveryListAmtLimit");
            }
        }

        /// <summary>
        /// Has DeliveryListAmtLimit Attribute
        /// </summary>
        public bool HasDeliveryListAmtLimit
        {
            get
            {
                return _deliveryListAmtLimit != null;
            }
        }

        // NetAmtLimig Attribute

        public OrderRule NetAmtLimit
        {
            get
            {
                return _netAmtLimit;
            }
            // A new rule raises NetAmtLimit and the derived HasNetAmtLimit.
            set
            {
                if (_netAmtLimit == value)
                {
                    return;
                }
                _netAmtLimit = value;
                RaisePropertyChanged("NetAmtLimit");
                RaisePropertyChanged("HasNetAmtLimit");
            }
        }

        /// <summary>
        /// Has NetAmtLimit Attribute
        /// </summary>
        public bool HasNetAmtLimit
        {
            get
            {
                return _netAmtLimit != null;
            }
        }

        // DeliveryNetAmtLimit Attribute

        public OrderRule DeliveryNetAmtLimit
        {
            get
            {
                return _deliveryNetAmtLimit;
            }
            // A new rule raises DeliveryNetAmtLimit and the derived HasDeliveryNetAmtLimit.
            set
            {
                if (_deliveryNetAmtLimit == value)
                {
                    return;
                }
                _deliveryNetAmtLimit = value;
                RaisePropertyChanged("DeliveryNetAmtLimit");
                RaisePropertyChanged("HasDeliveryNetAmtLimit");
            }
        }

        /// <summary>
        /// Has DeliveryNetAmtLimit Attribute
        /// </summary>
        public bool HasDeliveryNetAmtLimit
        {
            get
            {
                return _deliveryNetAmtLimit != null;
            }
        }

        internal bool DiscountOverLimit
        {
            get
            {
                return _discountOverLimit;
            }
            // Notification is raised only when the flag actually flips.
            set
            {
                if (_discountOverLimit != value)
                {
                    _discountOverLimit = value;
                    RaisePropertyChanged("DiscountOverLimit");
                }
            }
        }

        internal string DiscountOverLimitMsg
        {
            get
            {
                return _discountOverLimitMsg;
            }
            // Strings are compared by value, so setting equal text raises no notification.
            set
            {
                if (_discountOverLimitMsg != value)
                {
                    _discountOverLimitMsg = value;
                    RaisePropertyChanged("DiscountOverLimitMsg");
                }
            }
        }

        public ObservableCollection<PaymentOption> PaymentOptions { get; set; }

        internal bool ShowPaymentOptionsUI;
        public bool ShowPaymentOptions
        {
            get
            {
                // Options are shown when no recalculation is pending or auto-add has already run,
                // and only if the collection exists and has at least one item; a null collection
                // gives false through ?. and == true.
                if (_recalculate == false || _autoAddExecuted)
                {
                    return PaymentOptions?.Any() == true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool AllowPaymentTextEdit
        {
            get
            {
                // False only when Recalculate is true and auto-add has not run, which is the one
                // case where ShowPaymentOptions also returns false. For example, Recalculate =
                // true with _autoAddExecuted = true allows editing.
                if (Recalculate == true && !_autoAddExecuted)
                {
                    return false;
                }
                else
                {
                    return true;
                }

            }
        }

        public string OrderPayment
        {
            get
            {
                return Order.payment__v;
            }
            set
            {
                // Nothing happens for an unchanged value. The notification is raised before the
                // rule engine is told, and RuleEngine must already exist or the call throws.
                if (Order.payment__v != value)
                {
                    Order.payment__v = value;

                    // Notify rule engine of order payment change.
                    RaisePropertyChanged("OrderPayment");

                    RuleEngine.OnOrderPaymentChanged();
                }
            }
        }

        public ObservableCollection<ProductViewGroup> ProductViewGroups
        {
            get { return _productViewGroups; }
        }

        #region Review Order related

        public int WarningAndErrorCount
        {
            get
            {
                // Recomputed on each read from the two collections; no notification for it is
                // raised here.
                return Warnings.Count + RecordErrors.Count;
            }
        }
        #endregion
        //New Review Properties
        public string LogoImage
        {
            get
            {
                return _logoImage;
            }
            // The private setter raises a notification only on change; the receipt flag and
            // company name below follow the same pattern.
            private set
            {
                if (_logoImage != value)
                {
                    _logoImage = value;
                    RaisePropertyChanged("LogoImage");
                }
            }
        }
        public bool ShowRequestReceipt
        {
            get
            {
                return _showRequestReceipt;
            }
            private set
            {
                if (_showRequestReceipt != value)
                {
                    _showRequestReceipt = value;
                    RaisePropertyChanged("ShowRequestReceipt");
                }
            }
        }
        public string CompanyName
        {
            get
            {
                return _companyName;
            }
            private set
            {
                if (_companyName != value)
                {
                    _companyName = value;
                    RaisePropertyChanged("CompanyName");
                }
            }
        }
        public string Disclaimer
        {
            get
            {
                // On the signature page, the disclaimer comes from the selected language and is
                // empty when no languages exist or none is selected. Otherwise the setting
                // order_disclaimer__v is used, defaulting to "Order Disclaimer".
                if (LanguagesDisclaimers.IsSignaturePageActive())
                {
                    if (Languages.Count > 0)
                    {
                        if (_selectedLanguage != null)
                        {
                            return _languageDisclaimer.GetDisclaimerByLanguage(_selectedLanguage.LanguageCode);
                        }
                        return string.Empty;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                else
                {
                    return TortenexSettings.GetTextWithDefault("order_disclaimer__v", "Order Disclaimer");
                }

            }
        }
        /// <summary>
        /// Keeps track of a records original status that can then be used in comparasin objects when saving changes.
        /// </summary>
        internal string OriginalStatus
        {
            set
            {
                // Notification is raised only when the stored status changes.
                if (_orignalStatus != value)
                {
                    _orignalStatus = value;
                    RaisePropertyChanged("OriginalStatus");
                }
            }
            get
            {
                return _orignalStatus;
            }
        }
        public string RawSignature
        {
            get
            {
                return _rawSignature;
            }
            set
            {
                // SignatureAcceptEnabled is derived from this field, so both notifications are
                // raised on each change.
                if (_rawSignature != value)
                {
                    _rawSignature = value;
                    RaisePropertyChanged("RawSignature");
                    RaisePropertyChanged("SignatureAcceptEnabled");
                }
            }
        }
        public bool SignatureAcceptEnabled
        {
            get
            {
                // Null and empty both disable accepting, so clearing the signature with
                // String.Empty disables the button.
                return !String.IsNullOrEmpty(_rawSignature);
            }
        }
        /// <summary>
        /// Accepts an Order's signature
        /// </summary>
        public RelayCommand AcceptSignatureCommand
        {
            get
            {
                // Built once on first read and cached; the cancel command below follows the same
                // pattern.
                if (_acceptSignatureCommand == null)
                {
                    _acceptSignatureCommand = new RelayCommand(AcceptSignature);
                }

                return _acceptSignatureCommand;
            }
        }
        /// <summary>
        /// Cancels out of an Order's signature
        /// </summary>
        public RelayCommand CancelSignatureCommand
        {
            get
            {
                if (_cancelSignatureCommand == null)
                {
                    _cancelSignatureCommand = new RelayCommand(CancelSignature);
                }

                return _cancelSignatureCommand;
            }
        }
        private void AcceptSignature()
        {
            Order.signature__v = RawSignature;
            // A single DateTime.Now value is assigned to both fields, so the order time and the
            // signature time match exactly.
            Order.datetime__v = Order.signature_date__v = DateTime.Now;
            // The disclaimer text is captured at acceptance time from the current language or
            // setting. All three fields are set before SubmitOrder, so the submitted order carries
            // them.
            Order.disclaimer__v = Disclaimer;
            SubmitOrder();
            if (IsInOverlayMode)
            {
                // Navigation back happens only in overlay mode and only after SubmitOrder has
                // returned.
                NavigationService.GoBack();
            }
        }
        private void CancelSignature()
        {
            ClearEmailReceiptInfo();
            NavigationService.Navigate("order__v", this);
            // Cleared after navigating, which also raises SignatureAcceptEnabled as false for the
            // next signing.
            RawSignature = String.Empty;
        }
        /// <summary>
        /// Currently selected Order Line in ListView
        /// </summary>
        public VMOrderLine SelectedLine
        {
            get { return _selectedLine; }
            set
            {
                // Compared by reference; only a different line raises the notification.
                if (_selectedLine != value)
                {
                    _selectedLine = value;
                    
                    RaisePropertyChanged("SelectedLine");
                }
            }
        }
        /// <summary>
        /// A line item that is selected for a quantity update or deletion in a Related List cell.
        /// </summary>
        public VMOrderLine RLSelectedLine
        {
            get { return _rlSelectedLine; }
            set
            {
                if (_rlSelectedLine != value)
                {
                    // The previous line's opacity and IsRLSelected flag are reset only when the
                    // selection is cleared to null; switching straight to another line leaves the
                    // old line's values as they were.
                    if (_rlSelectedLine != null && value == null)
                    {
                        _rlSelectedLine.BackGroundOpacity = 1;
                        _rlSelectedLine.IsRLSelected = false;
                    }
                    _rlSelectedLine = value;

                    // Every line's delete button is hidden on any change of selection, including
                    // when clearing it.
                    foreach (VMOrderLine line in this.SafeOrderLines)
                    {
                        line.ShowDelete = false;
                    }

                    RaisePropertyChanged("RLSelectedLine");
                    // ShowLineQuantity depends on this selection, so it is raised alongside.
                    RaisePropertyChanged("ShowLineQuantity");

                    //If Product is selected make Quantity TextBox visible , So hide Product's warning message 
                    if (value != null)
                    {
                        // This keeps the two selections exclusive. SelectedProductLine clears
                        // RLSelectedLine only when given a non-null value, so setting it to null
                        // here does not loop back.
                        SelectedProductLine = null;
                    }
                }
            }
        }

        /// <summary>
        /// Currently selected Product in ListView
        /// </summary>
        public OrderProduct SelectedProduct
        {
            get { return _selectedProduct; }
            set
            {
                if (_selectedProduct != value)
                {
                    _selectedProduct = value;
                    RaisePropertyChanged("SelectedProduct");
                }
            }
        }
        public bool OpenHelicopterFromReviewOrder { get; set; }
        /// <summary>
        /// Indicates whether to show HelicopterView by default when an order is opened
        /// </summary>
        public bool OpenHelicopterViewByDefault
        {
            get
            {
                // The getter has a side effect. Whenever it returns true, the review-order request
                // flag is reset, so that request opens helicopter view once; the flag is reset
                // even when the true result came from the touch entry mode.
                if (TouchEntryMode == Settings.TouchEntryMode.HelicopterView
                    || TouchEntryMode == Settings.TouchEntryMode.SearchHelicopterView
                    || OpenHelicopterFromReviewOrder)
                {
                    OpenHelicopterFromReviewOrder = false;
                    return true;
                }
                else
                    return false;
            }
        }
        /// <summary>
        /// Product on ProductListView that is selected for line item creation
        /// </summary>
        public VMOrderLine SelectedProductLine
        {
            get { return _selectedProductLine; }
            set
            {
                // Selecting a product line clears RLSelectedLine, and the RLSelectedLine setter
                // clears this one in turn, so at most one of the two is non-null after either
                // setter runs.
                if (_selectedProductLine != value)
                {
                    _selectedProductLine = value;
                    RaisePropertyChanged("SelectedProductLine");

                    if (value != null)
                    {
                        RLSelectedLine = null;
                    }
                }
            }
        }
        public bool AreLinesExpanded
        {
            get { return _areLinesExpanded; }
            set
            {
                if (_areLinesExpanded != value)
                {
                    _areLinesExpanded = value;
                    RaisePropertyChanged("AreLinesExpanded");
                    // ShowLineQuantity depends on this flag as well, so it is raised alongside.
                    RaisePropertyChanged("ShowLineQuantity");
                }
            }
        }
        // $$ Related list becomes active when RLSelectedLine becomes non-null.
        // Initial state is null, so Quantity flyout is active until line is selected.
        // Incomplete analog part for AreLinesExpanded behavior.
        public bool ShowLineQuantity { get { return RLSelectedLine != null || !AreLinesExpanded; } }

        public bool NewProductSelected { get; private set; }


        /// <summary>
        /// The Product Id To Filter the Prodcut by. The related ProductView will automatically be scrolled to where that Product is found.
        /// </summary>
        public string ProductFilterId
        {
            get
            {
                return _productFilterId;
            }
            set
            {
                // There is no equality check. Each assignment notifies, refreshes the search
                // filter if it exists, calls ProductFilterChanged, and shows the no-product
                // warning only when ProductSearch is set.
                _productFilterId = value;
                RaisePropertyChanged("ProductFilterId");

                ProductSearch?.UpdateFilter();

                ProductFilterChanged();
                if (ProductSearch != null)
                    ShowNoProductWarning();
            }
        }
        internal void ClearProductFilter()
        {
            // Clears only the backing field, with no notification, filter update or warning,
            // unlike the property setter.
            _productFilterId = null;
        }

        public OrderAssortment SelectedAssortment
        {
            get { return _selectedAssortment; }
            set
            {
                // Null is ignored. The update runs for a different reference, and also whenever
                // the current value is AssortmentNone, even if the same object is assigned again.
                if (value == null)
                    return;

                // don't place work items back on queue
                if (_selectedAssortment != value || _selectedAssortment == OrderAssortment.AssortmentNone)   // Using reference comparison.
                {
                    // Captured before the overwrite because the product-bound test below needs the
                    // old assortment.
                    OrderAssortment previousAssortment = _selectedAssortment;

                    _selectedAssortment = value;
                    // The assortment id is written to the order, the filter refreshed and display
                    // items rebuilt before any rule or smart-edit work below.
                    Order.assortment__v = _selectedAssortment.Assortment.id;

                    ProductSearch?.RefreshFilter();
                    RaisePropertyChanged("SelectedAssortment");
                    RebuildDisplayItems();

                    bool smartEditDone = false;
                    // The rule and smart-edit branch runs only when the assortment object defines
                    // product_bound__v and Rules exists; otherwise only suggestions are refreshed
                    // at the end.
                    if (MetadataProvider.GetFieldDefn("assortment__v", "product_bound__v", true) != null &&
                        Rules != null)     // $$$ Rules is set by Campaign change
                    {
                        // if new selection or selected previously was product bound, then smart edit
                        // if currently product bound and previous is not then not changing line items to bundle packs at this time.
                        if (_selectedAssortment.Assortment.product_bound__v || (previousAssortment.Assortment.product_bound__v && TouchEntryMode.HasFlag(Settings.TouchEntryMode.HelicopterView)))
                        {
                            // When a campaign, date or account change is in progress, nothing in
                            // this branch runs and smartEditDone stays false, so suggestions are
                            // refreshed below instead.
                            if(!CampaignChangeInProgress && !DateChangeInProgress && !AccountChangeInProgress)
                            {
                                // The flag is true only for the duration of OnSmartEdit(true) and
                                // is reset right after.
                                AssortmentChangeInProgress = true;
                                OnSmartEdit(true);
                                smartEditDone = true;
                                AssortmentChangeInProgress = false;
                                if (DisplaySmartEdit)
                                    VMSmartEditWarning.ShowSmartEditPopup = true;
                            }
                        }
                        else
                        {
                            // Products, the rule collection, the discount rules and the pricing
                            // engine are all rebuilt for the new assortment before existing lines
                            // are reattached.
                            InitProducts();
                            Rules = new RulesForOrder(this);                // rebuild rule collection
                            Rules.InitDiscountRules();                      // $$ Copy of InitDiscountRules which isn't reentrant
                            RuleEngine = new PricingRuleEngine(this);       // $$$ Copy of VMOrder Init, PriceBook change work.

                            foreach (VMOrderLine ol in SafeOrderLines)
                            {
                                if (ol.IsBundlePack == false)
                                {
                                    // A non-bundle line is attached to its product when the
                                    // product has no lines, or for a fixed kit when the line is
                                    // not already there; a line for a kit item is also added to
                                    // its kit's Lines.
                                    if (ol.Product.Lines.Count == 0 || (ol.Product.IsKit && ol.Product.IsFixedKit() && !ol.Product.Lines.Contains(ol)))
                                    {
                                        ol.Product.Lines.Add(ol);
                                    }
                                    (ol.Product as KitItemOrderProduct)?.Kit.Lines.Add(ol);
                                }
                            }
                            // Remove bundle packs/bundle groups that become invalid from newly selected non-all others assortment in "Edit Assortment"
                            if (EnhancedBundlePacksSupported && !SelectedAssortment.Assortment.all_others__v && SelectedAssortment != OrderAssortment.AssortmentNone)
                            {
                                // The loop runs over a copy, so lines can be deleted from
                                // BundlePackLines while iterating.
                                foreach (VMBundlePackOrderLine bundlePackLine in BundlePackLines.ToList())
                                {
                                    // A pack is kept if any of its bundle item keys matches a
                                    // product__v on the assortment lines. Items {A, B} against
                                    // lines {B, C} keep the pack; against {C} alone the pack is
                                    // deleted and its product recorded as removed.
                                    if (!bundlePackLine.BundleGroup.BundleItems.Any(x => SelectedAssortment.Lines.Any(y => y.product__v == x.Key)))
                                    {
                                        bundlePackLine.DeleteBundleLine();
                                        SmartEditRemovedProducts.Add(bundlePackLine.Product.Product);
                                    }
                                }
                                // Each removal adds to SmartEditRemovedProducts, so this is true
                                // whenever at least one pack was deleted, or other smart-edit
                                // flags were already set.
                                if (DisplaySmartEdit)
                                {
                                    UpdateBundlePackQuantities(true);
                                    VMSmartEditWarning.ShowSmartEditPopup = true;
                                }
                            }
                        }
                    }
                    // When smart edit did not run, including when the whole rule branch was
                    // skipped, every line gets a fresh suggestion from the current RuleEngine,
                    // which may be the one just rebuilt.
                    if (!smartEditDone)
                    {
                        //lines for order exists, Need to update suggested qty
                        foreach (VMOrderLine line in OrderLines)
                        {
                            RuleEngine.SetSuggestion(line);
                        }
                    }
                }
            }
        }

        public Assortment.VMAssortment VMAssortment { get; private set; }

        public bool EnhancedBundlePacksSupported
        {
            get
            {
                // Computed once and cached in the nullable field, so later setting or metadata
                // changes are not picked up.
                if (!_enhancedBundleSupported.HasValue)
                {
                    _enhancedBundleSupported = true;

                    // The setting must equal exactly 1. Each of the three order line fields below
                    // must also exist and be editable or creatable; any one failing gives false.
                    if (TortenexSettings.GetIntegerWithDefault("om_enable_enhanced_bundle_packs__v") != 1)
                    {
                        _enhancedBundleSupported = false;
                    }

                    // The `is not { }` pattern treats a missing field definition as unsupported
                    // before its flags are read.
                    if (MetadataProvider.GetFieldDefn("order_line__v", "bundle_pack_name__v", true) is not { } bundleNameField || (!bundleNameField.Editable && !bundleNameField.Creatable))
                    {
                        _enhancedBundleSupported = false;
                    }

                    if (MetadataProvider.GetFieldDefn("order_line__v", "quantity_from_pack__v", true) is not { } qtyFromPackField || (!qtyFromPackField.Editable && !qtyFromPackField.Creatable))
                    {
                        _enhancedBundleSupported = false;
                    }

                    if (MetadataProvider.GetFieldDefn("order_line__v", "quantity_override__v", true) is not { } qtyOverrideField || (!qtyOverrideField.Editable && !qtyOverrideField.Creatable))
                    {
                        _enhancedBundleSupported = false;
                    }
                }

                return _enhancedBundleSupported.Value;
            }
        }

        public VMWarningPopup VMWarningPopup { get { return _bundleWarning; } }

        public string BundlePackDisplayErrorMessage
        {
            get
            {
                return _bundleWarning.MainMessage;
            }

            set
            {
                // Writes straight into the warning popup view model and raises this property's
                // notification.
                _bundleWarning.MainMessage = value;
                RaisePropertyChanged("BundlePackDisplayErrorMessage");
            }
        }
        public bool ShowLowBundlePackErrorMessage
        {
            get
            {
                return _bundleWarning.ShowWarning;
            }
            set
            {
                // Writes to the popup view model only; no notification for this property is raised
                // here.
                _bundleWarning.ShowWarning = value;
            }
        }
        #endregion
    }
}
