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
        // Where a suggestion detail was opened from (VMSuggestionBlock sets them on LauchSuggestionInfo
        // and sends them in SuggestionPageTypeMessage).
        DetailToDetail = 4,
        HomeToDetail = 5,
        InsightToDetail = 6,
        ListToDetail = 7,
        // Spellings VMSuggestionSection reads.
        Homepage = HomePage,
        AccountOverviewSuggestionPanel = AccountOverviewSuggestionSection,
        AccountOverviewInsightPanel = AccountOverviewInsightSection,
    }
}
