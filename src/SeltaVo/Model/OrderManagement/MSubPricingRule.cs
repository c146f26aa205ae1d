/*
 * Models a pricing sub-rule record holding a pricing_rule__v reference, a product, a comparison
 * type, a quantity range and an inventory monitoring line field and value. Each setter raises a
 * property change only when the value differs. product__v and pricing_rule__v turn null into
 * empty, so neither ever returns null.
 */
using Newtonsoft.Json;

namespace SeltaVo.Model.OrderManagement
{
	public class MSubPricingRule : SObject
	{
		/// <summary>
		/// There is no explicit base() call, but the parameterless base constructor still runs
		/// first, as in the other models.
		/// </summary>
		public MSubPricingRule ()
		{
			this.SObjName = "pricing_subrule__v";
		}


		#region Properties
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
					RaisePropertyChanged(PRICING_SUBRULE.PRODUCT.NAME);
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
					RaisePropertyChanged(PRICING_SUBRULE.COMPARISON_TYPE.NAME);
				}
			}
		}

		/// <summary>
		/// Starts empty and maps null to empty, so a sub-rule with no reference set holds empty
		/// text rather than null.
		/// </summary>
		private string _pricingRule = "";
		public string pricing_rule__v
		{
			get
			{
				return this._pricingRule;
			}
			set
			{
				if (value == null)
				{
					value = "";
				}
				if (_pricingRule != value)
				{
					_pricingRule = value;
					RaisePropertyChanged(PRICING_SUBRULE.PRICING_RULE.NAME);
				}
			}
		}

		/// <summary>
		/// max_quantity__v may be null, which is distinct from 0, while min_quantity__v below is
		/// non-nullable and starts at 0.
		/// </summary>
		private long? _maxQuantity;
		public long? max_quantity__v
		{
			get
			{
				return this._maxQuantity;
			}
			set
			{
				if (_maxQuantity != value)
				{
					_maxQuantity = value;                    
					RaisePropertyChanged(PRICING_SUBRULE.MAX_QUANTITY.NAME);
				}
			}
		}

		private long _minQuantity;
		public long min_quantity__v
		{
			get
			{
				return this._minQuantity;
			}
			set
			{
				if (_minQuantity != value)
				{
					_minQuantity = value;
					RaisePropertyChanged(PRICING_SUBRULE.MIN_QUANTITY.NAME);
				}
			}
		}

		private string _inventoryMonitoringLineField;
		public string inventory_monitoring_line_field__v
		{
			get
			{
				return this._inventoryMonitoringLineField;
			}
			set
			{
				if (_inventoryMonitoringLineField != value)
				{
					_inventoryMonitoringLineField = value;
					RaisePropertyChanged(PRICING_SUBRULE.INVENTORY_MONITORING_LINE_FIELD.NAME);
				}
			}
		}

		private string _inventoryMonitoringFieldValue;
		public string inventory_monitoring_field_value__v
		{
			get
			{
				return this._inventoryMonitoringFieldValue;
			}
			set
			{
				if (_inventoryMonitoringFieldValue != value)
				{
					_inventoryMonitoringFieldValue = value;
					RaisePropertyChanged(PRICING_SUBRULE.INVENTORY_MONITORING_FIELD_VALUE.NAME);
				}
			}
		}
		#endregion
	}
}
