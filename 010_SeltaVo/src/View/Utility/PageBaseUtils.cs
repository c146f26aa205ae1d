namespace SeltaVo.View.Utility;

/// <summary>
/// Titlebar kinds that are kept in a cache; None means the titlebar is not cached.
/// </summary>
public enum CachedTitlebarType
{
    AccountDetail,
    ChildAccountDetail,
    HomePageMyInsights,
    AccountPlanDetail,
    None
}

/// <summary>
/// Sunrisebar kinds that are kept in a cache; None means the sunrisebar is not cached.
/// </summary>
public enum CachedSunrisebarType
{
    AccountDetail,
    ChildAccountDetail,
    HomePageMyInsights,
    AccountPlanDetail,
    SuggestionsDetail,
    None
}

/// <summary>
/// The format used to display a numeric value.
/// </summary>
public enum NumberTypes
{
    Decimal,
    Currency,
    Percent,
    Integer,
    Plain,
    // NumberUtils.formatValue leaves a Normal value as it is given.
    Normal
}
