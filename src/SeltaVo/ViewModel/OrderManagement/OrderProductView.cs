using System;
using System.Collections.Generic;
using Tortenex.CrmDesktop.VqlAnalyzer.VQL;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.ViewModel.GenericFilters;

namespace SeltaVo.ViewModel.OrderManagement
{
    /// <summary>
    /// Wraps a <see cref="MProductView"/> and provides filtering capability. We don't vm-ify <see cref="MProductView"/> directly because 
    /// it spills into CrmKit and the style doesn't fit in with the CrmKit codebase. See other order vm classes for reference.
    /// </summary>
    public class OrderProductView : TortenexObservableObject
    {
        /// <summary>
        /// Null is allowed here; ParseFilterCriteria then adds nothing and RebuildFilterExpression
        /// finds no cache entry.
        /// </summary>
        private MProductView _productView;
        private MProduct _product;

        private CollectionFilters<OrderProduct> _collectionFilters;
        private Func<OrderProduct, bool> _compiledExpressionDelegate;

        // We cannot have two instances of OrderProductView referring to the same product view with different filter criteria within
        // the same order. Multiple instances of OrderProductView, if any, referring to the same product view should have the same 
        // filter criteria. Based on this requirement, we have used a static dictionary to cache the parsed filter criteria expression
        // items indexed by product view id.
        private static Dictionary<string, List<ExpressionFilterItem>> _productViewFilterItems = new Dictionary<string, List<ExpressionFilterItem>>();

        /// <summary>
        /// Null means the filter criteria have not been tried yet, so IsValid parses at most once
        /// per instance and caches the outcome.
        /// </summary>
        private bool? _isValid = null;

        public OrderProductView(MProductView productView)
        {
            _productView = productView;

            // Product property is only required for OrderLineView where this object is returned as the
            // value of TheProduct which sets and reads Product. We also have this object as the content
            // of the tag of the product view, which when readily updated sets and reads OrderProduct.
            // If an exception is thrown reading here, the page will become inoperable, so keep it simple!
            _product = new MProduct()
            { 
                id = "ProductView",
                name__v = _productView?.name__v
            };
        }

        public MProductView ProductView
        {
            get { return _productView; }
        }

        public MProduct Product
        {
            get { return _product; }
        }

        public bool IsValid
        {
            get
            {
                // A parse failure marks the view invalid instead of throwing out of a property
                // getter. A view with no filter criteria parses nothing and is reported valid.
                if (!_isValid.HasValue)
                {
                    try
                    {
                        ParseFilterCriteria();
                        _isValid = true;
                    }
                    catch 
                    {
                        _isValid = false;
                    }
                }
                return _isValid.Value;
            }
        }

        /// <summary>
        /// The cache is static and shared by every instance, so this drops the parsed criteria of
        /// all product views at once. Any later RebuildFilterExpression on a view returns without
        /// building a delegate until that view's criteria are parsed again.
        /// </summary>
        public static void Clear()
        {
            _productViewFilterItems.Clear();
        }

        /// <summary>
        /// This reads filter criteria from product view and parses it for usage.
        /// </summary>
        public void ParseFilterCriteria()
        {
            // The first parse for a product view id wins. Later instances with the same id reuse
            // the cached items even if their filter_criteria__v differs. A view with null or empty
            // criteria never gets a cache entry.
            if (_productView != null 
                && !string.IsNullOrEmpty(_productView.filter_criteria__v) 
                && !_productViewFilterItems.ContainsKey(_productView.id)
            )
            {
                _productViewFilterItems.Add(_productView.id, ProductViewFilterCriteriaUtils.GetFilterItemsFromFilterCriteria(_productView?.filter_criteria__v));
            }
        }

        /// <summary>
        /// Note - This method must be called before a call to RunFilter.
        /// </summary>
        public void RebuildFilterExpression()
        {
            if (_productViewFilterItems == null)
                return;

            // With no cached entry the method returns early and leaves any delegate from an
            // earlier build in place. RunFilter keeps using that delegate, or returns false if
            // none was ever built.
            if (!_productViewFilterItems.ContainsKey(_productView?.id))
                return;

            if (_productViewFilterItems[_productView?.id] == null)
                return;

            // The delegate is cleared before the build, so a failure in the try block leaves it
            // null and RunFilter rejects every product.
            _compiledExpressionDelegate = null;

            try 
            { 
                _collectionFilters = new CollectionFilters<OrderProduct>();
                _collectionFilters.ObjectAndPropertyMatchDict = new Dictionary<string, string>();
                // These entries map the field prefixes used in filter criteria to OrderProduct
                // property names, e.g. "product__v.x" is read through Product.
                _collectionFilters.ObjectAndPropertyMatchDict.Add("product__v", "Product");
                _collectionFilters.ObjectAndPropertyMatchDict.Add("product_information__v", "ProductInformation");

                _collectionFilters.AddExpressionFilter(_productViewFilterItems[_productView?.id]);
                _compiledExpressionDelegate = _collectionFilters.GetExpression().Compile();
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Applies '_productView' filter criteria to the given product and returns true if the product has satisfied the filter criteria.
        /// Note that _productView filter criteria is a list of expression filter items (Eg. ExpressionFilterItem class has fields field name, operator and value).
        /// If any of these field names resolves to a child property of class 'OrderProduct' then filter criteria is processed in 2 steps - 
        ///     1. First, the child object is constructed using the name of property in field name (called field resolved instance)
        ///     2. Then, the filter criteria expression is applied to that object
        /// For example, the field name could be 'product_information__v.Labeled__c' where 'product_information__v' is a property of 'OrderProduct'.
        /// We use generic class 'CollectionFilters<OrderProduct>' which returns a compiled expression delegate. We run that delegate against 'OrderProduct' object
        /// directly and its field resolved instance to return the value - true or false. If the value is false, we run it against the child property object to 
        /// check for a match. If any condition is satisfied experession returns true, if none of the conditions are satisfied, it returns false.
        /// </summary>        
        public bool RunFilter(OrderProduct prod)
        {
            try
            {
                // A product with no compiled delegate fails the filter. A filter that throws while
                // running also counts as a non-match.
                if (prod == null || _compiledExpressionDelegate == null)
                    return false;

                return _compiledExpressionDelegate.Invoke(prod);
            }
            catch
            {
                return false;
            }
        }
    }
}
