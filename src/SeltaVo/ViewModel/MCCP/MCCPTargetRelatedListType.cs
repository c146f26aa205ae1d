namespace SeltaVo.ViewModel.MCCP
{
    /// <summary>
    /// How the targets list of a cycle plan is broken down.
    /// </summary>
    public enum MCCPTargetRelatedListType
    {
        Target,
        ChannelAndTarget,
        ProductAndTarget
    }
}
