/*
 * Represents one component product inside a kit and links it back to its parent kit product.
 * Whether the component's amount counts toward totals and discounts, its sort keys and its default
 * quantity are all taken from the parent kit. The parent kit's GetOrderLines calls
 * CreateKitItemOrderLine for each component, so component lines are built by the kit. This class's
 * own GetOrderLines only hands back lines that already exist.
 */
using System.Collections.Generic;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using SeltaVo.Model;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.OrderManagement
{
    public class KitItemOrderProduct : OrderProduct
    {
        public KitOrderProduct Kit { get; set; }

        public KitItemOrderProduct()
        {
            
        }

        public KitItemOrderProduct(KitOrderProduct parent, MProduct child) : base()
        {
            this.Kit = parent;
            this.Product = child;
        }

        public override void Cleanup()
        {
            base.Cleanup();
            Product.Cleanup();
        }

        /// <summary>
        /// For example, a component of a fixed kit whose pricing_bound__v is false is left out of
        /// the total. Any component of a non-fixed kit is always counted.
        /// </summary>
        public override bool UseAmountForTotal()
        {
            //Only consider a fixed kit item if it uses prices. Otherwise ignore it for the total
            return !this.Kit.IsFixed || this.Product.pricing_bound__v;
        }
        public override bool UseAmountForDiscount()
        {
            return this.Product.pricing_bound__v;
        }

        public override string GetSortCode()
        {
            // Components share the parent kit's sort code, so they stay grouped with their kit.
            return this.Kit.Product.sort_code__v;
        }

        public override string GetSortName()
        {
            // For example, kit sort name "A" and component name "B" give "A:B", which nests each
            // component under its kit.
            return this.Kit.GetSortName() + ":" + this.Product.name__v;
        }

        public override long GetDefaultQuantity()
        {
            // For example, a fixed kit with default quantity 2 and a component default of 3 gives
            // 6. In a non-fixed kit the component keeps its own 3.
            return this.Kit.IsFixed ? this.Kit.GetDefaultQuantity() * base.GetDefaultQuantity() : base.GetDefaultQuantity();
        }

        public override IEnumerable<VMOrderLine> GetOrderLines(VMOrder order, MProduct selectedGroup, bool create, bool addDefaultQuantity = true)
        {
            // The create flag is ignored here; new component lines come only from
            // CreateKitItemOrderLine, called by the parent kit.
            return Lines;
        }

        public VMKitItemOrderLine CreateKitItemOrderLine(VMOrder order, VMKitOrderLine kit, MProduct selectedGroup)
        {
            Model.OrderManagement.MOrderLine mOrderLine =
                CreateMOrderLine(order, selectedGroup, GetDefaultQuantity());

            // When the kit-components-fixed setting is on and the parent kit line has quantity
            // zero, the display quantity is replaced by DefaultOrderCount, if one is set.
            if (TortenexSettings.KitComponentsFixed && kit.OrderLine.LineQuantity == 0)
            {
                if (DefaultOrderCount != null)
                    mOrderLine.DisplayQuantity = DefaultOrderCount;
            }

            VMKitItemOrderLine vmOrderLine = new VMKitItemOrderLine(order, this, mOrderLine);
            vmOrderLine.VMState = SeltaVo.Metadata.eObjectState.New;
            vmOrderLine.KitOrderLine = kit;
            vmOrderLine.PostInitInstance();
            vmOrderLine.SetProductListPrice();
            return vmOrderLine;
        }

        /// <summary>
        /// Bundle variant: it passes no default quantity (null), skips the display-quantity
        /// override and does not set the list price.
        /// </summary>
        public VMKitItemOrderLine CreateBundleKitItemOrderLine(VMOrder order, VMKitOrderLine kit, MProduct selectedGroup)
        {
            Model.OrderManagement.MOrderLine mOrderLine =
                CreateMOrderLine(order, selectedGroup, null);

            VMKitItemOrderLine vmOrderLine = new VMKitItemOrderLine(order, this, mOrderLine);
            vmOrderLine.VMState = SeltaVo.Metadata.eObjectState.New;
            vmOrderLine.KitOrderLine = kit;
            vmOrderLine.PostInitInstance();
            
            return vmOrderLine;
        }
    }
}
