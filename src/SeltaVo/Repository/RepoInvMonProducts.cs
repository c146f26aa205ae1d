/*
 * Builds and caches a map of inventory monitoring products keyed by product id. The first pass
 * walks the user's setup products and keeps those flagged inventory_monitoring__v, but only when
 * that field is defined. Each setup product's id becomes a parent id for the second pass. The
 * second pass queries product__v for children of those parents that are of the inventory
 * monitoring type or are flagged, joining the parent so Brand can be set. The map stays in a
 * static field until Clear, and callers receive a new dictionary holding the same product objects.
 * GetInvMonProduct loads a single product by id and does not use the cache.
 */
using SQLite;
using System.Collections.Generic;
using System.Text;
using SeltaVo.Model;
using SeltaVo.Utils;
using SeltaVo.ViewModel.InventoryMonitor;

namespace SeltaVo.Repository
{
    internal class RepoInvMonProducts
    {
        /// <summary>
        /// Null means not built yet; an empty dictionary counts as built and is returned without
        /// reloading.
        /// </summary>
        private static Dictionary<string, InvMonProduct> _invMonProducts = null;
        /// <summary>
        /// Base field list used by both queries.
        /// </summary>
        private static ISet<string> QRY_FIELDS_PRODUCT = new HashSet<string> { "id", "name__v", "parent_product__v", "sample_u_m__v", "description__v", "sort_code__v", "product_identifier__v", "quantity_per_case__v"};
        private static Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider MetadataProvider => CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();

        internal static Dictionary<string, InvMonProduct> GetInvMonProducts()
        {
            if (_invMonProducts != null)
            {
                // A new dictionary lets callers add or remove entries without touching the cache,
                // though the InvMonProduct instances are shared.
                return new Dictionary<string, InvMonProduct>(_invMonProducts);
            }

            _invMonProducts = new Dictionary<string, InvMonProduct>();

            //Inv Mon products come from mySetups
            List<MMySetupProduct> setups = RepoProducts.GetMySetups(true);

            //Added to avoid the state when catalog data after setting field state 
            // 'inventory monitoring' in "hidden" mode becomes unavailable
            bool isInventoryMonitorFiedActive = MetadataProvider.GetFieldDefn("product__v", "inventory_monitoring__v") != null;

            //setup.Product.parent only is not sufficient with some possibility skipping real parents
            HashSet<string> parentIds = new HashSet<string>();
            foreach (MMySetupProduct setup in setups)
            {
                // Setups without a product parent are skipped.
                MProduct product = setup.GetParent("product__vr") as MProduct;
                if (product == null)
                    continue;
                // Every setup product's id is collected, flagged or not, so children of any setup
                // product can qualify in the second query.
                parentIds.Add(product.id);

                // The flag is read only when the field exists in metadata, so a hidden field does
                // not cause catalog products to be treated as monitored.
                if (isInventoryMonitorFiedActive && product.inventory_monitoring__v)
                {
                    // A shallow copy into InvMonProduct puts the flagged setup product itself into
                    // the map.
                    InvMonProduct invMonProduct = product.GetShallowCopyByReflection<InvMonProduct>();
                    invMonProduct.Brand = product.GetParentProduct();
                    _invMonProducts[product.id] = invMonProduct;
                }
            }

            //Fetch other metadata from product
            IDataService productsService;
            productsService = DataServiceFactory.GetInstance();
            productsService.ObjectName = "product__v";
            productsService.ResultType = typeof(InvMonProduct);
            productsService.SelectFields = QRY_FIELDS_PRODUCT;


            if (isInventoryMonitorFiedActive)
            {
                productsService.SelectFields.Add("inventory_monitoring__v");
            }

            // For example, with parents A and B and the field active, this builds
            // "parent_product__v in " plus the comma-separated ids of A and B, followed by "and
            // (product_type__v = 'inventory_monitoring__v' or inventory_monitoring__v = 'true')".
            StringBuilder criteria = new StringBuilder("parent_product__v in ");
            criteria.Append(Tortenex.CrmDesktop.Common.Utilities.StringUtils.ToCommaSeperated(parentIds));
            criteria.Append(" and (product_type__v = 'inventory_monitoring__v'");
            if (isInventoryMonitorFiedActive)
            {
                criteria.Append(" or inventory_monitoring__v = 'true'");
            }
            criteria.Append(")");

            IDataService parentProductService = DataServiceFactory.GetInstance();
            parentProductService.ObjectName = "product__v";
            // Attaching the parent service under parent_product__vr loads the parent record, which
            // GetParentProduct reads to set Brand.
            productsService.AddParent("parent_product__vr", parentProductService);

            productsService.WhereClause = criteria.ToString();
            productsService.Execute();

            foreach (SObject o in productsService.GetSObjects())
            {
                InvMonProduct product = o as InvMonProduct;
                product.Brand = product.GetParentProduct();
                // A child that the first pass already added is replaced by the queried record.
                _invMonProducts[product.id] = product;
            }

            return new Dictionary<string, InvMonProduct>(_invMonProducts);
        }

        internal static InvMonProduct GetInvMonProduct(string id)
        {
            IDataService productsService;
            productsService = DataServiceFactory.GetInstance();
            productsService.ObjectName = "product__v";
            productsService.ResultType = typeof(InvMonProduct);
            productsService.SelectFields = QRY_FIELDS_PRODUCT;
            // Single quotes are doubled to keep the id inside the literal; a null id yields `id =
            // ''`.
            productsService.WhereClause = $"id = '{id?.Replace("'", "''")}'";

            IDataService parentProductService = DataServiceFactory.GetInstance();
            parentProductService.ObjectName = "product__v";
            productsService.AddParent("parent_product__vr", parentProductService);

            productsService.Execute();

            // Only the first result is used; null is returned when nothing matches.
            foreach (SObject o in productsService.GetSObjects())
            {
                InvMonProduct product = o as InvMonProduct;

                // Brand is set as GetInvMonProducts sets it, whether the product is flagged or
                // an inventory monitoring product by type.
                product.Brand = product.GetParentProduct();
                // Marked as an inventory monitoring product without checking its flag or type.
                product.eProductType = EnumProductType.Inventory_Monitoring;

                return product;
            }

            return null;
        }

        /// <summary>
        /// The next GetInvMonProducts call rebuilds the map from both queries.
        /// </summary>
        internal static void Clear()
        {
            _invMonProducts = null;
        }
    }
}
