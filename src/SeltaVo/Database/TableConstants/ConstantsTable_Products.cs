/*
 * Product type values, each drawn from ConstantsAPI, plus one literal field name.
 */
using SeltaVo.Metadata;

namespace SeltaVo.Database.TableConstants
{
    /// <summary>
    /// Product types and product fields.
    /// </summary>
    public static class ConstantsTable_Products
    {
        public const string ValueSampleProductType = ConstantsAPI.PRODUCT_TYPE_SAMPLE;
        public const string BrcValueSampleProductType = ConstantsAPI.PRODUCT_TYPE_BRC;
        public const string AlternativeProductType = ConstantsAPI.PRODUCT_TYPE_ALTSAMPLE;
        public const string HighValuePromotionalSampleProductType = ConstantsAPI.PRODUCT_TYPE_HVPROMOTIONAL;
        /// <summary>
        /// Same ConstantsAPI value as ConstantsTable_SampleLimits.ProductGroupType, so the two
        /// always compare equal.
        /// </summary>
        public const string SampleProductGroupType = ConstantsAPI.PRODUCT_TYPE_SAMPLE_PRODUCT_GROUP;
        /// <summary>
        /// This is the only literal and the only field name in the class.
        /// </summary>
        public const string StateDistributorCategory = "state_distributor_category__v";
    }
}
