namespace SeltaVo.ViewModel.OrderManagement.OrderLine
{
    /// <summary>
    /// The level a conflicting pricing rule was found at.
    /// </summary>
    public enum ConflictSource
    {
        Line,
        Brand,
        Group,
        Order
    }
}
