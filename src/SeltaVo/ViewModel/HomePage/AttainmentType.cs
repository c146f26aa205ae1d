namespace SeltaVo.ViewModel.HomePage
{
    /// <summary>
    /// How a cycle plan's attainment stands against the expected pace.
    /// </summary>
    public enum AttainmentType
    {
        OnTrack,
        AtRisk,
        IsBelow
    }
}
