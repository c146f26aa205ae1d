/*
 * Represents a kit product that expands into a header line plus one line per component. On the
 * first call with create set, GetOrderLines builds these lines and registers each component line
 * in the header's KitItemLines. The header is returned only for fixed kits. For non-fixed kits the
 * component lines are cached in _nonFixedKitItems and returned on later calls until Reset clears
 * them. The kit's own amount never counts toward totals or discounts. The kit is in a campaign
 * only if every component is.
 */
using System.Collections.Generic;
using SeltaVo.Model;
using SeltaVo.ViewModel.OrderManagement.OrderLine;

namespace SeltaVo.ViewModel.OrderManagement
{
    public class KitOrderProduct : OrderProduct
    {
        public KitOrderProduct()
        {
            // Marks this product as a kit for code that checks IsKit rather than the type.
            IsKit = true;
        }

        public override void Cleanup()
        {
            base.Cleanup();
            foreach (KitItemOrderProduct item in KitItems)
            {
                item.Cleanup();
            }
        }

        /// <summary>
        /// Components in their order; each gets one line per build, and each is cleaned up with the
        /// kit.
        /// </summary>
        public List<KitItemOrderProduct> KitItems = new List<KitItemOrderProduct>();
        /// <summary>
        /// Read by every component to decide total inclusion and quantity multiplication.
        /// </summary>
        public bool IsFixed;
        /// <summary>
        /// Holds component lines of a non-fixed kit, whose header line is not returned. Without
        /// this cache, later calls would have nothing to return for such a kit.
        /// </summary>
        private List<VMOrderLine> _nonFixedKitItems = new List<VMOrderLine>();

        public override bool IsFixedKit()
        {
            return IsFixed;
        }

        public override bool UseAmountForTotal()
        {
            return false;
        }

        public override bool UseAmountForDiscount()
        {
            return false;
        }

        public override void Reset()
        {
            base.Reset();
            _nonFixedKitItems.Clear();
        }

        public override IEnumerable<VMOrderLine> GetOrderLines(VMOrder order, MProduct selectedGroup, bool create, bool addDefaultQuantity = true)
        {
            // Builds only when nothing is cached yet, so repeated calls do not create duplicate
            // lines. When addDefaultQuantity is false, the header starts at quantity 0.
            if (Lines.Count <= 0 && _nonFixedKitItems.Count <= 0 && create)
            {
                List<VMOrderLine> newLines = new List<VMOrderLine>();
                Model.OrderManagement.MOrderLine mOrderLine = CreateMOrderLine(order, selectedGroup, addDefaultQuantity ? GetDefaultQuantity() : 0);
                VMKitOrderLine vmOrderLine = new VMKitOrderLine(order, this, mOrderLine);
                vmOrderLine.VMState = SeltaVo.Metadata.eObjectState.New;
                vmOrderLine.PostInitInstance();
                // For a non-fixed kit the header is left out of the result. It still serves as the
                // KitOrderLine parent of each component line.
                if (vmOrderLine.Product.IsFixedKit())
                {
                    newLines.Add(vmOrderLine);
                }

                foreach (KitItemOrderProduct kitItemProduct in KitItems)
                {
                    // Components see the header's quantity, which CreateKitItemOrderLine checks
                    // for zero.
                    VMKitItemOrderLine vmKitItemOrderLine = kitItemProduct.CreateKitItemOrderLine(order, vmOrderLine, selectedGroup);
                    vmOrderLine.KitItemLines.Add(vmKitItemOrderLine);
                    newLines.Add(vmKitItemOrderLine);
                    if (!vmOrderLine.Product.IsFixedKit())
                        _nonFixedKitItems.Add(vmKitItemOrderLine);
                }

                return newLines;
            }

            // Existing Lines take precedence over the non-fixed cache.
            if (Lines.Count > 0)
                return Lines;
            if (_nonFixedKitItems.Count > 0)
                return _nonFixedKitItems;

            // Reached when create is false and nothing exists; this returns the empty Lines.
            return Lines;
        }

        /// <summary>
        /// Builds fresh lines on every call with no caching. The header has a null quantity, and
        /// components use the bundle variant.
        /// </summary>
        public override IEnumerable<VMOrderLine> GetBundlePackLines(VMOrder order, MProduct selectedGroup)
        {
            List<VMOrderLine> newLines = new List<VMOrderLine>();
            Model.OrderManagement.MOrderLine mOrderLine = CreateMOrderLine(order, selectedGroup, null);
            VMKitOrderLine vmOrderLine = new VMKitOrderLine(order, this, mOrderLine);
            vmOrderLine.VMState = SeltaVo.Metadata.eObjectState.New;
            vmOrderLine.PostInitInstance();
            
            if (vmOrderLine.Product.IsFixedKit())
            {
                newLines.Add(vmOrderLine);
            }

            foreach (KitItemOrderProduct kitItemProduct in KitItems)
            {
                VMKitItemOrderLine vmKitItemOrderLine = kitItemProduct.CreateBundleKitItemOrderLine(order, vmOrderLine, selectedGroup);
                vmOrderLine.KitItemLines.Add(vmKitItemOrderLine);
                newLines.Add(vmKitItemOrderLine);
            }

            return newLines;
        }

        /// <summary>
        /// A kit with no components counts as in every campaign.
        /// </summary>
        public override bool IsInCampaign(string id)
        {
            foreach (KitItemOrderProduct kitItemProduct in KitItems)
            {
                if (!kitItemProduct.IsInCampaign(id))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
