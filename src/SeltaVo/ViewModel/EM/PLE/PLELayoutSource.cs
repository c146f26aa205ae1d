namespace SeltaVo.ViewModel.EM.PLE
{
    /// <summary>
    /// Where an event record's layout comes from: the object type's default layout, the page layout rules, or the extended rules.
    /// </summary>
    public enum PLELayoutSource
    {
        Default,
        PLE,
        ExtendedPLE
    }
}
