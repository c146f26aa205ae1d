/*
 * Pairs page navigation with an initialization result. NavigateToPage returns a
 * BaseInitializationResult built from a page type and an untyped parameter. NavigateFromPage takes
 * that same result type back, so a caller keeps the result between the two calls.
 */
using System;
using System.Threading.Tasks;

namespace SeltaVo.Service.InitializationHelpers
{
    public interface IPageInitializer
    {
        Task<BaseInitializationResult> NavigateToPage(Type pageType, object parameter);
        Task NavigateFromPage(BaseInitializationResult result);
    }

    /// <summary>
    /// Each value is pinned explicitly, so reordering members keeps their numbers.
    /// default(PageTypeEnum) is AccountOverview (0), not None (15).
    /// </summary>
    public enum PageTypeEnum
    {
        AccountOverview = 0,
        CallSignaturePage = 1,
        DeliverySplitPage = 2,
        HorizontalSectionPage = 3,
        KOLProfile = 4,
        OrderSignaturePage = 5,
        MyAccounts = 6,
        VConsentCapture = 7,
        VerticalSectionPage = 8,
        VSampleInventoryListPage = 9,
        MedicalInsightsConfigurableListPage = 10,
        CommercialInsightListPage = 11,
        VHomePage = 12,
        RelatedAccountsPage = 13,
        VAccountsList = 14,
        None = 15
    }
}
