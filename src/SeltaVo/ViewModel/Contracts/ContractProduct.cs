/*
 * Wraps a product model so it can be ordered in contract product lists and released with its
 * optional brand model. CompareTo sorts on the product's sort code and falls back to the product
 * name. Cleanup passes through to the base object, the product and, when one is set, the brand.
 * The virtual GetSortCode and GetSortName let subclasses change what the ordering reads.
 */
using SeltaVo.Model;
using System;
using System.Collections.Generic;

namespace SeltaVo.ViewModel.Contracts
{
    public class ContractProduct : TortenexObservableObject, IComparable<ContractProduct>
    {
        private MProduct _product;
        public MProduct Product { get => _product; set => _product = value; }
        /// <summary>
        /// Optional related brand model; Cleanup releases it only when it is not null.
        /// </summary>
        internal MProduct Brand = null;
        internal bool IsBrand { get => _product.eProductType == EnumProductType.Brand; }
        internal bool IsGroup { get => _product.eProductType == EnumProductType.Group; }
        internal long? DefaultOrderCount = null;
        internal HashSet<string> GroupIds = new HashSet<string>();

        public ContractProduct()
        {
        }

        public override void Cleanup()
        {
            base.Cleanup();
            Product.Cleanup();
            if (Brand != null)
            {
                Brand.Cleanup();
            }
        }

        /// <summary>
        /// Virtual hook read by CompareTo; by default it returns the product's sort_code__v.
        /// </summary>
        internal virtual string GetSortCode()
        {
            return Product.sort_code__v;
        }

        internal virtual string GetSortName()
        {
            return Product.name__v;
        }

        /// <summary>
        /// Products with a non-blank sort code come before those with a null, empty or whitespace
        /// code. For example, "B2" against "" gives -1 and "" against "B2" gives 1. Two non-blank
        /// codes use string.CompareTo, so "A10" comes before "B2". When the codes tie or both are
        /// blank, the names decide.
        /// </summary>
        public int CompareTo(ContractProduct other)
        {
            string otherCode = other.GetSortCode();
            string thisCode = GetSortCode();

            int result = 0;
            if (string.IsNullOrWhiteSpace(thisCode))
            {
                if (!string.IsNullOrWhiteSpace(otherCode))
                {
                    result = 1;
                }
            }
            else if (string.IsNullOrWhiteSpace(otherCode))
            {
                result = -1;
            }
            if (result == 0 && !string.IsNullOrWhiteSpace(thisCode))
            {
                result = thisCode.CompareTo(otherCode);
            }
            if (result == 0)
            {
                result = GetSortName().CompareTo(other.GetSortName());
            }

            return result;
        }
    }
}
