namespace SeltaVo.Model.AccountProfiling
{
    // Vault API names of the objects that account profiling reads and joins, with the relationship
    // and field names its queries name on them.

    public static class Account
    {
        public const string SObjectName = "account__v";
    }

    public static class Address
    {
        public const string SObjectName = "address__v";
    }

    public static class TSF
    {
        public const string SObjectName = "tsf__v";
    }

    public static class Product
    {
        public const string SObjectName = "product__v";
    }

    public static class ProductMetrics
    {
        public const string SObjectName = "product_metrics__v";
        public const string PRODUCTS__V_FIELD = "products__v";
        public const string DETAIL_GROUP__V_FIELD = "detail_group__v";
    }

    public static class ProfilingTemplate
    {
        public const string SObjectName = "profiling_template__v";
        public const string CHILD_PROFILING_SHEETS__VR_FIELD = "profiling_sheets__vr";
    }

    public static class ProfilingSheet
    {
        public const string SObjectName = "profiling_sheet__v";
    }

    public static class ProfilingAttribute
    {
        public const string SObjectName = "profiling_attribute__v";
    }

    /// <summary>
    /// Object type api names of dynamic_attribute_configuration__v, one per value type.
    /// </summary>
    public static class DYNAMIC_ATTRIBUTE_TYPE__V
    {
        public const string TEXT__V = "text__v";
        public const string PICKLIST__V = "picklist__v";
        public const string TEXT_AREA__V = "text_area__v";
        public const string CHECKBOX__V = "checkbox__v";
        public const string DATE__V = "date__v";
        public const string DATETIME__V = "datetime__v";
        public const string NUMBER__V = "number__v";
    }
}
