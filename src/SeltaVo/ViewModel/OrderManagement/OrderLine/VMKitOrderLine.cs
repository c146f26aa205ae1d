/*
 * Represents a kit header line that owns its component lines in KitItemLines. Cleanup cascades to
 * the components, list prices are pushed onto them, and the header's own amount calculations do
 * nothing. AddToOrder and SmartEdit place the header among the order's lines only for a fixed kit,
 * alongside its components. SmartEdit rebuilds the component list to match the kit product's
 * current items. It reuses lines by product id, creates missing ones and marks leftovers deleted,
 * recording additions and removals on the order.
 */
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.View.OrderManagement;
using SeltaVo.ViewModel.OrderManagement;

namespace SeltaVo.ViewModel.OrderManagement.OrderLine
{
	public class VMKitOrderLine : VMOrderLine
	{
		public List<VMKitItemOrderLine> KitItemLines { get; } = new List<VMKitItemOrderLine>();

		public VMKitOrderLine()
			: base()
		{
		}

		public VMKitOrderLine(VMOrder order, KitOrderProduct product, MOrderLine line)
			: base(order, product, line)
		{
			CanEdit = true;
			CanEditBrandDiscount = false;
			CanEditBrandPayment = true;
			CanEditDiscount = false;
			CanEditPayment = true;
			CanEditGroupDiscount = false;
			CanEditFreeGoods = false;
		}

		public override void Cleanup()
		{
			base.Cleanup();

			// Cleanup my KitItemLines
			foreach (VMKitItemOrderLine kitItem in KitItemLines)
			{
				kitItem.Cleanup();
			}
		}

		internal override List<VMKitItemOrderLine> GetKitItemLines()
		{
			return KitItemLines;
		}

		internal override void SetProductListPrice()
		{
			// Copies each component's list price rule into its order line; components without a
			// rule keep their value, and the header line itself is not priced here.
			foreach (VMKitItemOrderLine line in this.KitItemLines)
			{
				if (line.Product.ListPriceRule != null)
				{
					line.OrderLine.list_price_rule__v = line.Product.ListPriceRule.list_price__v;
				}
			}
		}

		internal long SumOfItemQuantity()
        {
            // Adds up component LineQuantity values; with no components the result is 0.
            return KitItemLines.Sum(x => x.OrderLine.LineQuantity);
        }

        internal override bool CanStackDiscounts() { return false; }

        internal override void AddToOrder() 
        {
            // The header (fixed kits only) and components go in as one contiguous block. Example:
            // index 5 with two components puts the header at 5 and the components at 6 and 7; a
            // loose kit puts the components at 5 and 6.
            int index = Parent.GetIndexForInsert(Product);
            if (Product.IsFixedKit())
            {
                Parent.OrderLines.Insert(index++, this);
            }
            foreach (var orderLine in KitItemLines)
            {
                Parent.OrderLines.Insert(index++, orderLine);
            }
        }

        internal override void SaveRuleIds() {}
        internal override bool ResetOverrideFreeGoods() { return false; }

        internal override bool ResetOverrideDiscounts() { return false; }
        public override void CalculateListAmount() { }
        internal override void CalculateNetAmount(bool roundOnTotal, int roundingScale) { }
        internal override void CalculateNetAmountRule(bool roundOnTotal, int roundingScale) { }


		internal override void SmartEdit()
        {
			if (ValidForSmartEdit())
			{
				KitOrderProduct kitProduct = Product as KitOrderProduct;

				// Snapshot of the current components; lines matched below are removed from it, so
				// whatever remains at the end no longer belongs to the kit.
				List<VMKitItemOrderLine> toBeProcessed = new List<VMKitItemOrderLine>(KitItemLines);

				// Clear the KitItemLines.....
				KitItemLines.Clear();

				// Parent product for new components: the search group whose product id equals the
				// line's product group, otherwise ProductNone.
				MProduct parentProduct = MProduct.ProductNone;
				if (OrderLine.product_group__v != string.Empty)
				{
					SeltaVo.ViewModel.OrderManagement.GroupProduct Group = Parent.ProductSearch.Groups.FirstOrDefault(x => x.Product.id == OrderLine.product_group__v);
					if (Group != null)
						parentProduct = Group.Product;
				}

				// Look through my ProductDetails and try to match up the VMKitItemOrderLines..
				if (kitProduct != null)
				{
					foreach (KitItemOrderProduct item in kitProduct.KitItems)
					{
						// See if one of these items is already in my Collection of KitItemLines
						VMKitItemOrderLine foundKitItem = toBeProcessed.FirstOrDefault(x => x.Product.Product.id == item.Product.id);
						// Existing components are matched by product id; an unmatched kit item
						// gets a new line that is also listed in SmartEditAddedProducts.
						if (foundKitItem == null)
						{
							VMKitItemOrderLine newKitItemOrderLine = item.CreateKitItemOrderLine(Parent, this, parentProduct);
							Parent.SmartEditAddedProducts.Add(item.Product);

							KitItemLines.Add(newKitItemOrderLine);
						}
						else
						{
							// A reused line has its rules cleared and is smart-edited again before
							// it rejoins the list.
							foundKitItem.ClearRules();
							foundKitItem.OrderLine.SmartEdit();
							foundKitItem.SmartEdit();

							KitItemLines.Add(foundKitItem);

							if (Product.IsFixedKit())
							{


								// Update the quantity and qty id the quanity on the Kit changes since this is a super kit...
								if (foundKitItem.Product.DefaultOrderCount != null)
								{
									// In a fixed kit, component quantity is kit quantity times the
									// default count; for example, 3 kits with a default of 2 gives
									// 6, and with a kit quantity of 0 the display quantity falls
									// back to the default count, 2.
									foundKitItem.OrderLine.LineQuantity = this.OrderLine.LineQuantity * (long)foundKitItem.Product.DefaultOrderCount;
								}
								if (this.OrderLine.LineQuantity == 0)
								{
									if (foundKitItem.Product.DefaultOrderCount != null)
									{
										foundKitItem.OrderLine.DisplayQuantity = (long)foundKitItem.Product.DefaultOrderCount;
									}
								}
							}

							// Remove it from my toBeProcessed list...
							toBeProcessed.Remove(foundKitItem);
						}
					}
				}

				// If there are any left over VMKitItemOrderLines mark them at deleted.
				foreach (VMKitItemOrderLine lineToDelete in toBeProcessed)
				{
					// The IsDeleted check keeps an already deleted line from being listed as
					// removed twice.
					if (!lineToDelete.IsDeleted)
					{
						lineToDelete.IsDeleted = true;

						Parent.SmartEditRemovedProducts.Add(lineToDelete.Product.Product);
					}
				}

				// A fixed kit keeps its header line in the order; a loose kit that was already
				// added has its header marked deleted instead.
				if (Product.IsFixedKit())
				{
					// -- FIXED KIT (KIT)
					ClearRules();
					OrderLine.SmartEdit();
					Parent.OrderLines.Add(this);
				}
				else if (AddedToOrder && !IsDeleted)
				{
					// -- loose KIT
					IsDeleted = true;
					Parent.SmartEditRemovedProducts.Add(this.Product.Product);
				}

				// Add all of the kit line items back into the order
				foreach (VMKitItemOrderLine x in KitItemLines)
				{
					// Components are appended in the kit product's item order; if Product is not a
					// KitOrderProduct the list is empty and every earlier component was marked
					// deleted above.
					Parent.OrderLines.Add(x);
				}
				PopulateZvodFields();
			}
			else
			{
				// When the line is not valid for smart edit, a fixed kit header and every
				// component not yet deleted are marked deleted and listed as removed.
				if (Product.IsFixedKit() && !IsDeleted)
				{
					// -- SEARCH: KIT, DETAILS: KIT not found
					IsDeleted = true;
					Parent.SmartEditRemovedProducts.Add(this.Product.Product);
				}
				foreach (VMKitItemOrderLine item in KitItemLines)
				{
					if (!item.IsDeleted)
					{
						// -- SEARCH: KIT, DETAILS: KIT item not found
						item.IsDeleted = true;
						Parent.SmartEditRemovedProducts.Add(item.Product.Product);
					}
				}
			}
	
		}
	}
}
