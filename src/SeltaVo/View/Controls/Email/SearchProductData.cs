/*
 * Gathers products, either from the user's setup records or from a query of all non-deleted
 * products, and sorts them into two maps keyed by group id: one for detail__v products and one for
 * detail_topic__v products, with the empty-string key holding those that have no group. The
 * constructor fills those maps first and then loads the group products named by their keys, and
 * the public lookups use both results. Every product and group pair passes through a shared cache,
 * so the same pair yields the same instance. An optional list of allowed combined ids hides every
 * pair not in it. Favorites are built lazily from the setup records on first request.
 */
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.Repository;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Utilities;

namespace SeltaVo.View.Controls.Email
{
    class SearchProductData
    {
        /// <summary>
        /// Resolved from the service locator when the object is created; here it is used only to
        /// check whether the favorite__v field exists on setup products.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Holds the products whose ids appear as non-empty keys in the two maps, loaded with id
        /// and name only; used to turn a map key into the group object of a pair.
        /// </summary>
        private List<MProduct> _productGroups;
        /// <summary>
        /// Stays null when all products were requested, and in that case GetFavoriteProducts never
        /// builds a list.
        /// </summary>
        private List<MMySetupProduct> _mySetup;
        /// <summary>
        /// Built on the first GetFavoriteProducts call and reused afterwards; null until then.
        /// </summary>
        private List<ProductAndItsGroup> _favorites;

        // detail group has detail in
        private Dictionary<string, List<MProduct>> _groupToTopic = new Dictionary<string, List<MProduct>>();
        /// <summary>
        /// Same keying as the topic map, but holds products of type detail__v.
        /// </summary>
        private Dictionary<string, List<MProduct>> _groupToProduct = new Dictionary<string, List<MProduct>>();
        /// <summary>
        /// Every pair created so far; lookups match Product and ProductGrp by reference, so a
        /// repeated pair reuses its earlier instance.
        /// </summary>
        private List<ProductAndItsGroup> _cache = new List<ProductAndItsGroup>();
        /// <summary>
        /// An empty list means no filtering (see GetProductAndItsGroup).
        /// </summary>
        private List<string> _onlyValidList = new List<string>(); // only these are shown.

        public SearchProductData(bool getNonCompanyProducts = false, bool getAllproducts = false)
        {
            FetchProducts(getNonCompanyProducts, getAllproducts);
            // Must follow FetchProducts, because it reads the keys that FetchProducts adds to both
            // maps.
            GetMProductInkey(); // _productGroups will have all product available
        }

        public List<ProductAndItsGroup> GetAllProducts()
        {
            // Because the cache returns one instance per pair, the set drops a pair reached
            // through both maps.
            var result = new HashSet<ProductAndItsGroup>();
            foreach (var pair in _groupToProduct)
            {
                foreach (var item in MakeAddOtherItemFromGroup(pair))
                {
                    result.Add(item);
                }
            }

            foreach (var pair in _groupToTopic)
            {
                foreach (var item in MakeAddOtherItemFromGroup(pair))
                {
                    result.Add(item);
                }
            }

            // Ungrouped pairs come first, then grouped ones, each part ordered by ShowName; for
            // example, "Beta" precedes "Alpha | G1".
            var detailSortedNoGroup =
            (from x in result
             where x.ProductGrp == null
             select x)
            .OrderBy(z => z.ShowName);

            var detailSortedWithGroup =
            (from x in result
             where x.ProductGrp != null
             select x)
            .OrderBy(z => z.ShowName);

            List<ProductAndItsGroup> sorted = new List<ProductAndItsGroup>();
            sorted.AddRange(detailSortedNoGroup);
            sorted.AddRange(detailSortedWithGroup);

            return sorted.Distinct().ToList();
        }

        private List<ProductAndItsGroup> MakeAddOtherItemFromGroup(KeyValuePair<string, List<MProduct>> pair)
        {
            var result = new List<ProductAndItsGroup>();
            // An empty key never matches, so pairs from the empty-string bucket get a null group.
            var group = _productGroups == null
                ? null
                : _productGroups.FirstOrDefault(x => x.id == pair.Key && !string.IsNullOrWhiteSpace(pair.Key));

            foreach (var product in pair.Value)
            {
                // A null result means the valid-id list excludes this pair.
                var detail = GetProductAndItsGroup(product, group);
                if (detail != null)
                {
                    result.Add(detail);
                }
            }

            return result;
        }

        // with setup detail metadata retrieval
        public IEnumerable<ProductAndItsGroup> GetFavoriteProducts()
        {
            if (_favorites == null && _mySetup != null)
            {
                // When the setup object has no favorite__v field, every setup item counts as a
                // favorite; when it has one, only items flagged favorite contribute.
                bool hasDetailSequence = _metadataProvider.DoesFieldExist("my_setup_products__v", "favorite__v");
                _favorites = new List<ProductAndItsGroup>();
                var allDetails = GetAllProducts();

                var mySetups = _mySetup;
                foreach (var item in mySetups)
                {
                    // One product can appear several times here: once for each group and once
                    // without a group.
                    var detailWithOrWithoutGroups = allDetails.Where(x => x.Product.id == item.Product.id);
                    var isGroupDefinedForProduct = detailWithOrWithoutGroups.FirstOrDefault(x => x.ProductGrp != null) != null;
                    foreach (var detail in detailWithOrWithoutGroups)
                    {
                        // no detail to show, skip
                        if (detail.Product.no_details__v)
                        {
                            continue;
                        }

                        // if group is defined, make sure this product is in the same group
                        if (isGroupDefinedForProduct
                            && !mySetups.Any(x => detail.ProductGrp != null && x.product__v == detail.ProductGrp.id))
                        {
                            continue;
                        }

                        // detail can be marked as favorite in orginal favorite list
                        if (!item.favorite__v && hasDetailSequence)
                        {
                            continue;
                        }

                        // Passes through the cache and the valid-id filter again, so the pair may
                        // still be dropped.
                        var newDetail = GetProductAndItsGroup(detail.Product, detail.ProductGrp);
                        if (newDetail != null)
                        {
                            _favorites.Add(newDetail);
                        }
                    }
                }
            }

            // Later calls return the same list without rebuilding it, so a later SetOnlyValidList
            // does not change it.
            return _favorites;
        }

        public ProductAndItsGroup GetProductAndItsGroup(MProduct prod, MProduct group)
        {
            // Reference comparison, so a separately loaded object with the same id counts as a
            // different pair.
            var findMatch = _cache.FirstOrDefault(x => x.Product == prod && x.ProductGrp == group);
            if (findMatch == null)
            {
                findMatch = new ProductAndItsGroup(prod, group);
                _cache.Add(findMatch);
            }

            // The pair is cached even when it is filtered out; a null or empty list lets
            // everything through.
            if (_onlyValidList != null && _onlyValidList.Count > 0 && !_onlyValidList.Contains(findMatch.CombinedId))
            {
                return null;
            }

            return findMatch;
        }

        public bool AddFavorites(IEnumerable<ProductAndItsGroup> newFavorites)
        {
            // Null or empty input leaves the favorites unchanged and returns false.
            if (newFavorites == null || newFavorites.Count() == 0)
            {
                return false;
            }

            _favorites.AddRange(newFavorites);
            // Distinct compares instances, so only references already present are dropped.
            _favorites = _favorites.Distinct().ToList();
            return true;
        }

        public IEnumerable<MProduct> GetProductGroup()
        {
            return _productGroups;
        }

        public List<ProductAndItsGroup> GetAssociatedDetailTopics(string groupProductId)
        {
            // An empty or unknown group id gives an empty list instead of throwing.
            if (string.IsNullOrEmpty(groupProductId)
                || !_groupToTopic.Keys.Contains(groupProductId))
            {
                return new List<ProductAndItsGroup>();
            }

            var mProducts = _groupToTopic[groupProductId];
            // Sorts the stored list in place, so the map itself keeps the new order.
            mProducts.Sort();
            return ProductToProductAndGroup(groupProductId, mProducts);
        }

        public List<ProductAndItsGroup> GetAssociateProducts(string groupProductId)
        {
            if (string.IsNullOrEmpty(groupProductId)
                || !_groupToProduct.Keys.Contains(groupProductId))
            {
                return new List<ProductAndItsGroup>();
            }

            var mProducts = _groupToProduct[groupProductId];
            mProducts.Sort();
            return ProductToProductAndGroup(groupProductId, mProducts);
        }

        public List<ProductAndItsGroup> GetCommonDetailTopics()
        {
            var mProducts = new List<ProductAndItsGroup>();
            // The empty-string bucket holds the ungrouped topics; their pairs carry a null group.
            if (_groupToTopic != null && _groupToTopic.Keys.Contains(string.Empty))
            {
                var mProds = _groupToTopic[string.Empty];
                mProds.Sort();
                mProducts.AddRange(ProductToProductAndGroup(string.Empty, mProds));
            }

            return mProducts.Distinct().ToList();
        }

        public List<ProductAndItsGroup> GetCommonDetailProducts()
        {
            var mProducts = new List<ProductAndItsGroup>();
            if (_groupToProduct != null && _groupToProduct.Keys.Contains(string.Empty))
            {
                var mProds = _groupToProduct[string.Empty];
                mProds.Sort();
                mProducts.AddRange(ProductToProductAndGroup(string.Empty, mProds));
            }

            return mProducts.Distinct().ToList();
        }

        public void ClearMySetupCache()
        {
            // Clears the repository's data only; the maps of this object keep what was fetched at
            // construction.
            RepoProducts.Clear();
        }

        public void SetOnlyValidList(IEnumerable<string> onlyValidList)
        {
            // Passing null removes the filter.
            _onlyValidList = onlyValidList != null
                ? onlyValidList.ToList()
                : new List<string>();
        }

        /// <summary>
        /// get list of detail and topic for each detailgroup
        /// </summary>
        private void FetchProducts(bool getNonCompanyProducts, bool getAllProducts)
        {
            // for group that does not contain anything, item has empty string as its key
            _groupToTopic.Add(string.Empty, new List<MProduct>());
            // Created up front so the Prepare methods can index the empty key without checking for
            // it.
            _groupToProduct.Add(string.Empty, new List<MProduct>());


            if (!getAllProducts)
            {
                _mySetup = RepoProducts.GetMySetups(getNonCompanyProducts);
                var groupInfo = GetProductGroupsByProduct(_mySetup.Select(x => x.Product));

                foreach (var f in _mySetup)
                {
                    // not all my setup product will has a product in it. re-org data might cause data mis-match
                    f.References.TryGetValue("product__vr", out SObject p);

                    var product = p as MProduct;
                    if (product != null)
                    {
                        // The three product types do not overlap, so each product fills at most
                        // one kind of entry.
                        PrepareDetailGroup(product);
                        PrepareDetailTopic(product, groupInfo);
                        PrepareDetail(product, groupInfo);
                    }
                }
            }
            else
            {
                // Starts with non-deleted products and, unless non-company products are wanted,
                // adds a company-product condition.
                var where = "IsDeleted = 'false'";
                if (!getNonCompanyProducts)
                {
                    where += "AND company_product__v = 'true'";
                }

                var products = DataServiceUtils.GetObjectsByQuery("product__v", where).Cast<MProduct>();
                var groupInfo = GetProductGroupsByProduct(products);

                foreach (MProduct product in products)
                {
                    PrepareDetailGroup(product);
                    PrepareDetailTopic(product, groupInfo);
                    PrepareDetail(product, groupInfo);
                }
            }
        }

        private void GetMProductInkey()
        {
            // Only non-empty keys name real groups; the empty-string bucket is left out.
            List<string> allMProducts = _groupToTopic.Where(x => !string.IsNullOrEmpty(x.Key)).Select(x => x.Key).ToList();
            allMProducts.AddRange(_groupToProduct.Where(x => !string.IsNullOrEmpty(x.Key)).Select(x => x.Key).ToList());

            var stringIds = StringUtils.ToCommaSeperated(allMProducts.Distinct());
            var dataSvc = DataServiceFactory.GetInstance();
            dataSvc.ObjectName = "product__v";
            dataSvc.SelectFields = new System.Collections.Generic.HashSet<string>() { "id", "name__v" };
            dataSvc.WhereClause = "id in " + stringIds;
            dataSvc.Execute(true);
            _productGroups = dataSvc.GetSObjects().Cast<MProduct>().ToList();

            // The order comes from the comparison that MProduct itself defines.
            _productGroups.Sort();
        }

        private void PrepareDetail(MProduct product, List<MProductGroup> groupsInfo)
        {
            if (product.product_type__v.Equals("detail__v"))
            {
                var listDetailGroup = groupsInfo.Where(x => x.product__v == product.id).ToList();

                // A product with no group goes into the empty-string bucket once; a check for
                // duplicates stops it being added again.
                if (listDetailGroup.Count == 0 && !_groupToProduct[string.Empty].Contains(product))
                {
                    _groupToProduct[string.Empty].Add(product);
                }

                foreach (var detailGroup in listDetailGroup)
                {
                    // The first product of a catalog creates its list, and later products append
                    // to it.
                    if (!_groupToProduct.ContainsKey(detailGroup.product_catalog__v))
                    {
                        var newList = new List<MProduct>();
                        newList.Add(product);
                        _groupToProduct.Add(detailGroup.product_catalog__v, newList);
                    }
                    else
                    {
                        _groupToProduct[detailGroup.product_catalog__v].Add(product);
                    }
                }
            }
        }

        private void PrepareDetailTopic(MProduct product, List<MProductGroup> groupsInfo)
        {
            if (product.product_type__v.Equals("detail_topic__v"))
            {
                var listDetailGroup = groupsInfo.Where(x => x.product__v == product.id).ToList();
                // Same bucketing as PrepareDetail, applied to topics.
                if (listDetailGroup.Count == 0 && !_groupToTopic[string.Empty].Contains(product))
                {
                    _groupToTopic[string.Empty].Add(product);
                }

                foreach (var detailGroup in listDetailGroup)
                {
                    if (!_groupToTopic.ContainsKey(detailGroup.product_catalog__v))
                    {
                        var newList = new List<MProduct>();
                        newList.Add(product);
                        _groupToTopic.Add(detailGroup.product_catalog__v, newList);
                    }
                    else
                    {
                        _groupToTopic[detailGroup.product_catalog__v].Add(product);
                    }
                }
            }
        }

        private void PrepareDetailGroup(MProduct product)
        {
            // Empty lists under the group's own id let a group with no members still appear as a
            // key, so GetMProductInkey loads it.
            if (product.product_type__v.Equals("detail_group__v"))
            {
                if (!_groupToTopic.ContainsKey(product.id))
                {
                    _groupToTopic[product.id] = new List<MProduct>();
                }

                if (!_groupToProduct.ContainsKey(product.id))
                {
                    _groupToProduct[product.id] = new List<MProduct>();
                }
            }
        }

        private List<MProductGroup> GetProductGroupsByProduct(IEnumerable<MProduct> products)
        {
            // Returns early without running a query.
            if (products == null || products.Count() == 0)
            {
                return new List<MProductGroup>();
            }

            var ids = StringUtils.ToCommaSeperated(products.Select(x => x.id));

            var dataSvc = DataServiceFactory.GetInstance();
            dataSvc.ObjectName = "product_group__v";
            dataSvc.SelectFields = new System.Collections.Generic.HashSet<string>() { "product__v", "product_catalog__v" };
            // Selects rows linking any of the given products to a non-empty catalog.
            dataSvc.WhereClause = string.Format("{0} in {1} and product_catalog__v != ''", "product__v", ids);
            dataSvc.Execute(true);

            // Keeps only rows whose catalog id text occurs in the joined product-id string, so the
            // group has to be one of the fetched products.
            return dataSvc.GetSObjects().Cast<MProductGroup>().Where(x => ids.Contains(x.product_catalog__v)).ToList();
        }

        private List<ProductAndItsGroup> ProductToProductAndGroup(string prodGroupId, IEnumerable<MProduct> prods)
        {
            List<ProductAndItsGroup> tmp = new List<ProductAndItsGroup>();
            // Resolved once for the whole batch; an empty or unknown id gives a null group.
            var group = _productGroups.FirstOrDefault(x => x.id == prodGroupId);
            if (prods != null)
            {
                foreach (var prod in prods)
                {
                    var detail = GetProductAndItsGroup(prod, group);
                    if (detail != null)
                    {
                        tmp.Add(detail);
                    }
                }
            }

            return tmp;
        }
    }
}
