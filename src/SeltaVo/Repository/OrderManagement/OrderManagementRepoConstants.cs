/*
 * Holds the fixed set of order-product field names that order-management queries select. The set
 * is static and shared.
 */
namespace SeltaVo.Repository.OrderManagement;

public class OrderManagementRepoConstants {
    #region ORDER_PRODUCT
    public static ISet<String> QRY_FIELDS_ORDER_PRODUCT = new HashSet<string> { "id","name__v","product_type__v","parent_product__v","sample_u_m__v","pricing_rule_quantity_bound__v","quantity_per_case__v", "sort_code__v", "description__v", "pricing_bound__v", "product_identifier__v", "bundle_pack__v" };
    #endregion
}
