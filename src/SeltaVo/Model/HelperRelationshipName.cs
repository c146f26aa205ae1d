namespace SeltaVo.Model
{
    /// <summary>
    /// Child relationship names, each spelled as its name.
    /// </summary>
    public static class HelperRelationshipName
    {
        // sample_inventory__v -> its sample_inventory_item__v lines
        public const string sample_inventory__vr = "sample_inventory__vr";
    }
}
