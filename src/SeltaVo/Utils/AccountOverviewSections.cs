namespace SeltaVo.Utils
{
    /// <summary>
    /// Sections on Account Overview
    /// </summary>
    public enum AccountOverviewSections
    {
        /// <summary>
        /// Section names used on the Account Overview page and in section title click messages.
        /// </summary>
        Timeline,
        CallObjectives,
        Suggestions,
        StakeholderPreferences,
        Insights,
        AccountDetails,
        ProductMetrics,
    }
}
