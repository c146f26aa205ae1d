/*
 * Models a pricing rule record. The constants give the object name, its object type names and
 * several field names as strings. The properties carry the rule's scope (account, account group,
 * product, contract, campaign, price book), its validity and delivery windows, its quantity and
 * product bounds and chain settings, and the price, discount, free goods and payment values. Most
 * setters raise a property change only when the value differs. The preferred delivery properties
 * go through SetProperty instead, and several numeric values are plain auto-properties or fields
 * without notification.
 */
using Newtonsoft.Json;
using System;

namespace SeltaVo.Model.OrderManagement
{
	public class MPricingRule : SObject
	{
		/// <summary>
		/// ObjApiName and PricingRuleApiName hold the same text as the literal passed to SObjName
		/// in the constructor, so renaming the object means updating all three.
		/// </summary>
		public const string ObjApiName = "pricing_rule__v";
		public const string PricingRuleApiName = "pricing_rule__v";
		public const string ListPriceRuleObjTypeApiName = "list_price_rule__v";
		public const string LimitRuleObjTypeApiName = "limit_rule__v";
		public const string OrderCampaignApiName = "order_campaign__v";
		public const string FieldObjectType = "object_type__v";
		public const string FieldProduct = "product__v";
		public const string FieldStartDate = "start_date__v";
		public const string FieldEndDate = "end_date__v";
		public const string FieldPriceBook = "price_book__v";
		public const string FieldAccountGroup = "account_group__v";
		public const string FieldLocalCurrency = "local_currency__sys";
		public const string FieldContract = "contract__v";

		public MPricingRule () : base()
		{
			this.SObjName = "pricing_rule__v";
		}

		#region Properties        
		private string _account;
		public string account__v
		{
			get
			{
				return this._account;
			}
			set
			{
				if (_account != value)
				{
					_account = value;
					RaisePropertyChanged(PRICING_RULE.ACCOUNT.NAME);
				}
			}
		}

		private string _accountGroup;
		public string account_group__v
		{
			get
			{
				return this._accountGroup;
			}
			set
			{
				if (_accountGroup != value)
				{
					_accountGroup = value;
					RaisePropertyChanged(PRICING_RULE.ACCOUNT_GROUP.NAME);
				}
			}
		}

		/// <summary>
		/// Starts empty, and the setter maps null to empty, so comparison_product__v is never null;
		/// assigning null while the value is already empty raises no change.
		/// </summary>
		private string _comparisonProduct = "";
		public string comparison_product__v
		{
			get
			{
				return _comparisonProduct;
			}
			set
			{
				if (value == null)
				{
					value = "";
				}
				if (_comparisonProduct != value)
				{
					_comparisonProduct = value;
					RaisePropertyChanged(PRICING_RULE.COMPARISON_PRODUCT.NAME);
				}
			}
		}

		private string _comparisonType;
		public string comparison_type__v
		{
			get
			{
				return this._comparisonType;
			}
			set
			{
				if (_comparisonType != value)
				{
					_comparisonType = value;
					RaisePropertyChanged(PRICING_RULE.COMPARISON_TYPE.NAME);
				}
			}
		}

		private string _contract;
		public string contract__v
		{
			get
			{
				return this._contract;
			}
			set
			{
				if (_contract != value)
				{
					_contract = value;
					RaisePropertyChanged(PRICING_RULE.CONTRACT.NAME);
				}
			}
		}

		/// <summary>
		/// Every bool property in this class starts false, so a new rule has all its flags off and
		/// setting false raises nothing.
		/// </summary>
		private bool _crossProductRule = false;
		public bool cross_product_rule__v
		{
			get
			{
				return this._crossProductRule;
			}
			set
			{
				if (_crossProductRule != value)
				{
					_crossProductRule = value;
					RaisePropertyChanged(PRICING_RULE.CROSS_PRODUCT_RULE.NAME);
				}
			}
		}

		/// <summary>
		/// Nullable auto-properties with no change notification, where null means no value and is
		/// distinct from 0. The non-nullable DiscountOverride field at the end is separate storage
		/// and does not follow this property.
		/// </summary>
		public decimal? discount_override__v { get; set; }

		public decimal? discount_override_max__v { get; set; }

		private DateTime? _endDate;
		public DateTime? end_date__v
		{
			get
			{
				return this._endDate;
			}
			set
			{
				if (_endDate != value)
				{
					_endDate = value;
					RaisePropertyChanged(PRICING_RULE.END_DATE.NAME);
				}
			}
		}

		/// <summary>
		/// Nullable counts without notification, like the discount pair above.
		/// </summary>
		public int? free_goods__v { get; set; }

		public int? free_goods_max__v { get; set; }

		private bool _limitBound = false;
		public bool limit_bound__v
		{
			get
			{
				return this._limitBound;
			}
			set
			{
				if (_limitBound != value)
				{
					_limitBound = value;
					RaisePropertyChanged(PRICING_RULE.LIMIT_BOUND.NAME);
				}
			}
		}

		/// <summary>
		/// Non-nullable, so an unset list price reads as 0 rather than null.
		/// </summary>
		private decimal _listPrice;
		public decimal list_price__v
		{
			get
			{
				return this._listPrice;
			}
			set
			{
				if (_listPrice != value)
				{
					_listPrice = value;
					RaisePropertyChanged(PRICING_RULE.LIST_PRICE.NAME);
				}
			}
		}

		/// <summary>
		/// The upper quantity bound may be null, while quantity_min__v is non-nullable and starts
		/// at 0; neither raises a change when set.
		/// </summary>
		public long? quantity_max__v { get; set; }

		public long quantity_min__v { get; set; }

		public decimal? net_price__v { get; set; }

		public decimal? net_price_min__v { get; set; }

		private string _orderCampaign;
		public string order_campaign__v
		{
			get
			{
				return this._orderCampaign;
			}
			set
			{
				if (_orderCampaign != value)
				{
					_orderCampaign = value;
					RaisePropertyChanged(PRICING_RULE.ORDER_CAMPAIGN.NAME);
				}
			}
		}

		private string _payment;
		public string payment__v
		{
			get
			{
				return this._payment;
			}
			set
			{
				if (_payment != value)
				{
					_payment = value;
					RaisePropertyChanged(PRICING_RULE.PAYMENT.NAME);
				}
			}
		}


		/// <summary>
		/// payment__v and payment_max__v are strings, unlike the numeric discount and free goods
		/// bounds.
		/// </summary>
		private string _paymentMax;
		public string payment_max__v
		{
			get
			{
				return this._paymentMax;
			}
			set
			{
				if (_paymentMax != value)
				{
					_paymentMax = value;
					RaisePropertyChanged(PRICING_RULE.PAYMENT_MAX.NAME);
				}
			}
		}


		private string _pricingGroup;
		public string pricing_group__v
		{
			get
			{
				return this._pricingGroup;
			}
			set
			{
				if (_pricingGroup != value)
				{
					_pricingGroup = value;
					RaisePropertyChanged(PRICING_RULE.PRICING_GROUP.NAME);
				}
			}
		}


		/// <summary>
		/// Same never-null coercion as comparison_product__v: a null assignment is stored as empty.
		/// </summary>
		private string _product = "";
		public string product__v
		{
			get
			{
				return this._product;
			}
			set
			{
				if (value == null)
				{
					value = "";
				}
				if (_product != value)
				{
					_product = value;
					RaisePropertyChanged(PRICING_RULE.PRODUCT.NAME);
				}
			}
		}


		private string _description;
		public string rule_description__v
		{
			get
			{
				return this._description;
			}
			set
			{
				if (_description != value)
				{
					_description = value;
					RaisePropertyChanged(PRICING_RULE.RULE_DESCRIPTION.NAME);
				}
			}
		}


		/// <summary>
		/// Non-nullable, so it holds DateTime.MinValue until assigned, while end_date__v uses null
		/// for no value. A check for a missing start date has to compare against MinValue.
		/// </summary>
		private DateTime _startDate;
		public DateTime start_date__v
		{
			get
			{
				return this._startDate;
			}
			set
			{
				if (_startDate != value)
				{
					_startDate = value;
					RaisePropertyChanged(PRICING_RULE.START_DATE.NAME);
				}
			}
		}


		private string _suggestion;
		public string suggestion_text__v
		{
			get
			{
				return this._suggestion;
			}
			set
			{
				if (_suggestion != value)
				{
					_suggestion = value;
					RaisePropertyChanged(PRICING_RULE.SUGGESTION_TEXT.NAME);
				}
			}
		}


		private long? _suggestionThreshold;
		public long? suggestion_threshold__v
		{
			get
			{
				return this._suggestionThreshold;
			}
			set
			{
				if (_suggestionThreshold != value)
				{
					_suggestionThreshold = value;
					RaisePropertyChanged(PRICING_RULE.SUGGESTION_THRESHOLD.NAME);
				}
			}
		}

		private bool _deliveryOrder = false;
		public bool delivery_order__v
		{
			get
			{
				return this._deliveryOrder;
			}
			set
			{
				if (_deliveryOrder != value)
				{
					_deliveryOrder = value;
					RaisePropertyChanged(PRICING_RULE.DELIVERY_ORDER.NAME);
				}
			}
		}

		/// <summary>
		/// Starts at 0, so setting 0 on a new instance raises no change.
		/// </summary>
		private int _minDeliveryTimeFrame = 0;
		public int min_delivery_time_frame__v
		{
			get
			{
				return this._minDeliveryTimeFrame;
			}
			set
			{
				if (_minDeliveryTimeFrame != value)
				{
					_minDeliveryTimeFrame = value;
					RaisePropertyChanged(PRICING_RULE.MIN_DELIVERY_TIME_FRAME.NAME);
				}
			}
		}

		private DateTime? _deliveryStartDate;
		public DateTime? delivery_start_date__v
		{
			get
			{
				return this._deliveryStartDate;
			}
			set
			{
				if (_deliveryStartDate != value)
				{
					_deliveryStartDate = value;
					RaisePropertyChanged(PRICING_RULE.DELIVERY_START_DATE.NAME);
				}
			}
		}

		private DateTime? _deliveryEndDate;
		public DateTime? delivery_end_date__v
		{
			get
			{
				return this._deliveryEndDate;
			}
			set
			{
				if (_deliveryEndDate != value)
				{
					_deliveryEndDate = value;
					RaisePropertyChanged(PRICING_RULE.DELIVERY_END_DATE.NAME);
				}
			}
		}


		private string _productComparisonType;
		public string product_comparison_type__v
		{
			get
			{
				return this._productComparisonType;
			}
			set
			{
				if (_productComparisonType != value)
				{
					_productComparisonType = value;
					RaisePropertyChanged(PRICING_RULE.PRODUCT_COMPARISON_TYPE.NAME);
				}
			}
		}

		/// <summary>
		/// product_minimum__v starts at 0 and cannot be null, whereas product_maximum__v below may
		/// be null, giving the same shape as quantity_min__v and quantity_max__v.
		/// </summary>
		private long _productMinimum;
		public long product_minimum__v
		{
			get
			{
				return this._productMinimum;
			}
			set
			{
				if (_productMinimum != value)
				{
					_productMinimum = value;
					RaisePropertyChanged(PRICING_RULE.PRODUCT_MINIMUM.NAME);
				}
			}
		}

		private long? _productMaximum;
		public long? product_maximum__v
		{
			get
			{
				return this._productMaximum;
			}
			set
			{
				if (_productMaximum != value)
				{
					_productMaximum = value;
					RaisePropertyChanged(PRICING_RULE.PRODUCT_MAXIMUM.NAME);
				}
			}
		}


		private bool _chainRule = false;
		public bool chain_rule__v
		{
			get
			{
				return this._chainRule;
			}
			set
			{
				if (_chainRule != value)
				{
					_chainRule = value;
					RaisePropertyChanged(PRICING_RULE.CHAIN_RULE.NAME);
				}
			}
		}

		private string _chainRuleOperator;
		public string chain_rule_operator__v
		{
			get
			{
				return this._chainRuleOperator;
			}
			set
			{
				if (_chainRuleOperator != value)
				{
					_chainRuleOperator = value;
					RaisePropertyChanged(PRICING_RULE.CHAIN_RULE_OPERATOR.NAME);
				}
			}
		}

		private decimal? _freeGoodsPercentage;
		public decimal? free_goods_percentage__v
		{
			get
			{
				return this._freeGoodsPercentage;
			}
			set
			{
				if (_freeGoodsPercentage != value)
				{
					_freeGoodsPercentage = value;
					RaisePropertyChanged(PRICING_RULE.FREE_GOODS_PERCENTAGE.NAME);
				}
			}
		}

		private string _priceBook;
		public string price_book__v
		{
			get
			{
				return this._priceBook;
			}
			set
			{
				if (_priceBook != value)
				{
					_priceBook = value;
					RaisePropertyChanged(PRICING_RULE.PRICE_BOOK.NAME);
				}
			}
		}

		private decimal? _suggestedRetailPrice;
		public decimal? suggested_retail_price__v
		{
			get
			{
				return this._suggestedRetailPrice;
			}
			set
			{
				if (_suggestedRetailPrice != value)
				{
					_suggestedRetailPrice = value;
					RaisePropertyChanged(PRICING_RULE.SUGGESTED_RETAIL_PRICE.NAME);
				}
			}
		}

		private decimal? _freeGoodsPercentageMax;
		public decimal? free_goods_percentage_max__v
		{
			get
			{
				return this._freeGoodsPercentageMax;
			}
			set
			{
				if (_freeGoodsPercentageMax != value)
				{
					_freeGoodsPercentageMax = value;
					RaisePropertyChanged(PRICING_RULE.FREE_GOODS_PERCENTAGE_MAX.NAME);
				}
			}
		}

		private DateTime? _preferredDeliveryStartDate;
		public DateTime? preferred_delivery_start_date__v
		{
			get
			{
				return this._preferredDeliveryStartDate;
			}
			set
			{
				// Uses the base class's SetProperty with the backing field passed by reference,
				// instead of the explicit compare-and-raise pattern above, and passes no property
				// name. Whether a change is raised, and under which name, is decided there.
				SetProperty(ref this._preferredDeliveryStartDate, value);
			}
		}

		private DateTime? _preferredDeliveryEndDate;
		public DateTime? preferred_delivery_end_date__v
		{
			get
			{
				return this._preferredDeliveryEndDate;
			}
			set
			{
				SetProperty(ref this._preferredDeliveryEndDate, value);
			}
		}

		/// <summary>
		/// Goes through the same SetProperty path as the preferred delivery dates.
		/// </summary>
		private bool _includeAllPreferredDeliveries;
		public bool include_all_preferred_deliveries__v
		{
			get
			{
				return this._includeAllPreferredDeliveries;
			}
			set
			{
				SetProperty(ref this._includeAllPreferredDeliveries, value);
			}
		}

		/// <summary>
		/// Public non-nullable fields that default to 0 and raise no notification. This class does
		/// not link them to discount_override__v, discount_override_max__v or net_price_min__v, so
		/// each value has to be set on its own.
		/// </summary>
		public decimal DiscountOverride;
		public decimal DiscountOverrideMax;
		public decimal NetPriceMin;
		#endregion
	}
}
