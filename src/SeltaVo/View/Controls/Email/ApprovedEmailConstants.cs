namespace SeltaVo.View.Controls.Email
{
    /// <summary>
    /// Keys of the item templates in SearchForAddOther.xaml: the two-column template leaves room for the product
    /// identifier, the one-column template is used when products have no identifier field.
    /// </summary>
    public static class ApprovedEmailConstants
    {
        public const string AddMoreItemTemplateWithProductIdentifier = "AddMoreItemTemplate1";
        public const string AddMoreItemTemplateNoProductIdentifier = "AddMoreItemTemplate2";
    }

    /// <summary>
    /// Vault object names the email controls read metadata for.
    /// </summary>
    public static class CrmObject
    {
        public const string PRODUCT__V = "product__v";
    }

    /// <summary>
    /// Vault field names the email controls read metadata for.
    /// </summary>
    public static class CrmField
    {
        public const string PRODUCT_IDENTIFIER__V = "product_identifier__v";
    }
}
