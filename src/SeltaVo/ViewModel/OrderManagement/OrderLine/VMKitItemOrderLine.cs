/*
 * Represents one component line of a kit, tied to its kit line through KitOrderLine. Its edit
 * flags depend on whether the order fixes kit components, and it opts out of discount stacking,
 * rule-id snapshots and override resets. Contract lookup and the fixed-kit flag are both resolved
 * through the kit line rather than this line.
 */
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.View.OrderManagement;

namespace SeltaVo.ViewModel.OrderManagement.OrderLine
{
    public class VMKitItemOrderLine : VMOrderLine
    {
		private VMKitOrderLine _vmKitOrderLine;

		public VMKitItemOrderLine()
			: base()
		{
		}

		public VMKitOrderLine KitOrderLine
		{
			get
			{
				return _vmKitOrderLine;
			}
			// Changing the kit line re-runs InitContractLine, since contract matching is done
			// against the kit line.
			set
			{
				if (_vmKitOrderLine != value)
				{
					_vmKitOrderLine = value;
					RaisePropertyChanged("KitOrderLine");

					InitContractLine();
				}
			}
		}
		public VMKitItemOrderLine(VMOrder order, KitItemOrderProduct product, MOrderLine line)
			: base(order, product, line)
        {
			// Every flag except brand and group discount follows CanEdit; group payment stays
			// enabled only if it already was and CanEdit is true.
			CanEdit = !order.KitComponentsFixed;
			CanEditBrandDiscount = false;
			CanEditBrandPayment = CanEdit;
			CanEditDiscount = CanEdit;
			CanEditPayment = CanEdit;
			CanEditGroupDiscount = false;
			CanEditFreeGoods = CanEdit;
			CanEditGroupPayment = CanEditGroupPayment && CanEdit;
        }

        internal override List<VMKitItemOrderLine> GetKitItemSiblings()
        {
            // Loose components get a new list of the kit's other lines, excluding this one; with
            // fixed components they get the shared empty list.
            if (!Parent.KitComponentsFixed)
                return new List<VMKitItemOrderLine>(KitOrderLine.GetKitItemLines().Where(x => !x.Equals(this)));
            else
                return VMOrderLine.EmptyKitItemLines;
        }

        internal override bool CanStackDiscounts() { return false; }

        internal override void SaveRuleIds() {}
        internal override bool ResetOverrideFreeGoods() { return false; }

        internal override bool ResetOverrideDiscounts() { return false; }

        internal override VMOrderLine GetParentOrderLine()
        {
            return KitOrderLine;
        }

        public override bool FixedKitItem { get { return GetParentOrderLine().Product.IsFixedKit(); } }

        internal override void InitContractLine()
        {
            // Starts from null on each call; the first contract line whose ApplyToOrderLine
            // accepts the kit line wins, and with no contract or no kit line none is set.
            ContractLine = null;
            if (Parent != null
                && Parent.OrderContract != MContract.ContractNone
                && KitOrderLine != null)
            {
                foreach (SObject contractLine in Parent.OrderContract.GetChild("contract_lines__vr"))
                {
                    MContractLine line = contractLine as MContractLine;
                    if (line != null && line.ApplyToOrderLine(KitOrderLine))
                    {
                        ContractLine = line;
                        break;
                    }
                }
            }
        }

		protected override long GetSplitQuantity(int index)
		{
			// For a fixed kit the split quantity is read directly from this line's indexer instead
			// of the base calculation.
			if (((KitItemOrderProduct)Product).Kit.IsFixedKit())
			{
				return this[index];
			}
			return base.GetSplitQuantity(index);
		}

		internal override void SmartEdit()
		{
			PopulateZvodFields();
		}
	}
}
