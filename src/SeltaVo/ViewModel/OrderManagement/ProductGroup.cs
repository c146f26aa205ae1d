/*
 * Groups used to categorize products in the order view. GroupProduct holds a product plus a set of
 * child keys, and offers shared static groups for all, unassigned and bundle products. BundleGroup
 * creates a new OrderProduct each time its Product is set and tracks bundle items as long counts
 * keyed by string. ProductViewGroup takes its product from a wrapped OrderProductView and ignores
 * assignments.
 */
using System.Collections.Generic;
using SeltaVo.Model;

namespace SeltaVo.ViewModel.OrderManagement
{
    public class GroupProduct
    {
        public HashSet<string> Children = new HashSet<string>();
        private MProduct _product;
        
        /// <summary>
        /// Delegates to MProduct.CompareTo. It fits a Comparison&lt;GroupProduct&gt; for List.Sort.
        /// </summary>
        public static int Compare(GroupProduct x, GroupProduct y)
        {
            return x.Product.CompareTo(y.Product);
        }
        /// <summary>
        /// Single shared instances, so changes to their Children are seen by every user.
        /// </summary>
        public static GroupProduct GroupProductAll = new GroupProduct() { Product = MProduct.ProductAll };
        public static GroupProduct GroupProductUnassigned = new GroupProduct() { Product = MProduct.ProductUnassigned };
        public static GroupProduct GroupProductBundle = new GroupProduct() { Product = MProduct.BundleProduct };


        public virtual MProduct Product
        {
            get { return _product; }
            set
            {
                _product = value;
            }
        }
        public override string ToString()
        {
            // Falls back to an empty string when no product is set.
            return Product?.Name ?? string.Empty;
        }

        public virtual bool ShowHighlightText { get { return false; } }
    }

    public class BundleGroup : GroupProduct
    {
        public override MProduct Product
        {
            get { return base.Product; }
            set
            {
                base.Product = value;
                // Every assignment replaces OrderProduct, so earlier references stop tracking this
                // group.
                this.OrderProduct = new OrderProduct() { Product = this.Product, Brand = MProduct.ProductNone};
            }
        }

        /// <summary>
        /// Hides the base Compare with the order-product ordering. Callers get it only by naming
        /// BundleGroup.Compare.
        /// </summary>
        public static int Compare(GroupProduct x, GroupProduct y)
        {
            return MProduct.CompareOrderProduct(x.Product, y.Product);
        }

        public OrderProduct OrderProduct { get; set; }
        private Dictionary<string, long> _bundleItems = new Dictionary<string, long>();
        public Dictionary<string, long> BundleItems { get { return _bundleItems; } }
    }

    public class ProductViewGroup : GroupProduct
    {
        public ProductViewGroup(OrderProductView productView) : base()
        {
            _productView = productView;
        }

        public override MProduct Product
        {
            get { return _productView.Product; }
            // Assignments are ignored, so the product always reflects the wrapped view.
            set { }
        }
        
        private OrderProductView _productView;

        public OrderProductView OrderProductView { get { return _productView; } }

        /// <summary>
        /// Only this group type reports true, so only product-view groups show highlight text.
        /// </summary>
        public override bool ShowHighlightText { get { return true; } }
    }
}
