namespace SeltaVo.Model
{
    /// <summary>
    /// Field names many objects share.
    /// </summary>
    public static class MSObject
    {
        public const string FieldMobileId = "mobile_id__v";
        public const string FieldAccount = "account__v";
        public const string FieldPriceBook = "price_book__v";
    }
}
