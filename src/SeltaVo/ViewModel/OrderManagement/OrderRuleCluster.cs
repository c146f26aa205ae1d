namespace SeltaVo.ViewModel.OrderManagement
{
    /// <summary>
    /// The kind of agreement a pricing rule comes from.
    /// </summary>
    public enum OrderRuleCluster
    {
        Standard,
        Contract,
        Campaign
    }
}
