/*
 * Holds one order record as a change-notifying object whose properties mirror the fields of the
 * order__v object. On top of those fields it adds order rules: locking, editability, the total
 * discount calculation, and how a copy is reset after cloning. Static maps, built once from object
 * metadata, pair each order field carrying a zvod_ prefix with the field it copies on an address,
 * campaign, account, contract or account partner. Cloning keeps those mapped fields along with the
 * _cloneMe list. Static helpers read settings and metadata to size delivery splits, detect split
 * modes and delivery discount support, and sort delivery orders. The maps and the delivery-date
 * limit stay cached until Clear resets them.
 */
using System;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Metadata.SeltaVo.Metadata.VaultObject;
using System.Linq;
using SeltaVo.Repository;
using SeltaVo.Settings;

namespace SeltaVo.Model.OrderManagement
{
    /// <summary>
    /// Builds on SObject, which supplies RaisePropertyChanged, SetProperty, References,
    /// MetadataProvider and the id and name helpers that the cloning and metadata code below relies
    /// on.
    /// </summary>
    public class MOrder : SObject
    {
        #region Field Backing

        /// <summary>
        /// Backing fields for the properties below. Most start at their type default. Contract,
        /// campaign, payment, payment rule, status, wholesaler, payer, wholesaler partner, delivery
        /// location and rank start as empty strings, so on a new order those properties read as
        /// empty rather than null.
        /// </summary>
        private string _account;
        private string _acctGroup;
        private string _bestDiscountRule;
        private string _billingAddr;
        private string _billingAddrLine1;
        private string _billingAddrLine2;
        private string _billingCity;
        private string _billingContact;
        private string _billingCountry;
        private string _billingPostalCode;
        private string _billingPostalCode4;
        private string _billingState;
        private string _call2;
        private string _contract = String.Empty;
        private DateTime? _datetime;
        private DateTime? _deliveryDate;
        private bool _deliveryOrder;
        private string _disclaimer;
        private bool _lock;
        private bool _masterOrder;
        private string _notes;
        private string _orderCampaign = String.Empty; 
        private DateTime? _orderDateTime;
        private decimal _orderDiscount;
        private decimal _orderDiscountRule;
        private decimal _orderListAmt;
        private decimal _orderNetAmt;
        private decimal _orderNetAmtRule;
        private string _payment = string.Empty;
        private string _paymentRule = string.Empty;
        private decimal _totalDiscount;
        private long _totalQuantity;
        private long _totalFreeGoods;
        private string _parentOrder;
        private bool _requestReceipt;
        private string _shipAddrLine1;
        private string _shipAddrLine2;
        private string _shipCity;
        private string _shipCountry;
        private string _shipPostalCode;
        private string _shipPostalCode4;
        private string _shipState;
        private string _shipToAddr;
        private string _shipToAddrText;
        private string _signature;
        private DateTime? _signatureDateTime;
        private string _status = String.Empty;
        private string _warning;
        private string _deliveryOrderWarning;
        private string _wholeSaler = String.Empty;
        private decimal? _orderTotalProfit;
        private string _payer = String.Empty;
        private string _wholesalerAccountPartner = String.Empty;
        private string _wholesalerPriority;
        private string _receiptEmail;
        private string _priceBook;
        private string _assortment;
        private DateTime? _lastInventoryMonitoringDate;
        private string _lastInventoryMonitoring;
        private string _deliveryLocation = string.Empty;
        private string _deliveryRank = string.Empty;
        private decimal? _orderDeliveryDiscount;
        private decimal? _orderDeliveryListAmount;
        private decimal? _orderDeliveryNetAmount;
        private decimal? _orderDeliveryDiscountValue;
        private int? _deliveryDiscountedQuantity;
        private decimal? _orderCombinedNetAmount;
        private decimal? _orderCombinedTotalDiscount;
        private bool _deliveryDiscountApplied;
        #endregion

        #region ZVOD
        /// <summary>
        /// Lazily built maps from an order field name with a zvod_ prefix to the name of the field
        /// it mirrors on the source object. InitZvodCopyFields fills all eight together, and a null
        /// campaign map means none has been built yet.
        /// </summary>
        private static Dictionary<string, string> _zvodOrderCampaignFields;
        private static Dictionary<string, string> _zvodOrderContractFields;
        private static Dictionary<string, string> _zvodOrderShipAddressFields;
        private static Dictionary<string, string> _zvodOrderBillAddressFields;
        private static Dictionary<string, string> _zvodOrderAccountFields;
        private static Dictionary<string, string> _zvodPartnerDelvieryAddressFields;
        private static Dictionary<string, string> _zvodPartnerWholesalerFields;
        private static Dictionary<string, string> _zvodPartnerPayerFields;
        /// <summary>
        /// Prefixes that mark order fields as copies of another object's fields. None of the eight
        /// is a prefix of another, so a field name can match only one of them and land in at most
        /// one map.
        /// </summary>
        public const string ZVOD_A = "zvod_a_";
        public const string ZVOD_DA = "zvod_da_";
        public const string ZVOD_BA = "zvod_ba_";
        public const string ZVOD_OC = "zvod_oc_";
        public const string ZVOD_C = "zvod_c_";
        public const string ZVOD_APD = "zvod_apd_";
        public const string ZVOD_APW = "zvod_apw_";
        public const string ZVOD_APP = "zvod_app_";

        /// <summary>
        /// Same literal the constructor assigns to SObjName and that the metadata lookups below
        /// pass as the order object name.
        /// </summary>
        public const string kObjectName = "order__v";
        public const string kFieldLastInventoryMonitoring = "last_inventory_monitoring__v";
        public const string kBillingAddField = "billing_address__v";
        public const string kShipToAddressField = "ship_to_address__v";
        /// <summary>
        /// Relationship names for the related account, addresses, campaign, contract and order
        /// lines, matching the field constants above with the __vr suffix.
        /// </summary>
        public const string kAccRefName = "account__vr";
        public const string kBillingAddRefName = "billing_address__vr";
        public const string kShipAddRefName = "ship_to_address__vr";
        public const string kOrderCampaignRefName = "order_campaign__vr";
        public const string kContractRefName = "contract__vr";
        public const string kLinesRefName = "order_lines__vr";
        #endregion
        /// <summary>
        /// Cached result of GetMaxDeliveryDates. Null means it has not been computed yet, and Clear
        /// sets it back to null so the next call recomputes it.
        /// </summary>
        private static int? _maxDeliveryDates;

        #region Constructors

        /// <summary>
        /// Sets SObjName so that InitializeClonedObject describes the order object when it walks
        /// its fields.
        /// </summary>
        public MOrder() : base()
        {
            SObjName = "order__v";
        }

        #endregion

        #region SObject

        /// <summary>
        /// Id of the related account; IsEditable loads the account through it. Most properties
        /// below follow this pattern: assign, and raise a notification named after the field only
        /// when the value differs, so setting the same value again raises nothing.
        /// </summary>
        public string account__v
        {
            get => _account;
            set
            {
                if (_account != value)
                {
                    _account = value;
                    RaisePropertyChanged("account__v");
                }
            }
        }

        public string account_group__v
        {
            get => _acctGroup;
            set
            {
                if (_acctGroup != value)
                {
                    _acctGroup = value;
                    RaisePropertyChanged("account_group__v");
                }
            }
        }

        /// <summary>
        /// Plain auto-properties with no change notification, so bound views are not told when
        /// these two change.
        /// </summary>
        public string account_id__v { get; set; }
        public string account_name__v { get; set; }

        public string best_discount_rule__v
        {
            get => _bestDiscountRule;
            set
            {
                if (_bestDiscountRule != value)
                {
                    _bestDiscountRule = value;
                    RaisePropertyChanged("best_discount_rule__v");
                }
            }
        }

        /// <summary>
        /// Id of the billing address record. The separate line, city, state and postal fields below
        /// hold the address text on the order itself, and all of them are in _cloneMe, so a clone
        /// keeps both the id and the text.
        /// </summary>
        public string billing_address__v
        {
            get => _billingAddr;
            set
            {
                if (_billingAddr != value)
                {
                    _billingAddr = value;
                    RaisePropertyChanged("billing_address__v");
                }
            }
        }

        public string billing_address_line_1__v
        {
            get => _billingAddrLine1;
            set
            {
                if (_billingAddrLine1 != value)
                {
                    _billingAddrLine1 = value;
                    RaisePropertyChanged("billing_address_line_1__v");
                }
            }
        }

        public string billing_address_line_2__v
        {
            get => _billingAddrLine2;
            set
            {
                if (_billingAddrLine2 != value)
                {
                    _billingAddrLine2 = value;
                    RaisePropertyChanged("billing_address_line_2__v");
                }
            }
        }

        public string billing_city__v
        {
            get => _billingCity;
            set
            {
                if (_billingCity != value)
                {
                    _billingCity = value;
                    RaisePropertyChanged("billing_city__v");
                }
            }
        }

        public string billing_contact__v
        {
            get => _billingContact;
            set
            {
                if (_billingContact != value)
                {
                    _billingContact = value;
                    RaisePropertyChanged("billing_contact__v");
                }
            }
        }

        public string billing_country__v
        {
            get => _billingCountry;
            set
            {
                if (_billingCountry != value)
                {
                    _billingCountry = value;
                    RaisePropertyChanged("billing_country__v");
                }
            }
        }

        public string billing_postal_code__v
        {
            get => _billingPostalCode;
            set
            {
                if (_billingPostalCode != value)
                {
                    _billingPostalCode = value;
                    RaisePropertyChanged("billing_postal_code__v");
                }
            }
        }

        public string billing_postal_code_4__v
        {
            get => _billingPostalCode4;
            set
            {
                if (_billingPostalCode4 != value)
                {
                    _billingPostalCode4 = value;
                    RaisePropertyChanged("billing_postal_code_4__v");
                }
            }
        }

        public string billing_state__v
        {
            get => _billingState;
            set
            {
                if (_billingState != value)
                {
                    _billingState = value;
                    RaisePropertyChanged("billing_state__v");
                }
            }
        }

        public string call2__v
        {
            get => _call2;
            set
            {
                if (_call2 != value)
                {
                    _call2 = value;
                    RaisePropertyChanged("call2__v");
                }
            }
        }

        /// <summary>
        /// Starts as an empty string rather than null and is kept when the order is cloned.
        /// </summary>
        public string contract__v
        {
            get => _contract;
            set
            {
                if (_contract != value)
                {
                    _contract = value;
                    RaisePropertyChanged("contract__v");
                }
            }
        }

        public DateTime? datetime__v
        {
            get => _datetime;
            set
            {
                if (_datetime != value)
                {
                    _datetime = value;
                    RaisePropertyChanged("datetime__v");
                }
            }
        }

        /// <summary>
        /// Orders without a date sort after dated ones in CompareByDeliveryDate.
        /// GetMaxDeliveryDates needs this field to be writable, and a clone starts without it
        /// because it is not in the keep list.
        /// </summary>
        public DateTime? delivery_date__v
        {
            get => _deliveryDate;
            set
            {
                if (_deliveryDate != value)
                {
                    _deliveryDate = value;
                    RaisePropertyChanged("delivery_date__v");
                }
            }
        }

        public bool delivery_order__v
        {
            get => _deliveryOrder;
            set
            {
                if (_deliveryOrder != value)
                {
                    _deliveryOrder = value;
                    RaisePropertyChanged("delivery_order__v");
                }
            }
        }
      
        public string disclaimer__v
        {
            get => _disclaimer;
            set
            {
                if (_disclaimer != value)
                {
                    _disclaimer = value;
                    RaisePropertyChanged("disclaimer__v");
                }
            }
        }

        public string entity_reference_id__v { get; set; }

        /// <summary>
        /// Setting this to true locks the order in IsOrderLocked whatever its status is.
        /// </summary>
        public bool lock__v
        {
            get => _lock;
            set
            {
                if (_lock != value)
                {
                    _lock = value;
                    RaisePropertyChanged("lock__v");
                }
            }
        }

        public bool master_order__v
        {
            get => _masterOrder;
            set
            {
                if (_masterOrder != value)
                {
                    _masterOrder = value;
                    RaisePropertyChanged("master_order__v");
                }
            }
        }

        public string notes__v
        {
            get => _notes;
            set
            {
                if (_notes != value)
                {
                    _notes = value;
                    RaisePropertyChanged("notes__v");
                }
            }
        }

        public string order_campaign__v
        {
            get => _orderCampaign;
            set
            {
                if (_orderCampaign != value)
                {
                    _orderCampaign = value;
                    RaisePropertyChanged("order_campaign__v");
                }
            }
        }

        /// <summary>
        /// Listed in _cloneMe, so a clone keeps the original order date while its delivery date is
        /// reset.
        /// </summary>
        public DateTime? order_date__v
        {
            get => _orderDateTime;
            set
            {
                if (_orderDateTime != value)
                {
                    _orderDateTime = value;
                    RaisePropertyChanged("order_date__v");
                }
            }
        }

        /// <summary>
        /// Unlike its neighbours, this setter raises a notification on every assignment, even when
        /// the value is unchanged.
        /// </summary>
        public decimal order_discount__v
        {
            get => _orderDiscount;
            set
            {
                _orderDiscount = value;
                RaisePropertyChanged("order_discount__v");
            }
        }

        public decimal order_discount_rule__v
        {
            get => _orderDiscountRule;
            set
            {
                if (_orderDiscountRule != value)
                {
                    _orderDiscountRule = value;
                    RaisePropertyChanged("order_discount_rule__v");
                }
            }
        }

        /// <summary>
        /// Denominator in CalculateOrderTotalDiscount; a zero here makes that method store a zero
        /// discount instead of dividing.
        /// </summary>
        public decimal order_list_amount__v
        {
            get => _orderListAmt;
            set
            {
                if (_orderListAmt != value)
                {
                    _orderListAmt = value;
                    RaisePropertyChanged("order_list_amount__v");
                }
            }
        }

        public decimal order_net_amount__v
        {
            get => _orderNetAmt;
            set
            {
                if (_orderNetAmt != value)
                {
                    _orderNetAmt = value;
                    RaisePropertyChanged("order_net_amount__v");
                }
            }
        }

        public decimal order_net_amount_rule__v
        {
            get => _orderNetAmtRule;
            set
            {
                if (_orderNetAmtRule != value)
                {
                    _orderNetAmtRule = value;
                    RaisePropertyChanged("order_net_amount_rule__v");
                }
            }
        }

        /// <summary>
        /// Written by CalculateOrderTotalDiscount as a fraction of the list amount, not as a
        /// whole-number percent.
        /// </summary>
        public decimal order_total_discount__v
        {
            get => _totalDiscount;
            set
            {
                if (_totalDiscount != value)
                {
                    _totalDiscount = value;
                    RaisePropertyChanged("order_total_discount__v");
                }
            }
        }

        public long order_total_quantity__v
        {
            get => _totalQuantity;
            set
            {
                if (_totalQuantity != value)
                {
                    _totalQuantity = value;
                    RaisePropertyChanged("order_total_quantity__v");
                }
            }
        }

        public long order_free_goods__v
        {
            get => _totalFreeGoods;
            set
            {
                if (_totalFreeGoods != value)
                {
                    _totalFreeGoods = value;
                    RaisePropertyChanged("order_free_goods__v");
                }
            }
        }

        /// <summary>
        /// Must be writable for GetMaxDeliveryDates to allow more than one delivery date. It is not
        /// in the keep list, so a clone has no parent.
        /// </summary>
        public string parent_order__v
        {
            get => _parentOrder;
            set
            {
                if (_parentOrder != value)
                {
                    _parentOrder = value;
                    RaisePropertyChanged("parent_order__v");
                }
            }
        }

        /// <summary>
        /// Like order_discount__v, this raises a notification on every assignment, even when the
        /// value is unchanged.
        /// </summary>
        public string payment__v
        {
            get => _payment;
            set
            {
                _payment = value;
                RaisePropertyChanged("payment__v");
            }
        }

        public string payment_rule__v
        {
            get => _paymentRule;
            set
            {
                if (_paymentRule != value)
                {
                    _paymentRule = value;
                    RaisePropertyChanged("payment_rule__v");
                }
            }
        }

        public bool request_receipt__v
        {
            get => _requestReceipt;
            set
            {
                if (_requestReceipt != value)
                {
                    _requestReceipt = value;
                    RaisePropertyChanged("request_receipt__v");
                }
            }
        }

        public string ship_address_line_1__v
        {
            get => _shipAddrLine1;
            set
            {
                if (_shipAddrLine1 != value)
                {
                    _shipAddrLine1 = value;
                    RaisePropertyChanged("ship_address_line_1__v");
                }
            }
        }

        public string ship_address_line_2__v
        {
            get => _shipAddrLine2;
            set
            {
                if (_shipAddrLine2 != value)
                {
                    _shipAddrLine2 = value;
                    RaisePropertyChanged("ship_address_line_2__v");
                }
            }
        }

        public string ship_city__v
        {
            get => _shipCity;
            set
            {
                if (_shipCity != value)
                {
                    _shipCity = value;
                    RaisePropertyChanged("ship_city__v");
                }
            }
        }

        public string ship_country__v
        {
            get => _shipCountry;
            set
            {
                if (_shipCountry != value)
                {
                    _shipCountry = value;
                    RaisePropertyChanged("ship_country__v");
                }
            }
        }

        public string ship_postal_code__v
        {
            get => _shipPostalCode;
            set
            {
                if (_shipPostalCode != value)
                {
                    _shipPostalCode = value;
                    RaisePropertyChanged("ship_postal_code__v");
                }
            }
        }

        public string ship_postal_code_4__v
        {
            get => _shipPostalCode4;
            set
            {
                if (_shipPostalCode4 != value)
                {
                    _shipPostalCode4 = value;
                    RaisePropertyChanged("ship_postal_code_4__v");
                }
            }
        }


        public string ship_state__v
        {
            get => _shipState;
            set
            {
                if (_shipState != value)
                {
                    _shipState = value;
                    RaisePropertyChanged("ship_state__v");
                }
            }
        }

        /// <summary>
        /// One of the three order fields GetMaxDeliveryDates requires to be updatable or creatable
        /// before it permits delivery splitting.
        /// </summary>
        public string ship_to_address__v
        {
            get => _shipToAddr;
            set
            {
                if (_shipToAddr != value)
                {
                    _shipToAddr = value;
                    RaisePropertyChanged("ship_to_address__v");
                }
            }
        }

        public string ship_to_address_text__v
        {
            get => _shipToAddrText;
            set
            {
                if (_shipToAddrText != value)
                {
                    _shipToAddrText = value;
                    RaisePropertyChanged("ship_to_address_text__v");
                }
            }
        }

        public string signature__v
        {
            get => _signature;
            set
            {
                if (_signature != value)
                {
                    _signature = value;
                    RaisePropertyChanged("signature__v");
                }
            }
        }

        public DateTime? signature_date__v
        {
            get => _signatureDateTime;
            set
            {
                if (_signatureDateTime != value)
                {
                    _signatureDateTime = value;
                    RaisePropertyChanged("signature_date__v");
                }
            }
        }

        /// <summary>
        /// The values submitted__v and voided__v lock the order in IsOrderLocked. The field is also
        /// added to FieldsToNotClone and is absent from _cloneMe.
        /// </summary>
        public string order_status__v
        {
            get => _status;
            set
            {
                if (value == null)
                {
                    // ended up in crashes where status was set to null. Let's prevent that kind of thing
                    value = string.Empty;
                }

                if (_status != value)
                {
                    _status = value;
                    RaisePropertyChanged("order_status__v");
                }
            }
        }

        public string warning__v
        {
            get => _warning;
            set
            {
                if (_warning != value)
                {
                    _warning = value;
                    RaisePropertyChanged("warning__v");
                }
            }
        }

        public string delivery_order_warning__v
        {
            get => _deliveryOrderWarning;
            set
            {
                if (_deliveryOrderWarning != value)
                {
                    _deliveryOrderWarning = value;
                    RaisePropertyChanged("delivery_order_warning__v");
                }
            }
        }

        /// <summary>
        /// RaiseWholesalerChanged raises this same notification without changing the value.
        /// </summary>
        public string wholesaler__v
        {
            get => _wholeSaler;
            set
            {
                if (value == null)
                {
                    // ended up in crashes where wholesaler was set to null. Let's prevent that kind of thing
                    value = string.Empty;
                }

                if (_wholeSaler != value)
                {
                    _wholeSaler = value;
                    RaisePropertyChanged("wholesaler__v");
                }
            }
        }

        public decimal? order_total_profit__v
        {
            get => _orderTotalProfit;
            set
            {
                if (_orderTotalProfit != value)
                {
                    _orderTotalProfit = value;
                    RaisePropertyChanged("order_total_profit__v");
                }
            }
        }

        public string payer__v
        {
            get => _payer;
            set
            {
                if (_payer != value)
                {
                    _payer = value;
                    RaisePropertyChanged("payer__v");
                }
            }
        }

        public string wholesaler_account_partner__v
        {
            get => _wholesalerAccountPartner;
            set
            {
                if (_wholesalerAccountPartner != value)
                {
                    _wholesalerAccountPartner = value;
                    RaisePropertyChanged("wholesaler_account_partner__v");
                }
            }
        }

        public string wholesaler_priority__v
        {
            get => _wholesalerPriority;
            set
            {
                if (_wholesalerPriority != value)
                {
                    _wholesalerPriority = value;
                    RaisePropertyChanged("wholesaler_priority__v");
                }
            }
        }

        public string delivery_location__v
        {
            get => _deliveryLocation;
            set
            {
                if (_deliveryLocation != value)
                {
                    _deliveryLocation = value;
                    RaisePropertyChanged("delivery_location__v");
                }
            }
        }

        /// <summary>
        /// Stored as a string. When both orders have a rank and new split mode is on,
        /// CompareByDeliveryDate orders by this value as text.
        /// </summary>
        public string delivery_rank__v
        {
            get => _deliveryRank;
            set
            {
                if (_deliveryRank != value)
                {
                    _deliveryRank = value;
                    RaisePropertyChanged("delivery_rank__v");
                }
            }
        }

        public string receipt_email__v
        {
            get => _receiptEmail;
            set
            {
                if (_receiptEmail != value)
                {
                    _receiptEmail = value;
                    RaisePropertyChanged("receipt_email__v");
                }
            }
        }

        public string price_book__v
        {
            get => _priceBook;
            set
            {
                if (_priceBook != value)
                {
                    _priceBook = value;
                    RaisePropertyChanged("price_book__v");
                }
            }
        }

        public string assortment__v
        {
            get => _assortment;
            set
            {
                if (_assortment != value)
                {
                    _assortment = value;
                    RaisePropertyChanged("assortment__v");
                }
            }
        }

        /// <summary>
        /// Pass-through override that reads and writes the base flag unchanged.
        /// </summary>
        public override bool IsChanged_vod 
        {
            get => base.IsChanged_vod;
            set
            {
                base.IsChanged_vod = value;
            }
        }

        public DateTime? last_inventory_monitoring_date__v
        {
            get => _lastInventoryMonitoringDate;
            set
            {
                if (_lastInventoryMonitoringDate != value)
                {
                    _lastInventoryMonitoringDate = value;
                    RaisePropertyChanged("last_inventory_monitoring_date__v");
                }
            }
        }

        /// <summary>
        /// Its name matches kFieldLastInventoryMonitoring.
        /// </summary>
        public string last_inventory_monitoring__v
        {
            get => _lastInventoryMonitoring;
            set
            {
                if (_lastInventoryMonitoring != value)
                {
                    _lastInventoryMonitoring = value;
                    RaisePropertyChanged("last_inventory_monitoring__v");
                }
            }
        }

        /// <summary>
        /// The delivery discount properties use the base SetProperty helper instead of the manual
        /// compare-and-raise pattern. They are exactly the eight order fields
        /// AreDeliveryDiscountRulesEnabled requires to exist and be writable.
        /// </summary>
        public decimal? order_delivery_discount__v
        {
            get => _orderDeliveryDiscount;
            set => SetProperty(ref _orderDeliveryDiscount, value, "order_delivery_discount__v");
        }

        public decimal? order_delivery_list_amount__v
        {
            get => _orderDeliveryListAmount;
            set => SetProperty(ref _orderDeliveryListAmount, value, "order_delivery_list_amount__v");
        }

        public decimal? order_delivery_net_amount__v
        {
            get => _orderDeliveryNetAmount;
            set => SetProperty(ref _orderDeliveryNetAmount, value, "order_delivery_net_amount__v");
        }

        public decimal? order_delivery_discount_value__v
        {
            get => _orderDeliveryDiscountValue;
            set => SetProperty(ref _orderDeliveryDiscountValue, value, "order_delivery_discount_value__v");
        }

        /// <summary>
        /// The only integer one among the delivery discount values; the others are nullable
        /// decimals or a flag.
        /// </summary>
        public int? delivery_discounted_quantity__v
        {
            get => _deliveryDiscountedQuantity;
            set => SetProperty(ref _deliveryDiscountedQuantity, value, "delivery_discounted_quantity__v");
        }

        public decimal? order_combined_net_amount__v
        {
            get => _orderCombinedNetAmount;
            set => SetProperty(ref _orderCombinedNetAmount, value, "order_combined_net_amount__v");
        }

        public decimal? order_combined_total_discount__v
        {
            get => _orderCombinedTotalDiscount;
            set => SetProperty(ref _orderCombinedTotalDiscount, value, "order_combined_total_discount__v");
        }

        public bool delivery_discount_applied__v
        {
            get => _deliveryDiscountApplied;
            set => SetProperty(ref _deliveryDiscountApplied, value, "delivery_discount_applied__v");
        }

        #endregion

        #region CoreSObject

        /// <summary>
        /// Adds order_status__v to whatever set the base getter returns before handing it back.
        /// </summary>
        public override HashSet<string> FieldsToNotClone
        {
            get
            {
                var hashSet = base.FieldsToNotClone;
                hashSet.Add("order_status__v");
                return hashSet;
            }
        }

        // Orders whose account has no default order type cannot be edited
        public override bool IsEditable()
        {
            // A locked order is never editable, and this check runs before any account lookup.
            if (IsOrderLocked())
            {
                return false;
            }

            // With no account id, the base rule alone decides editability.
            if (!String.IsNullOrEmpty(account__v))
            {
                // If the account can't be loaded, the check is skipped and the base rule decides.
                // Editing is blocked here only when an account is found and has no default order
                // type.
                var account = DataServiceUtils.GetObjectFromId("account__v", account__v, null) as MAccount;
                if (account != null && account.DefaultOrderType == null)
                {
                    return false;
                }
            }

            return base.IsEditable();
        }

        /// <summary>
        /// Returns false unconditionally, so no order passes this check whatever its status.
        /// </summary>
        public override bool IsDeleteable()
        {
            return false;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Order Totals Discount % is always calculated based on the net amount over the list amount (better name: total order discount percentage).
        /// </summary>
        public void CalculateOrderTotalDiscount()
        {
            //division by zero
            if (order_list_amount__v == 0)
            {
                // An order with no list amount reports a zero total discount instead of a computed
                // ratio.
                order_total_discount__v = 0;
                return;
            }

            // Worked example: list 200 and net 150 give (200 - 150) / 200 = 0.25. A net amount
            // above the list amount gives a negative value.
            order_total_discount__v = (order_list_amount__v - order_net_amount__v) / order_list_amount__v;
        }

        /// <summary>
        /// Al submitted and voided orders are locked. Lock__v can also be used to locked orders explictly.
        /// </summary>
        public bool IsOrderLocked()
        {
            // The order is locked by the explicit flag or by either status string. The comparisons
            // are exact and case-sensitive, so any other status, including empty, leaves the order
            // unlocked unless lock__v is set.
            return lock__v || order_status__v == "submitted__v" || order_status__v == "voided__v";
        }

        /// <summary>
        /// Resets a freshly cloned order. Fields in _cloneMe or in any zvod map keep their copied
        /// values. Every other described field goes back to its default and loses its cached
        /// related record. The copy then gets a new identity.
        /// </summary>
        public override void InitializeClonedObject()
        {
            // Collects every field name to keep. The zvod getters build their maps on first use,
            // so this step also runs InitZvodCopyFields if it hasn't run.
            var hashSet = new HashSet<string>();
            hashSet.UnionWith(_cloneMe);
            hashSet.UnionWith(GetZvodOrderCampaignFields().Keys);
            hashSet.UnionWith(GetZvodOrderContractFields().Keys);
            hashSet.UnionWith(GetZvodOrderBillAddressFields().Keys);
            hashSet.UnionWith(GetZvodOrderShipAddressFields().Keys);
            hashSet.UnionWith(GetZvodOrderAccountFields().Keys);
            hashSet.UnionWith(GetZvodOrderDeliveryAddressFields().Keys);
            hashSet.UnionWith(GetZvodOrderPartnerWholesalerFields().Keys);
            hashSet.UnionWith(GetZvodOrderPayerFields().Keys);

            // Walks the order's described fields, not the keep set, so keep-set names that the
            // metadata lacks have no effect.
            var describeObjectResult = MetadataProvider.GetDescribeObjectResult(SObjName, null);
            foreach (Field field in describeObjectResult.Fields)
            {
                if (hashSet.Contains(field.Name))
                {
                    continue;
                }
                // Example: delivery_date__v, parent_order__v and order_status__v are not in the
                // keep set, so each is set back to its default here.
                SetFieldDefaultValue(field, true);
                // Clears only a reference that already has an entry, so the copy doesn't hold the
                // related record of a field that was just reset.
                if (!String.IsNullOrEmpty(field.RelationshipOutboundName) && References.ContainsKey(field.RelationshipOutboundName))
                {
                    References[field.RelationshipOutboundName] = null;
                }
            }

            // The id and mobile id get the same newly generated value, and the name is
            // regenerated, so the copy is flagged new and does not share the source order's
            // identity.
            IsNew_vod = true;
            id = mobile_id__v = GetNewMobileID();
            name__v = GetNewName();
        }

        /// <summary>
        /// Raises the wholesaler notification without touching the value, letting listeners re-run
        /// whatever depends on the wholesaler.
        /// </summary>
        public void RaiseWholesalerChanged()
        {
            RaisePropertyChanged("wholesaler__v");
        }
        #endregion

        #region ZVOD

        /// <summary>
        /// Each getter builds all maps on its first call and then returns the shared cached
        /// dictionary itself. Changes a caller makes to the returned map therefore persist for
        /// every later caller until Clear.
        /// </summary>
        public static Dictionary<string, string> GetZvodOrderCampaignFields()
        {
            InitZvodCopyFields();
            return _zvodOrderCampaignFields;
        }

        public static Dictionary<string, string> GetZvodOrderContractFields()
        {
            InitZvodCopyFields();
            return _zvodOrderContractFields;
        }

        public static Dictionary<string, string> GetZvodOrderBillAddressFields()
        {
            InitZvodCopyFields();
            return _zvodOrderBillAddressFields;
        }

        /// <summary>
        /// Filled from zvod_da_ order fields resolved against the address object, not from
        /// zvod_apd_ fields.
        /// </summary>
        public static Dictionary<string, string> GetZvodOrderShipAddressFields()
        {
            InitZvodCopyFields();
            return _zvodOrderShipAddressFields;
        }

        public static Dictionary<string, string> GetZvodOrderAccountFields()
        {
            InitZvodCopyFields();
            return _zvodOrderAccountFields;
        }

        /// <summary>
        /// Returns the map filled from zvod_apd_ fields on the account partner object; zvod_da_
        /// fields go to the ship address map instead.
        /// </summary>
        public static Dictionary<string, string> GetZvodOrderDeliveryAddressFields()
        {
            InitZvodCopyFields();
            return _zvodPartnerDelvieryAddressFields;
        }

        public static Dictionary<string, string> GetZvodOrderPartnerWholesalerFields()
        {
            InitZvodCopyFields();
            return _zvodPartnerWholesalerFields;
        }

        public static Dictionary<string, string> GetZvodOrderPayerFields()
        {
            InitZvodCopyFields();
            return _zvodPartnerPayerFields;
        }

        /// <summary>
        /// Builds all eight maps in one pass over the order's fields. Only the campaign map is
        /// tested as the done marker, so all eight are allocated before any lookup, and none is
        /// ever null once that marker is set.
        /// </summary>
        private static void InitZvodCopyFields()
        {
            // Once the campaign map exists, the work is treated as done. Clear nulls this map,
            // which makes the next call rebuild all eight.
            if (_zvodOrderCampaignFields != null)
            {
                return;
            }

            _zvodOrderCampaignFields = new Dictionary<string, string>();
            _zvodOrderBillAddressFields = new Dictionary<string, string>();
            _zvodOrderShipAddressFields = new Dictionary<string, string>();
            _zvodOrderAccountFields = new Dictionary<string, string>();
            _zvodOrderContractFields = new Dictionary<string, string>();
            _zvodPartnerDelvieryAddressFields = new Dictionary<string, string>();
            _zvodPartnerWholesalerFields = new Dictionary<string, string>();
            _zvodPartnerPayerFields = new Dictionary<string, string>();

            // Fetches describe results for each source object and for the order itself. Campaign,
            // contract and account partner are null-checked below, so if one of those is not
            // described, its maps stay empty.
            var metadataProvider = GetMetadataProvider();
            var describeObjectResult = metadataProvider.GetDescribeObjectResult("address__v", null);
            var describeObjectResult2 = metadataProvider.GetDescribeObjectResult("order_campaign__v", null);
            var describeObjectResult3 = metadataProvider.GetDescribeObjectResult("account__v", null);
            var describeObjectResult4 = metadataProvider.GetDescribeObjectResult("contract__v", null);
            var describeObjectResult5 = metadataProvider.GetDescribeObjectResult("account_partner__v", null);
            var describeObjectResult6 = metadataProvider.GetDescribeObjectResult("order__v", null);

            foreach (Field field in describeObjectResult6.Fields)
            {
                // Example: an order field zvod_da_city__v loses its prefix to give city__v, which
                // GetZvodSourceField resolves on the address object. A non-null result maps
                // zvod_da_city__v to that source field's name.
                if (field.Name.StartsWith(ZVOD_DA))
                {
                    string name = field.Name.Substring(ZVOD_DA.Length);
                    Field zvodSourceField = describeObjectResult.GetZvodSourceField(field, name);
                    if (zvodSourceField != null)
                    {
                        // Dictionary.Add throws on a duplicate key, so each order field name must
                        // appear only once in the describe result.
                        _zvodOrderShipAddressFields.Add(field.Name, zvodSourceField.Name);
                    }
                    // Every branch ends with continue, so each field is handled by one prefix
                    // only. A null source field means the order field is skipped and gets no
                    // mapping.
                    continue;
                }

                // Billing address copies resolve against the same address describe as the zvod_da_
                // copies above.
                if (field.Name.StartsWith(ZVOD_BA))
                {
                    string name2 = field.Name.Substring(ZVOD_BA.Length);
                    Field zvodSourceField2 = describeObjectResult.GetZvodSourceField(field, name2);
                    if (zvodSourceField2 != null)
                    {
                        _zvodOrderBillAddressFields.Add(field.Name, zvodSourceField2.Name);
                    }
                    continue;
                }

                // Account copies resolve against the account describe result.
                if (field.Name.StartsWith(ZVOD_A))
                {
                    string name3 = field.Name.Substring(ZVOD_A.Length);
                    Field zvodSourceField3 = describeObjectResult3.GetZvodSourceField(field, name3);
                    if (zvodSourceField3 != null)
                    {
                        _zvodOrderAccountFields.Add(field.Name, zvodSourceField3.Name);
                    }
                    continue;
                }

                // Campaign copies are mapped only when the order campaign object is described;
                // otherwise the field is passed over.
                if (field.Name.StartsWith(ZVOD_OC))
                {
                    if (describeObjectResult2 != null)
                    {
                        string name4 = field.Name.Substring(ZVOD_OC.Length);
                        Field zvodSourceField4 = describeObjectResult2.GetZvodSourceField(field, name4);
                        if (zvodSourceField4 != null)
                        {
                            _zvodOrderCampaignFields.Add(field.Name, zvodSourceField4.Name);
                        }
                    }
                    continue;
                }

                if (field.Name.StartsWith(ZVOD_C))
                {
                    if (describeObjectResult4 != null)
                    {
                        string name5 = field.Name.Substring(ZVOD_C.Length);
                        Field zvodSourceField5 = describeObjectResult4.GetZvodSourceField(field, name5);
                        if (zvodSourceField5 != null)
                        {
                            _zvodOrderContractFields.Add(field.Name, zvodSourceField5.Name);
                        }
                    }
                    continue;
                }

                // The three partner prefixes all resolve against the account partner object and
                // differ only in which map they fill.
                if (field.Name.StartsWith(ZVOD_APD))
                {
                    if (describeObjectResult5 != null)
                    {
                        string name6 = field.Name.Substring(ZVOD_APD.Length);
                        Field zvodSourceField6 = describeObjectResult5.GetZvodSourceField(field, name6);
                        if (zvodSourceField6 != null)
                        {
                            _zvodPartnerDelvieryAddressFields.Add(field.Name, zvodSourceField6.Name);
                        }
                    }
                    continue;
                }

                if (field.Name.StartsWith(ZVOD_APW))
                {
                    if (describeObjectResult5 != null)
                    {
                        string name7 = field.Name.Substring(ZVOD_APW.Length);
                        Field zvodSourceField7 = describeObjectResult5.GetZvodSourceField(field, name7);
                        if (zvodSourceField7 != null)
                        {
                            _zvodPartnerWholesalerFields.Add(field.Name, zvodSourceField7.Name);
                        }
                    }
                    continue;
                }

                // Fields with none of the zvod prefixes reach this point and are skipped.
                if (!field.Name.StartsWith(ZVOD_APP))
                {
                    continue;
                }
                if (describeObjectResult5 != null)
                {
                    string name8 = field.Name.Substring(ZVOD_APP.Length);
                    Field zvodSourceField8 = describeObjectResult5.GetZvodSourceField(field, name8);
                    if (zvodSourceField8 != null)
                    {
                        _zvodPartnerPayerFields.Add(field.Name, zvodSourceField8.Name);
                    }
                }
            }
        }

        #endregion

        #region Delivery documents

        /// <summary>
        /// Returns how many delivery dates an order may be split across. The value is computed once
        /// from settings and metadata, then served from the cache.
        /// </summary>
        public static int GetMaxDeliveryDates()
        {
            if (!_maxDeliveryDates.HasValue)
            {
                // Reads number_delivery_dates__v, falling back to 0 when the setting is absent.
                _maxDeliveryDates = TortenexSettings.GetIntegerWithDefault("number_delivery_dates__v", null, null, 0, "tortenex_settings__v");

                // Caps the value at 12, so a setting of 20 becomes 12.
                var max = 12;
                if (_maxDeliveryDates > max)
                {
                    _maxDeliveryDates = max;
                }

                var min = 1;
                // Only a value above 1 triggers the metadata check; a value of 1 or less is kept
                // as read.
                if (_maxDeliveryDates > min)
                {
                    // If we can't write/ create a specific field, we can't use the new way of creating deliveries
                    var metadataProvider = GetMetadataProvider();
                    // Needs write access to the parent, ship-to address and delivery date fields
                    // on the order, plus a delivery quantity field on order lines. If any is
                    // missing the result becomes 0, which NewSplitModeEnabled treats as off.
                    // Example: a setting of 5 with a read-only delivery_date__v yields 0.
                    if (!metadataProvider.IsFieldUpdateOrCreatable("order__v", "parent_order__v") ||
                        !metadataProvider.IsFieldUpdateOrCreatable("order__v", "ship_to_address__v") ||
                        !metadataProvider.IsFieldUpdateOrCreatable("order__v", "delivery_date__v") ||
                        metadataProvider.GetFieldDefn("order_line__v", "delivery_quantity__v", true) == null)
                    {
                        _maxDeliveryDates = min - 1;
                    }
                }
            }
            // By this point the field always holds a value, because the branch above assigns it
            // from an int.
            return _maxDeliveryDates.Value;
        }

        /// <summary>
        /// New split mode needs om_delivery_split_mode__v set to 1, 2 or 3 and a delivery-date
        /// limit above 0. The mode is reread on every call, while the limit comes from the cache.
        /// Example: mode 2 with a limit of 0 returns false.
        /// </summary>
        public static bool NewSplitModeEnabled()
        {
            int splitMode = TortenexSettings.GetIntegerWithDefault("om_delivery_split_mode__v", null, null, 0, "tortenex_settings__v");
            var validSplitMode = splitMode == 1 || splitMode == 2 || splitMode == 3;
            return validSplitMode && GetMaxDeliveryDates() > 0;
        }

        /// <summary>
        /// Returns exactly the same value as NewSplitModeEnabled, so the old mode counts as
        /// disabled whenever the new one is enabled.
        /// </summary>
        public static bool OldSplitModeDisabled()
        {
            return NewSplitModeEnabled();
        }

        /// <summary>
        /// Order fields that must exist and be editable or creatable before delivery discount rules
        /// are enabled. They match the eight delivery properties on this class.
        /// </summary>
        private static readonly string[] _requiredOrderDeliveryDiscountFields =
        {
            "order_delivery_discount__v",
            "order_delivery_list_amount__v",
            "order_delivery_net_amount__v",
            "order_delivery_discount_value__v",
            "delivery_discounted_quantity__v",
            "order_combined_net_amount__v",
            "order_combined_total_discount__v",
            "delivery_discount_applied__v",
        };

        /// <summary>
        /// Order line fields with the same requirement, looked up on order_line__v.
        /// </summary>
        private static readonly string[] _requiredOrderLineDeliveryDiscountFields =
        {
            "delivery_discounted_quantity__v",
            "delivery_line_discount__v",
            "delivery_line_discount_rule__v",
            "delivery_brand_discount__v",
            "delivery_brand_discount_rule__v",
            "delivery_group_discount__v",
            "delivery_group_discount_rule__v",
            "total_delivery_discount__v",
            "delivery_net_price__v",
            "delivery_list_amount__v",
            "delivery_net_amount__v",
            "delivery_discount_value__v",
            "delivery_pricing_rules__v",
            "combined_net_amount__v",
            "combined_discount__v",
        };

        /// <summary>
        /// Checks in order and stops at the first failure: new split mode, then an active
        /// delivery_discount_rule__v object type on pricing_rule__v, then each required field. A
        /// field fails only when it is missing or is neither editable nor creatable.
        /// </summary>
        public static bool AreDeliveryDiscountRulesEnabled()
        {
            if (!NewSplitModeEnabled())
            {
                return false;
            }

            // The lookup already filters for active types, and the Active flag on the result is
            // checked again below.
            var pricingRuleObject = GetMetadataProvider().GetObjectTypeByApiName("delivery_discount_rule__v", "pricing_rule__v", ObjectTypeFilter.Active);
            if (pricingRuleObject == null || !pricingRuleObject.Active)
            {
                return false;
            }

            foreach (var field in _requiredOrderDeliveryDiscountFields)
            {
                var metadataField = GetMetadataProvider().GetFieldDefn("order__v", field, true);
                if (metadataField == null || (!metadataField.Editable && !metadataField.Creatable))
                {
                    return false;
                }
            }

            foreach (var field in _requiredOrderLineDeliveryDiscountFields)
            {
                var metadataField = GetMetadataProvider().GetFieldDefn("order_line__v", field, true);
                if (metadataField == null || (!metadataField.Editable && !metadataField.Creatable))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Modes 2 and 3 count as splitting by account partner. This ignores the delivery-date
        /// limit, so mode 3 with a limit of 0 returns true while NewSplitModeEnabled returns false.
        /// </summary>
        public static bool UsingAccountPartnerForSplit()
        {
            int splitMode = TortenexSettings.GetIntegerWithDefault("om_delivery_split_mode__v", null, null, 0, "tortenex_settings__v");
            var usingWholesaler = splitMode == 2 || splitMode == 3;
            return usingWholesaler;
        }

        /// <summary>
        /// Comparison used to sort delivery orders. It orders by rank when new split mode is on,
        /// the order metadata has delivery_rank__v and both orders have a rank; otherwise it orders
        /// by delivery date.
        /// </summary>
        public static int CompareByDeliveryDate(MOrder order1, MOrder order2)
        {
            if (NewSplitModeEnabled() && GetMetadataProvider().GetFieldDefn("order__v", "delivery_rank__v", true) != null && order1.delivery_rank__v != null && order2.delivery_rank__v != null)
            {
                // Ranks compare as text with String.CompareTo, not as numbers, so for example a
                // rank of 10 sorts before 2.
                return order1.delivery_rank__v.CompareTo(order2.delivery_rank__v);
            }

            // Two orders without a delivery date fall back to CompareById; an order without a
            // date sorts after one that has a date.
            if (!order1.delivery_date__v.HasValue)
            {
                return order2.delivery_date__v.HasValue ? 1 : CompareById(order1, order2);
            }
            else if (!order2.delivery_date__v.HasValue)
            {
                return -1;
            }

            // When both dates are present, the earlier date sorts first.
            return order1.delivery_date__v.Value.CompareTo(order2.delivery_date__v.Value);
        }

        #endregion

        /// <summary>
        /// Drops cached metadata so the next access reloads it. Only five of the eight maps are
        /// nulled here, but InitZvodCopyFields tests only the campaign map, so the next getter call
        /// reallocates and refills all eight.
        /// </summary>
        public static void Clear()
        {
            _zvodOrderCampaignFields = null;
            _zvodOrderShipAddressFields = null;
            _zvodOrderAccountFields = null;
            _zvodOrderBillAddressFields = null;
            _zvodOrderContractFields = null;
            // The next GetMaxDeliveryDates call rereads the setting and repeats the metadata
            // checks.
            _maxDeliveryDates = null;
        }

        // Object Metadata says these fields can be cloned
        private static ISet<string> _cloneMe = new HashSet<string>
        {
            "object_type__v",   
            "account__v",
            "account_group__v",
            "account_id__v",
            "account_name__v",
            "best_discount_rule__v",
            "billing_address__v",
            "billing_address_line_1__v",
            "billing_address_line_2__v",
            "billing_city__v",
            "billing_contact__v",
            "billing_country__v",
            "billing_postal_code__v",
            "billing_postal_code_4__v",
            "billing_state__v",
            "contract__v",
            "delivery_location__v",
            "receipt_email__v",
            "list_amount__v",
            "net_amount__v",
            "order_campaign__v",
            "order_discount__v",
            "order_discount_rule__v",
            "order_free_goods__v",
            "order_list_amount__v",
            "order_net_amount__v",
            "order_net_amount_rule__v",
            "order_total_discount__v",
            "order_total_profit__v",
            "order_total_quantity__v",
            "payer__v",
            "payment__v",
            "payment_rule__v",
            "ship_address_line_1__v",
            "ship_address_line_2__v",
            "ship_city__v",
            "ship_country__v",
            "ship_postal_code__v",
            "ship_postal_code_4__v",
            "ship_state__v",
            "ship_to_address__v",
            "ship_to_address_text__v",
            "total_discount__v",
            "warning__v",
            "wholesaler__v",
            "wholesaler_account_partner__v",
            "order_date__v",
            "price_book__v",
            "assortment__v",
            "CurrencyIsoCode",
            "local_currency__sys"
        };
    }
}
