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
    // The list view's (GenListView) number that is neither percent, currency nor integral: a decimal, formatted
    // to the field's scale.
    Normal = Decimal
}
