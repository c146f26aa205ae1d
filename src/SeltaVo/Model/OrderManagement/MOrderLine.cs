/*
 * Holds one order line record: quantity, list and net pricing, the discount and payment fields,
 * delivery discount fields and sorting data, each exposed as a property that raises change
 * notifications. Quantity and free-goods setters call BeforeSave, which keeps delivery_quantity__v
 * equal to paid plus free units. CalculateListAmount, CalculateNetAmount and
 * CalculateNetAmountRule turn unit price, quantity and discount fractions into amounts, final net
 * price and profit. CompareTo orders lines by assortment sorting, then by product sort codes and
 * names, which it looks up once per instance and caches. Static helpers build, once, the maps that
 * link zvod_ prefixed line fields to product, product information and inventory monitoring fields.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Repository;
using SeltaVo.Repository.OrderManagement;
using SeltaVo.Settings;
using SeltaVo.ViewModel.OrderManagement;

namespace SeltaVo.Model.OrderManagement
{
    /// <summary>
    /// An order line record built on SObject, with the field set of order_line__v. It implements
    /// IComparable so that a list of lines can be sorted with CompareTo, which ranks by assortment
    /// sorting first and then by product data.
    /// </summary>
    public class MOrderLine : SObject, IComparable<MOrderLine>
    {
        /// <summary>
        /// The recommended quantity fields are listed in OrderLineReadOnlyFields, so the line only
        /// carries them and an editor treats them as read-only.
        /// </summary>
        private string _recommendedQuantityReason;
        private bool _recommendedQuantityUsed;
        private int? _recommendedQuantity;
        private string _brandBestPriceRule;
        private decimal _brandDiscount;
        private decimal _brandDiscountRule;
        private string _brandWarning;
        private long _deliveryQty;
        private int _freeGoods;
        private int _freeGoodsRule;
        private string _freeGoodBestPriceRule;
        private decimal _groupDiscount;
        private decimal _groupDiscountRule;
        private string _groupWarning;
        private decimal _lineDiscount;
        private decimal _lineDiscountRule;
        private string _lineBestPriceRule;
        private string _lineWarning;
        private decimal _listAmt;
        private decimal _listPrice;
        private decimal _netAmt;
        private decimal _netAmtRule;
        private decimal _netPrice;
        private decimal _netPriceRule;
        private string _order;
        private decimal _orderDiscount;
        private decimal _orderDiscountRule;
        /// <summary>
        /// All six payment strings start as an empty string rather than null, so a new line reads
        /// "" until something assigns it.
        /// </summary>
        private string _payment = string.Empty;
        private string _paymentBrand = string.Empty;
        private string _paymentBrandRule = string.Empty;
        private string _paymentGroup = string.Empty;
        private string _paymentGroupRule = string.Empty;
        private string _paymentRule = string.Empty;
        private string _product;
        /// <summary>
        /// The product group starts empty, and its setter turns null into an empty string, so this
        /// field holds a string from the start.
        /// </summary>
        private string _productGroup = string.Empty;
        private long? _quantity;
        /// <summary>
        /// The setter of quantity__v copies each new quantity into this field. DisplayQuantity also
        /// has its own setter, so the two values can differ until the next quantity change.
        /// </summary>
        private long? _displayQuantity;
        private string _rule;
        private decimal _totalDiscount;
        private decimal _totalDiscountRule;
        private string _totalPayment;
        private string _totalPaymentRule;
        private string _unitOfMeasure;
        private bool _zvodProductGrouping;
        private string _suggestion = string.Empty;
        private string _productIdentifier = string.Empty;
        private decimal _finalNetPrice;
        private decimal _finalNetPriceRule;
        private int? _discountCalculationPath;
        private decimal? _suggestedRetailPriceRule;
        private decimal? _suggestedRetailPrice;
        private decimal? _profit;
        private bool _addedFromPack;
        /// <summary>
        /// These four static maps are shared by every order line. A null product map means the maps
        /// have not been built yet, and InitZvodCopyFields builds all four on first use.
        /// </summary>
        private static Dictionary<string, Field> _zvodOrderLineProductFields;
        private static Dictionary<string, Field> _zvodOrderLineProductInformation;
        private static Dictionary<string, Field> _zvodOrderLinesInvMonLineFields;
        private static Dictionary<string, Field> _zvodOrderLinesPullInFields;

        /// <summary>
        /// The assortment line supplies sorting__v, which AssortmentSortCode reads as the first
        /// sort key in CompareTo.
        /// </summary>
        private MAssortmentLine _assortmentLine;
        
        private string _bundlePackName;
        private long _quantityFromPack;
        private int? _quantityOverride;
        private int? _deliveryDiscountedQuantity;
        private decimal? _deliveryLineDiscount;
        private decimal? _deliveryLineDiscountRule;
        private decimal? _deliveryBrandDiscount;
        private decimal? _deliveryBrandDiscountRule;
        private decimal? _deliveryGroupDiscount;
        private decimal? _deliveryGroupDiscountRule;
        private decimal? _totalDeliveryDiscount;
        private decimal? _deliveryNetPrice;
        private decimal? _deliveryListAmount;
        private decimal? _deliveryNetAmount;
        private decimal? _deliveryDiscountValue;

        private string _deliveryPricingRules;
        
        // zvod_ prefixed fields
        public const string ZVOD_PC = "zvod_pc_";
        /// <summary>
        /// An order line field named with this prefix maps to a product_information__v field. If
        /// that object has no metadata, the field is still added, with an empty Field as its
        /// source.
        /// </summary>
        public const string ZVOD_PI = "zvod_pi_";
        /// <summary>
        /// An order line field named with this prefix maps to an inventory_monitoring_line__v
        /// field. If that object has no metadata, these fields are left out.
        /// </summary>
        public const string ZVOD_IML = "zvod_iml_";

        // object and field names (the order loads them for pricing rules and the order editor)
        public const string kObjectName = "order_line__v";
        /// <summary>
        /// These names match the properties and object name below, so code that reads fields by
        /// name can use the constants.
        /// </summary>
        public const string kOrderField = "order__v";
        public const string kObjectTypeField = "object_type__v";
        public const string kRuleField = "rule__v";
        public const string kAddedFromPk = "added_from_pack__v";
        public const string kProfitField = "profit__v";
        public const string kSrpField = "suggested_retail_price__v";
        public const string kSrpRuleField = "suggested_retail_price_rule__v";

        /// <summary>
        /// The two combined values are listed in OrderLineReadOnlyFields and
        /// SpecialDiscountDeliveryFields, but not in DiscountDeliveryFieldsWithChildNodes.
        /// </summary>
        private decimal? _combinedNetAmount;
        private decimal? _combinedDiscount;

        private bool _isBundleLine;

        /// <summary>
        /// A flag kept on the instance that raises a change notification only when the value
        /// actually changes. None of the pricing or discard logic in this class reads it.
        /// </summary>
        public bool IsBundleLine
        {
            get { return _isBundleLine; }
            set
            {
                if (_isBundleLine != value)
                {
                    _isBundleLine = value;
                    RaisePropertyChanged(nameof(IsBundleLine));
                }
            }
        }

        /// <summary>
        /// Has no backing field. It is worked out on each read from bundle_pack_name__v, so any
        /// non-empty pack name makes it true.
        /// </summary>
        public bool IsAttachedBundleLine => !String.IsNullOrEmpty(bundle_pack_name__v);

        private bool? _isDiscountFromFreeGoods;

        /// <summary>
        /// A three-state flag: null means it has not been set, which is not the same as false.
        /// </summary>
        public bool? IsDiscountFromFreeGoods
        {
            get { return _isDiscountFromFreeGoods; }
            set
            {
                if (_isDiscountFromFreeGoods != value)
                {
                    _isDiscountFromFreeGoods = value;
                    RaisePropertyChanged(nameof(IsDiscountFromFreeGoods));
                }
            }
        }

        /// <summary>
        /// SObjName must hold the object name, because InitializeClonedObject reads it to fetch the
        /// field metadata.
        /// </summary>
        public MOrderLine()
        {
            SObjName = "order_line__v";
        }
        
        public string recommended_quantity_reason__v
        {
            get { return _recommendedQuantityReason; }
            set
            {
                if (_recommendedQuantityReason != value)
                {
                    _recommendedQuantityReason = value;
                    RaisePropertyChanged("recommended_quantity_reason__v");
                }
            }
        }


        public bool recommended_quantity_used__v
        {
            get { return _recommendedQuantityUsed; }
            set
            {
                if (_recommendedQuantityUsed != value)
                {
                    _recommendedQuantityUsed = value;
                    RaisePropertyChanged("recommended_quantity_used__v");
                }
            }
        }


        /// <summary>
        /// Nullable, so a line can say there is no recommendation (null), which is not the same as
        /// a recommended quantity of zero.
        /// </summary>
        public int? recommended_quantity__v
        {
            get { return _recommendedQuantity; }
            set
            {
                if (_recommendedQuantity != value)
                {
                    _recommendedQuantity = value;
                    RaisePropertyChanged("recommended_quantity__v");
                }
            }
        }


        public string brand_best_price_rule__v
        {
            get { return _brandBestPriceRule; }
            set
            {
                if (_brandBestPriceRule != value)
                {
                    _brandBestPriceRule = value;
                    RaisePropertyChanged("brand_best_price_rule__v");
                }
            }
        }

        /// <summary>
        /// The brand discount is in OrderLineRuleFields but not in OrderLineReadOnlyFields, so the
        /// user can edit it. Its rule counterpart below is read-only.
        /// </summary>
        public decimal brand_discount__v
        {
            get { return _brandDiscount; }
            set
            {
                if (_brandDiscount != value)
                {
                    _brandDiscount = value;
                    RaisePropertyChanged("brand_discount__v");
                }
            }
        }

        /// <summary>
        /// This is the rule-side value. It is read-only, and it is also in OrderLineRuleFields.
        /// </summary>
        public decimal brand_discount_rule__v
        {
            get { return _brandDiscountRule; }
            set
            {
                if (_brandDiscountRule != value)
                {
                    _brandDiscountRule = value;
                    RaisePropertyChanged("brand_discount_rule__v");
                }
            }
        }

        public string brand_warning__v
        {
            get { return _brandWarning; }
            set
            {
                if (_brandWarning != value)
                {
                    _brandWarning = value;
                    RaisePropertyChanged("brand_warning__v");
                }
            }
        }

        /// <summary>
        /// BeforeSave writes this value as LineQuantity plus free_goods__v. It is listed as
        /// read-only, so user input is not meant to set it directly.
        /// </summary>
        public long delivery_quantity__v
        {
            get { return _deliveryQty; }
            set
            {
                if (_deliveryQty != value)
                {
                    _deliveryQty = value;
                    RaisePropertyChanged("delivery_quantity__v");
                }
            }
        }

        /// <summary>
        /// Free goods are whole units. They count toward delivery quantity and, in
        /// CalculateNetAmount, toward the units that earn profit.
        /// </summary>
        public int free_goods__v
        {
            get { return _freeGoods; }
            set
            {
                if (_freeGoods != value)
                {
                    _freeGoods = value;
                    RaisePropertyChanged("free_goods__v");
                    // Runs after the backing field is updated, so BeforeSave reads the new
                    // free-goods count and delivery_quantity__v follows at once.
                    BeforeSave();
                }
            }
        }

        /// <summary>
        /// The rule-side free-goods count. It is read-only and is not used in delivery quantity or
        /// profit.
        /// </summary>
        public int free_goods_rule__v
        {
            get { return _freeGoodsRule; }
            set
            {
                if (_freeGoodsRule != value)
                {
                    _freeGoodsRule = value;
                    RaisePropertyChanged("free_goods_rule__v");
                }
            }
        }

        public string free_good_best_price_rule__v
        {
            get { return _freeGoodBestPriceRule; }
            set
            {
                if (_freeGoodBestPriceRule != value)
                {
                    _freeGoodBestPriceRule = value;
                    RaisePropertyChanged("free_good_best_price_rule__v");
                }
            }
        }

        /// <summary>
        /// Like the brand discount, the group discount is in the rule field set but stays editable.
        /// The _rule variant below is read-only.
        /// </summary>
        public decimal group_discount__v
        {
            get { return _groupDiscount; }
            set
            {
                if (_groupDiscount != value)
                {
                    _groupDiscount = value;
                    RaisePropertyChanged("group_discount__v");
                }
            }
        }

        public decimal group_discount_rule__v
        {
            get { return _groupDiscountRule; }
            set
            {
                if (_groupDiscountRule != value)
                {
                    _groupDiscountRule = value;
                    RaisePropertyChanged("group_discount_rule__v");
                }
            }
        }

        public string group_warning__v
        {
            get { return _groupWarning; }
            set
            {
                if (_groupWarning != value)
                {
                    _groupWarning = value;
                    RaisePropertyChanged("group_warning__v");
                }
            }
        }
        
        /// <summary>
        /// A fraction of the list price. NetPriceToLineDiscount sets it from a net price the user
        /// enters, and HasLineDiscount tests it for a positive value.
        /// </summary>
        public decimal line_discount__v
        {
            get { return _lineDiscount; }
            set
            {
                if (_lineDiscount != value)
                {
                    _lineDiscount = value;
                    RaisePropertyChanged("line_discount__v");
                }
            }
        }

        public decimal line_discount_rule__v
        {
            get { return _lineDiscountRule; }
            set
            {
                if (_lineDiscountRule != value)
                {
                    _lineDiscountRule = value;
                    RaisePropertyChanged("line_discount_rule__v");
                }
            }
        }

        public string line_best_price_rule__v
        {
            get { return _lineBestPriceRule; }
            set
            {
                if (_lineBestPriceRule != value)
                {
                    _lineBestPriceRule = value;
                    RaisePropertyChanged("line_best_price_rule__v");
                }
            }
        }


        public string line_warning__v
        {
            get { return _lineWarning; }
            set
            {
                if (_lineWarning != value)
                {
                    _lineWarning = value;
                    RaisePropertyChanged("line_warning__v");
                }
            }
        }

        /// <summary>
        /// CalculateListAmount sets this as unit price times quantity. In rounding-on-total mode,
        /// CalculateNetAmount and CalculateNetAmountRule read it without recalculating it, so it
        /// must be current before they run.
        /// </summary>
        public decimal list_amount__v
        {
            get { return _listAmt; }
            set
            {
                if (_listAmt != value)
                {
                    _listAmt = value;
                    RaisePropertyChanged("list_amount__v");
                }
            }
        }

        /// <summary>
        /// The per-unit list price (its backing field is _listPrice). It feeds CalculateListAmount,
        /// the per-unit branch of both net amount methods, and NetPriceToLineDiscount.
        /// </summary>
        public decimal list_price_rule__v
        {
            get { return _listPrice; }
            set
            {
                if (_listPrice != value)
                {
                    _listPrice = value;
                    RaisePropertyChanged("list_price_rule__v");
                }
            }
        }

        /// <summary>
        /// Written by CalculateNetAmount from total_discount__v. Profit is derived from it when
        /// profit is recalculated.
        /// </summary>
        public decimal net_amount__v
        {
            get { return _netAmt; }
            set
            {
                if (_netAmt != value)
                {
                    _netAmt = value;
                    RaisePropertyChanged("net_amount__v");
                }
            }
        }

        /// <summary>
        /// Written by CalculateNetAmountRule from total_discount_rule__v. It mirrors net_amount__v
        /// on the rule side.
        /// </summary>
        public decimal net_amount_rule__v
        {
            get { return _netAmtRule; }
            set
            {
                if (_netAmtRule != value)
                {
                    _netAmtRule = value;
                    RaisePropertyChanged("net_amount_rule__v");
                }
            }
        }

        /// <summary>
        /// A net price the user enters. NetPriceToLineDiscount turns it back into line_discount__v,
        /// using list_price_rule__v as the base.
        /// </summary>
        public decimal net_price__v
        {
            get { return _netPrice; }
            set
            {
                if (_netPrice != value)
                {
                    _netPrice = value;
                    RaisePropertyChanged("net_price__v");
                }
            }
        }

        public decimal net_price_rule__v
        {
            get { return _netPriceRule; }
            set
            {
                if (_netPriceRule != value)
                {
                    _netPriceRule = value;
                    RaisePropertyChanged("net_price_rule__v");
                }
            }
        }
        
        public string order__v
        {
            get { return _order; }
            set
            {
                if (_order != value)
                {
                    _order = value;
                    RaisePropertyChanged("order__v");
                }
            }
        }

        public decimal order_discount__v
        {
            get { return _orderDiscount; }
            set
            {
                if (_orderDiscount != value)
                {
                    _orderDiscount = value;
                    RaisePropertyChanged("order_discount__v");
                }
            }
        }

        public decimal order_discount_rule__v
        {
            get { return _orderDiscountRule; }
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
        /// Unlike most setters here, this one raises a change notification even when the same value
        /// is assigned again. The same holds for payment_brand__v and payment_group__v.
        /// </summary>
        public string payment__v
        {
            get { return _payment; }
            set
            {
                _payment = value;
                RaisePropertyChanged("payment__v");
            }
        }

        public string payment_brand__v
        {
            get { return _paymentBrand; }
            set
            {
                _paymentBrand = value;
                RaisePropertyChanged("payment_brand__v");
            }
        }

        public string payment_brand_rule__v
        {
            get { return _paymentBrandRule; }
            set
            {
                if (_paymentBrandRule != value)
                {
                    _paymentBrandRule = value;
                    RaisePropertyChanged("payment_brand_rule__v");
                }
            }
        }

        public string payment_group__v
        {
            get { return _paymentGroup; }
            set
            {
                _paymentGroup = value;
                RaisePropertyChanged("payment_group__v");
            }
        }

        public string payment_group_rule__v
        {
            get { return _paymentGroupRule; }
            set
            {
                if (_paymentGroupRule != value)
                {
                    _paymentGroupRule = value;
                    RaisePropertyChanged("payment_group_rule__v");
                }
            }
        }

        public string payment_rule__v
        {
            get { return _paymentRule; }
            set
            {
                if (_paymentRule != value)
                {
                    _paymentRule = value;
                    RaisePropertyChanged("payment_rule__v");
                }
            }
        }

        /// <summary>
        /// The product id. It is the one required reference field, and the sort helpers use it to
        /// query the product when no product__vr reference is loaded.
        /// </summary>
        public string product__v
        {
            get { return _product; }
            set
            {
                if (_product != value)
                {
                    _product = value;
                    RaisePropertyChanged("product__v");
                }
            }
        }

        /// <summary>
        /// For example, assigning null while the field holds "" becomes "" and raises nothing,
        /// because the value is unchanged.
        /// </summary>
        public string product_group__v
        {
            get { return _productGroup; }
            set
            {
                if (value == null)
                {
                    value = string.Empty;
                }

                if (_productGroup != value)
                {
                    _productGroup = value;
                    RaisePropertyChanged("product_group__v");
                }
            }
        }

        /// <summary>
        /// The quantity may be null. A change raises notifications for both quantity__v and
        /// LineQuantity, copies the value to DisplayQuantity, then calls BeforeSave, which reads
        /// the field that was just updated.
        /// </summary>
        public long? quantity__v
        {
            get { return _quantity; }
            set
            {
                if (_quantity != value)
                {
                    _quantity = value;
                    RaisePropertyChanged("quantity__v");
                    RaisePropertyChanged("LineQuantity");
                    DisplayQuantity = value;
                    BeforeSave();
                }
            }
        }

        /// <summary>
        /// Treats a null quantity as 0, for the calculations. Setting it goes through quantity__v,
        /// so the side effects of quantity__v also apply here.
        /// </summary>
        public long LineQuantity
        {
            get { return _quantity ?? 0; }
            set { quantity__v = value; }
        }

        public long? DisplayQuantity
        {
            get { return _displayQuantity; }
            set
            {
                if (_displayQuantity != value)
                {
                    _displayQuantity = value;
                    RaisePropertyChanged("DisplayQuantity");
                }
            }
        }

        public string rule__v
        {
            get { return _rule; }
            set
            {
                if (_rule != value)
                {
                    _rule = value;
                    RaisePropertyChanged("rule__v");
                }
            }
        }

        /// <summary>
        /// A fraction. CalculateNetAmount multiplies by 1 minus this value, so 0.25 leaves 75
        /// percent of the list value.
        /// </summary>
        public decimal total_discount__v
        {
            get { return _totalDiscount; }
            set
            {
                if (_totalDiscount != value)
                {
                    _totalDiscount = value;
                    RaisePropertyChanged("total_discount__v");
                }
            }
        }

        /// <summary>
        /// The rule-side total discount fraction, used the same way by CalculateNetAmountRule.
        /// </summary>
        public decimal total_discount_rule__v
        {
            get { return _totalDiscountRule; }
            set
            {
                if (_totalDiscountRule != value)
                {
                    _totalDiscountRule = value;
                    RaisePropertyChanged("total_discount_rule__v");
                }
            }
        }

        public string total_payment__v
        {
            get { return _totalPayment; }
            set
            {
                if (_totalPayment != value)
                {
                    _totalPayment = value;
                    RaisePropertyChanged("total_payment__v");
                }
            }
        }

        public string total_payment_rule__v
        {
            get { return _totalPaymentRule; }
            set
            {
                if (_totalPaymentRule != value)
                {
                    _totalPaymentRule = value;
                    RaisePropertyChanged("total_payment_rule__v");
                }
            }
        }

        public string u_m__v
        {
            get { return _unitOfMeasure; }
            set
            {
                if (_unitOfMeasure != value)
                {
                    _unitOfMeasure = value;
                    RaisePropertyChanged("u_m__v");
                }
            }
        }

        public bool zvod_Product_Grouping_vod__c
        {
            get { return _zvodProductGrouping; }
            set
            {
                if (_zvodProductGrouping != value)
                {
                    _zvodProductGrouping = value;
                    RaisePropertyChanged("zvod_Product_Grouping_vod__c");
                }
            }
        }

        public string suggestion_text__v
        {
            get { return _suggestion; }
            set
            {
                if (_suggestion != value)
                {
                    _suggestion = value;
                    RaisePropertyChanged("suggestion_text__v");
                }
            }
        }

        public string product_identifier__v
        {
            get { return _productIdentifier; }
            set
            {
                if (_productIdentifier != value)
                {
                    _productIdentifier = value;
                    RaisePropertyChanged("product_identifier__v");
                }
            }
        }

        /// <summary>
        /// Recalculated only when RuleNetAmountLevel is Order. Otherwise it keeps its last value
        /// when the line discount changes.
        /// </summary>
        public decimal final_net_price__v
        {
            get { return _finalNetPrice; }
            set
            {
                if (_finalNetPrice != value)
                {
                    _finalNetPrice = value;
                    RaisePropertyChanged("final_net_price__v");
                }
            }
        }

        public decimal final_net_price_rule__v
        {
            get { return _finalNetPriceRule; }
            set
            {
                if (_finalNetPriceRule != value)
                {
                    _finalNetPriceRule = value;
                    RaisePropertyChanged("final_net_price_rule__v");
                }
            }
        }

        /// <summary>
        /// Nullable. SmartEdit sets it back to null, and the field is in both
        /// OrderLineReadOnlyFields and OrderLineRuleFields.
        /// </summary>
        public int? discount_calculation_path__v
        {
            get { return _discountCalculationPath; }
            set
            {
                if (_discountCalculationPath != value)
                {
                    _discountCalculationPath = value;
                    RaisePropertyChanged("discount_calculation_path__v");
                }
            }
        }

        /// <summary>
        /// Marked JsonIgnore, so it is not written to JSON. When set to Order, it lets both net
        /// amount methods recalculate the final net prices.
        /// </summary>
        [JsonIgnore]
        public EnumNetAmountLevel RuleNetAmountLevel { get; set; }

        /// <summary>
        /// A static set of two field names, suggested_retail_price_rule__v and profit__v, that
        /// other code can look up by name.
        /// </summary>
        public static ISet<string> SuggestedRetailFields = new HashSet<string>
        {
            "suggested_retail_price_rule__v",
            "profit__v",
        };

        public decimal? suggested_retail_price_rule__v
        {
            get { return _suggestedRetailPriceRule; }
            set
            {
                if (_suggestedRetailPriceRule != value)
                {
                    _suggestedRetailPriceRule = value;
                    RaisePropertyChanged("suggested_retail_price_rule__v");
                }
            }
        }

        /// <summary>
        /// When this is null, CalculateNetAmount leaves profit null instead of working out a value.
        /// </summary>
        public decimal? suggested_retail_price__v
        {
            get { return _suggestedRetailPrice; }
            set
            {
                if (_suggestedRetailPrice != value)
                {
                    _suggestedRetailPrice = value;
                    RaisePropertyChanged("suggested_retail_price__v");
                }
            }
        }

        public decimal? profit__v
        {
            get { return _profit; }
            set
            {
                if (_profit != value)
                {
                    _profit = value;
                    RaisePropertyChanged("profit__v");
                }
            }
        }

        /// <summary>
        /// Calls the base first and then clears the path field here, so the base SmartEdit cannot
        /// put back a stale value afterwards.
        /// </summary>
        public override void SmartEdit()
        {
            base.SmartEdit();
            // discount_calculation_path__v is a read-only field, so we need to clear it out manually
            discount_calculation_path__v = null;
        }

        public bool added_from_pack__v
        {
            get { return _addedFromPack; }
            set
            {
                if (_addedFromPack != value)
                {
                    _addedFromPack = value;
                    RaisePropertyChanged(nameof(added_from_pack__v));
                }
            }
        }

        /// <summary>
        /// Assigning a different assortment line raises a notification. The sort caches do not
        /// depend on it, because AssortmentSortCode reads the line on each call.
        /// </summary>
        public MAssortmentLine AssortmentLine
        {
            get { return _assortmentLine; }
            set
            {
                if (_assortmentLine != value)
                {
                    _assortmentLine = value;
                    RaisePropertyChanged("AssortmentLine");
                }
            }
        }

        /// <summary>
        /// Falls back to 9999 when there is no assortment line or no sorting value. For example, a
        /// line with sorting 5 compares 5 with 9999 and sorts before a line without one.
        /// </summary>
        public int AssortmentSortCode
        {
            get
            {
                if (_assortmentLine != null)
                {
                    if (!_assortmentLine.sorting__v.HasValue)
                    {
                        return 9999;
                    }
                    return _assortmentLine.sorting__v.Value;
                }

                return 9999;
            }
        }

        /// <summary>
        /// Each instance has its own set, which holds product__v as the only required reference
        /// field.
        /// </summary>
        private HashSet<string> _requiredReferenceFields = new HashSet<string>
                                                           {
                                                               "product__v"
                                                           };

        [JsonIgnore]
        public override HashSet<string> RequiredReferenceFields
        {
            get
            {
                return _requiredReferenceFields;
            }
        }

        /// <summary>
        /// A static, mutable set shared by all order lines. It holds names of fields the line
        /// carries but that are not edited directly, including local_currency__sys, which has no
        /// property in this class.
        /// </summary>
        public static HashSet<string> OrderLineReadOnlyFields = new HashSet<string>
                                                                {
                                                                    "product__v",
                                                                    "brand_discount_rule__v",
                                                                    "line_discount_rule__v",
                                                                    "free_goods_rule__v",
                                                                    "list_price_rule__v",
                                                                    "net_price_rule__v",
                                                                    "list_amount__v",
                                                                    "net_amount__v",
                                                                    "net_amount_rule__v",
                                                                    "total_discount__v",
                                                                    "total_discount_rule__v",

                                                                    // OM fields
                                                                    "u_m__v",
                                                                    "group_discount_rule__v",
                                                                    "order_discount_rule__v",
                                                                    "brand_warning__v",
                                                                    "group_warning__v",
                                                                    "line_warning__v",
                                                                    "rule__v",
                                                                    "order_discount__v",
                                                                    "product_group__v",
                                                                    "total_payment_rule__v",
                                                                    "total_payment__v",
                                                                    "payment_brand_rule__v",
                                                                    "payment_group_rule__v",
                                                                    "payment_rule__v",
                                                                    "product_identifier__v",
                                                                    "local_currency__sys",
                                                                    "final_net_price__v",
                                                                    "final_net_price_rule__v",
                                                                    "brand_best_price_rule__v",
                                                                    "free_good_best_price_rule__v",
                                                                    "line_best_price_rule__v",
                                                                    "delivery_quantity__v",
                                                                    "suggestion_text__v",
                                                                    "discount_calculation_path__v",
                                                                    "added_from_pack__v",
                                                                    "bundle_pack_name__v",
                                                                    "quantity_from_pack__v",
                                                                    "quantity_override__v",
                                                                    "recommended_quantity_reason__v",
                                                                    "recommended_quantity_used__v",
                                                                    "recommended_quantity__v",
                                                                    "combined_net_amount__v",
                                                                    "combined_discount__v",
                                                                };
        

        /// <summary>
        /// When true, DiscardBeforeSave returns false in the pack branch and in the non-basic-mode
        /// branch, so such a line is kept even if it is empty.
        /// </summary>
        public bool AddedFromCPRBoundLimit { get; set; }

        /// <summary>
        /// Writes to the base only when the value differs, so assigning the same value again does
        /// not go through the base setter.
        /// </summary>
        public override bool IsChanged_vod
        {
            get
            {
                return base.IsChanged_vod;
            }
            set
            {
                if (base.IsChanged_vod != value)
                {
                    base.IsChanged_vod = value;
                }
            }
        }

        /// <summary>
        /// A non-empty pack name makes IsAttachedBundleLine true and sends DiscardBeforeSave into
        /// its pack branch.
        /// </summary>
        public string bundle_pack_name__v
        {
            get { return _bundlePackName; }
            set
            {
                if (_bundlePackName != value)
                {
                    _bundlePackName = value;
                    RaisePropertyChanged( nameof(bundle_pack_name__v));
                }
            }
        }

        /// <summary>
        /// Units that came from a pack. Any non-zero value keeps a new line from being discarded in
        /// both discard branches.
        /// </summary>
        public long quantity_from_pack__v
        {
            get { return _quantityFromPack; }
            set
            {
                if (_quantityFromPack != value)
                {
                    _quantityFromPack = value;
                    RaisePropertyChanged(nameof(quantity_from_pack__v));
                }
            }
        }

        /// <summary>
        /// A nullable override quantity that is stored and notified only. Nothing in this class
        /// uses it in calculations.
        /// </summary>
        public int? quantity_override__v
        {
            get { return _quantityOverride; }
            set
            {
                if (_quantityOverride != value)
                {
                    _quantityOverride = value;
                    RaisePropertyChanged(nameof(quantity_override__v));
                }
            }
        }

        /// <summary>
        /// The delivery discount properties go through SetProperty with their backing field,
        /// instead of the hand-written compare-and-raise pattern used above.
        /// </summary>
        public int? delivery_discounted_quantity__v
        {
            get { return _deliveryDiscountedQuantity; }
            set { SetProperty(ref _deliveryDiscountedQuantity, value); }
        }

        public decimal? delivery_line_discount__v
        {
            get { return _deliveryLineDiscount; }
            set { SetProperty(ref _deliveryLineDiscount, value); }
        }

        public decimal? delivery_line_discount_rule__v
        {
            get { return _deliveryLineDiscountRule; }
            set { SetProperty(ref _deliveryLineDiscountRule, value); }
        }

        public decimal? delivery_brand_discount__v
        {
            get { return _deliveryBrandDiscount; }
            set { SetProperty(ref _deliveryBrandDiscount, value); }
        }

        public decimal? delivery_brand_discount_rule__v
        {
            get { return _deliveryBrandDiscountRule; }
            set { SetProperty(ref _deliveryBrandDiscountRule, value); }
        }

        public decimal? delivery_group_discount__v
        {
            get { return _deliveryGroupDiscount; }
            set { SetProperty(ref _deliveryGroupDiscount, value); }
        }

        public decimal? delivery_group_discount_rule__v
        {
            get { return _deliveryGroupDiscountRule; }
            set { SetProperty(ref _deliveryGroupDiscountRule, value); }
        }

        public decimal? total_delivery_discount__v
        {
            get { return _totalDeliveryDiscount; }
            set { SetProperty(ref _totalDeliveryDiscount, value); }
        }

        public decimal? delivery_net_price__v
        {
            get { return _deliveryNetPrice; }
            set { SetProperty(ref _deliveryNetPrice, value); }
        }

        public decimal? delivery_list_amount__v
        {
            get { return _deliveryListAmount; }
            set { SetProperty(ref _deliveryListAmount, value); }
        }

        public decimal? delivery_net_amount__v
        {
            get { return _deliveryNetAmount; }
            set { SetProperty(ref _deliveryNetAmount, value); }
        }

        public decimal? delivery_discount_value__v
        {
            get { return _deliveryDiscountValue; }
            set { SetProperty(ref _deliveryDiscountValue, value); }
        }

        /// <summary>
        /// A delivery pricing rules string, stored as is. This class does not parse it.
        /// </summary>
        public string delivery_pricing_rules__v
        {
            get { return _deliveryPricingRules; }
            set { SetProperty(ref _deliveryPricingRules, value); }
        }

        public decimal? combined_net_amount__v
        {
            get { return _combinedNetAmount; }
            set { SetProperty(ref _combinedNetAmount, value); }
        }

        public decimal? combined_discount__v
        {
            get { return _combinedDiscount; }
            set { SetProperty(ref _combinedDiscount, value); }
        }

        /// <summary>
        /// Lists 15 names: the 13 delivery fields plus combined_net_amount__v and
        /// combined_discount__v.
        /// </summary>
        public static readonly string[] SpecialDiscountDeliveryFields =
        {
            "delivery_discounted_quantity__v", "delivery_line_discount__v", "delivery_line_discount_rule__v",
            "delivery_brand_discount__v", "delivery_brand_discount_rule__v", "delivery_group_discount__v",
            "delivery_group_discount_rule__v", "total_delivery_discount__v", "delivery_net_price__v",
            "delivery_list_amount__v", "delivery_net_amount__v", "delivery_discount_value__v",
            "delivery_pricing_rules__v", "combined_net_amount__v", "combined_discount__v"
        };

        /// <summary>
        /// The same 13 delivery fields as the list above, without the two combined fields.
        /// </summary>
        public static readonly string[] DiscountDeliveryFieldsWithChildNodes =
        {
            "delivery_discounted_quantity__v", "delivery_line_discount__v", "delivery_line_discount_rule__v",
            "delivery_brand_discount__v", "delivery_brand_discount_rule__v", "delivery_group_discount__v",
            "delivery_group_discount_rule__v", "total_delivery_discount__v", "delivery_net_price__v",
            "delivery_list_amount__v", "delivery_net_amount__v", "delivery_discount_value__v",
            "delivery_pricing_rules__v"
        };

        /// <summary>
        /// Resets custom fields on a copy. Any field whose name ends in __c but not in _vod__c is
        /// reset to its default, and both suffix tests ignore case. For example, a field named
        /// my_flag__c is reset, while zvod_Product_Grouping_vod__c keeps its copied value.
        /// </summary>
        public override void InitializeClonedObject()
        {
            base.InitializeClonedObject();

            foreach (Field field in MetadataProvider.GetDescribeObjectResult(SObjName).Fields)
            {
                if (field.Name.EndsWithIgnoreCase("__c") && !field.Name.EndsWithIgnoreCase("_vod__c"))
                {
                    SetFieldDefaultValue(field, true);
                    if (!string.IsNullOrEmpty(field.RelationshipOutboundName)
                        && References.ContainsKey(field.RelationshipOutboundName))
                    {
                        // If we remove the reference object, it'll be fetched/queried no matter what
                        // If we set to null, it will follow what was previously saved for this field
                        References[field.RelationshipOutboundName] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Only a strictly positive fraction counts, so a zero or negative line discount reports
        /// none.
        /// </summary>
        public bool HasLineDiscount()
        {
            return line_discount__v > 0;
        }

        /// <summary>
        /// Only a positive count counts as free goods.
        /// </summary>
        public bool HasFreeGoods()
        {
            return free_goods__v > 0;
        }

        /// <summary>
        /// Works out net amount, then profit if requested, then final net price at Order level.
        /// With roundOnTotalPrice it rounds the discounted list_amount__v. Otherwise it rounds the
        /// discounted unit price and then multiplies by quantity. For example, with unit price
        /// 1.235, quantity 3, no discount and scale 2, the total mode gives 3.705, which rounds to
        /// 3.71. The per-unit mode gives 1.24 × 3 = 3.72.
        /// </summary>
        public void CalculateNetAmount(bool roundOnTotalPrice, int roundingScale, bool calcProfit)
        {
            decimal lineDiscountOrderViewCurrencyDefaults = 1 - total_discount__v;
            if (roundOnTotalPrice)
            {
                // Uses list_amount__v as stored, so CalculateListAmount should run first if the
                // quantity or price has changed.
                net_amount__v = Math.Round((list_amount__v * lineDiscountOrderViewCurrencyDefaults), roundingScale, MidpointRounding.AwayFromZero);
            }
            else
            {
                net_amount__v = Math.Round((list_price_rule__v * lineDiscountOrderViewCurrencyDefaults), roundingScale, MidpointRounding.AwayFromZero) * LineQuantity;
            }

            //Recalculate Profit
            if (calcProfit)
            {
                // DiscardBeforeSave depends on the touch-entry setting and on the line's
                // new/changed state. A zero-quantity line that will not be saved gets no profit.
                if (LineQuantity == 0 && DiscardBeforeSave())
                {
                    profit__v = null;
                }
                else if (!suggested_retail_price__v.HasValue)
                {
                    // If srp is null, we don't set the profit
                    profit__v = null;
                }
                else
                {
                    // Profit is (paid units + free units) × SRP − net amount. For example, 2 paid,
                    // 1 free, SRP 5 and net amount 8 give 3 × 5 − 8 = 7.
                    profit__v = (LineQuantity + free_goods__v) * suggested_retail_price__v.Value - net_amount__v;
                }
            }

            // Final net Price should not get updated after changing the discount from line.
            if (RuleNetAmountLevel == EnumNetAmountLevel.Order)
            {
                // Profit is already set above, so returning early here skips only the final net
                // price. This check also stops the division by quantity below.
                if (LineQuantity == 0)
                {
                    final_net_price__v = 0;
                    return;
                }

                if (roundOnTotalPrice)
                {
                    // The rounded total is spread back over the units. For example, list amount
                    // 10, discount 0.1 and quantity 3 give 9 / 3 = 3.00.
                    final_net_price__v = Math.Round(list_amount__v * lineDiscountOrderViewCurrencyDefaults / LineQuantity, roundingScale, MidpointRounding.AwayFromZero);
                }
                else
                {
                    final_net_price__v = Math.Round(list_price_rule__v * lineDiscountOrderViewCurrencyDefaults, roundingScale, MidpointRounding.AwayFromZero);
                }
            }
        }

        /// <summary>
        /// Works like CalculateNetAmount, but uses total_discount_rule__v and writes
        /// net_amount_rule__v and final_net_price_rule__v. It does not touch profit.
        /// </summary>
        public void CalculateNetAmountRule(bool roundOnTotalPrice, int roundingScale)
        {
            decimal lineDiscountLocalCurrency = 1 - total_discount_rule__v;
            if (roundOnTotalPrice)
            {
                net_amount_rule__v = Math.Round((list_amount__v * lineDiscountLocalCurrency), roundingScale, MidpointRounding.AwayFromZero);
            }

            else
            {
                net_amount_rule__v = Math.Round((list_price_rule__v * lineDiscountLocalCurrency), roundingScale, MidpointRounding.AwayFromZero) * LineQuantity;
            }

            // Final net Price should not get updated after changing the discount from line.
            if (RuleNetAmountLevel == EnumNetAmountLevel.Order)
            {
                // A zero quantity sets the rule final net price to 0 and returns before the
                // division by LineQuantity.
                if (LineQuantity == 0)
                {
                    final_net_price_rule__v = 0;
                    return;
                }

                if (roundOnTotalPrice)
                {
                    final_net_price_rule__v = Math.Round(list_amount__v * lineDiscountLocalCurrency / LineQuantity, roundingScale, MidpointRounding.AwayFromZero);
                }
                else
                {
                    final_net_price_rule__v = Math.Round(list_price_rule__v * lineDiscountLocalCurrency, roundingScale, MidpointRounding.AwayFromZero);
                }
            }
        }
        
        /// <summary>
        /// Not rounded. For example, 2.50 × 4 gives 10.00, and a null quantity gives 0.
        /// </summary>
        public void CalculateListAmount()
        {
            list_amount__v = list_price_rule__v * LineQuantity;
        }

        /// <summary>
        /// Returns false whatever the line's state.
        /// </summary>
        public override bool IsDeleteable()
        {
            return false;
        }
        /// <summary>
        /// Returns false whatever the line's state.
        /// </summary>
        public override bool IsEditable()
        {
            return false;
        }

        /// <summary>
        /// For a saved line, every property name counts as a user change. For a new line, only
        /// "CustomFields" does.
        /// </summary>
        protected override bool UserChangedProperty(string name)
        {
            //name should not be empty, otherwise UserChangedProperties would never contain an order line field since the tracked property changed event includes the property name
            return (!IsNew_vod || name == "CustomFields");
        }

        /// <summary>
        /// Returns whether this object should be discarded before save
        /// Only for order lines
        /// </summary>
        /// <returns>True, if this order should be discarded</returns>
        public override bool DiscardBeforeSave()
        {
            //not editable because of pack items
            if (!String.IsNullOrEmpty(bundle_pack_name__v))
            {
                // For pack lines, paid quantity and free goods are ignored. The line is discarded
                // only if it is new, unchanged, has no pack quantity and was not added by the CPR
                // bound limit.
                return IsNew_vod && !IsChanged_vod && quantity_from_pack__v == 0 && AddedFromCPRBoundLimit == false;
            }

            // In the basic (line by line) touch-entry mode a non-pack line is never discarded,
            // even with zero quantity.
            if (TortenexSettings.GetOrderTouchEntryMode() == TouchEntryMode.BasicMode)
            {
                return false;
            }
            else
            {
                // In the other touch-entry modes, a new, unchanged line is discarded only when
                // paid, free and pack quantities are all zero and the CPR flag is not set.
                return IsNew_vod && !IsChanged_vod && LineQuantity == 0 && free_goods__v == 0 && quantity_from_pack__v == 0 && AddedFromCPRBoundLimit == false;
            }
        }
        
        //Converts Net Price to Line Discount ( If a user enters a Net Price the discount will get adjusted automatically )
        public void NetPriceToLineDiscount()
        {
            //prevent dividing by zero when it's a Free Good and we convert it into a Paid Sale
            if (list_price_rule__v == 0)
            {
                line_discount__v = 0;
            }
            else
            {
                // Gives the discount as a fraction of list price. For example, a list price of 10
                // with a net price of 8 gives (10 − 8) / 10 = 0.2.
                line_discount__v = (list_price_rule__v - net_price__v) / list_price_rule__v;
            }
        }

        /// <summary>
        /// Keeps delivery quantity equal to paid plus free units. For example, a quantity of 5 with
        /// 2 free goods gives 7. The quantity and free-goods setters call it on every change.
        /// </summary>
        public void BeforeSave()
        {
            delivery_quantity__v = LineQuantity + free_goods__v;
        }
        
        /// <summary>
        /// Each getter calls InitZvodCopyFields first, so the maps exist before they are returned,
        /// and the same shared instances are returned each time.
        /// </summary>
        public static Dictionary<string, Field> GetZvodOrderLinePullInFields()
        {
            InitZvodCopyFields();
            return _zvodOrderLinesPullInFields;
        }

        public static Dictionary<string, Field> GetZvodOrderLineProductFields()
        {
            InitZvodCopyFields();
            return _zvodOrderLineProductFields;
        }

        public static Dictionary<string, Field> GetZvodOrderLineProductInformation()
        {
            InitZvodCopyFields();
            return _zvodOrderLineProductInformation;
        }

        public static Dictionary<string, Field> GetZvodOrderLineInvMonLineFields()
        {
            InitZvodCopyFields();
            return _zvodOrderLinesInvMonLineFields;
        }

        /// <summary>
        /// Initialize zvod_ prefixed fields and other Order Header data
        /// </summary>
        private static void InitZvodCopyFields()
        {
            // The null product map is the only test for whether the maps are built. Once it is
            // set, later calls return straight away.
            if (_zvodOrderLineProductFields != null)
            {
                return;
            }

            _zvodOrderLineProductFields = new Dictionary<string, Field>();
            _zvodOrderLineProductInformation = new Dictionary<string, Field>();
            _zvodOrderLinesInvMonLineFields = new Dictionary<string, Field>();
            _zvodOrderLinesPullInFields = new Dictionary<string, Field>();

            // Fetches the three source object descriptions once, before walking the order line
            // fields.
            IMetadataProvider provider = GetMetadataProvider();
            DescribeObjectResult productObject = provider.GetDescribeObjectResult("product__v");
            DescribeObjectResult invMonObject = provider.GetDescribeObjectResult("inventory_monitoring_line__v");
            DescribeObjectResult productInformation = provider.GetDescribeObjectResult("product_information__v");

            foreach (Field field in provider.GetDescribeObjectResult("order_line__v").Fields)
            {
                // StartsWith here is case-sensitive, unlike the case-insensitive suffix test in
                // InitializeClonedObject.
                if (field.Name.StartsWith(ZVOD_PC))
                {
                    // The prefix is removed to give the source name. For example, a line field
                    // zvod_pc_name__v looks up name__v on the product description.
                    string sourceName = field.Name.Substring(ZVOD_PC.Length);
                    Field sourceField = productObject.GetZvodSourceField(field, sourceName);

                    if (sourceField != null)
                    {
                        _zvodOrderLineProductFields.Add(field.Name, sourceField);
                        // Each field matched from any of the three sources is also added to the
                        // combined pull-in map.
                        _zvodOrderLinesPullInFields.Add(field.Name, sourceField);
                    }
                }
                else if (field.Name.StartsWith(ZVOD_IML))
                {
                    // If there is no inventory monitoring metadata, IML fields are left out of
                    // every map.
                    if (invMonObject != null)
                    {
                        string sourceName = field.Name.Substring(ZVOD_IML.Length);
                        Field sourceField = invMonObject.GetZvodSourceField(field, sourceName);

                        if (sourceField != null)
                        {
                            _zvodOrderLinesInvMonLineFields.Add(field.Name, sourceField);
                            _zvodOrderLinesPullInFields.Add(field.Name, sourceField);
                        }
                    }
                }
                else if (field.Name.StartsWith(ZVOD_PI))
                {
                    string sourceName = field.Name.Substring(ZVOD_PI.Length);
                    if (productInformation == null)
                    {
                        // A placeholder entry keeps the field name in both maps even when product
                        // information metadata is missing.
                        _zvodOrderLineProductInformation.Add(field.Name, new Field());
                        _zvodOrderLinesPullInFields.Add(field.Name, new Field());
                    }
                    else
                    {
                        Field sourceField = productInformation.GetZvodSourceField(field, sourceName);
                        if (sourceField != null)
                        {
                            _zvodOrderLineProductInformation.Add(field.Name, sourceField);
                            _zvodOrderLinesPullInFields.Add(field.Name, sourceField);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hides the base Clear. It nulls only the product and product information maps, but
        /// because the guard tests the product map, the next getter call builds all four maps
        /// again.
        /// </summary>
        public static new void Clear()
        {
            _zvodOrderLineProductFields = null;
            _zvodOrderLineProductInformation = null;
        }

        /// <summary>
        /// Compares by assortment sorting first, then product sort code, with blank codes last. On
        /// a tie it compares parent name, puts kit items after the rest, and then compares the
        /// secondary code. Product sort name breaks any tie still left.
        /// </summary>
        public int CompareTo(MOrderLine other)
        {
            int sortCode = 0; //=0 (equals), <0 (left less then right), >0 (left greater then right)
            sortCode = AssortmentSortCode.CompareTo(other.AssortmentSortCode);
            if (sortCode != 0)
            {
                return sortCode;
            }

            string sortCodeLeft = GetProductSortCode();
            string sortCodeRight = other.GetProductSortCode();
            // A blank code sorts after any non-blank one, and two blank codes tie so that the
            // later keys decide.
            if (String.IsNullOrWhiteSpace(sortCodeLeft))
            {
                if (!String.IsNullOrWhiteSpace(sortCodeRight))
                {
                    sortCode = +1;
                }
            }
            else if (String.IsNullOrWhiteSpace(sortCodeRight))
            {
                sortCode = -1;
            }
            else
            {
                // This is a string comparison, not a numeric one, so a code of "10" sorts before
                // "9".
                sortCode = sortCodeLeft.CompareTo(sortCodeRight);
            }

            if (sortCode == 0)
            {
                // For a non-kit line the parent name is its own name, so a kit component ties here
                // with its parent product's line. The kit check below then puts the component
                // after it.
                sortCode = GetParentProductSortName().CompareTo(other.GetParentProductSortName());
                if (sortCode == 0)
                {
                    //Place components below paid goods and free goods
                    bool left = SortIsKitItem();
                    bool right = other.SortIsKitItem();
                    if (left && !right)
                    {
                        sortCode = +1; //pushes left to bottom aka last
                    }
                    else if (!left && right)
                    {
                        sortCode = -1;
                    }
                }

                if (sortCode == 0)
                {
                    string sortCodeSecondleft = GetSecondarySortCode();
                    string sortCodeSecondright = other.GetSecondarySortCode();
                    if (String.IsNullOrWhiteSpace(sortCodeSecondleft))
                    {
                        if (!String.IsNullOrWhiteSpace(sortCodeSecondright))
                        {
                            sortCode = +1;
                        }
                    }
                    else if (String.IsNullOrWhiteSpace(sortCodeSecondright))
                    {
                        sortCode = -1;
                    }
                    else
                    {
                        sortCode = sortCodeSecondleft.CompareTo(sortCodeSecondright);
                    }
                }
            }

            if (sortCode == 0)
            {
                sortCode = GetProductSortName().CompareTo(other.GetProductSortName());
            }
            return sortCode;
        }

        //cache results becaue sorting acceses these many times,
        //and each time does a lookup from SQLite
        private String _sortCode = null;
        /// <summary>
        /// Each cache stays null until first computed and is then kept for the life of the
        /// instance. Changing product__v later does not clear them.
        /// </summary>
        private String _secondarySort = null;
        private String _sortName = null;
        private String _parentName = null;
        private bool? _isKitItem = null;

        /// <summary>
        /// Takes the product from the product__vr reference when that key exists, and otherwise
        /// queries it by product__v. A kit item uses its parent's sort code, so components sort
        /// next to their parent.
        /// </summary>
        public string GetProductSortCode()
        {
            if (_sortCode != null)
            {
                return _sortCode;
            }

            MProduct product = null;
            // When the key exists but holds null or a non-product object, no query is made and the
            // result is an empty code.
            if (References.ContainsKey("product__vr"))
            {
                product = References["product__vr"] as MProduct;
            }
            else
            {
                product = DataServiceUtils.GetObjectFromId("product__v", product__v, OrderManagementRepoConstants.QRY_FIELDS_ORDER_PRODUCT) as MProduct;
            }

            if (product == null)
            {
                _sortCode = String.Empty;
            }
            else if (product.product_type__v == "kit_item__v")
            {
                //Truncated or missing fields cause a null parent
                MProduct parent = product.GetParentProduct();
                if (parent != null)
                {
                    _sortCode = parent.sort_code__v;
                }
                else
                {
                    _sortCode = String.Empty;
                }
            }
            else
            {
                _sortCode = product.sort_code__v;
            }
            return _sortCode;
        }

        //Secondary sort; GetProductSortName only assigns kit item names, so only need
        //to sort on kit item codes
        public string GetSecondarySortCode()
        {
            // Only kit items get a non-empty secondary code, which is their own sort code. All
            // other lines return an empty string here.
            if (_secondarySort != null)
            {
                return _secondarySort;
            }

            MProduct product = null;
            if (References.ContainsKey("product__vr"))
            {
                product = References["product__vr"] as MProduct;
            }
            else
            {
                product = DataServiceUtils.GetObjectFromId("product__v", product__v, OrderManagementRepoConstants.QRY_FIELDS_ORDER_PRODUCT) as MProduct;
            }

            if (product == null)
            {
                _secondarySort = String.Empty;
            }
            else if (product.product_type__v == "kit_item__v")
            {
                _secondarySort = product.sort_code__v;
            }
            else
            {
                _secondarySort = String.Empty;
            }
            return _secondarySort;
        }

        /// <summary>
        /// Kit items with a parent get "Parent:Child". For example, a component named Lid under Box
        /// gives "Box:Lid". Items without a parent, and non-kit items, use their own name.
        /// </summary>
        public string GetProductSortName()
        {
            if (_sortName != null)
            {
                return _sortName;
            }

            MProduct product = null;
            if (References.ContainsKey("product__vr"))
            {
                product = References["product__vr"] as MProduct;
            }
            else
            {
                product = DataServiceUtils.GetObjectFromId("product__v", product__v, OrderManagementRepoConstants.QRY_FIELDS_ORDER_PRODUCT) as MProduct;
            }

            if (product == null)
            {
                _sortName = String.Empty;
            }
            else if (product.product_type__v == "kit_item__v")
            {
                //enrich the kit sort name with parent name
                MProduct parent = product.GetParentProduct();
                if (parent != null)
                {
                    _sortName = parent.name__v + ":" + product.name__v;
                }
                else
                {
                    //just show the name
                    _sortName = product.name__v;
                }
            }
            else
            {
                _sortName = product.name__v;
            }
            return _sortName;
        }

        /// <summary>
        /// Returns the parent's name for kit items and the product's own name for all others. It
        /// falls back to the own name when the parent cannot be found.
        /// </summary>
        public string GetParentProductSortName()
        {
            if (_parentName != null)
            {
                return _parentName;
            }

            MProduct product = null;
            if (References.ContainsKey("product__vr"))
            {
                product = References["product__vr"] as MProduct;
            }
            else
            {
                product = DataServiceUtils.GetObjectFromId("product__v", product__v, OrderManagementRepoConstants.QRY_FIELDS_ORDER_PRODUCT) as MProduct;
            }

            if (product == null)
            {
                _parentName = String.Empty;
            }
            else if (product.product_type__v == "kit_item__v")
            {
                //Truncated or missing fields cause a null parent
                MProduct parent = product.GetParentProduct();
                if (parent != null)
                {
                    _parentName = parent.name__v;
                }
                else
                {
                    //just show the name
                    _parentName = product.name__v;
                }
            }
            else
            {
                _parentName = product.name__v;
            }
            return _parentName;
        }

        //extracted from switch in CompareTo above
        private bool SortIsKitItem()
        {
            // Returns the cached flag once it is set. A missing product counts as not a kit item.
            if (_isKitItem != null)
            {
                return _isKitItem.Value;
            }

            MProduct product;
            if (References.ContainsKey("product__vr"))
            {
                product = References["product__vr"] as MProduct;
            }
            else
            {
                product = DataServiceUtils.GetObjectFromId("product__v", product__v,
                    OrderManagementRepoConstants.QRY_FIELDS_ORDER_PRODUCT) as MProduct;
            }

            if (product == null)
            {
                _isKitItem = false;
            }
            else if (product.product_type__v == "kit_item__v")
            {
                _isKitItem = true;
            }
            else
            {
                _isKitItem = false;
            }

            // After the first lookup, the nullable cache always has a value, so .Value is safe to
            // read here.
            return _isKitItem.Value;
        }

        /// Rule Fields that needed to be removed from change tracking
        public static HashSet<string> OrderLineRuleFields = new HashSet<string>
        {
            "product__v",
            "product_group__v",
            "quantity__v",
            "brand_discount_rule__v",
            "line_discount_rule__v",
            "free_goods_rule__v",
            "list_price_rule__v",
            "net_price_rule__v",
            "list_amount__v",
            "net_amount__v",
            "total_discount__v",
            "total_discount_rule__v",
            "group_discount_rule__v",
            "order_discount_rule__v",
            "free_goods__v",
            "net_price__v",
            "local_currency__sys",

            // OM fields
            "payment__v",
            "payment_rule__v",
            "payment_brand__v",
            "payment_brand_rule__v",
            "payment_group__v",
            "payment_group_rule__v",
            "total_payment__v",
            "total_payment_rule__v",
            "brand_discount__v",
            "group_discount__v",
            "line_discount__v",
            "brand_best_price_rule__v",
            "free_good_best_price_rule__v",
            "line_best_price_rule__v",
            "discount_calculation_path__v",
            "final_net_price__v",
            "final_net_price_rule__v",
            "order_discount__v",
            "net_amount_rule__v",
            "line_warning__v",
            "brand_warning__v",
            "group_warning__v",
        };
    }
}
