namespace SeltaVo.ViewModel.SettingsPane
{
    /// <summary>
    /// The pages of the options pane.
    /// </summary>
    public enum OptionsViewType
    {
        General,
        MyProfile,
        Database,
        Media,
        MyInsights,
        ActivityLog,
        Nitro
    }
}
