namespace SeltaVo.ViewModel.OrderManagement
{
    /// <summary>
    /// What a pricing rule compares its limits against.
    /// </summary>
    public enum ComparisonType
    {
        None,
        Quantity,
        ListValue,
        NetValue,
        SKU,
        ImField
    }
}
