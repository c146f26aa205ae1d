namespace SeltaVo.ViewModel.MCCP
{
    /// <summary>
    /// What an MCCP target filter filters on: a channel, a product or a target field.
    /// </summary>
    public enum MCCPTargetFilterType
    {
        Field,
        Channel,
        Product
    }
}
