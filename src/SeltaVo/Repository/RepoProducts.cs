/*
 * Holds static, lazily filled caches of product, product-group and user setup records, each loaded
 * through a DataServiceFactory query the first time it is asked for. Several public methods
 * combine the others. GetDetailProductsFromMySetupsShallow pairs the user's setup products with
 * their product groups, and GetAllMySetupProducts joins the setups with all product ids and the
 * parent chains from IsParentProdInMySetup. IsProdViewable checks a product and optional detail
 * group against the setups and group catalogs. Clear empties every cache, so the next call of any
 * method queries again. Only the setup list and the all-setup-products list are guarded by locks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Metadata;
using SeltaVo.Model;
using CommonServiceLocator;

namespace SeltaVo.Repository
{
    /// <summary>
    /// Static repository; every member is static, so the caches below live for the process and are
    /// shared by every caller until Clear runs.
    /// </summary>
    public class RepoProducts
    {

        /// <summary>
        /// Resolved from the service locator on every access rather than stored, so a newly
        /// registered provider is picked up without resetting this class.
        /// </summary>
        private static IMetadataProvider MetadataProvider
        {
            get { return ServiceLocator.Current.GetInstance<IMetadataProvider>(); }
        }

        /// <summary>
        /// Dictionaries are emptied in place and lazy lists set to null, which is the "not loaded"
        /// marker each getter tests; _mySetups is reset under its lock so it cannot be swapped
        /// while GetMySetups is building or filtering it.
        /// </summary>
        public static void Clear()
        {
            _groupsByProduct.Clear();
            _products.Clear();
            _productsByType.Clear();
            _productsFromMySetups = null;
            _allMySetupProducts = null;
            lock (_mySetupLock)
            {
                _mySetups = null;
            }
            _productGroupLookup = null;
        }

        /// <summary>
        /// Null means not yet loaded; once loaded it maps a product group record id to that record.
        /// </summary>
        private static Dictionary<string, MProductGroup> _productGroupLookup = null;

        /// <summary>
        /// Loads the whole lookup on first use, then answers from memory; an unknown id returns
        /// null, while a null id makes TryGetValue throw ArgumentNullException.
        /// </summary>
        public static MProductGroup GetProductGroup(string id)
        {
            if (_productGroupLookup == null)
            {
                LoadProductGroupLookup();
            }
            _productGroupLookup.TryGetValue(id, out MProductGroup pg);
            return pg;
        }

        /// <summary>
        /// The empty dictionary is assigned before the metadata check, so when product_group__v is
        /// not described the lookup stays empty and is not retried until Clear. Otherwise every
        /// product_group__v row is loaded with no filter; ToDictionary throws if two rows share an
        /// id.
        /// </summary>
        private static void LoadProductGroupLookup()
        {
            if (_productGroupLookup != null)
            {
                return;
            }
            _productGroupLookup = new Dictionary<string, MProductGroup>();
            if (MetadataProvider.GetDescribeObjectResult("product_group__v",null) == null)
            {
                return;
            }
            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "product_group__v";
            ds.SelectFields = new HashSet<string> {
                "product__v",
                "product_catalog__v"
            };
            ds.Execute(true);
            _productGroupLookup = ds.GetSObjects().Cast<MProductGroup>().ToDictionary(x => x.id);
        }

        /// <summary>
        /// Product id to its groups, at most one per distinct catalog; filled by both
        /// GetProductGroupByProduct and GetProductGroups.
        /// </summary>
        private static Dictionary<string, List<MProductGroup>> _groupsByProduct = new Dictionary<string, List<MProductGroup>>();

        /// <summary>
        /// A null or empty id returns a fresh empty list without querying or caching. For any other
        /// id the result is cached even when empty, so a product with no groups is queried only
        /// once.
        /// </summary>
        public static List<MProductGroup> GetProductGroupByProduct(string pid)
        {
            if (string.IsNullOrEmpty(pid))
                return new List<MProductGroup>();

            List<MProductGroup> result;
            if (_groupsByProduct.TryGetValue(pid, out result))
            {
                return result;
            }

            result = new List<MProductGroup>();

            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "product_group__v";
            ds.SelectFields = new HashSet<string> {
                "product__v",
                "product_catalog__v"
            };

            // Single quotes are doubled to keep the id inside the literal, so O'X becomes 'O''X';
            // rows with an empty catalog are excluded.
            ds.WhereClause = "product__v = '" + pid.Replace("'", "''") + "' and product_catalog__v != ''";
            ds.Execute(true);
            // Tracks catalogs already taken, so only the first row returned for each catalog is
            // kept.
            HashSet<string> groups = new HashSet<string>();
            foreach (var currProduct in ds.GetSObjects())
            {
                var g = currProduct as MProductGroup;
                if (!groups.Contains(g.product_catalog__v))
                {
                    result.Add(currProduct as MProductGroup);
                    groups.Add(g.product_catalog__v);
                }
            }

            // Add is reached only after TryGetValue missed for this key.
            _groupsByProduct.Add(pid, result);
            return result;
        }

        /// <summary>
        /// Cached ids are answered from _groupsByProduct and the rest are fetched in one batch
        /// query. Ids whose query returns no rows are absent from the result and are not cached, so
        /// they are queried again on the next call. Repeated input ids appear once.
        /// </summary>
        public static Dictionary<string, List<MProductGroup>> GetProductGroups(IEnumerable<string> prodIds)
        {
            Dictionary<string, List<MProductGroup>> prodMap = new Dictionary<string, List<MProductGroup>>();
            HashSet<string> nonCachedProdIds = new HashSet<string>();
            foreach (string prodId in prodIds)
            {
                if (_groupsByProduct.ContainsKey(prodId))
                {
                    if (!prodMap.ContainsKey(prodId))
                    {
                        prodMap.Add(prodId, _groupsByProduct[prodId]);
                    }
                }
                else
                {
                    nonCachedProdIds.Add(prodId);
                }
            }
            // Grouping by the row's product__v means result keys come from returned rows, not from
            // the requested ids.
            foreach (var prodGroup in getProductGroups(nonCachedProdIds).GroupBy(x => x.product__v))
            {
                List<MProductGroup> catalogs = new List<MProductGroup>();
                foreach (MProductGroup pg in prodGroup)
                {
                    // Same first-row-per-catalog rule as GetProductGroupByProduct, done with a
                    // linear search of the list built so far.
                    if (catalogs.FirstOrDefault(x => x.product_catalog__v == pg.product_catalog__v) == null)
                    {
                        catalogs.Add(pg);
                    }
                }
                // Indexer assignment, so the new list replaces any entry stored under this product
                // id.
                _groupsByProduct[prodGroup.Key] = catalogs;
                prodMap[prodGroup.Key] = catalogs;
            }

            return prodMap;
        }

    /// <summary>
    /// Keeps only groups whose catalog id is the id of a product of groupType. Example: groupType
    /// detail_group__v gives ids [G1]; product P with catalogs G1 and G2 maps to [G1], and a
    /// product with neither maps to an empty list. If no product has that type the whole result is
    /// empty, not unfiltered.
    /// </summary>
    public static Dictionary<string, List<MProductGroup>> GetProductGroups(IEnumerable<string> prodIds, string groupType)
    {
        Dictionary<string, List<MProductGroup>> allProductCatalogs = GetProductGroups(prodIds);
        Dictionary < string, List<MProductGroup> > returnGroups = new Dictionary<string, List<MProductGroup>>();

        List<string> qualifiedproducts = GetProductsForType(groupType);
        if (qualifiedproducts.Count > 0)
        {
            foreach (KeyValuePair<string, List<MProductGroup>> prodCat in allProductCatalogs)
            {
                List<MProductGroup> inGroup = prodCat.Value.Where(x => 
                            qualifiedproducts.Contains(x.product_catalog__v)).ToList();
                returnGroups[prodCat.Key] = inGroup;
            }
        }
        return returnGroups;
    }
        /// <summary>
        /// Batch query with no caching and no de-duplication; an empty set returns at once without
        /// querying. Unlike the other group queries it also selects start and end dates.
        /// </summary>
        private static List<MProductGroup> getProductGroups(ISet<string> prodIds)
        {
            var results = new List<MProductGroup>();

            if (prodIds.Count == 0)
            {
                return results;
            }

            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "product_group__v";
            ds.SelectFields = new HashSet<string> {
                "product__v",
                "product_catalog__v",
                "start_date__v",
                "end_date__v"
            };

            ds.WhereClause = "product__v in " + prodIds.ToCommaSeperated() + " and product_catalog__v != ''";
            ds.Execute(true);

            foreach (var currProductGroup in ds.GetSObjects())
            {
                results.Add(currProductGroup as MProductGroup);
            }

            return results;
        }

        /// <summary>
        /// Null means not loaded; holds every active setup row of the user that has a resolved
        /// product, whether or not it is a company product, with the company filter applied per
        /// call.
        /// </summary>
        private static List<MMySetupProduct> _mySetups = null;
        private static object _mySetupLock = new object();

        /// <summary>
        /// Company products only.
        /// </summary>
        public static List<MMySetupProduct> GetMySetups()
        {
            return GetMySetups(false);
        }

        /// <summary>
        /// The query, the cache fill and the filtering all run inside the lock, so concurrent
        /// callers wait for one load and each then filters the same cached list.
        /// </summary>
        public static List<MMySetupProduct> GetMySetups(bool includeNonCompanyProds)
        {
            //This returns the users setup products.  This method should NEVER filter beyond the user's ownerId.
            lock (_mySetupLock)
            {
                if (_mySetups == null)
                {
                    _mySetups = new List<MMySetupProduct>();

                    var ds = DataServiceFactory.GetInstance();
                    ds.ObjectName = "my_setup_products__v";
                    ds.SelectFields = new HashSet<string> {
                        "product__v",
                        "favorite__v",
                        "status__v",
                    };

                    GetUserInfoResult userInfo = MetadataProvider.GetUserInfo();
                    // Quotes are doubled; a null userId concatenates as an empty string, giving
                    // ownerid__v = ''.
                    string whereClause = "ownerid__v = '" + userInfo.userId?.Replace("'", "''") + "' and IsDeleted = 'false'";

                    //Status field may not exist.
                    if (MetadataProvider.GetObjectField("status__v", "my_setup_products__v", true) != null)
                    { whereClause += " and status__v = 'active__v'"; }
                    // The status filter is appended only when the metadata reports a status__v
                    // field on my_setup_products__v.
                    ds.WhereClause = whereClause;

                    // Parent query over the product__vr relationship; it selects status__v plus
                    // each property declared directly on MProduct (DeclaredProperties leaves out
                    // inherited ones).
                    var product = DataServiceFactory.GetInstance();
                    product.ObjectName = "product__v";
                    product.SelectFields = new HashSet<string>();
                    product.SelectFields.Add("status__v");
                    foreach (var prop in typeof(MProduct).GetTypeInfo().DeclaredProperties)
                    {
                        product.SelectFields.Add(prop.Name);
                    }

                    ds.AddParent("product__vr", product);
                    ds.Execute(true);

                    foreach (var currProduct in ds.GetSObjects())
                    {
                        var msp = currProduct as MMySetupProduct;

                        // Rows whose parent product is not returned are skipped and never cached,
                        // so every cached item has a non-null Product, which the company check
                        // below depends on.
                        msp.Product = currProduct.GetParent("product__vr") as MProduct;
                        if (msp.Product == null)
                        {
                            continue;// skip if the product is deleted or does not exist
                        }

                        _mySetups.Add(msp);
                    }
                }

                // A new list is built on each call; callers can change its membership without
                // touching the cache, but the items are the cached objects.
                var setupProds = new List<MMySetupProduct>();
                foreach (var mySetupProd in _mySetups)
                {
                    if (includeNonCompanyProds || mySetupProd.Product.company_product__v)
                    {
                        setupProds.Add(mySetupProd);
                    }
                }

                return setupProds;
            }
        }

        /// <summary>
        /// Product id to product record, shared by GetProducts and everything built on it.
        /// </summary>
        private static Dictionary<string, MProduct> _products = new Dictionary<string, MProduct>();

        /// <summary>
        /// Cached ids are answered from memory and the rest fetched in one query; the input is
        /// enumerated twice. An empty input returns an empty dictionary without querying. Ids not
        /// found are absent from the result and not cached.
        /// </summary>
        public static Dictionary<string, MProduct> GetProducts(IEnumerable<string> prodIds)
        {
            Dictionary<string, MProduct> product = new Dictionary<string, MProduct>();

            if (prodIds.Count() == 0)
            {
                return product;
            }

            HashSet<string> nonCached = new HashSet<string>();
            foreach (string id in prodIds)
            {
                if (_products.ContainsKey(id))
                {
                    product.Add(id, _products[id]);
                }
                else
                {
                    nonCached.Add(id);
                }
            }

            foreach (KeyValuePair<string, MProduct> productPair in getProducts(nonCached))
            {
                _products[productPair.Key] = productPair.Value;
                product[productPair.Key] = productPair.Value;
            }
            return product;
        }

        /// <summary>
        /// For an unknown id GetProducts returns an empty dictionary, FirstOrDefault gives a
        /// default pair, and Value is null.
        /// </summary>
        public static MProduct GetProduct(string prodId)
        {
           return GetProducts(new[] { prodId }).FirstOrDefault().Value;
        }

        /// <summary>
        /// Selects only id, name, type and currency, so products cached through here carry just
        /// those fields.
        /// </summary>
        private static Dictionary<string,MProduct> getProducts(ISet<string> prodIds)
        {
            var product = new Dictionary<string, MProduct>();

            if (prodIds.Count == 0)
            {
                return product;
            }

            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "product__v";
            ds.SelectFields = new HashSet<string> {
                "id",
                "name__v",
                "product_type__v",
                "local_currency__sys",
            };

            ds.WhereClause = "id in " + prodIds.ToCommaSeperated();
            ds.Execute(true);

            foreach (var prod in ds.GetSObjects())
            {
                product[prod.id] = prod as MProduct;
            }

            return product;
        }

        /// <summary>
        /// Product type value to the ids of products of that type; empty results are cached as
        /// well.
        /// </summary>
        private static Dictionary<string, List<string>> _productsByType = new Dictionary<string, List<string>>();

        /// <summary>
        /// Matches on type alone; a null type value makes ContainsKey throw ArgumentNullException
        /// before any query.
        /// </summary>
        public static List<string> GetProductsForType(string productTypeValue)
        {
            if (_productsByType.ContainsKey(productTypeValue))
            {
                return _productsByType[productTypeValue];
            }
            
            var result = new List<string>();

            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "product__v";
            ds.SelectFields = new HashSet<string> {
                "id",
                "product_type__v",
            };

            ds.WhereClause = "product_type__v ='" + productTypeValue.Replace("'", "''") + "'";
            ds.Execute(true);

            foreach (var prod in ds.GetSObjects())
            {
                result.Add(prod.id);
            }

            _productsByType.Add(productTypeValue, result);

            return result;
        }

        /// <summary>
        /// Not cached: every call queries all products that are not deleted.
        /// </summary>
        public static List<string> GetAllProdIds()
        {
            var result = new List<string>();

            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "product__v";
            ds.SelectFields = new HashSet<string> {
                "id",
            };

            var userInfo = MetadataProvider.GetUserInfo();
            ds.WhereClause = "IsDeleted = 'false'";
            ds.Execute(true);

            foreach (var prod in ds.GetSObjects())
            {
                result.Add(prod.id);
            }

            return result;
        }

        /// <summary>
        /// Null means not built; an empty list is cached when the user has no setups.
        /// </summary>
        private static List<MProduct> _productsFromMySetups = null;
        /// <summary>
        /// Expands each detail or detail topic product in the company setups into one entry per
        /// detail group that both contains it and is itself in the setups. Example: setups hold P
        /// and detail group G1, and P's catalogs are G1 and G2; the result has one entry for P with
        /// ProductGroup G1, and G2 is skipped. A product with no groups entry is added as it is.
        /// </summary>
        public static List<MProduct> GetDetailProductsFromMySetupsShallow()
        {
            if (_productsFromMySetups != null)
            {
                return _productsFromMySetups;
            }

            var mySetups = GetMySetups();
            if (!mySetups.Any())
            {
                _productsFromMySetups = new List<MProduct>();
                return _productsFromMySetups;
            }

            var prodList = mySetups
                    .Where(i => i.Product?.product_type__v == "detail__v" || i.Product?.product_type__v == "detail_topic__v")
                    .Select(i => i.Product).ToList();

            // Detail groups in the setups, keyed by product id, so a group's catalog value can be
            // matched to them.
            var groupList = mySetups
                            .Where(s => s.Product?.product_type__v == "detail_group__v")
                            .Select(s => s.Product)
                            .ToDictionarySafe(p => p.id, p => p);

            var productLookup = GetProductGroups(prodList.Select(i => i.id).ToList());

            List<MProduct> newList = new List<MProduct>();
            // now create a detail for each detail group where this product is included
            foreach (var product in prodList)
            {
                // A product whose groups exist but none of them is in the setups adds nothing, so
                // it is left out of the result.
                if (!productLookup.TryGetValue(product.id, out List<MProductGroup> groups))
                {
                    //if no groups then add the product alone.
                    newList.Add(product);
                }
                else
                {
                    //if groups then add a product for each group the product is in.
                    foreach (var group in groups)
                    {
                        if (groupList.TryGetValue(group.product_catalog__v, out MProduct groupProduct))
                        {
                            // The group link is set on the object returned by Clone, one per
                            // matching group, so one product can appear several times with
                            // different groups.
                            var newProd = (MProduct) product.Clone(null);
                            newProd.ProductGroup = groupProduct;
                            newProd.HasDetailGroup = true;
                            newList.Add(newProd);
                        }
                    }
                }
            }
            _productsFromMySetups = newList;
            return _productsFromMySetups;
        }

        /// <summary>
        /// Not cached: queries each call for company detail products that are not deleted.
        /// </summary>
        public static List<MProduct> GetCompanyDetailProducts()
        {
            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "product__v";
            ds.SelectFields = new HashSet<string> {
                "id",
                "name__v",
                "product_type__v",
                "company_product__v"
            };
            ds.WhereClause = "product_type__v = 'detail__v' AND company_product__v = 'true' AND IsDeleted = 'false'";
            ds.Execute(true);

            return ds.GetSObjects().OfType<MProduct>().ToList();
        }

        private static List<MProduct> _allMySetupProducts = null;
        private static readonly object _allMySetupProductsLock = new object();
        /// <summary>
        /// Double-checked locking: the first test avoids the lock once built, the second stops a
        /// thread that waited from loading again. The result is every product that is a company
        /// setup product or has an ancestor that is one. If an exception occurs, the list built so
        /// far is cached and returned.
        /// </summary>
        public static List<MProduct> GetAllMySetupProducts()
        {
            if (_allMySetupProducts != null)
            {
                return _allMySetupProducts;
            }
            lock (_allMySetupProductsLock)
            {
                // Double-Checked Locking
                if (_allMySetupProducts != null)
                {
                    return _allMySetupProducts;
                }

                List<MProduct> myProds = new List<MProduct>();
                try
                {
                    var mySetupProds = GetMySetups();
                    if (mySetupProds != null && mySetupProds.Count > 0)
                    {
                        // Loads every non-deleted product through the shared product cache, so
                        // ancestors can be looked up by id.
                        var allProds = GetProducts(GetAllProdIds());

                        foreach (var prod in allProds)
                        {
                            // Matches a setup by its parent product record's id; setup products
                            // themselves are added straight away in the else branch.
                            if (!(mySetupProds.Select(x => x.GetParent("product__vr")?.id).Contains(prod.Value.id)))
                            {
                                // Passing true walks the whole ancestor chain, not just the direct
                                // parent.
                                if (IsParentProdInMySetup(allProds, mySetupProds, prod.Value, true))
                                {
                                    if (!myProds.Select(x => x.id).Contains(prod.Value.id)
                                        && !mySetupProds.Select(x => x.GetParent("product__vr")?.id).Contains(prod.Value.id))
                                    {
                                        myProds.Add(prod.Value);
                                    }
                                }
                            }
                            else
                            {
                                myProds.Add(prod.Value);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

                _allMySetupProducts = myProds;
                return _allMySetupProducts;
            }
        }

        /// <summary>
        /// Follows parent_product__v links through allProds until a parent id matches a setup
        /// product id. Example: C's parent is B, B's parent is A, A is a setup product; B misses,
        /// then recursion on B finds A and returns true. An empty parent, a parent absent from
        /// allProds, recursive false after a miss, or an exception all give false.
        /// </summary>
        public static bool IsParentProdInMySetup(Dictionary<string, MProduct> allProds, 
                                                 IList<MMySetupProduct> mySetupProds, MProduct product, bool recursive)
        {
            try
            {
                if (!string.IsNullOrEmpty(product?.parent_product__v))
                {
                    if (mySetupProds.Select(x => x.Product.id).Contains(product.parent_product__v))
                    {
                        return true;
                    }
                    else if (recursive && allProds.TryGetValue(product.parent_product__v, out MProduct parentProduct))
                    {
                        return IsParentProdInMySetup(allProds, mySetupProds, parentProduct, recursive);
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// An empty product__v returns true at once. Otherwise only the first setup row with that
        /// product__v decides, and no matching row gives false.
        /// </summary>
        public static bool IsProdViewable(string product__v, string detail_group__v)
        {
            /*
             * Returns:
             *    TRUE --  if product and destination product is associated directly (or detail_group__v is null)
             *    FALSE -- If product and destination product is NOT associated.
             *    ASSUMPTION - assuming both product and detail group are company product otherwise don't even call this method
             */
            if (!String.IsNullOrEmpty(product__v))
            {
                bool isProdViewable = false;

                //check for a detail group if it's empty then resort to a normal detail
                if (!String.IsNullOrEmpty(detail_group__v))
                {
                    // A given detail group must resolve to a detail_group__v product, or the
                    // product is not viewable.
                    var temp = RepoCallReports.GetCallProduct(detail_group__v);
                    if (temp == null || temp.product_type__v != "detail_group__v")
                    {
                        return false;
                    }
                }


                //check for deatil topics
                Dictionary<string, List<MProductGroup>> destProdCatalogList = new Dictionary<string, List<MProductGroup>>();
                MProduct destDG = null;
                if (!String.IsNullOrEmpty(product__v))
                {
                    destDG = RepoCallReports.GetCallProduct(detail_group__v, product__v);
                }
                 
                if (destDG != null)
                {
                    var destProdID = destDG.id;
                    // Collects the catalogs of the product returned for the detail group and
                    // product pair.
                    destProdCatalogList = RepoProducts.GetProductGroups(new List<string> { destProdID });

                    if (destProdCatalogList.Values.Count > 0)
                    {
                        bool hasCatalog = false;
                        foreach (var pl in destProdCatalogList.Values)
                        {
                            if (pl.Count > 0)
                            {
                                hasCatalog = true;
                                break;
                            }
                        }
                        // Lists that are all empty are cleared so the checks below treat the
                        // product as having no catalogs.
                        if (!hasCatalog)
                        {
                            destProdCatalogList.Clear();
                        }
                    }
                }

                var mySetupProds = RepoProducts.GetMySetups();

                //this check uses the id and the value
                foreach (var t in mySetupProds)
                {
                   
                    // Each branch below ends in a break, so only the first matching setup is
                    // evaluated.
                    if (product__v.Equals(t.product__v))
                    {
                        if (String.IsNullOrEmpty(t.GetParent("product__vr")?.id))
                        {
                            //If the there is no product corresponding to the mysetup product ,return false;
                            break;
                        }

                        // A setup product that is itself a detail group is never viewable here.
                        if((t.GetParent("product__vr") as MProduct)?.product_type__v == "detail_group__v")
                        {
                            break;
                        }

                        // Without a detail group, the product is viewable only when it has no
                        // catalogs; a product that belongs to catalogs needs a group.
                        if (String.IsNullOrEmpty(detail_group__v) && destProdCatalogList.Count == 0)
                        {
                            isProdViewable = true;
                            break;
                        }
                        else if (String.IsNullOrEmpty(detail_group__v) && destProdCatalogList.Count > 0)
                        {
                           break;
                        }
                        else
                        {
                            // The inner break leaves only the inner loop, but the flag stays true
                            // once any catalog equals the detail group.
                            foreach (var pgList in destProdCatalogList.Values)
                            {
                                foreach (var pgItem in pgList)
                                {
                                    string productCatalog__v = pgItem.product_catalog__v;
                                    if (!String.IsNullOrEmpty(detail_group__v) && detail_group__v.Equals(productCatalog__v))
                                    {
                                        isProdViewable = true;
                                        break;
                                    }
                                }
                            }
                        }
                        break;
                    }
                }
                if (!isProdViewable)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
