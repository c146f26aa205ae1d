/*
 * Extension methods that decide whether a contract line covers a given order line,
 * inventory-monitor line or contract line, by comparing the contract line's product__v with the
 * target's product. An empty product__v marks a generic line, which matches any non-null target.
 * Otherwise product__v must equal the product's id or parent_product__v; order lines can also
 * match through the product's group ids. A null target never matches.
 */
using SeltaVo.ViewModel.Contracts;
using SeltaVo.ViewModel.InventoryMonitor;
using SeltaVo.ViewModel.OrderManagement.OrderLine;

namespace SeltaVo.Model
{
    public static class MContractExtensions
    {
        public static bool ApplyToOrderLine(this MContractLine contractLine, VMOrderLine line)
        {
            if (line == null)
            {
                return false;
            }

            //This is a generic product line
            if (contractLine.product__v == string.Empty)
            {
                return true;
            }

            if (contractLine.product__v == line.Product.Product.id)
            {
                return true;
            }

            if (contractLine.product__v == line.Product.Product.parent_product__v)
            {
                return true;
            }

            // Only order lines also match through product groups. For example, product__v "G1"
            // matches a line whose Product.GroupIds contains "G1".
            if (line.Product.GroupIds.Contains(contractLine.product__v))
            {
                return true;
            }

            return false;
        }
        public static bool ApplyToInventoryLine(this MContractLine contractLine, VMInvMonLine line)
        {
            if (line == null)
            {
                return false;
            }

            //This is a generic product line
            if (contractLine.product__v == string.Empty)
            {
                return true;
            }

            if (contractLine.product__v == line.Product.id)
            {
                return true;
            }

            if (contractLine.product__v == line.Product.parent_product__v)
            {
                return true;
            }

            return false;
        }
        public static bool ApplyToContractLine(this MContractLine contractLine, VMContractLine line)
        {
            if (line == null)
            {
                return false;
            }

            //This is a generic product line
            if (contractLine.product__v == string.Empty)
            {
                return true;
            }

            if (contractLine.product__v == line.Product.id)
            {
                return true;
            }

            if (contractLine.product__v == line.Product.parent_product__v)
            {
                return true;
            }

            return false;
        }
    }
}
