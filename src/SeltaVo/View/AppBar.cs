/*
 * Builds the web address for the app bar's go-online action and opens it in the system browser.
 * TopAppBar_GoOnline_Click reads the current navigation state and the tab set from the metadata
 * provider. From these it picks either a record id or a tab URL, adding query parameters from the
 * accounts or schedule view state. goOnline then refreshes the login session and wraps that target
 * in a frontdoor URL carrying the session id. gotoVinisights looks up a tab by its localized label
 * and falls back to goOnlineAnalytics, which builds an analytics URL from the session string. When
 * no session is available, both launchers show the connection error in a flyout anchored to the
 * tapped control.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Net;
using SeltaVo.Metadata;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MySchedule;
using SeltaVo.ViewModel.Menu;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using Windows.System;
using Microsoft.UI.Xaml.Input;
using SeltaVo.View.Controls;
using Windows.UI.ViewManagement;

namespace SeltaVo.View
{
    public sealed partial class AppBar : Page
    {
        private Frame NavFrame;
        private INavigationService _navigationService;
        private ViewModel.VMAppBar _vm;
        /// <summary>
        /// Resolved through the service locator on the first read of Value, not when the page is
        /// constructed.
        /// </summary>
        private readonly Lazy<IMetadataProvider> _metadataProvider = new Lazy<IMetadataProvider>(() => ServiceLocator.Current.GetInstance<IMetadataProvider>());

        public ViewModel.VMAppBar Vm
        {
            get
            {
                // Caches the shared VMAppBar.Instance on first read, so the page and its bindings
                // use the same singleton view model.
                if (_vm == null)
                    _vm = ViewModel.VMAppBar.Instance;
                return _vm;
            }
        }

        public AppBar()
        {
            this.InitializeComponent();
            _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
            // The XAML bindings resolve against the shared app-bar view model.
            this.DataContext = Vm;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        public void setFrame(Frame frame) { this.NavFrame = frame; }

        private async void goOnline(string tabUrl, string accountId, Object goOnlineButton)
        {
            // Refreshes the login session before CommFunc.SfdcSessionId and SfdcUrl are read,
            // because the checks below depend on them.
            await CommFunc.getLoginSessionId();
            string sessionId = CommFunc.SfdcSessionId;
            string sfdcUrl = CommFunc.SfdcUrl;
            if (tabUrl == null)
            {
                // With no tab chosen, the return path falls back to the home page.
                tabUrl = "home/home.jsp";
            }
            if (!string.IsNullOrEmpty(sessionId) && !string.IsNullOrEmpty(sfdcUrl))
            {
                string url = null;
                // A non-empty accountId takes priority: the tab URL is then ignored, and the
                // return path is just the encoded id, including any query text the caller appended
                // to it.
                if (string.IsNullOrEmpty(accountId))
                {
                    // Makes an absolute tab URL relative: for a tab URL of sfdcUrl + "/abc", the
                    // Replace leaves "/abc" and the slash strip leaves "abc". That is then
                    // URL-encoded, so its own ? and & characters do not split the outer query.
                    tabUrl = tabUrl.Replace(sfdcUrl, "");
                    if (tabUrl.StartsWith("/"))
                        tabUrl = tabUrl.Substring(1);
                    url = WebUtility.UrlEncode(tabUrl);
                }
                else
                {
                    url = WebUtility.UrlEncode(accountId);
                }

                // Passes the session id as sid and the destination as retURL, which is sfdcUrl, a
                // slash and the encoded path.
                string connentUrl = sfdcUrl + "/secur/frontdoor.jsp?sid=" + sessionId
                    + "&retURL=" + sfdcUrl + "/" + url;

                var options = new LauncherOptions();
                options.DesiredRemainingView = ViewSizePreference.UseNone;
                Launcher.LaunchUriAsync(new Uri(connentUrl), options);
            }
            else if (!string.IsNullOrEmpty(CommFunc.ConnectionErrorMsg))
            {
                TortenexFlyout f = new TortenexFlyout();
                f.Placement = Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Top;
                TextBlock t = new TextBlock { Text = CommFunc.ConnectionErrorMsg, Style = (Application.Current.Resources)["FlyoutTitle"] as Style, Margin = new Thickness(5) };
                // The flyout opens above the tapped control; a sender that is not a
                // FrameworkElement leaves the placement target null.
                f.PlacementTarget = goOnlineButton as FrameworkElement;
                f.Content = t;
                f.BorderBrush = (Application.Current.Resources)["ColorF"] as SolidColorBrush;
                f.IsOpen = true;
            }
        }

        private void gotoVinisights(Object sender)
        {
            // GetDescribeTabs can return null, in which case the loop is skipped and the analytics
            // fallback is used.
            DescribeTabSetResult result = _metadataProvider.Value.GetDescribeTabs();
            String tabUrl = null;

            // Matching is by exact, case-sensitive label against the catalog text, so a tab whose
            // label differs from that entry falls through to analytics.
            string vInsightsTabString = MessageManager.getMessageCatalogWithDefault("VINSIGHTS", MessageCatalogConstants.MSG_CAT_TABLET, "VInsights");

            if (result != null)
                foreach (DescribeTab d in result.tabs)
                {
                    if (vInsightsTabString.Equals(d.label))
                    {
                        tabUrl = d.url;
                        break;
                    }
                }
            if (tabUrl != null)
            {
                goOnline(tabUrl, null, sender);
            }
            else
            {
                goOnlineAnalytics(sender);
            }
        }
        private async void goOnlineAnalytics(Object goOnlineAnalytic)
        {
            // The analytics URL is built from CommFunc.SessionId; the frontdoor values are only
            // checked for presence.
            await CommFunc.getLoginSessionId();
            string verStr = string.Empty;
            // Takes the path segment just before the first '?' as a version. For "a/b/12?x", the
            // backward scan from index 5 stops at the '/' at index 3, so verStr is "12" and the
            // URL becomes "a/b/12?x&oType=analytics&VER=12".
            int verIndex = CommFunc.SessionId.IndexOf("?");
            int verStartIndex = 0;
            if (verIndex > 0)
            {
                for (verStartIndex = verIndex - 1; verStartIndex >= 0; verStartIndex--)
                {
                    if (CommFunc.SessionId[verStartIndex] == '/')
                    {
                        break;
                    }
                }

                // No '?', a '?' at index 0, no '/' before it, or a '/' only at index 0 each leave
                // verStr empty, and then VER is omitted.
                if (verStartIndex > 0)
                {
                    verStr = CommFunc.SessionId.Substring(verStartIndex + 1, verIndex - verStartIndex - 1);
                }
            }

            // If SessionId has no '?', the '&' parameters are appended to it as they are.
            String url = CommFunc.SessionId + "&oType=analytics";
            if (!string.IsNullOrEmpty(verStr))
            {
                url += "&VER=" + verStr;
            }
            string sessionId = CommFunc.SfdcSessionId;
            string sfdcUrl = CommFunc.SfdcUrl;
            // Launching requires both SfdcSessionId and SfdcUrl, even though neither appears in
            // the analytics URL.
            if (!string.IsNullOrEmpty(sessionId) && !string.IsNullOrEmpty(sfdcUrl))
            {
                var options = new LauncherOptions();
                options.DesiredRemainingView = ViewSizePreference.UseNone;
                Launcher.LaunchUriAsync(new Uri(url), options);
            }
            else if (!string.IsNullOrEmpty(CommFunc.ConnectionErrorMsg))
            {
                TortenexFlyout f = new TortenexFlyout();
                f.Placement = Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Top;
                TextBlock t = new TextBlock { Text = CommFunc.ConnectionErrorMsg, Style = (Application.Current.Resources)["FlyoutTitle"] as Style, Margin = new Thickness(5) };
                f.PlacementTarget = goOnlineAnalytic as FrameworkElement;
                f.Content = t;
                f.BorderBrush = (Application.Current.Resources)["ColorF"] as SolidColorBrush;
                f.IsOpen = true;
            }
        }
        private void TopAppBar_GoOnline_Click(object sender, TappedRoutedEventArgs e)
        {
            DescribeTabSetResult result = _metadataProvider.Value.GetDescribeTabs();
            String tabUrl = null;
            String accountId = null;

            if (result != null)
            {
                // Peek reads the current navigation entry; with no entry, tabUrl and accountId
                // stay null and goOnline opens the home page.
                TortenexNavigationState currentPage = _navigationService.Peek();
                if (currentPage != null)
                {
                    // Record pages carry an SObject name, and the target becomes the current
                    // record's model id, which goOnline prefers over tabUrl.
                    if (!string.IsNullOrEmpty(currentPage.SObject))
                    {
                        accountId = _navigationService.GetCurrentPageModelId();
                        if (accountId != null)
                        {
                            tabUrl = getTabUrlFromSObject(result, currentPage.SObject);
                            // remove iSdtp parameter when redirecting user to Salesforce for Account tab
                            if (!FeatureFlags.FeatureFlagManager.Instance.FeatureIsEnabled(FeatureFlags.FeatureFlagName.GoOnlineRemoveParameter) && currentPage.SObject == "account__v")
                            {
                                // The suffix becomes part of accountId, so goOnline URL-encodes it
                                // together with the id.
                                accountId += "?isdtp=vw";
                            }
                        }
                    }
                    else
                    {
                        String pageTitle = currentPage.GetPageTitle();
                        string accountTabString = MessageManager.getMessageCatalogWithDefault(
                            MessageCatalogConstants.MSG_MYACCOUNTS, MessageCatalogConstants.MSG_CAT_MYACCOUNTS, "My Accounts");
                        string businessPlanTabString = MessageManager.getMessageCatalogWithDefault(
                            MessageCatalogConstants.MSG_CALLPLAN_MYCALLS, MessageCatalogConstants.MSG_CAT_CALLPLAN, "My Schedule");
                        string userHomeString = MessageManager.getMessageCatalogWithDefault(
                            MessageCatalogConstants.MSG_TABLET_ADDRESS, MessageCatalogConstants.MSG_CAT_TABLET, "Address");
                        // Found by exact title, while the account and address checks below use
                        // Contains. A title that only contains the account label can therefore get
                        // a null tabUrl and skip the extra parameters.
                        tabUrl = getTabUrl(result, pageTitle);
                        
                        if (pageTitle.Contains(accountTabString))
                        {
                            if (!string.IsNullOrEmpty(tabUrl))
                            {
                                // The page shown in the navigation frame is expected to have
                                // VMAccounts as its DataContext.
                                VMAccounts vmAccount = (_navigationService.Frame?.Content as FrameworkElement)?.DataContext as VMAccounts;
                                // If user selected a View, append the viewId to the URL.
                                if (vmAccount?.SelectedDataView != null)
                                {
                                    // Appends raw values: for a tab URL ending in "?a=1" and view
                                    // id 7, the result ends in "?a=1&vwid=7". The whole string is
                                    // encoded later in goOnline.
                                    tabUrl = tabUrl + "&vwid=" + vmAccount.SelectedDataView.ViewId;
                                }
                                if (vmAccount?.SelectedDataTerritory != null)
                                {
                                    tabUrl = tabUrl + "&terrid=" + vmAccount.SelectedDataTerritory.Key;
                                }
                            }
                        }
                        else if (businessPlanTabString.Equals(pageTitle))
                        {
                            if (!string.IsNullOrEmpty(tabUrl))
                            {
                                // Only Day and Week add a view parameter; any other saved mode
                                // sends the tab URL without view or weekend.
                                if (SchedulerInfo.SaveViewMode == CalendarViewType.Day)
                                {
                                    tabUrl = tabUrl + "&view=vodDay";
                                }
                                else if (SchedulerInfo.SaveViewMode == CalendarViewType.Week)
                                {
                                    tabUrl = tabUrl + "&view=agendaWeek";
                                    if (SchedulerInfo.EnabledWeekend)
                                    {
                                        tabUrl += "&weekend=true";
                                    }
                                    else
                                    {
                                        tabUrl += "&weekend=false";
                                    }
                                }
                                // userid is added for any schedule view mode once a current user
                                // is set.
                                if (SchedulerInfo.CurrentUser != null)
                                {
                                    tabUrl = tabUrl + "&userid=" + SchedulerInfo.CurrentUser;
                                }
                            }
                        }
                        else if (pageTitle.Contains(userHomeString))
                        {
                            // The address page's model id becomes the target, so when that id is
                            // non-empty the tab URL found above does not affect the destination.
                            accountId = _navigationService.GetCurrentPageModelId();
                        }
                    }
                }
            }
            // Runs even when no tab or id was found; goOnline then uses the home page.
            goOnline(tabUrl, accountId, sender);
        }
        private string getTabUrl(DescribeTabSetResult descTabs, string label)
        {
            string tabUrl = null;
            // Returns the URL of the first tab whose label matches exactly. Tabs with a null label
            // are skipped, and null is returned when nothing matches. Callers pass a non-null tab
            // set.
            foreach (DescribeTab t in descTabs.tabs)
            {
                if (t.label != null && t.label.Equals(label))
                {
                    tabUrl = t.url;
                    break;
                }
            }
            return tabUrl;
        }

        private string getTabUrlFromSObject(DescribeTabSetResult descTabs, string sObj)
        {
            string tabUrl = null;
            // Same first-match search as getTabUrl, keyed on the tab's SObject name instead of its
            // label.
            foreach (DescribeTab t in descTabs.tabs)
            {
                if (t.sobjectName != null && t.sobjectName.Equals(sObj))
                {
                    tabUrl = t.url;
                    break;
                }
            }
            return tabUrl;
        }
    }
}
