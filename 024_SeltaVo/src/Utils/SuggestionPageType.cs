namespace SeltaVo.Utils
{
    /// <summary>
    /// Explicit values, so code relying on the numbers keeps working if members are reordered.
    /// </summary>
    public enum SuggestionPageType
    {
        HomePage = 0,
        SuggestionDetail = 1,
        AccountOverviewSuggestionSection = 2,
        AccountOverviewInsightSection = 3,
    }
}
