/*
 * Declares the navigation contract over a XAML Frame. Callers navigate to pages by type or by
 * name, with an optional parameter. They can also move through history or clear it, and query the
 * current page, frame content and view model. The contract also covers closing the app.
 * NavigationTab lists the values CurrentPage can report, and its alias members reuse the values of
 * earlier members.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace Tortenex.CrmDesktop.ValroNor
{
    public interface INavigationServiceBase
    {
        object NavigatedViewModel { get; }

        // Navigation methods.
        void ClearHistory();

        void Navigate(Type sourcePageType);

        void Navigate(Type sourcePageType, object parameter);

        void Navigate(string pageType, object parameter);

        void NavigateTo(int index);

        void NavigateToCurrent();

        void ApplyFilter(string filter, object value);

        void AddParameter(string name, object value);

        void GoBack();

        void Pop();

        bool CanGoBack();

        List<string> GetNavigationHistory();

        NavigationTab CurrentPage { get; }

        string GetCurrentPageName();

        string GetCurrentPageModelId();

        Type GetCurrentPageType();

        Type GetFrameContentType();

        Type GetCurrentPageOrFrameType();

        bool NeedRefreshPage(Type pageType, object parameter);

        void NavigateToNewObject(Dictionary<string, object> args);

        bool IsNavigatedViewModelVMCallReport();

        bool IsNavigatedViewModelMediaLibaryRootVM();

        bool IsCurrentPageVerticalSectionPage();

        bool IsCurrentPageLogin();

        bool IsCurrentPageHomePage();

        bool IsCurrentPageMyScheduleView();

        bool IsCurrentPageMediaLibrary { get; }

        IHpcrVM GetActiveHpcrVM();

        Task<bool> CloseApp();

        Frame Frame { get; set; }
    }

    public enum NavigationTab
    {
        /// <summary>
        /// Unknown is explicitly 0, so a default NavigationTab is Unknown. Each later member takes
        /// the previous value plus one, so Home is 1 and MyDashboard is 27.
        /// </summary>
        Unknown = 0,
        Home,
        MyAccounts,
        MySchedule,
        Email,
        VInsights,
        SurveyTargets,
        CallObjectives,
        AccountPlans,
        MedicalInsights,
        CommercialInsights, 
        MyPlan,
        FutureTerritoryAlignments,
        MedicalInquiryFulfillment,
        MedicalEvents,
        EventsManagement,
        MySamples,
        CoachingReports,
        AdvancedCoachingReports,
        Suggestions,
        GoOnline,
        XPage,
        PreCall,
        Media,
        Options,
        Errors,
        AccountProfiling,
        /// <summary>
        /// Inserting a member above this point shifts the value of every later member and of the
        /// aliases that refer to them.
        /// </summary>
        MyDashboard,
        // VmTortenexSunriseBottomBar reads these tabs under the names below: its config keys map
        // "MySchedule", "VInsights", "CallObjectives", "MyPlan", "MedicalInquiryFulfillments",
        // "MySamples" and "CoachingReports" to them, its Settings tab opens OptionsPage (the page
        // NavigationService reports as Options), EM is its short name for Events Management, and its
        // X-Page tabs are the top-level ones.
        MyCalls = MySchedule,
        /// <summary>
        /// Aliases add no new values: Vinsights equals VInsights (5). A switch therefore cannot
        /// list both as separate cases, and ToString on such a value may return either name.
        /// </summary>
        Vinsights = VInsights,
        CallObjectiveReports = CallObjectives,
        Mccp = MyPlan,
        MifulFillment = MedicalInquiryFulfillment,
        MySample = MySamples,
        CoachingReport = CoachingReports,
        Settings = Options,
        EMEvents = EventsManagement,
        TopLevelXPage = XPage
    }
}
