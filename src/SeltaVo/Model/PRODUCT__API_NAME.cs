namespace SeltaVo.Model
{
    /// <summary>
    /// Object and field names of product__v; a name ending in "__vr" is the relationship of the
    /// reference field of the same stem.
    /// </summary>
    public static class PRODUCT__API_NAME
    {
        public const string OBJECT_NAME = "product__v";
        public const string id = "id";
        public const string name__v = "name__v";
        public const string description__v = "description__v";
        public const string parent_product__v = "parent_product__v";
        public const string parent_product__vr = "parent_product__vr";
        public const string product_identifier__v = "product_identifier__v";
        public const string quantity_per_case__v = "quantity_per_case__v";
        public const string sample_u_m__v = "sample_u_m__v";
        public const string sort_code__v = "sort_code__v";
    }
}
