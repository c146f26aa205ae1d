namespace SeltaVo.Navigation
{
    /// <summary>
    /// Page keys the account sunrise bars navigate to by name (nameof(ScreenKey.X)); each name is a
    /// page key NavigationService.Navigate(string, object) maps to its page.
    /// </summary>
    public enum ScreenKey
    {
        AccountHierarchy,
        KOLProfile,
        MasterDetailSectionPage,
        MultiChannelCalendar,
        MyInsightsCustomAccountProfile,
        ProductRatings,
        SOI,
        TimelinePage,
        VStakeholderNavigator
    }
}
