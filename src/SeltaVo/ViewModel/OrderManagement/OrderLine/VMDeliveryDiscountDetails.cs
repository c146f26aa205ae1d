/*
 * Holds one delivery date's discount figures for an order line. There are three discount levels
 * (product, brand, group), and each has an entered value, a rule-derived value and the set of
 * rules behind it, plus the calculated amounts for that delivery. User edits arrive through the
 * ...UI properties. These store zero as null, raise notifications and pass the change on: product
 * edits go to the order's rule engine, and brand and group edits go to the parent line with this
 * object's position in its split list. The plain setters and the Clear methods change values
 * without that hand-off. SaveRuleIds snapshots rule ids so the Reset...OverrideDiscounts checks
 * can later tell whether the applied rule set changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeltaVo.ViewModel.OrderManagement.OrderLine
{
	/********************************************/
	/*                DELIVERY                  */
	/********************************************/

	public class VMDeliveryDiscountDetails : TortenexObservableObject
	{
		/// <summary>
		/// Owning line; brand and group UI edits call back into it, and the ShowEditColor checks
		/// read its OrdBrand and OrdGroup.
		/// </summary>
		private VMOrderLine _parentOrderLine;
		private decimal? _productDiscount;
		private decimal? _listAmount;
		private decimal? _netPrice;
		private decimal? _netAmount;
		private decimal? _discountAmount;
		private int? _deliveryQuantity;

		private decimal? _productDiscountRule;
		private decimal? _brandDiscount;
		private decimal? _brandDiscountRule;
		private decimal? _groupDiscount;
		private decimal? _totalDiscount;
		private decimal? _groupDiscountRule;

		/// <summary>
		/// Rules currently applied at each level; ClearRules empties these and the suggestion sets,
		/// while SaveRuleIds copies their ids into the Id sets below.
		/// </summary>
		public HashSet<OrderRule> ProductDiscountRules { get; } = new HashSet<OrderRule>();
		public HashSet<OrderRule> BrandDiscountRules { get; } = new HashSet<OrderRule>();
		public HashSet<OrderRule> GroupDiscountRules { get; } = new HashSet<OrderRule>();

		public HashSet<string> ProductSuggestions { get; } = new HashSet<string>();
		public HashSet<string> BrandSuggestions { get; } = new HashSet<string>();
		public HashSet<string> GroupSuggestions { get; } = new HashSet<string>();

		/// <summary>
		/// Snapshot of rule ids taken by SaveRuleIds; ClearRules leaves these alone, so after
		/// ClearRules with a non-empty snapshot the Reset checks report a change because the counts
		/// differ.
		/// </summary>
		public HashSet<string> ProductDiscountRuleIds { get; } = new HashSet<string>();
		public HashSet<string> BrandDiscountRuleIds { get; } = new HashSet<string>();
		public HashSet<string> GroupDiscountRuleIds { get; } = new HashSet<string>();

		private string _appliedRules;

		public VMDeliveryDiscountDetails(VMOrderLine parentOrderLine, SeltaVo.View.OrderManagement.DeliveryDate deliveryDate)
		{
			_parentOrderLine = parentOrderLine;
			DeliveryDate = deliveryDate;
		}

		// This shouldn't change...
		public SeltaVo.View.OrderManagement.DeliveryDate DeliveryDate { get; }

		/// <summary>
		/// Setter for code paths: updates the value and the UI-facing notifications but, unlike
		/// ProductDiscountUI, does not map zero to null or notify the rule engine.
		/// </summary>
		public decimal? ProductDiscount
		{
			get { return _productDiscount; }
			set
			{
				if (_productDiscount != value)
				{
					_productDiscount = value;
					RaisePropertyChanged("ProductDiscountUI");
					RaisePropertyChanged("ShowEditColorProduct");
				}
			}
		}
		public decimal? ProductDiscountUI
		{
			get { return _productDiscount; }
			set
			{
				// A zero entry is stored as null, so HasDiscounts and ShowEditColorProduct treat
				// it as no discount; because null != 0 is true for nullable decimals, entering 0
				// over an empty value still takes this branch and notifies the rule engine again.
				if (ProductDiscount != value)
				{
					if (value == 0)
					{
						_productDiscount = null;
					}
					else
					{
						_productDiscount = value;
					}
					RaisePropertyChanged("ProductDiscountUI");
					RaisePropertyChanged("ShowEditColorProduct");
				// Runs after the field and notifications are updated, so the new value is already
				// in place when the order's rule engine is told.
				_parentOrderLine.Parent.RuleEngine.OnDeliveryDiscountChanged();
				}
			}
		}

		public decimal? ListAmount
		{
			get { return _listAmount; }
			set { SetProperty(ref _listAmount, value); }
		}

		// NET PRICE
	 	public decimal? NetPrice
		{
			get { return _netPrice; }
			set { SetProperty(ref _netPrice, value); }	
		}

		// NET AMOUNT
		// for this DELIVERY
		public decimal? NetAmount
		{
			get { return _netAmount; }
			set { SetProperty(ref _netAmount, value); }
		}

		// DISCOUNT AMOUNT
		public decimal? DiscountAmount
		{
			get { return _discountAmount; }
			set { SetProperty(ref _discountAmount, value); }
		}

		public int? DeliveryQuantity
	    {
            get { return _deliveryQuantity; }
            set { SetProperty(ref _deliveryQuantity, value); }
        }

		public decimal? ProductDiscountRule
		{
			get { return _productDiscountRule; }
			set { SetProperty(ref _productDiscountRule, value); }
		}

		public decimal? BrandDiscount
		{
			get { return _brandDiscount; }
			set
			{
				if (_brandDiscount != value)
				{
					_brandDiscount = value;
					RaisePropertyChanged("BrandDiscountUI");
					RaisePropertyChanged("ShowEditColorBrand");
				}
			}
		}
		public decimal? BrandDiscountUI
		{
			get { return BrandDiscount; }
			set
			{
				if (BrandDiscount != value)
				{
					if (value == 0)
					{
						_brandDiscount = null;
					}
					else
					{
						_brandDiscount = value;
					}
					RaisePropertyChanged("BrandDiscountUI");
					RaisePropertyChanged("ShowEditColorBrand");
					
					// Find my index in the ParentOrderLine.SplitDeliveryDiscountDetails list
					int index = _parentOrderLine.SplitDeliveryDiscountDetails.IndexOf(this);
					// The position in the parent's split list identifies which delivery changed;
					// if this object is not in that list (negative index) the parent is not
					// updated.
					if (index >= 0)
					{
						// Passes the stored value, so a typed 0 arrives at the parent as null.
						_parentOrderLine.UpdateBrandDeliveryDiscounts(index, BrandDiscount);
					}
				}
			}
		}

		public decimal? BrandDiscountRule
		{
			get { return _brandDiscountRule; }
			set { SetProperty(ref _brandDiscountRule, value); }
		}

		public decimal? GroupDiscount
		{
			get { return _groupDiscount; }
			set
			{
				if (_groupDiscount != value)
				{
					_groupDiscount = value;
					RaisePropertyChanged("GroupDiscountUI");
					RaisePropertyChanged("ShowEditColorGroup");
				}
			}
		}
		public decimal? GroupDiscountUI
		{
			get { return GroupDiscount; }
			set
			{
				if (GroupDiscount != value)
				{
					if (value == 0)
					{
						_groupDiscount = null;
					}
					else
					{
						_groupDiscount = value;
					}
					RaisePropertyChanged("GroupDiscountUI");
					RaisePropertyChanged("ShowEditColorGroup");

					// Find my index in the ParentOrderLine.SplitDeliveryDiscountDetails list
					int index = _parentOrderLine.SplitDeliveryDiscountDetails.IndexOf(this);
					// Same lookup as for brand; a negative index means the group value is not
					// pushed to the parent line.
					if (index >= 0)
					{
						_parentOrderLine.UpdateGroupDeilveryDiscounts(index, GroupDiscount);
					}
				}
			}
		}

		public decimal? TotalDiscount
		{
			get { return _totalDiscount; }
			set { SetProperty(ref _totalDiscount, value); }
		}

		public decimal? GroupDiscountRule
		{
			get { return _groupDiscountRule; }
			set { SetProperty(ref _groupDiscountRule, value); }
		}

		/// <summary>
		/// True only when a group discount is set and the parent line has an OrdGroup; a missing
		/// parent line also yields false.
		/// </summary>
		public bool ShowEditColorGroup
		{
			get
			{
				if (GroupDiscountUI != null)
				{
					if (_parentOrderLine?.OrdGroup != null)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// True only when a brand discount is set and the parent line has an OrdBrand.
		/// </summary>
		public bool ShowEditColorBrand
		{
			get
			{
				if (BrandDiscountUI != null)
				{
					if (_parentOrderLine?.OrdBrand != null)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// The product level has no parent-side condition: any non-null product discount qualifies.
		/// </summary>
		public bool ShowEditColorProduct
		{
			get
			{
				return ProductDiscountUI != null;
			}
		}
		/// <summary>
		/// Plain auto-properties: setting them raises no change notification from this class.
		/// </summary>
		public decimal? MinNetPriceOverride { get; set; }
		public decimal? MaxDiscountOverride { get; set; }
		public decimal? BrandMaxDiscountOverride { get; set; }
		public decimal? GroupMaxDiscountOverride { get; set; }


		public string AppliedRules
		{
			get { return _appliedRules; }
			set { SetProperty(ref _appliedRules, value); }
		}

		public VMOrderLine ParentOrderLine
		{
			get { return _parentOrderLine; }
		}

		/// <summary>
		/// Returns true when the applied product rules differ from the last SaveRuleIds snapshot.
		/// Example: snapshot {A, B} and current rules with ids A and C: both counts are 2, but C is
		/// not in the snapshot, so the result is true; with ids A and B it is false.
		/// </summary>
		internal bool ResetOverrideDiscounts()
		{
			// If the # of rules are not equal we know something was changed.
			if (ProductDiscountRules.Count != ProductDiscountRuleIds.Count)
			{
				return true;
			}

			// If one of the rules don't match we know something was changed.
			return ProductDiscountRules.FirstOrDefault(x => !ProductDiscountRuleIds.Contains(x.id)) != null;
		}

		/// <summary>
		/// Same comparison as ResetOverrideDiscounts, applied to the brand rules and their
		/// snapshot.
		/// </summary>
		internal bool ResetBrandOverrideDiscounts()
		{
			// If the # of rules are not equal we know something was changed.
			if (BrandDiscountRules.Count != BrandDiscountRuleIds.Count)
			{
				return true;
			}

			// If one of the rules don't match we know something was changed.
			return BrandDiscountRules.FirstOrDefault(x => !BrandDiscountRuleIds.Contains(x.id)) != null;
		}

		/// <summary>
		/// Same comparison as ResetOverrideDiscounts, applied to the group rules and their
		/// snapshot.
		/// </summary>
		internal bool ResetGroupOverrideDiscounts()
		{
			// If the # of rules are not equal we know something was changed.
			if (GroupDiscountRules.Count != GroupDiscountRuleIds.Count)
			{
				return true;
			}

			// If one of the rules don't match we know something was changed.
			return GroupDiscountRules.FirstOrDefault(x => !GroupDiscountRuleIds.Contains(x.id)) != null;
		}

		/// <summary>
		/// Empties applied rules and suggestions; discount values and the saved id snapshots are
		/// left as they are.
		/// </summary>
		public void ClearRules()
		{
			ProductDiscountRules.Clear();
			BrandDiscountRules.Clear();
			GroupDiscountRules.Clear();

			ProductSuggestions.Clear();
			BrandSuggestions.Clear();
			GroupSuggestions.Clear();
		}

		internal void SaveRuleIds()
		{
			ProductDiscountRuleIds.Clear();
			ProductDiscountRuleIds.UnionWith(ProductDiscountRules.Select(x => x.id));

			BrandDiscountRuleIds.Clear();
			BrandDiscountRuleIds.UnionWith(BrandDiscountRules.Select(x => x.id));

			GroupDiscountRuleIds.Clear();
			GroupDiscountRuleIds.UnionWith(GroupDiscountRules.Select(x => x.id));
		}

        /// <summary>
        /// Resets only the calculated amounts and the applied-rules text; entered and rule-derived
        /// discount values survive.
        /// </summary>
        internal void ClearDiscounts()
        {
            TotalDiscount = null;
            ListAmount = null;
            NetPrice = null;
            NetAmount = null;
			DeliveryQuantity = null;
			DiscountAmount = null;
            AppliedRules = null;
        }

		/// <summary>
		/// True if any level has at least one applied rule.
		/// </summary>
		internal bool HasRules()
		{
			return ProductDiscountRules.Any() || GroupDiscountRules.Any() || BrandDiscountRules.Any();
		}

		/// <summary>
		/// Checks entered discounts only; the rule-derived values are not considered.
		/// </summary>
		internal bool HasDiscounts()
		{
			return ProductDiscount != null || GroupDiscount != null || BrandDiscount != null;
		}

		/// <summary>
		/// Uses the plain setters, so clearing here sends nothing to the rule engine or the parent
		/// line.
		/// </summary>
		internal void ClearAllDiscountFields()
        {
            ClearDiscounts();
            ProductDiscountRule = null;
            ProductDiscount = null;
            BrandDiscountRule = null;
            BrandDiscount = null;
            GroupDiscountRule = null;
            GroupDiscount = null;
        }

	}
}
