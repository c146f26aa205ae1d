/*
 * Loads product records by id through a data service and wraps each one as a ContractProduct that
 * pairs the product with its brand. Both lookups set up a data service for the product object with
 * the same field set. Each also attaches a second data service under the parent_product__vr
 * relation, then runs the query and converts the results. getBrand chooses the brand: normally the
 * product's parent, but the product itself when it has no parent id and its type is Brand.
 */
using System.Collections.Generic;
using System.Text;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Model;
using SeltaVo.ViewModel.Contracts;

namespace SeltaVo.Repository
{
    internal class RepoContractProducts
    {
        /// <summary>
        /// Fields selected both for the product query and for the parent-product query attached to
        /// it.
        /// </summary>
        internal static ISet<string> QRY_FIELDS_PRODUCT = new HashSet<string>() {PRODUCT__API_NAME.id, PRODUCT__API_NAME.name__v, PRODUCT__API_NAME.parent_product__v,
            PRODUCT__API_NAME.sample_u_m__v, PRODUCT__API_NAME.description__v, PRODUCT__API_NAME.sort_code__v, PRODUCT__API_NAME.product_identifier__v, PRODUCT__API_NAME.quantity_per_case__v};

        /// <summary>
        /// Gets the ContractProducts for the given product ids, keyed by product id
        /// </summary>
        internal static Dictionary<string, ContractProduct> GetContractProducts(List<string> clProductIds)
        {
            var ret = new Dictionary<string, ContractProduct>();

            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = PRODUCT__API_NAME.OBJECT_NAME;
            ds.SelectFields = QRY_FIELDS_PRODUCT;
            var query = new StringBuilder("id in ");
            query.Append(clProductIds.ToCommaSeperated());
           
            var parentDs = DataServiceFactory.GetInstance();
            parentDs.ObjectName = PRODUCT__API_NAME.OBJECT_NAME;
            parentDs.SelectFields = QRY_FIELDS_PRODUCT;
            // The parent data service is linked before Execute, and getBrand later reads the
            // parent through GetParentProduct.
            ds.AddParent(PRODUCT__API_NAME.parent_product__vr, parentDs);
            ds.WhereClause = query.ToString();
            ds.Execute(true);

            foreach (var dataItem in ds.GetSObjects())
            {
                MProduct cLProduct = dataItem as MProduct;

                // Results are keyed by product id, so a repeated id overwrites the earlier entry,
                // and requested ids with no matching record are simply absent.
                ret[cLProduct.id] = new ContractProduct{
                    Product = cLProduct,
                    Brand = getBrand(cLProduct),
                };
            }

            return new Dictionary<string, ContractProduct>(ret);
        }

        internal static ContractProduct GetContractProduct(string id)
        {
            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = PRODUCT__API_NAME.OBJECT_NAME;
            ds.SelectFields = QRY_FIELDS_PRODUCT;
            // Single quotes are doubled so the id stays inside the literal, for example a'b
            // becomes a''b; a null id gives id = ''.
            ds.WhereClause = $"id = '{id?.Replace("'", "''")}'";
            var parentDs = DataServiceFactory.GetInstance();
            parentDs.SelectFields = QRY_FIELDS_PRODUCT;
            parentDs.ObjectName = PRODUCT__API_NAME.OBJECT_NAME;
            ds.AddParent(PRODUCT__API_NAME.parent_product__vr, parentDs);
            ds.Execute(true);

            // Only the first matching product is used; when nothing matches, the method falls
            // through to return null.
            foreach (var dataItem in ds.GetSObjects())
            {
                MProduct prod = dataItem as MProduct;

                return new ContractProduct{
                    Product = prod,
                    Brand = getBrand(prod),
                };
            }

            return null;
        }

        /// <summary>
        /// Returns the parent product as the brand, even when that parent has an empty id, unless
        /// the product is itself of type Brand.
        /// </summary>
        private static MProduct getBrand(MProduct prod){
            var parent = prod.GetParentProduct();
            if(string.IsNullOrEmpty(parent.id) && prod.eProductType == EnumProductType.Brand){
                //if the product does not have a parent and it is a brand then the product is the brand
                parent = prod;
            }
            return parent;
        }
    }
}
