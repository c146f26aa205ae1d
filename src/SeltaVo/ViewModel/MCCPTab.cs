namespace SeltaVo.ViewModel
{
    /// <summary>
    /// The tabs of a multichannel cycle plan page; RepoMCCP.TabState remembers the one last shown.
    /// </summary>
    public enum MCCPTab
    {
        Details,
        Status,
        Targets
    }
}
