/*
 * Maps each sample limit type to a ConstantsAPI value. The eight types form four pairs, a base
 * type and its per-call variant, for user, user-account-product, account-product and account-group
 * limits.
 */
using SeltaVo.Metadata;

namespace SeltaVo.Database.TableConstants
{
    /// <summary>
    /// Sample limit types (sample_limit_type__v) and the product type of a limit's product group.
    /// </summary>
    public static class ConstantsTable_SampleLimits
    {
        /// <summary>
        /// The "Single" in this name has no match in SAMPLE_LIMIT_TYPE_USER, which it maps to.
        /// </summary>
        public const string LimitTypeUserSingle = ConstantsAPI.SAMPLE_LIMIT_TYPE_USER;
        public const string LimitTypeUserSingleCall = ConstantsAPI.SAMPLE_LIMIT_TYPE_USER_PER_CALL;
        public const string LimitTypeUserAccountProduct = ConstantsAPI.SAMPLE_LIMIT_TYPE_ACCOUNT_USER;
        public const string LimitTypeUserAccountProductCall = ConstantsAPI.SAMPLE_LIMIT_TYPE_ACCOUNT_USER_PER_CALL;
        public const string LimitTypeAccountProduct = ConstantsAPI.SAMPLE_LIMIT_TYPE_ACCOUNT;
        public const string LimitTypeAccountProductCall = ConstantsAPI.SAMPLE_LIMIT_TYPE_ACCOUNT_PER_CALL;
        public const string LimitTypeAccountGroup = ConstantsAPI.SAMPLE_LIMIT_TYPE_ACCOUNT_SAMPLE_PRODUCT_GROUP;
        public const string LimitTypeAccountGroupCall = ConstantsAPI.SAMPLE_LIMIT_TYPE_ACCOUNT_SAMPLE_PRODUCT_GROUP_PER_CALL;
        /// <summary>
        /// Same value as ConstantsTable_Products.SampleProductGroupType.
        /// </summary>
        public const string ProductGroupType = ConstantsAPI.PRODUCT_TYPE_SAMPLE_PRODUCT_GROUP;
    }
}
