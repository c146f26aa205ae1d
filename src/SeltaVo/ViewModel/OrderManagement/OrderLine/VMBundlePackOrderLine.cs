using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;

namespace SeltaVo.ViewModel.OrderManagement.OrderLine
{
	/// <summary>
	/// The line of one bundle pack in an order with enhanced bundle packs. Its quantity is the
	/// number of packs (null while no pack is ordered); every product of the pack has a member line
	/// in the order (BundlePackLines, flagged with bundle_pack_name__v) whose quantity_from_pack__v
	/// is the pack quantity times the product's count in the bundle. The pack line itself is kept
	/// in VMOrder.BundlePackLines and shown in the bundle block of the display lines; it is not
	/// one of VMOrder.OrderLines.
	/// </summary>
	public class VMBundlePackOrderLine : VMOrderLine
	{
		/// <summary>
		/// The member lines of this pack, one per bundle product (per kit item for a kit).
		/// </summary>
		public List<VMOrderLine> BundlePackLines { get; } = new List<VMOrderLine>();

		public BundleGroup BundleGroup { get; set; }

		public VMBundlePackOrderLine(VMOrder order, OrderProduct product, MOrderLine line, BundleGroup bundleGroup)
			: base(order, product, line)
		{
			BundleGroup = bundleGroup;
			// Marks the line as a bundle pack line (IsBundlePack), as its member lines are.
			OrderLine.bundle_pack_name__v = bundleGroup.Product.id;
		}

		/// <summary>
		/// The number of packs; null while no pack is ordered. A value set here (by the user or
		/// the product search) is spread over the member lines and the order is recalculated.
		/// </summary>
		public override long? Quantity
		{
			get
			{
				return OrderLine.quantity__v;
			}
			set
			{
				UpdateQuantityFromCode(value.GetValueOrDefault(), false);
				OnQuantityChanged(true);
			}
		}

		/// <summary>
		/// Sets the pack quantity without recalculating the order, and gives every member line its
		/// quantity from the pack. Member lines are created for bundle products that are in the
		/// order catalog and have none yet; member lines of products the (refreshed) bundle no longer
		/// holds are removed from the order, and recorded as removed when this is a smart edit.
		/// </summary>
		internal void UpdateQuantityFromCode(long? quantity = null, bool fromSmartEdit = false)
		{
			OrderLine.quantity__v = quantity;
			Product.Quantity = OrderLine.LineQuantity;

			foreach (var memberLine in BundlePackLines.ToList())
			{
				if (!BundleGroup.BundleItems.ContainsKey(GetBundleItemKey(memberLine)))
				{
					BundlePackLines.Remove(memberLine);
					Parent.RuleEngine?.DeleteLine(memberLine, false);
					if (fromSmartEdit)
					{
						Parent.SmartEditRemovedProducts.Add(memberLine.Product.Product);
					}
				}
			}

			if (OrderLine.LineQuantity > 0)
			{
				AddMissingMemberLines();
			}

			foreach (var memberLine in BundlePackLines)
			{
				long quantityFromPack = OrderLine.LineQuantity * GetFactor(memberLine);
				memberLine.OrderLine.quantity_from_pack__v = quantityFromPack;
				memberLine.OrderLine.LineQuantity = quantityFromPack;
			}

			RaisePropertyChanged(nameof(Quantity));
		}

		/// <summary>
		/// Shows a pack quantity that was set on the order line directly (when an order is loaded)
		/// in the catalog.
		/// </summary>
		internal void UpdateProductQuantity()
		{
			Product.Quantity = OrderLine.LineQuantity;
			RaisePropertyChanged(nameof(Quantity));
		}

		/// <summary>
		/// Joins a member line loaded with the order to this pack.
		/// </summary>
		internal void AddRelatedLine(VMOrderLine line)
		{
			if (!BundlePackLines.Contains(line))
			{
				BundlePackLines.Add(line);
			}
		}

		/// <summary>
		/// Adds the pack to the order's bundle packs and to the end of the bundle block of the
		/// display lines (a bundle separator first, a product separator before the product lines).
		/// </summary>
		internal override void AddToOrder()
		{
			if (Parent.BundlePackLines.Contains(this))
			{
				return;
			}
			Parent.BundlePackLines.Add(this);

			if (Parent.ProductSearch != null && !Parent.ProductSearch.ShouldShowOrderLine(this))
			{
				return;
			}

			var displayLines = Parent.DisplayLines;
			int bundleCount = displayLines.Count(x => x is VMBundlePackOrderLine);
			if (!displayLines.Contains(VMBundleSeparator.BundleSeparator))
			{
				displayLines.Insert(0, VMBundleSeparator.BundleSeparator);
			}
			int index = displayLines.IndexOf(VMBundleSeparator.BundleSeparator) + 1 + bundleCount;
			displayLines.Insert(index, this);
			if (displayLines.Count > index + 1 && displayLines[index + 1] is not VMBundleSeparator)
			{
				displayLines.Insert(index + 1, VMBundleSeparator.ProductSeparator);
			}
		}

		/// <summary>
		/// Removes the pack from the order: its member lines leave the order and the pack line
		/// leaves the bundle packs and the display lines. The lines that took quantity from the
		/// pack are updated by the caller (VMOrder.UpdateBundlePackQuantities).
		/// </summary>
		internal void DeleteBundleLine()
		{
			foreach (var memberLine in BundlePackLines)
			{
				Parent.RuleEngine?.DeleteLine(memberLine, false);
			}
			BundlePackLines.Clear();
			OrderLine.quantity__v = null;
			Product.Quantity = 0;
			IsDeleted = true;
			Parent.RemoveBundlePackLine(this);
		}

		/// <summary>
		/// Each delivery's pack count is passed on to the member lines as pack count times the
		/// product's count in the bundle (VMOrder derives it back the same way when loading).
		/// </summary>
		public override long this[int index]
		{
			get
			{
				return base[index];
			}
			set
			{
				base[index] = value;
				foreach (var memberLine in BundlePackLines)
				{
					var deliveryChangeFromCalc = memberLine.DeliveryChangeFromCalc;
					memberLine.DeliveryChangeFromCalc = DeliveryChangeFromCalc;
					memberLine[index] = value * GetFactor(memberLine);
					memberLine.DeliveryChangeFromCalc = deliveryChangeFromCalc;
				}
			}
		}

		private void AddMissingMemberLines()
		{
			foreach (var item in BundleGroup.BundleItems)
			{
				if (!Parent.Products.TryGetValue(item.Key, out var product)
					|| Parent.OrderCatalog.FirstOrDefault(x => x.Product.id == item.Key) == null
					|| BundlePackLines.Any(x => GetBundleItemKey(x) == item.Key))
				{
					continue;
				}

				foreach (var memberLine in product.GetBundlePackLines(Parent, MProduct.ProductNone))
				{
					memberLine.OrderLine.bundle_pack_name__v = BundleGroup.Product.id;
					BundlePackLines.Add(memberLine);
					if (!Parent.OrderLines.Contains(memberLine))
					{
						Parent.OrderLines.Insert(Parent.GetIndexForInsert(memberLine.Product), memberLine);
					}
				}
			}
		}

		/// <summary>
		/// Bundle items of a kit are keyed by the kit's product, so a kit item line uses its kit.
		/// </summary>
		private static string GetBundleItemKey(VMOrderLine memberLine)
		{
			if (memberLine.Product.IsKitItem)
			{
				return ((KitItemOrderProduct)memberLine.Product).Kit.Product.id;
			}
			return memberLine.Product.Product.id;
		}

		/// <summary>
		/// The product's count in one pack; for a kit item scaled by its count in the kit.
		/// </summary>
		private long GetFactor(VMOrderLine memberLine)
		{
			if (!BundleGroup.BundleItems.TryGetValue(GetBundleItemKey(memberLine), out long factor))
			{
				return 0;
			}
			if (memberLine.Product.IsKitItem && memberLine.Product.DefaultOrderCount != null)
			{
				factor *= memberLine.Product.DefaultOrderCount.Value;
			}
			return factor;
		}
	}
}
