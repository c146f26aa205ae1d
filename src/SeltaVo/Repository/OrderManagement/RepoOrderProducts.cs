/*
 * Queries product__v records for ordering and wraps them in order-product models keyed by product
 * id. Kits that have kit-item children become a KitOrderProduct plus one KitItemOrderProduct per
 * item, all stored in the same dictionary. GetMyOrderProducts limits the query to company order
 * products under the detail products in the user's My Setup, and keeps that result in a static
 * field until Clear resets it. GetProductGroups and GetProductBundles each run a parent/child
 * query that turns product-group products into group or bundle models for a given set of product
 * ids.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CommonServiceLocator;
using System;
using System.Diagnostics.CodeAnalysis;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Repository;
using SeltaVo.ViewModel.OrderManagement;

namespace SeltaVo.Repository.OrderManagement
{
    internal class RepoOrderProducts 
    {
        /// <summary>
        /// Cache for GetMyOrderProducts; null means not loaded yet, and Clear sets it back to null
        /// so the next call queries again.
        /// </summary>
        [SuppressMessage("Critical Code Smell", "S2223:Static fields should not be mutable", Justification = "<Pending>")]
        private static Dictionary<string, OrderProduct> _myOrderProducts;

        private static IMetadataProvider MetadataProvider
        {
            get => ServiceLocator.Current.GetInstance<IMetadataProvider>();
        }

        /// <summary>
        /// Retrieve a list of products that can be ordered.
        /// The products are limited to My Setup + Company
        /// </summary>
        internal static Dictionary<string, OrderProduct> GetMyOrderProducts()
        {
            // Once loaded, the cache is reused and no new query runs until Clear is called.
            if (_myOrderProducts != null)
            {
                // A new dictionary is returned so callers adding or removing entries do not change
                // the cache, though the OrderProduct objects inside are shared with it.
                return new Dictionary<string, OrderProduct>(_myOrderProducts);
            }

            // Only My Setup rows whose parent product has type detail__v contribute; their parent
            // ids form the set that order products must hang under.
            var mySetups = RepoProducts.GetMySetups(false);
            HashSet<string> detailIds = new HashSet<string>();
            foreach (MMySetupProduct mySetup in mySetups)
            {
                var parent = mySetup.GetParent("product__vr");
                if (parent != null && (parent as MProduct).product_type__v == "detail__v")
                {
                    detailIds.Add(parent.id);
                }
            }

            // The result is stored before a copy is returned, so later calls reuse this query.
            _myOrderProducts = GetOrderProduct("product_type__v = 'order__v' and company_product__v = 'true' and parent_product__v in " + detailIds.ToCommaSeperated()); 
            return new Dictionary<string, OrderProduct>(_myOrderProducts);
        }

        internal static Dictionary<string, OrderProduct> GetOrderProduct(string whereClause)
        {
            Dictionary<string, OrderProduct> products = new Dictionary<string, OrderProduct>();

            IMetadataProvider metadataProv = MetadataProvider;
            // Without a product description there is no field list to select, so an empty
            // dictionary is returned and nothing is queried.
            DescribeObjectResult description = metadataProv.GetDescribeObjectResult("product__v");
            if (description == null)
            {
                return products;
            } 
            
            HashSet<string> productFields = new HashSet<string>();
            foreach (Field field in description.Fields)
            {
                productFields.Add(field.Name);
            }

            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "product__v";
            dataService.SelectFields = productFields;
            dataService.WhereClause = whereClause;

            // The same field set is used for the main query, the parent product and the kit items,
            // so every MProduct built here carries the same fields.
            var parentDataService = DataServiceFactory.GetInstance();
            parentDataService.ObjectName = "product__v";
            parentDataService.SelectFields = productFields;
            // Loads each product's parent through parent_product__vr, which GetParentProduct below
            // reads to fill Brand.
            dataService.AddParent("parent_product__vr", parentDataService);

            var childDataService = DataServiceFactory.GetInstance();
            childDataService.ObjectName = "product__v";
            childDataService.SelectFields = productFields;
            // Only children of type kit_item__v are loaded as kit components.
            childDataService.WhereClause = " product_type__v = 'kit_item__v'";
            dataService.AddChild("child_products__vr", childDataService);
            
            dataService.Execute();

            // Read once per call with a default of false and copied onto every kit built in this
            // pass.
            var isFixed = SeltaVo.Settings.TortenexSettings.GetBooleanWithDefault("kit_components_fixed__v", false);
            var objs = dataService.GetSObjects();
            foreach (var sObject in objs)
            {
                MProduct mProduct = sObject as MProduct;
                if (mProduct.eProductType == Model.EnumProductType.Kit)
                {
                    // A kit with at least one kit item becomes a KitOrderProduct; a kit with none
                    // falls to the else branch and is stored as a plain OrderProduct.
                    if (sObject.GetChild("child_products__vr").Count > 0)
                    {
                        KitOrderProduct kit = new KitOrderProduct()
                        {
                            Product = mProduct,
                            Brand = mProduct.GetParentProduct(),
                            IsFixed = isFixed
                        };
                        // The kit is keyed by its own id and each item by the item's id, so one
                        // lookup dictionary reaches both kits and their components.
                        products[sObject.id] = kit; 
                        foreach (var kitItemSObject in sObject.GetChild("child_products__vr"))
                        {
                            // Each item keeps a reference to its kit and copies the kit's brand
                            // rather than reading its own parent.
                            KitItemOrderProduct kitItem = new KitItemOrderProduct(kit, kitItemSObject as MProduct)
                            {
                                Brand = kit.Brand
                            };                            
                            kit.KitItems.Add(kitItem);
                            // If the same item id belongs to more than one kit, the last kit
                            // processed owns the dictionary entry.
                            products[kitItemSObject.id] = kitItem;
                        }
                        // Items are sorted after all are added, using the item type's own
                        // ordering.
                        kit.KitItems.Sort();
                    } 
                    else
                    {
                        products[sObject.id] = new OrderProduct() {
                            Product = mProduct,
                            Brand = mProduct.GetParentProduct()
                        };
                    }
                }
            }
            return products;
        }

        /// <summary>
        /// Returns every product-group product that has at least one product_group__v child row
        /// pointing at one of the given product ids, with those ids as Children.
        /// </summary>
        internal static List<GroupProduct> GetProductGroups(IEnumerable<string> productIds)
        {
            List<GroupProduct> prodGroups = new List<GroupProduct>();
            var dataService = DataServiceFactory.GetInstance();
            var childService = DataServiceFactory.GetInstance();

            dataService.ObjectName = "product__v";
            dataService.SelectFields = OrderManagementRepoConstants.QRY_FIELDS_ORDER_PRODUCT;
            
            childService.ObjectName = "product_group__v";
            childService.SelectFields = new HashSet<string>() {
                "product__v",
                "product_catalog__v"
            };
            // bundle_pack__v is selected only when the product object defines it in the metadata.
            if (MetadataProvider.GetFieldDefn("product__v", "bundle_pack__v", false) != null)
            {
                dataService.SelectFields.Add("bundle_pack__v");
            }

            dataService.WhereClause = " product_type__v = 'product_group__v'";
            // The child filter limits the group rows to the given products, so a group with no
            // matching member ends up with an empty child list and is skipped below.
            childService.WhereClause = " product__v in " + productIds.ToCommaSeperated();
            dataService.AddChild("product_groups1__vr", childService);
            dataService.Execute();

            foreach (var prodSObject in dataService.GetSObjects())
            {
                IEnumerable<string> childProdIds = prodSObject.GetChild("product_groups1__vr").Select(x => (x as MProductGroup).product__v);
                if (childProdIds.Count() > 0)
                {
                    MProduct product = prodSObject as MProduct;
                    // The type is forced to ProductGroup on the returned model whatever the stored
                    // value, so callers can tell groups apart by eProductType.
                    product.eProductType = Model.EnumProductType.ProductGroup;
                    prodGroups.Add(new GroupProduct()
                    {
                        Product = product,
                        Children = new HashSet<string>(childProdIds)
                    });
                }
            }
            return prodGroups;
        }

        /// <summary>
        /// Builds bundle models from product-group products, each mapping member product ids to the
        /// quantity from product_group__v rows in effect on the order date.
        /// </summary>
        internal static List<BundleGroup> GetProductBundles(IEnumerable<string> productIds, DateTime orderDate)
        {
            List<BundleGroup> prodBundles = new List<BundleGroup>();
            var dataService = DataServiceFactory.GetInstance();
            var childService = DataServiceFactory.GetInstance();

            dataService.ObjectName = "product__v";
            dataService.SelectFields = OrderManagementRepoConstants.QRY_FIELDS_ORDER_PRODUCT;
            dataService.WhereClause = " product_type__v = 'product_group__v'";
            // When the bundle_pack__v field exists, only groups flagged as bundle packs are
            // loaded; otherwise every product-group product is a candidate.
            if (MetadataProvider.GetFieldDefn("product__v", "bundle_pack__v", false) != null)
            {
                dataService.WhereClause += " AND bundle_pack__v = 'true'";
            }

            childService.ObjectName = "product_group__v";
            childService.SelectFields = new HashSet<string>() {
                "product__v",
                "product_catalog__v",
                "quantity__v"
            };
            StringBuilder whereClause = new StringBuilder("product__v in ")
                                            .Append(productIds.ToCommaSeperated(true));
            // Formatted with the invariant culture; a group row counts only if it started on or
            // before this date and has no end date or one on or after it.
            var dateString = LocalizationUtils.DateToString(orderDate, System.Globalization.CultureInfo.InvariantCulture);
            whereClause.Append(" and start_date__v <= '").Append(dateString).Append("' and ")
                       .Append("(end_date__v = '' or end_date__v >= '").Append(dateString).Append("')");
            childService.WhereClause = whereClause.ToString();
            dataService.AddChild("product_groups1__vr", childService);
            dataService.Execute();

            // Tracks product ids removed for appearing twice, so that such a product is left out
            // of every later bundle in this loop.
            List<string> productBundleProcessed = new List<string>();
            foreach (var prodSObject in dataService.GetSObjects())
            {
                // Groups with no member rows in effect on the date are skipped and produce no
                // bundle.
                if (prodSObject.GetChild("product_groups1__vr") == null || prodSObject.GetChild("product_groups1__vr").Count == 0)
                    continue;
                BundleGroup bundleGroup = new BundleGroup()
                {
                    Product = prodSObject as MProduct,
                };
                bundleGroup.Product.eProductType = Model.EnumProductType.ProductGroup;
                foreach (MProductGroup prodGroup in prodSObject.GetChild("product_groups1__vr").Cast<MProductGroup>())
                {
                    // Rows without a quantity are ignored. Example: in one group, rows for product
                    // A with quantities 2 and 3 store 2 first, then the second row removes A and
                    // marks it processed, so A is left out of this bundle and of later bundles.
                    if (prodGroup.quantity__v.HasValue && !productBundleProcessed.Contains(prodGroup.product__v))
                    {
                        // product can only be in one bundle.  If the product is in multiple bundle, it will be prohibited because of R/O rule
                        if (bundleGroup.BundleItems.ContainsKey(prodGroup.product__v))
                        {
                            bundleGroup.BundleItems.Remove(prodGroup.product__v);
                            productBundleProcessed.Add(prodGroup.product__v);
                        } else
                        {
                            bundleGroup.BundleItems[prodGroup.product__v] = prodGroup.quantity__v.Value;
                        }
                    }
                }
                // A bundle is added even if all of its rows were ignored, leaving BundleItems
                // empty.
                prodBundles.Add(bundleGroup);
            }
            return prodBundles;
        }

        /// <summary>
        /// Resets the My Setup order-product cache; the next GetMyOrderProducts call queries again.
        /// </summary>
        internal static void Clear()
        {
            _myOrderProducts = null;
        }
    }
}
