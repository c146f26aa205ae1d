/*
 * Builds and maintains the navigation tab bar. Init reads the tab_nav_display__v setting and turns
 * its ";;"-separated tokens into an ordered list of NavigationTab values, plus up to three
 * top-level X-Page report tabs. It filters each tab through isTabEnabled and creates or refreshes
 * one VmTortenexSunriseBottomBarItem per tab that passes. AllItems feeds AppBarItems (capped at
 * MAX_ITEMS) and ExpandedPopupItems, while BottomNavItems holds Settings and an optional upgrade
 * item. Item instances are kept in fields and in _navigationTabDictionary and reused across Init
 * calls, so their selection and badge state survives a rebuild; selection, badges and the More
 * popup are handled by UpdateSelectedItem, RefreshTabsAsync and OpenMoreMenu.
 */
using AutoMapper;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media.Imaging;
using Prism.Navigation;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Service;
using Tortenex.CrmDesktop.ViewModels.Interfaces.MediaLibrary;
using Tortenex.CrmDesktop.Views.Converters;
using SeltaVo.Database;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.AccountProfiling;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.AccountPlan;
using SeltaVo.View.AccountProfiling;
using SeltaVo.View.Align;
using SeltaVo.View.CoachReporting;
using SeltaVo.View.CommercialInsights;
using SeltaVo.View.EM;
using SeltaVo.View.MedicalInqFF;
using SeltaVo.View.MedicalInsights;
using SeltaVo.View.MedicalInsights.MedicalInsightList;
using SeltaVo.View.MCCP;
using SeltaVo.View.Controls;
using SeltaVo.View;
using SeltaVo.View.MySample;
using SeltaVo.View.MySchedule;
using SeltaVo.View.MyInsights;
using SeltaVo.View.Surveys;
using SeltaVo.View.SettingsPane;
using SeltaVo.View.Suggestions;
using SeltaVo.ConnectedMode;
using SeltaVo.ViewModel.Align;
using SeltaVo.View.Email;
using SeltaVo.ViewModel.HomePage;
using SeltaVo.ViewModel.MedicalEvent;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.Navigation;
using Tortenex.CrmDesktop.ValroNor;
using Tortenex.CrmDesktop.ViewModels;
using Tortenex.CrmDesktop.ViewModels.Features;
using Microsoft.UI.Xaml.Media;

namespace SeltaVo.ViewModel
{
    /// <summary>
    /// View model behind the bottom bar and its More popup; one instance is cached statically by
    /// GetInstance and handed to the expanded popup view as its Vm. Init has to run before the
    /// selection, badge and popup members, because they read AllItems, AppBarItems and
    /// _navigationTabDictionary, which Init fills.
    /// </summary>
    public class VmTortenexSunriseBottomBar : TortenexObservableObject, IBottomAppBarNavSupport
    {
        /// <summary>
        /// Key of the setting whose value lists the configured tabs; Init reads it from the
        /// tortenex_settings__v object.
        /// </summary>
        private const string TabNavDisplayConfigItem = "tab_nav_display__v";

        /// <summary>
        /// Compared against whole configured tokens, not substrings, because Init uses
        /// List.IndexOf; only an entry exactly equal to Media counts.
        /// </summary>
        private const string MediaTabName = "Media";

        /// <summary>
        /// Tabs named by the setting, in setting order and without duplicates, except that
        /// TopLevelXPage appears once per accepted X-Page entry. An empty list means no
        /// configuration, which makes Init and isTabEnabled fall back to the built-in order.
        /// </summary>
        protected List<NavigationTab> _configuredTabs = new List<NavigationTab>(); 

        /// <summary>
        /// Slot i holds the item for the i-th TopLevelXPage entry in _configuredTabs.
        /// InitConfiguredTabs fills the slots in the same order it appends those entries, so Init
        /// can index them with a running counter.
        /// </summary>
        protected VmTortenexSunriseBottomBarItem[] _configuredXPageTabItems = new VmTortenexSunriseBottomBarItem[MAX_TOP_LEVEL_XPAGES];

        /// <summary>
        /// The first value says whether the media tab is shown and the second is the bar item it is
        /// placed after; Init resets both on every run, and the Media case fills in the item.
        /// </summary>
        private (bool is_configured, VmTortenexSunriseBottomBarItem item) _mediaTabConfiguration = (true, null);

        /// <summary>
        /// Tabs for the function area below the main list. Only Settings is listed; it is not a
        /// configurable tab, so it always gets past the first check in isTabEnabled.
        /// </summary>
        private static IReadOnlyList<NavigationTab> _bottomNavigationTabsOrdered = new[] { NavigationTab.Settings };

        /// <summary>
        /// Built-in order used when nothing is configured. Media, PreCall and TopLevelXPage are not
        /// in it, so those tabs can only appear through the setting.
        /// </summary>
        private List<NavigationTab> _navigationTabsOrdered = new List<NavigationTab>
        {
            NavigationTab.Home,
            NavigationTab.MyAccounts,
            NavigationTab.MyCalls,
            NavigationTab.Email,
            NavigationTab.Vinsights,
            NavigationTab.MifulFillment,
            NavigationTab.SurveyTargets,
            NavigationTab.CallObjectiveReports,
            NavigationTab.AccountPlans,
            NavigationTab.CommercialInsights,
            NavigationTab.MedicalInsights,
            NavigationTab.MedicalEvents,
            NavigationTab.Mccp,
            NavigationTab.MySample,
            NavigationTab.CoachingReport,
            NavigationTab.AdvancedCoachingReports,
            NavigationTab.FutureTerritoryAlignments,
            NavigationTab.GoOnline,
            NavigationTab.Suggestions,
            NavigationTab.EMEvents,
            NavigationTab.AccountProfiling
        };

        /// <summary>
        /// Maps setting tokens to tabs; a token not found here is tried as an X-Page entry instead.
        /// Every tab in _navigationTabsOrdered except Home is a value here, so with a configuration
        /// Home is the only built-in tab kept ahead of the configured ones.
        /// </summary>
        private readonly Dictionary<string, NavigationTab> _configurableTabDict = new Dictionary<string, NavigationTab>
        {
            {"MyAccounts", NavigationTab.MyAccounts},
            {"MySchedule", NavigationTab.MyCalls},
            {"Email", NavigationTab.Email},
            {"VInsights", NavigationTab.Vinsights},
            {"SurveyTargets", NavigationTab.SurveyTargets},
            {"CallObjectives", NavigationTab.CallObjectiveReports},
            {"AccountPlans", NavigationTab.AccountPlans},
            {"MedicalInsights", NavigationTab.MedicalInsights},
            {"CommercialInsights", NavigationTab.CommercialInsights},
            {"MyPlan", NavigationTab.Mccp},
            {"FutureTerritoryAlignments", NavigationTab.FutureTerritoryAlignments},
            {"MedicalInquiryFulfillments", NavigationTab.MifulFillment},
            {"MedicalEvents", NavigationTab.MedicalEvents},
            {"MySamples", NavigationTab.MySample},
            {"CoachingReports", NavigationTab.CoachingReport},
            {"AdvancedCoachingReports", NavigationTab.AdvancedCoachingReports},
            {"GoOnline", NavigationTab.GoOnline},
            {"Media", NavigationTab.Media},
            {"Suggestions", NavigationTab.Suggestions},
            {"EMEvents", NavigationTab.EMEvents},
            {"AccountProfiling", NavigationTab.AccountProfiling},
            {"PreCall", NavigationTab.PreCall},
        };

        /// <summary>
        /// Resolved once, when the instance is constructed. The enablement checks and several
        /// titles come from its object describes, and a null describe is treated as the object
        /// being unavailable.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Static cache for GetInstance, emptied by Clear.
        /// </summary>
        private static VmTortenexSunriseBottomBar _vmTortenexSunriseBottomBar;
        
        //Dictionary to all nav items accessible later depending on config
        private Dictionary<NavigationTab, VmTortenexSunriseBottomBarItem> _navigationTabDictionary;
        /// <summary>
        /// Upper bound on the items copied into AppBarItems; anything beyond it can be reached only
        /// through ExpandedPopupItems.
        /// </summary>
        public const int MAX_ITEMS = 15;
        /// <summary>
        /// Caps the number of accepted X-Page entries; further valid entries are dropped without
        /// any log message.
        /// </summary>
        private const int MAX_TOP_LEVEL_XPAGES = 3;

        /// <summary>
        /// Matches entries such as X-Page(Name):some_id, capturing Name as icon and some_id as id.
        /// The icon group stops at the first closing parenthesis, and the id takes the rest of the
        /// string.
        /// </summary>
        private static string _xPageTabRegexPattern = @"^X-Page\((?<icon>[^)]+)\):(?<id>.+)$";

        /// <summary>
        /// Replaced by a fresh Popup on every OpenMoreMenu call; CloseExpandedPopup acts only on
        /// the most recent one.
        /// </summary>
        private Popup _moreMenuPopup;

        private Type _currentPage;

        private bool? _containDocument;

        /// <summary>
        /// Backing fields for the bindable lists below. setBottomBarItems and setExpandedItems read
        /// _allItems directly, so AllItems must be assigned before they run.
        /// </summary>
        private List<VmTortenexSunriseBottomBarItem> _allItems;
        private List<VmTortenexSunriseBottomBarItem> _bottomNavItems;
        private ObservableCollection<VmTortenexSunriseBottomBarItem> _appBarItems,_expandedPopupItems;

        /// <summary>
        /// Resolves the registered IBottomAppBarNavSupport on first use and caches it. If the
        /// registration is not a VmTortenexSunriseBottomBar, the as cast yields null, nothing is
        /// cached, and the next call resolves again.
        /// </summary>
        public static VmTortenexSunriseBottomBar GetInstance()
        {
            if (_vmTortenexSunriseBottomBar == null)
            {
                _vmTortenexSunriseBottomBar = ServiceLocator.Current.GetInstance<IBottomAppBarNavSupport>() as VmTortenexSunriseBottomBar;
            }
            return _vmTortenexSunriseBottomBar;
        }

        /// <summary>
        /// Drops the cached instance so that the next GetInstance call asks the service locator
        /// again.
        /// </summary>
        public static void Clear()
        {
            _vmTortenexSunriseBottomBar = null;
        }

        /// <summary>
        /// Every enabled tab item in display order, as built by Init; AppBarItems and
        /// ExpandedPopupItems are both derived from it.
        /// </summary>
        public List<VmTortenexSunriseBottomBarItem> AllItems
        {
            get { return _allItems; }
            set { SetProperty(ref _allItems, value); }
        }

        /// <summary>
        /// Function items shown apart from the tabs: the upgrade item first when one was created,
        /// then Settings.
        /// </summary>
        public List<VmTortenexSunriseBottomBarItem> BottomNavItems
        {
            get { return _bottomNavItems; }
            set { SetProperty(ref _bottomNavItems, value); }
        }

        /// <summary>
        /// The first MAX_ITEMS entries of AllItems; HasMoreAlerts compares alerting items against
        /// this collection.
        /// </summary>
        public ObservableCollection<VmTortenexSunriseBottomBarItem> AppBarItems
        {
            get { return _appBarItems; }
            set { SetProperty(ref _appBarItems, value); }
        }

        /// <summary>
        /// A copy of the whole of AllItems for the More popup, including the items also shown in
        /// AppBarItems.
        /// </summary>
        public ObservableCollection<VmTortenexSunriseBottomBarItem> ExpandedPopupItems
        {
            get { return _expandedPopupItems; }
            set { SetProperty(ref _expandedPopupItems, value); }
        }

        #region Nav Items needing config to check visibility
        /// <summary>
        /// Returns false unconditionally, so isTabEnabled filters Vinsights out of every tab list.
        /// </summary>
        public bool IsVInsightsEnabled => false;

        /// <summary>
        /// Needs both the KAMEnable setting equal to 1 and a describe for account_plan__v; if
        /// either is missing, the tab is hidden.
        /// </summary>
        public bool AccountPlanEnabled => TortenexSettings.KAMEnable == 1 && _metadataProvider.GetDescribeObjectResult("account_plan__v") != null;
        /// <summary>
        /// The describe lookup runs on every read, so each isTabEnabled pass calls the metadata
        /// provider again.
        /// </summary>
        public bool MedicalInsightsEnabled => _metadataProvider.GetDescribeObjectResult("medical_insight__v") != null;

        /// <summary>
        /// Same rule as MedicalInsightsEnabled, applied to commercial_insight__v.
        /// </summary>
        public bool CommercialInsightsEnabled => _metadataProvider.GetDescribeObjectResult("commercial_insight__v") != null;

        /// <summary>
        /// Label for the More entry, falling back to More when the catalog has no MORE_TAB message.
        /// </summary>
        public string MoreLabel => MessageManager.getMessageCatalogWithDefault(
                            "MORE_TAB",
                            MessageCatalogConstants.MSG_CAT_COMMON, "More");
        #endregion

        /// <summary>
        /// True when some item with an active badge is not in AppBarItems, so that badge is visible
        /// only through the More popup; set at the end of RefreshAlertBadgesAsync.
        /// </summary>
        private bool _hasMoreAlerts = false;

        /// <summary>
        /// Items for tabs built outside _navigationTabDictionary. Each is created on the first Init
        /// that reaches its case and refreshed afterwards; RefreshAlertBadgesAsync reads several of
        /// them and skips any that are still null.
        /// </summary>
        private VmTortenexSunriseBottomBarItem _vInsightBarItem;
        private VmTortenexSunriseBottomBarItem _futureTerr;
        private VmTortenexSunriseBottomBarItem _surveyTargetsItem;
        private VmTortenexSunriseBottomBarItem _callObjectivesItem;
        private VmTortenexSunriseBottomBarItem _advCoachingReportsItem;
        private VmTortenexSunriseBottomBarItem _mifItem;
        private VmTortenexSunriseBottomBarItem _accountPlanItem;
        private VmTortenexSunriseBottomBarItem _medicalInsightItem;
        private VmTortenexSunriseBottomBarItem _commercialInsightItem;
        private VmTortenexSunriseBottomBarItem _medicalEventItem;
        private VmTortenexSunriseBottomBarItem _eventsManagementItem;
        private VmTortenexSunriseBottomBarItem _accountProfilingItem;
        private VmTortenexSunriseBottomBarItem _suggestionsItem;
        private VmTortenexSunriseBottomBarItem _preCallItem;
        private VmTortenexSunriseBottomBarItem _goOnlineItem;
        private VmTortenexSunriseBottomBarItem _settingsItem;
        private VmTortenexSunriseBottomBarItem _upgradeAvailableItem;

        private bool? _isVInsightsEnabled;

        public bool HasMoreAlerts
        {
            get => _hasMoreAlerts;
            set { SetProperty(ref _hasMoreAlerts, value); }
        }

        /// <summary>
        /// True when the selected item is among the first MAX_ITEMS. These three derived flags
        /// raise no change events on their own; UpdateSelectedItem raises them.
        /// </summary>
        public bool ShowOffMore => AppBarItems.Any(x => x.IsSelected);

        /// <summary>
        /// True when nothing in AppBarItems is selected and the application type is not Medical.
        /// ShowOnMoreMedical covers the Medical case, so at most one of the two can be true.
        /// </summary>
        public bool ShowOnMore => LegacySupport.LegacyApplicationType != LegacyApplicationType.Medical ? (AppBarItems.All(x => !x.IsSelected)) : false;
	
        public bool ShowOnMoreMedical => LegacySupport.LegacyApplicationType == LegacyApplicationType.Medical ? (AppBarItems.All(x => !x.IsSelected)) : false;

        /// <summary>
        /// Rebuilds every list from the current settings and metadata. It can run more than once;
        /// existing item instances are reused and get refreshed titles and on icons.
        /// </summary>
        public void Init()
        {
            // Get the settings value
            string settingVal = TortenexSettings.GetText(TabNavDisplayConfigItem, "tortenex_settings__v");
            // Splits on the two-character separator ;; and keeps the segments that pass
            // IsSomething(false); a missing setting gives an empty list, which later selects the
            // built-in order. Example: MySchedule;;Email;;MySchedule yields three tokens, which
            // InitConfiguredTabs reduces to MyCalls, Email.
            var configuredTabString = settingVal?.Split(";;")
                .Where(segment => segment.IsSomething(false))
                .ToList() ?? new List<string>();
            
            // Must run before the ordering below, because it rebuilds _configuredTabs and
            // _configuredXPageTabItems.
            InitConfiguredTabs(configuredTabString);

            var items = new List<VmTortenexSunriseBottomBarItem>();
            // Creates or refreshes the seven dictionary-backed items that the default case and the
            // Home badge depend on.
            initNavigationTabDictionary();

            IEnumerable<NavigationTab> orderedTabs;
            // With no usable configuration, the built-in order is shown, and each tab is still
            // subject to isTabEnabled.
            if (!_configuredTabs.Any())
            {
                orderedTabs = _navigationTabsOrdered;
            }
            else
            {
                // Except removes every configurable tab from the built-in order, which leaves only
                // Home, and the configured tabs follow in setting order. For the tokens Email and
                // MySchedule the result is Home, Email, MyCalls. TopLevelXPage repeats once per
                // accepted X-Page entry, because Concat keeps duplicates.
                orderedTabs = _navigationTabsOrdered.Except(_configurableTabDict.Values).Concat(_configuredTabs);
            }

            // The media tab is visible when Media was configured, or when nothing was configured
            // at all; any other configuration hides it. Its item is cleared here and chosen again
            // inside the loop.
            if (configuredTabString.IndexOf(MediaTabName) >= 0)
            {
                _mediaTabConfiguration = (true, null);
            }
            else
            {
                _mediaTabConfiguration = (!_configuredTabs.Any(), null);
            }

            // Counts the TopLevelXPage entries reached so far and serves as the index into
            // _configuredXPageTabItems.
            int xPageTabCount = 0;
            // Each tab is checked with isTabEnabled before its item is built. Tabs that fail are
            // skipped entirely, so their item fields keep whatever state earlier runs gave them.
            foreach (var tab in orderedTabs.Where(x => isTabEnabled(x)).ToList())
            {
                switch (tab)
                {
                    case NavigationTab.Vinsights:
                        if (_vInsightBarItem == null)
                        {
                            _vInsightBarItem = new VmTortenexSunriseBottomBarItem(TabletMessageManager.VinsightsMessage,
                                                                ResourceLookup.GetNavBarIconSource("VInsights", true),
                                                                ResourceLookup.GetNavBarIconSource("VInsights", false), null)
                            {
                                Action = openVInsights
                            };
                        }
                        else
                        {
                            // A reused item gets only a new title and on icon here, as in the
                            // other cases; its off icon, Action and badge values stay as they
                            // were.
                            _vInsightBarItem.Title = TabletMessageManager.VinsightsMessage;
                            _vInsightBarItem.SVGImageOn = ResourceLookup.GetNavBarIconSource("VInsights", true);
                        }
                        items.Add(_vInsightBarItem);
                        break;
                    case NavigationTab.FutureTerritoryAlignments:
                        if (_futureTerr == null)
                        {
                            _futureTerr = new VmTortenexSunriseBottomBarItem(AlignMessageManager.FutureAlignmentsMessage,
                                                                 ResourceLookup.GetNavBarIconSource("FutureTerritoryAlignments", true),
                                                                 ResourceLookup.GetNavBarIconSource("FutureTerritoryAlignments", false),
                                                                  VMTerritoryFeedback.UseAlignWebView ? typeof(AlignWebView) : typeof(VTerritoryProjectsList));
                        }
                        else
                        {
                            _futureTerr.Title = AlignMessageManager.FutureAlignmentsMessage;
                            _futureTerr.SVGImageOn = ResourceLookup.GetNavBarIconSource("FutureTerritoryAlignments", true);
                            // The destination depends on VMTerritoryFeedback.UseAlignWebView and
                            // is recomputed on reuse, so a change to that flag between Init runs
                            // takes effect.
                            _futureTerr.DestinationPage = VMTerritoryFeedback.UseAlignWebView ? typeof(AlignWebView) : typeof(VTerritoryProjectsList);
                        }
                        items.Add(_futureTerr);
                        break;
                    case NavigationTab.MifulFillment:
                        if (_mifItem == null)
                        {
                            _mifItem = new VmTortenexSunriseBottomBarItem(MedicalInquiryMessageManager.MiFulfillmentTabMessage,
                                                            ResourceLookup.GetNavBarIconSource("MedicalInquiryFulfillment", true),
                                                            ResourceLookup.GetNavBarIconSource("MedicalInquiryFulfillment", false),
                                                            typeof(MedicalInqFFListPage));
                        }
                        else
                        {
                            _mifItem.Title = MedicalInquiryMessageManager.MiFulfillmentTabMessage;
                            _mifItem.SVGImageOn = ResourceLookup.GetNavBarIconSource("MedicalInquiryFulfillment", true);
                        }
                        items.Add(_mifItem);
                        break;
                    case NavigationTab.AccountPlans:
                        if (_accountPlanItem == null)
                        {
                            // The title is the plural label from the account_plan__v describe, or
                            // empty when the describe is missing.
                            _accountPlanItem = new VmTortenexSunriseBottomBarItem(_metadataProvider.GetDescribeObjectResult("account_plan__v")?.LabelPlural ?? string.Empty,
                                                            ResourceLookup.GetNavBarIconSource("AccountPlans", true),
                                                            ResourceLookup.GetNavBarIconSource("AccountPlans", false),
                                                            typeof(AccountPlanListPage));
                        }
                        else
                        {
                            _accountPlanItem.Title = _metadataProvider.GetDescribeObjectResult("account_plan__v")?.LabelPlural ?? string.Empty;
                            _accountPlanItem.SVGImageOn = ResourceLookup.GetNavBarIconSource("AccountPlans", true);        
                        }
                        items.Add(_accountPlanItem);
                        break;
                    case NavigationTab.MedicalInsights:
                        if (_medicalInsightItem == null)
                        {
                            _medicalInsightItem = new VmTortenexSunriseBottomBarItem(_metadataProvider.GetDescribeObjectResult(
                                                                    "medical_insight__v")?.LabelPlural ?? string.Empty,
                                                                ResourceLookup.GetNavBarIconSource("MedicalInsights", true),
                                                                ResourceLookup.GetNavBarIconSource("MedicalInsights", false),
                                                                typeof(MedicalInsightsConfigurableListPage));
                        }
                        else
                        {
                            _medicalInsightItem.Title = _metadataProvider.GetDescribeObjectResult("medical_insight__v")?.LabelPlural ?? string.Empty;
                            _medicalInsightItem.SVGImageOn = ResourceLookup.GetNavBarIconSource("MedicalInsights", true);
                        }
                        items.Add(_medicalInsightItem);
                        break;
                    case NavigationTab.CommercialInsights:
                        if (_commercialInsightItem == null)
                        {
                            _commercialInsightItem = new VmTortenexSunriseBottomBarItem(_metadataProvider.GetDescribeObjectResult(
                                                                    "commercial_insight__v")?.LabelPlural ?? string.Empty,
                                                                ResourceLookup.GetNavBarIconSource("CommercialInsights", true),
                                                                ResourceLookup.GetNavBarIconSource("CommercialInsights", false),
                                                                typeof(CommercialInsightListPage));
                        }
                        else
                        {
                            _commercialInsightItem.Title = _metadataProvider.GetDescribeObjectResult("commercial_insight__v")?.LabelPlural ?? string.Empty;
                            _commercialInsightItem.SVGImageOn = ResourceLookup.GetNavBarIconSource("CommercialInsights", true);
                        }
                        items.Add(_commercialInsightItem);
                        break;
                    case NavigationTab.SurveyTargets:
                        if (_surveyTargetsItem == null)
                        {
                            // GetSurveyTargetsTitle falls back to a fixed English title when the
                            // survey_target__v describe is missing.
                            _surveyTargetsItem = new VmTortenexSunriseBottomBarItem(GetSurveyTargetsTitle(),
                                                                      ResourceLookup.GetNavBarIconSource("SurveyTargets", true),
                                                                      ResourceLookup.GetNavBarIconSource("SurveyTargets", false),
                                                                      typeof(SurveyTargets));
                        }
                        else
                        {
                            _surveyTargetsItem.Title = GetSurveyTargetsTitle();
                            _surveyTargetsItem.SVGImageOn = ResourceLookup.GetNavBarIconSource("SurveyTargets", true);
                        }
                        items.Add(_surveyTargetsItem);
                        break;
                    case NavigationTab.MedicalEvents:
                        if(_medicalEventItem == null)
                        {
                            // Medical events use the VMMedicalEventTortenexSunriseBottomBarItem
                            // subclass, held in a field typed as the base item.
                            _medicalEventItem = new VMMedicalEventTortenexSunriseBottomBarItem(
                                                            _metadataProvider.GetDescribeObjectResult("medical_event__v")?.LabelPlural ?? string.Empty, 
                                                            ResourceLookup.GetNavBarIconSource("MedicalEvents", true),
                                                            ResourceLookup.GetNavBarIconSource("MedicalEvents", false),
                                                            typeof(MedicalEventListPage));
                        }
                        else
                        {
                            _medicalEventItem.Title = _metadataProvider.GetDescribeObjectResult("medical_event__v")?.LabelPlural ?? string.Empty;
                            _medicalEventItem.SVGImageOn = ResourceLookup.GetNavBarIconSource("MedicalEvents", true);
                        }
                        items.Add(_medicalEventItem);
                        break;
                    case NavigationTab.EMEvents:
                        // This tab has no check of its own in isTabEnabled, so
                        // EMUtils.IsEMTabEnabled is tested here. When it returns false, nothing is
                        // added and the item field is left untouched.
                        if (EMUtils.IsEMTabEnabled())
                        {
                            string title = _metadataProvider.GetDescribeObjectResult("em_event__v")?.LabelPlural ?? string.Empty;
                            var skiaOn = ResourceLookup.GetNavBarIconSource("EventsManagement", true);
                            var skiaOff = ResourceLookup.GetNavBarIconSource("EventsManagement", false);

                            if (_eventsManagementItem == null)
                            {
                                _eventsManagementItem = new VmTortenexSunriseBottomBarItem(title, skiaOn, skiaOff, typeof(EMEventListPage));
                            }
                            else
                            {
                                _eventsManagementItem.Title = title;
                                _eventsManagementItem.SVGImageOn = skiaOn;
                            }
                            items.Add(_eventsManagementItem);
                        }
                        break;
                    case NavigationTab.AccountProfiling:
                        // The Account Profiling tab is limited to one for now and is exclusively used to link to
                        // Profiling Template records.
                        if (IsAccountProfilingEnabled())
                        {
                            string title = MessageManager.getMessageCatalogWithDefault("account_profiling__v",
                                                                                       MessageCatalogConstants.MSG_CAT_CORE2, 
                                                                                       "Account Profiling");
                            var skiaOn = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/NavBarIcons/Standard/AccountProfilingOn.svg"));
                            var skiaOff = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/NavBarIcons/Standard/AccountProfilingOn.svg"));

                            if (_accountProfilingItem == null)
                            {
                                _accountProfilingItem = new VmTortenexSunriseBottomBarItem(title, skiaOn, skiaOff, typeof(ProfilingTemplatePage));
                            }
                            else
                            {
                                _accountProfilingItem.Title = MessageManager.getMessageCatalogWithDefault("account_profiling__v",
                                                                                                          MessageCatalogConstants.MSG_CAT_CORE2,
                                                                                                          "Account Profiling");
                            }
                            items.Add(_accountProfilingItem);
                        }
                        break;
                    case NavigationTab.AdvancedCoachingReports:
                        if (_advCoachingReportsItem == null)
                        {
                            _advCoachingReportsItem = new VmTortenexSunriseBottomBarItem(SurveysMessageManager.EnhncdCoachingTabNameMessage,
                                                                        ResourceLookup.GetNavBarIconSource("AdvancedCoachingReports", true),
                                                                        ResourceLookup.GetNavBarIconSource("AdvancedCoachingReports", false),
                                                                        typeof(AdvCoachingReportsPage));
                        }
                        else
                        {
                            _advCoachingReportsItem.Title = SurveysMessageManager.EnhncdCoachingTabNameMessage;
                        }
                        items.Add(_advCoachingReportsItem);
                        break;
                    case NavigationTab.CallObjectiveReports:
                        if (_callObjectivesItem == null)
                        {
                            _callObjectivesItem = new VmTortenexSunriseBottomBarItem(_metadataProvider.GetDescribeObjectResult(
                                                                  "call_objective__v").LabelPlural,
                                                                  ResourceLookup.GetNavBarIconSource("CallObjectives", true),
                                                                  ResourceLookup.GetNavBarIconSource("CallObjectives", false),
                                                                  typeof(CallObjectivesPage));
                        }
                        else
                        {
                            _callObjectivesItem.Title = _metadataProvider.GetDescribeObjectResult(
                                                                  "call_objective__v")?.LabelPlural ?? string.Empty;
                            _callObjectivesItem.SVGImageOn = ResourceLookup.GetNavBarIconSource("CallObjectives", true);
                        }
                        items.Add(_callObjectivesItem);
                        break;
                    case NavigationTab.GoOnline:
                        if(_goOnlineItem == null)
                        {
                            // Go Online runs goOnline instead of navigating and is not selectable,
                            // so clicking it makes UpdateSelectedItem clear every selection.
                            _goOnlineItem = new VmTortenexSunriseBottomBarItem(TabletMessageManager.GoOnlineMessage,
                                                               ResourceLookup.GetNavBarIconSource("GoOnline", true), 
                                                               ResourceLookup.GetNavBarIconSource("GoOnline", false), null)
                            {
                                Action = goOnline,
                                IsSelectable = false
                            };
                        }
                        else
                        {
                            _goOnlineItem.Title = TabletMessageManager.GoOnlineMessage;
                            _goOnlineItem.SVGImageOn = ResourceLookup.GetNavBarIconSource("GoOnline", true);
                        }
                        items.Add(_goOnlineItem);
                        break;
                    case NavigationTab.TopLevelXPage:
                        // The i-th TopLevelXPage tab takes slot i. InitConfiguredTabs never adds
                        // more entries than there are slots, so this guard keeps the index inside
                        // the array.
                        if (xPageTabCount < MAX_TOP_LEVEL_XPAGES)
                        {
                            VmTortenexSunriseBottomBarItem xpageItem = _configuredXPageTabItems[xPageTabCount];
                            items.Add(xpageItem);
                            xPageTabCount++;
                        }
                        break;
                    case NavigationTab.Media:
                        // Media adds no item of its own; it records the item that precedes it in
                        // the list. With Email;;Media;;MySchedule the recorded item is the Email
                        // item, and with nothing before it the value stays null.
                        if (_mediaTabConfiguration.item == null)
                        {
                            _mediaTabConfiguration.item = items.LastOrDefault(); // configure here in case this tab item is a top-level xpage
                        }
                        break;
                    case NavigationTab.Suggestions:
                        // A custom report override switches the destination to
                        // CustomXPageSuggestionsPage and passes the override under the Report key;
                        // without an override the native page is used with no parameter.
                        var orderReportOverride = SuggestionUtils.GetCustomSuggestionsReportOverride();
                        object orderReportNavParameter = null;
                        Type pageType = typeof(NativeXPageSuggestionsPage);

                        if (orderReportOverride != null)
                        {
                            orderReportNavParameter = new Dictionary<string, object>()
                            {
                                { "Report", orderReportOverride },
                            };
                            pageType = typeof(CustomXPageSuggestionsPage);
                        }
                        
                        if (_suggestionsItem == null)
                        {
                            _suggestionsItem = new VmTortenexSunriseBottomBarItem(CommonMessageManager.SuggestionsMessage,
                                ResourceLookup.GetNavBarIconSource("Suggestions", true),
                                ResourceLookup.GetNavBarIconSource("Suggestions", false), pageType)
                            {
                                NavigationParameter = orderReportNavParameter
                            };
                        }
                        else
                        {
                            // Both the page and the parameter are overwritten on reuse, so adding
                            // or removing the override between Init runs is reflected.
                            _suggestionsItem.Title = CommonMessageManager.SuggestionsMessage;
                            _suggestionsItem.DestinationPage = pageType;
                            _suggestionsItem.NavigationParameter = orderReportNavParameter;
                        }
                        items.Add(_suggestionsItem);
                        break;
                    case NavigationTab.PreCall:
                        // The title is the label of the pre_call__v object type of html_report__v,
                        // or empty when that type is missing.
                        string preCallTitle = _metadataProvider.GetObjectTypeByApiName("pre_call__v", "html_report__v")?.Label ?? string.Empty;

                        if (_preCallItem == null)
                        {
                            // The Action PreparePreCallNavigation fills NavigationParameter with
                            // the newest pre-call report.
                            _preCallItem = new VmTortenexSunriseBottomBarItem(preCallTitle,
                                ResourceLookup.GetNavBarIconSource("PreCall", true),
                                ResourceLookup.GetNavBarIconSource("PreCall", false), typeof(PreCallXPageView))
                            {
                                Action = PreparePreCallNavigation
                            };
                        }
                        else
                        {
                            _preCallItem.Title = preCallTitle;
                            // There's no precall navigation parameter to update since ViewModel lookups are performed right before opening the view
                        }
                        items.Add(_preCallItem);
                        break;
                    default:
                        // The remaining tabs (Home, MyAccounts, MyCalls, Email, Mccp, MySample,
                        // CoachingReport) come from the dictionary; a tab with no case above and
                        // no dictionary entry adds nothing.
                        if (_navigationTabDictionary.TryGetValue(tab, out var item))
                        {
                            items.Add(item);
                        }
                        break;
                }
            }

            // Function items are built separately and never become part of AllItems, AppBarItems
            // or ExpandedPopupItems.
            var bottomNavFunctionItems = new List<VmTortenexSunriseBottomBarItem>();

            foreach (var tab in _bottomNavigationTabsOrdered.Where(isTabEnabled))
            {
                if (tab == NavigationTab.Settings)
                {
                    string title = CommonMessageManager.OptionsMessage;
                    var skiaOn = ResourceLookup.GetNavBarIconSource("Options", true);

                    if (_settingsItem == null)
                    {
                        // PageType marks this item as the Settings tab.
                        _settingsItem = new VmTortenexSunriseBottomBarItem(title, skiaOn, ResourceLookup.GetNavBarIconSource("Options", false),
                                                                    typeof(OptionsPage))
                        {
                            PageType = NavigationTab.Settings
                        };
                    }
                    else
                    {
                        // The reused Settings item keeps its IsSelected value across Init; only
                        // its title and on icon change.
                        _settingsItem.Title = title;
                        _settingsItem.SVGImageOn = skiaOn;
                    }

                    bottomNavFunctionItems.Add(_settingsItem);
                }               
            }

            var upgradeAvailableBarItemText = MessageManager.getMessageCatalogWithDefault(
                                                MessageCatalogConstants.MSG_COMMON_UPGRADE_AVAILABLE,
                                                MessageCatalogConstants.MSG_CAT_COMMON, "Upgrade Available");

            // Created anew on every Init, replacing any earlier upgrade item; it is null when the
            // resolved IMediaLibraryTopBarViewModel is null.
            _upgradeAvailableItem = CreateUpgradeAvailableBottomBarItem(upgradeAvailableBarItemText);
            if (_upgradeAvailableItem != null)
            {
                // Inserted at index 0, so it comes before Settings in BottomNavItems.
                bottomNavFunctionItems.Insert(0, _upgradeAvailableItem);
            }

            // AllItems must be set before the two helpers below, because they read the backing
            // field _allItems.
            AllItems = items;
            BottomNavItems = bottomNavFunctionItems;
            setBottomBarItems();

            // ExpandedPopupItems is built from the same list as AppBarItems, so both always
            // reflect the same Init run.
            setExpandedItems();

            // Refresh the alert badges to show in the popup
            RefreshTabsAsync();
            
            // Populate Media Library items
            ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>().RaiseAllItemsNotification();
        }

        /// <summary>
        /// Builds the bar item for a top-level X-Page report. The icon resource key is TopLevel
        /// followed by the enum name, so an XPageTabIcon value named Foo uses TopLevelFoo, and the
        /// OrderReport is passed to TopLevelXPageView as NavigationParameter. Being protected
        /// virtual, it can be replaced by a subclass.
        /// </summary>
        protected virtual VmTortenexSunriseBottomBarItem CreateXPageBottomBarItem(OrderReport orderReport, XPageTabIcon tabIcon)
        {
            return new VmTortenexSunriseBottomBarItem(orderReport.Title,
                                ResourceLookup.GetNavBarIconSource("TopLevel" + tabIcon, true),
                                ResourceLookup.GetNavBarIconSource("TopLevel" + tabIcon, false),
                                typeof(TopLevelXPageView))
            {
                NavigationParameter = orderReport
            };
        }

        /// <summary>
        /// Turns setting tokens into _configuredTabs and _configuredXPageTabItems, replacing both.
        /// Known tokens map through _configurableTabDict with duplicates dropped; other tokens are
        /// tried as X-Page entries, and tokens matching neither are ignored silently.
        /// </summary>
        protected void InitConfiguredTabs(IEnumerable<string> configuredTabStrings)
        {
            _configuredTabs = new List<NavigationTab>();
            // Tracks the tabs already added, so a repeated token keeps only its first position.
            var tabColl = new HashSet<NavigationTab>();

            int xPageTabCount = 0;
            _configuredXPageTabItems = new VmTortenexSunriseBottomBarItem[MAX_TOP_LEVEL_XPAGES];
            // Loaded lazily, at most once per call, and only when some X-Page entry has a valid
            // icon.
            List<MHTMLReport> reports = null;
            
            foreach (var entry in configuredTabStrings)
            {
                // Token matching is exact and case-sensitive, so a token with different casing or
                // extra spaces falls through to the X-Page branch and is then ignored.
                if (_configurableTabDict.Keys.Contains(entry))
                {
                    NavigationTab tab = _configurableTabDict[entry];

                    if (tabColl.Add(tab))
                    {
                        _configuredTabs.Add(tab);
                    }
                }
                else
                {
                    // Check whether it matches the pattern for a tab matching a *_top_level_xpage__v report
                    Match match = Regex.Match(entry, _xPageTabRegexPattern);
                    if (match != null && match.Success)
                    {
                        // Once three entries have been accepted, later X-Page tokens are skipped;
                        // entries rejected below do not count toward the cap.
                        if (xPageTabCount >= MAX_TOP_LEVEL_XPAGES)
                        {
                            continue;
                        }

                        // For X-Page(Foo):report_a, icon is Foo and externalId is report_a.
                        string icon = match.Groups["icon"].Value;
                        string externalId = match.Groups["id"].Value;

                        // Validate icon
                        if (!Enum.TryParse(icon, out XPageTabIcon xpageItemIcon))
                        {
                            // Enum.TryParse here is case-sensitive, so the icon text has to match
                            // an XPageTabIcon name with the same casing; otherwise the entry is
                            // logged and skipped.
                            Logger.Error(nameof(InitConfiguredTabs), $"Top Level X-Pages: Invalid icon name for tab item: {entry}");
                            continue;
                        }

                        if (reports == null)
                        {
                            // Fetches every top_level__v report once; later entries search this
                            // same list.
                            reports = RepoHTMLReports.GetReportsForType(HTMLReportTypes.top_level__v);
                        }

                        // Find a report by id
                        MHTMLReport report = reports.FirstOrDefault(report => externalId.Equals(report.external_id__v));
                        // When no report's external_id__v equals the id by ordinal, case-sensitive
                        // comparison, the entry is logged and skipped; a null external_id__v never
                        // matches.
                        if (report == null)
                        {
                            Logger.Error(nameof(InitConfiguredTabs), $"Top Level X-Pages: Report could not be found for tab item: {entry}");
                            continue;
                        }

                        // The report is wrapped in an OrderReport, which CreateXPageBottomBarItem
                        // uses for the title and as the navigation parameter.
                        var orderReport = new OrderReport(report);

                        // Configure tab item
                        _configuredXPageTabItems[xPageTabCount] = CreateXPageBottomBarItem(orderReport, xpageItemIcon);

                        // Mark top level xpage tab active
                        _configuredTabs.Add(NavigationTab.TopLevelXPage);
                        // Incremented only after both the slot and the TopLevelXPage marker are
                        // written, which keeps the slot index equal to the marker count.
                        xPageTabCount++;
                    }
                }
            }
        }

        /// <summary>
        /// On the first call, or when the dictionary is empty, creates the seven fixed items with
        /// Home preselected and returns. On later calls it keeps those instances and refreshes only
        /// their titles and on icons, so their selection and badge state persists.
        /// </summary>
        private void initNavigationTabDictionary()
        {
            if (_navigationTabDictionary == null || _navigationTabDictionary.Count == 0)
            {
                _navigationTabDictionary = new Dictionary<NavigationTab, VmTortenexSunriseBottomBarItem>
                {
                    {NavigationTab.Home, new VmTortenexSunriseBottomBarItem(CommonMessageManager.HomeMessage,
                    ResourceLookup.GetNavBarIconSource("Home", true),
                    ResourceLookup.GetNavBarIconSource("Home", false), typeof(VHomePage)) {IsSelected = true}},
                    {NavigationTab.MyAccounts, new VmTortenexSunriseBottomBarItem(MyAccountsMessageManager.MyAccountsMessage,
                    ResourceLookup.GetNavBarIconSource("MyAccounts", true),
                    ResourceLookup.GetNavBarIconSource("MyAccounts", false), typeof(View.MyAccounts))},
                    {NavigationTab.MyCalls, new VmTortenexSunriseBottomBarItem(CallPlanMessageManager.MyCallsMessage,
                    ResourceLookup.GetNavBarIconSource("MySchedule", true),
                    ResourceLookup.GetNavBarIconSource("MySchedule", false), typeof(MyScheduleView))},
                    { NavigationTab.Email, new VmTortenexSunriseBottomBarItem(
                        MessageManager.getMessageCatalogWithDefault(
                                   MessageCatalogConstants.MSG_APPROVEDEMAIL_EMAIL,
                                   MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Email"),
                        ResourceLookup.GetNavBarIconSource("Email", true),
                        ResourceLookup.GetNavBarIconSource("Email", false),
                        typeof(EmailPage))},
                    {NavigationTab.Mccp, new VmTortenexSunriseBottomBarItem(MCMessageManager.MccpTitleMessage,
                    ResourceLookup.GetNavBarIconSource("MyPlan", true),
                    ResourceLookup.GetNavBarIconSource("MyPlan", false), typeof(MCCPPage))},
                    {NavigationTab.MySample, new VmTortenexSunriseBottomBarItem(SamplesManagementMessageManager.MySamplesMessage,
                    ResourceLookup.GetNavBarIconSource("MySamples", true),
                    ResourceLookup.GetNavBarIconSource("MySamples", false), typeof(VSampleInventoryListPage))},
                    {NavigationTab.CoachingReport, new VmTortenexSunriseBottomBarItem(
                        MessageManager.getMessageCatalogWithDefault("MENU_TITLE",
                                   MessageCatalogConstants.MSG_CAT_COACHING_REPORT,
                                   "Coaching Reports"),
                        ResourceLookup.GetNavBarIconSource("CoachingReports", true),
                        ResourceLookup.GetNavBarIconSource("CoachingReports", false),  typeof(CoachReport))}
                };

                // Skips the refresh block, since the items were just built from the same messages
                // and resources.
                return;
            }

            VmTortenexSunriseBottomBarItem homeItem;
            homeItem = _navigationTabDictionary[NavigationTab.Home];
            if (homeItem != null)
            {
                homeItem.Title = CommonMessageManager.HomeMessage;
                homeItem.SVGImageOn = ResourceLookup.GetNavBarIconSource("Home", true);
            }

            VmTortenexSunriseBottomBarItem myAccountsItem;
            myAccountsItem = _navigationTabDictionary[NavigationTab.MyAccounts];
            if (myAccountsItem != null)
            {
                myAccountsItem.Title = MyAccountsMessageManager.MyAccountsMessage;
                myAccountsItem.SVGImageOn = ResourceLookup.GetNavBarIconSource("MyAccounts", true);
            }

            VmTortenexSunriseBottomBarItem myCallsItem;
            myCallsItem = _navigationTabDictionary[NavigationTab.MyCalls];
            if (myCallsItem != null)
            {
                myCallsItem.Title = CallPlanMessageManager.MyCallsMessage;
                myCallsItem.SVGImageOn = ResourceLookup.GetNavBarIconSource("MySchedule", true);
            }

            VmTortenexSunriseBottomBarItem approvedEmailItem;
            approvedEmailItem = _navigationTabDictionary[NavigationTab.Email];
            if (approvedEmailItem != null)
            {
                approvedEmailItem.Title = MessageManager.getMessageCatalogWithDefault(
                                       MessageCatalogConstants.MSG_APPROVEDEMAIL_EMAIL,
                                       MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Email");
                approvedEmailItem.SVGImageOn = ResourceLookup.GetNavBarIconSource("Email", true);
            }

            VmTortenexSunriseBottomBarItem myPlanItem;
            myPlanItem = _navigationTabDictionary[NavigationTab.Mccp];
            if (myPlanItem != null)
            {
                myPlanItem.Title = MCMessageManager.MccpTitleMessage;
                myPlanItem.SVGImageOn = ResourceLookup.GetNavBarIconSource("MyPlan", true);
            }

            VmTortenexSunriseBottomBarItem mySamplesItem;
            mySamplesItem = _navigationTabDictionary[NavigationTab.MySample];
            if (mySamplesItem != null)
            {
                mySamplesItem.Title = SamplesManagementMessageManager.MySamplesMessage;
                mySamplesItem.SVGImageOn = ResourceLookup.GetNavBarIconSource("MySamples", true);
            }

            VmTortenexSunriseBottomBarItem coachingReportItem;
            coachingReportItem = _navigationTabDictionary[NavigationTab.CoachingReport];
            if (coachingReportItem != null)
            {
                coachingReportItem.Title = MessageManager.getMessageCatalogWithDefault("MENU_TITLE",
                                                                           MessageCatalogConstants.MSG_CAT_COACHING_REPORT,
                                                                           "Coaching Reports");
                coachingReportItem.SVGImageOn = ResourceLookup.GetNavBarIconSource("CoachingReports", true);
            }
        }

        /// <summary>
        /// Builds the upgrade item. Its icon comes from UpdateTimeToImageConverter applied to
        /// TimeSinceUpdate, and its visibility follows CanUpdateNow; it is neither selectable nor
        /// interactable, and its Action triggers the update command.
        /// </summary>
        private VmTortenexSunriseBottomBarItem CreateUpgradeAvailableBottomBarItem(string title)
        {
            var viewmodel = ServiceLocator.Current.GetInstance<IMediaLibraryTopBarViewModel>();

            if (viewmodel == null)
            {
                return null;
            }

            // The icon is computed once from the current TimeSinceUpdate, and later changes to
            // that value do not reach this item. If the converter returns anything other than an
            // SvgImageSource, the as cast gives null for both icons.
            var svgImageSource = new UpdateTimeToImageConverter().Convert(viewmodel.TimeSinceUpdate, null, null, null)
                                                                 as SvgImageSource;

            var bottomAppBarSunriseItem = new VmTortenexSunriseBottomBarItem(title, svgImageSource, svgImageSource, null)
            {
                UpgradeAvailableItemFlag = true,
                Action = UpgradeAvailableBarAction,
                IsSelectable = false,
                IsInteractable = false,
                IsVisible = viewmodel.CanUpdateNow
            };

            // WhenAnyValue emits the current CanUpdateNow and every later change, and ObserveOn
            // moves the IsVisible assignment onto the UI thread scheduler.
            viewmodel.WhenAnyValue(x => x.CanUpdateNow)
                     .ObserveOn(RxApp.MainThreadScheduler)
                     .BindTo(bottomAppBarSunriseItem, i => i.IsVisible);

            return bottomAppBarSunriseItem;
        }

        /// <summary>
        /// Resolves the view model again at click time and runs its UpdateNow command through
        /// ExecuteSafe; it does nothing when the view model is null.
        /// </summary>
        private void UpgradeAvailableBarAction()
        {
            var viewmodel = ServiceLocator.Current.GetInstance<IMediaLibraryTopBarViewModel>();

            if (viewmodel == null)
            {
                return;
            }

            viewmodel.UpdateNow.ExecuteSafe();
        }

        /// <summary>
        /// First, when a configuration exists, a configurable tab that was not named in it is
        /// disabled. Then each tab's own check runs; tabs without one, such as Home, MyAccounts,
        /// Media, TopLevelXPage, GoOnline, EMEvents and Settings, pass.
        /// </summary>
        private bool isTabEnabled(NavigationTab tab)
        {
            // Example: with only Email configured, MySample is a dictionary value missing from
            // _configuredTabs and returns false here. Home and Settings are not values of
            // _configurableTabDict, so they go on to the switch.
            if(_configuredTabs.Any() && _configurableTabDict.ContainsValue(tab) && !_configuredTabs.Contains(tab))
            {
                return false;
            }

            switch (tab)
            {
                case NavigationTab.MyCalls:
                    return isMyScheduleEnabled();
                case NavigationTab.Vinsights:
                    return IsVInsightsEnabled;
                case NavigationTab.Mccp:
                    return isMyPlanEnabled();
                case NavigationTab.FutureTerritoryAlignments:
                    return isTerritoryFeedbackEnabled();
                case NavigationTab.MifulFillment:
                    return isMIFulfillmentEnabled();
                case NavigationTab.AccountPlans:
                    return AccountPlanEnabled;
                case NavigationTab.MedicalInsights:
                    return MedicalInsightsEnabled;
                case NavigationTab.CommercialInsights:
                    return CommercialInsightsEnabled;
                case NavigationTab.SurveyTargets:
                    return IsSurveyTargetsEnabled();
                case NavigationTab.MedicalEvents:
                    return isMedicalEventEnabled();
                case NavigationTab.MySample:
                    return isSampleInventoryEnabled();
                case NavigationTab.CoachingReport:
                    return isCoachingReportsEnabled();
                case NavigationTab.AdvancedCoachingReports:
                    return isAdvancedCoachingReportsEnabled();
                case NavigationTab.CallObjectiveReports:
                    return isCallObjectiveReportsEnabled();
                case NavigationTab.Suggestions:
                    return IsSuggestionsEnabled();
                case NavigationTab.AccountProfiling:
                    return IsAccountProfilingEnabled();
                case NavigationTab.PreCall:
                    return IsPreCallEnabled();
                case NavigationTab.Email:
                    return isEmailEnabled();
                default:
                    return true;
            }
        }

        /// <summary>
        /// Marks at most one item as selected across AllItems and BottomNavItems. A null or
        /// non-selectable argument clears every selection, which is what happens for items created
        /// with IsSelectable false.
        /// </summary>
        public void UpdateSelectedItem(VmTortenexSunriseBottomBarItem selectedItem)
        {            
            foreach (VmTortenexSunriseBottomBarItem item in AllItems.Concat(BottomNavItems))
            {
                item.IsSelected = selectedItem != null && item == selectedItem && selectedItem.IsSelectable;
            }

            // The More indicators are computed from AppBarItems and raise no events themselves, so
            // their change is raised after every selection update.
            RaisePropertyChanged(nameof(ShowOffMore));
            RaisePropertyChanged(nameof(ShowOnMore));
            RaisePropertyChanged(nameof(ShowOnMoreMedical));
        }

        /// <summary>
        /// Selects the first item, tabs before function items, whose DestinationPage equals type;
        /// no match clears all selection. Items created without a page, such as Go Online, have a
        /// null DestinationPage, so a null type matches the first of those.
        /// </summary>
        public void UpdateSelectedItem(Type type)
        {
            VmTortenexSunriseBottomBarItem item = AllItems?.Concat(BottomNavItems)?.FirstOrDefault(x => x.DestinationPage == type);
            UpdateSelectedItem(item);
        }

        /// <summary>
        /// Searches only AllItems, so it returns null when Settings or another function item is
        /// selected, and also when nothing is selected.
        /// </summary>
        public Type GetSelectedItemType()
        {
            return AllItems?.FirstOrDefault(x => x.IsSelected)?.DestinationPage;
        }

        /// <summary>
        /// Hands navigation to the item's own GoToPage; a null item is ignored.
        /// </summary>
        public void GoToPage(VmTortenexSunriseBottomBarItem item)
        {
            if (item == null)
            {
                return;
            }

            item.GoToPage();
        }

        /// <summary>
        /// Counts sync errors directly from the database while holding the lock of a pooled
        /// connection, which is released when the using block ends.
        /// </summary>
        private int DBErrorsCount()
        {
            int count = 0;
            var conn = DbFunc.NewPooledConn;
            using (conn.Lock())
            {
                count = DatabaseFunc.getErrorCount(conn);
            }
            return count;
        }

        /// <summary>
        /// Uses the home page data's own count when that data exists; otherwise it falls back to
        /// the database count and flags pending sync when the count is above zero. Example: 3
        /// stored errors give (true, 3).
        /// </summary>
        private (bool, int) SyncErrorsCount()
        {
            if (VMHomePage.MainData != null)
            {
                return VMHomePage.MainData.SyncErrorsCount();
            }
            else
            {
                var errors = DBErrorsCount();
                return (errors > 0, errors);
            }
        }

        /// <summary>
        /// Public entry point for badge refreshes. Init starts it without awaiting, so badges can
        /// change after Init has returned.
        /// </summary>
        public async Task RefreshTabsAsync()
        {
            await RefreshAlertBadgesAsync();
        }

        /// <summary>
        /// Recomputes badges in a fixed order, awaiting each source before moving to the next, and
        /// collects every item that ends up with a badge. Badge values on disabled tabs are left as
        /// they were.
        /// </summary>
        private async Task RefreshAlertBadgesAsync()
        {
            var alertItems = new HashSet<VmTortenexSunriseBottomBarItem>();
            
            if (_navigationTabDictionary.ContainsKey(NavigationTab.Home))
            {
                // Home shows the sync state; its badge flag comes straight from SyncErrorsCount
                // rather than from count > 0.
                var (showPendingSync, syncErrorsCount) = SyncErrorsCount();
                UpdateAlertIndicator(_navigationTabDictionary[NavigationTab.Home], showPendingSync, syncErrorsCount, alertItems);
            }

            if (IsSurveyTargetsEnabled())
            {
                var surveyTargetCount = await RepoSurveys.GetAlertCountAsync();
                // The item field can still be null when the tab is enabled but was not configured,
                // and UpdateAlertIndicator then skips it.
                UpdateAlertIndicator(_surveyTargetsItem, surveyTargetCount, alertItems);
            }

            if (isCallObjectiveReportsEnabled())
            {
                int callObjAlerts = 0;
                // The count is computed on a thread-pool thread through Task.Run and read after
                // the await; the counts that follow use the same pattern.
                await Task.Run(() => { callObjAlerts = CallObjectiveUtils.GetCallObjectiveAlertsNumber(); });
                UpdateAlertIndicator(_callObjectivesItem, callObjAlerts, alertItems);
            }

            if (isAdvancedCoachingReportsEnabled())
            {
                int advCoachingAlerts = 0;
                await Task.Run(() => { advCoachingAlerts = AdvCoachingReportUtils.GetAdvCoachingReportAlertCount(); });
                UpdateAlertIndicator(_advCoachingReportsItem, advCoachingAlerts, alertItems);
            }

            if (isMIFulfillmentEnabled())
            {
                int mifAlerts = 0;
                // The badge value is the number of records returned by getMedicalInqFFs(true).
                await Task.Run(() => { mifAlerts = RepoMedicalInqFF.getMedicalInqFFs(true).Count; });
                UpdateAlertIndicator(_mifItem, mifAlerts, alertItems);
            }

            if (IsAccountProfilingEnabled())
            {
                int accountProfilingAlertCount = 0;
                await Task.Run(() =>
                {
                    // The Account Profiling badge is the number of profiling templates whose
                    // IsVisibleToUser is true.
                    accountProfilingAlertCount = ServiceLocator.Current.GetInstance<RepoAccountProfiling>()
                                                                       .GetAllProfilingTemplates()
                                                                       .Count((MProfilingTemplate pt) => pt.IsVisibleToUser);
                });
                UpdateAlertIndicator(_accountProfilingItem, accountProfilingAlertCount, alertItems);
            }

            // Example: with 17 tabs, a badge on the 16th item lies outside AppBarItems and sets
            // HasMoreAlerts; badges only on the first 15 leave it false.
            HasMoreAlerts = alertItems.Any(x => !AppBarItems.Contains(x));
        }

        private void UpdateAlertIndicator(VmTortenexSunriseBottomBarItem item, int alertCount,
                                                HashSet<VmTortenexSunriseBottomBarItem> alertItems)
        {
            // Count overload: the badge is shown only for a positive count, so 0 hides it and also
            // writes 0 as the value.
            UpdateAlertIndicator(item, alertCount > 0, alertCount, alertItems);
        }

        /// <summary>
        /// Writes the badge flag and value even when hiding the badge, and adds shown badges to
        /// alertItems for the HasMoreAlerts check; a null item is skipped.
        /// </summary>
        private void UpdateAlertIndicator(VmTortenexSunriseBottomBarItem item, bool showInfoBadge, int errorCount,
                                        HashSet<VmTortenexSunriseBottomBarItem> alertItems)
        {
            if (item == null)
            {
                return;
            }

            item.ShowInfoBadge = showInfoBadge;
            item.InfoBadgeValue = errorCount;

            if (showInfoBadge)
            {
                alertItems.Add(item);
            }
        }

        private void setBottomBarItems()
        {
            // Example: 20 items put the first 15 into AppBarItems, while 15 or fewer are copied
            // whole. Both branches build a new collection, replacing the previous one.
            if (_allItems.Count > MAX_ITEMS)
            {
                AppBarItems = new ObservableCollection<VmTortenexSunriseBottomBarItem>(_allItems.Take(MAX_ITEMS));
            }
            else
            {
                AppBarItems = new ObservableCollection<VmTortenexSunriseBottomBarItem>(_allItems);
            }
        }

        private void setExpandedItems()
        {
            // The popup lists every item, not just those beyond MAX_ITEMS.
            ExpandedPopupItems = new ObservableCollection<VmTortenexSunriseBottomBarItem>(_allItems);
        }


        /// <summary>
        /// Each call builds a new full-window popup that holds TortenexSunriseBottomBarExpanded
        /// with this view model as its Vm. The size is read from the window bounds when the popup
        /// opens.
        /// </summary>
        public void OpenMoreMenu()
        {
            // The popup in this view model will be created and closed from this view model.  The window is always there, 
            // we're just listening to the OnOpen / OnClose events of the popup to create / destroy it
            _moreMenuPopup = new Popup();
            _moreMenuPopup.XamlRoot = App.XamlRoot;
            // Light dismiss is off, so the popup stays open until CloseExpandedPopup sets IsOpen
            // to false.
            _moreMenuPopup.IsLightDismissEnabled = false;
            _moreMenuPopup.VerticalAlignment = VerticalAlignment.Stretch;
            _moreMenuPopup.HorizontalAlignment = HorizontalAlignment.Stretch;
            _moreMenuPopup.VerticalOffset = 0;
            _moreMenuPopup.HorizontalOffset = 0;
            _moreMenuPopup.Width = App.Window.Bounds.Width;
            _moreMenuPopup.Height = App.Window.Bounds.Height;

            _moreMenuPopup.Child = new TortenexSunriseBottomBarExpanded() { Vm = this };
            _moreMenuPopup.IsOpen = true;
        }

        /// <summary>
        /// Closes the popup without clearing the field; calling it before OpenMoreMenu has no
        /// effect, and calling it twice is harmless.
        /// </summary>
        public void CloseExpandedPopup()
        {
            if(_moreMenuPopup != null)
            {
                _moreMenuPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Exposes the media tab state computed in Init, naming the tuple elements Visible and
        /// TabContent.
        /// </summary>
        public (bool Visible, VmTortenexSunriseBottomBarItem TabContent) MediaTabConfiguration => _mediaTabConfiguration;

        /* Nav Item Specific Versions */
        private bool isMyPlanEnabled()
        {
            // Enabled only when mc_cycle_plan__v is described and at least one record exists; the
            // query selects only id and runs every time the check is made.
            var planObjDescribe = _metadataProvider.GetDescribeObjectResult("mc_cycle_plan__v");
            bool hasCycles = false;
            if (planObjDescribe != null)
            {
                var dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = "mc_cycle_plan__v";
                dataService.SelectFields = new HashSet<string> { "id" };
                dataService.Execute();
                hasCycles = dataService.GetSObjects().Count > 0;
            }

            return hasCycles;
        }

        private bool isTerritoryFeedbackEnabled()
        {
            // Requires an AlignFeedbackMode of 1 or more and a non-empty AlignVaultIntegrationId.
            return TortenexSettings.AlignFeedbackMode >= 1 && !string.IsNullOrEmpty(TortenexSettings.AlignVaultIntegrationId);
        }

        /// <summary>
        /// Returns the plural label of survey_target__v, or the fixed text Survey Targets when that
        /// object is not described.
        /// </summary>
        private string GetSurveyTargetsTitle()
        {
            var surveyTargetDescribe = _metadataProvider.GetDescribeObjectResult("survey_target__v");

            if(surveyTargetDescribe == null)
                return "Survey Targets";

            return surveyTargetDescribe.LabelPlural;
        }

        private bool IsSurveyTargetsEnabled()
        {
            // The same describe also gates the Survey Targets badge in RefreshAlertBadgesAsync.
            return _metadataProvider.GetDescribeObjectResult("survey_target__v") != null;
        }

        /// <summary>
        /// Enabled when any one of the five options is on. Agenda and week views default to true,
        /// so the tab disappears only when both are explicitly off and month view, call cycle
        /// entries and the list scheduler are all unavailable as well.
        /// </summary>
        private bool isMyScheduleEnabled() {

            var agendaViewEnable = TortenexSettings.GetBooleanWithDefault("enable_calendar_agenda_view__v", true);
            var weekViewEnable = TortenexSettings.GetBooleanWithDefault("enable_calendar_week_view__v", true);
            var monthViewEnable = TortenexSettings.GetBooleanWithDefault("enable_calendar_month_view__v", false);
            bool isCallPlanningEnabled = _metadataProvider.GetDescribeObjectResult("call_cycle_entry__v") != null;
            bool isListSchedulerEnabled = TortenexSettings.GetBooleanWithDefault("enable_list_scheduler__v", false);

            if (!agendaViewEnable && !weekViewEnable && !monthViewEnable && !isCallPlanningEnabled && !isListSchedulerEnabled)
            {
                return false;
            }
            return true;
        }

        private bool isEmailEnabled()
        {
            var describeObjResult = _metadataProvider.GetDescribeObjectResult("sent_email__v");
            // Requires sent_email__v to be both described and creatable; a describe alone is not
            // enough.
            return describeObjResult != null && describeObjResult.Creatable;
        }

        private bool isMIFulfillmentEnabled()
        {
            var describeObjResult = _metadataProvider.GetDescribeObjectResult("medical_inquiry_fulfillment__v");
            // Same creatable rule for medical_inquiry_fulfillment__v; it also gates the
            // fulfillment badge.
            return describeObjResult != null && describeObjResult.Creatable;
        }

        private bool isMedicalEventEnabled()
        {
            return _metadataProvider.GetDescribeObjectResult("medical_event__v") != null;
        }

        private bool isSampleInventoryEnabled()
        {
            // Needs both the EnableMySample setting and a sample_inventory__v describe.
            return TortenexSettings.EnableMySample && _metadataProvider.GetDescribeObjectResult("sample_inventory__v") != null;
        }

        private bool isCoachingReportsEnabled()
        {
            return VMCoachReport.HasAccessRight;
        }

        private bool isAdvancedCoachingReportsEnabled()
        {
            return AdvCoachingReportUtils.HasAccessRight;
        }

        private bool isCallObjectiveReportsEnabled()
        {
            // Hidden whenever call objectives already have a home widget, even when
            // call_objective__v is described; this also suppresses their badge.
            return !CallObjectiveUtils.HasCallObjectiveHomeWidget() && _metadataProvider.GetDescribeObjectResult("call_objective__v") != null;
        }

        private bool IsSuggestionsEnabled()
        {
            return _metadataProvider.GetDescribeObjectResult("suggestion__v") != null;
        }

        private bool IsAccountProfilingEnabled()
        {
            // Used by the tab filter, inside the AccountProfiling case and by the badge refresh.
            return _metadataProvider.GetDescribeObjectResult("profiling_template__v") != null;
        }

        private bool IsPreCallEnabled()
        {
            // The conditions are checked in order and evaluation stops at the first false one, so
            // the report query runs only when the object and its pre_call__v type both exist.
            return _metadataProvider.GetDescribeObjectResult("html_report__v") != null          // license enabled
                && _metadataProvider.GetObjectTypeByApiName("pre_call__v", "html_report__v") != null // type exists in the report
                && RepoHTMLReports.GetReportsForType(HTMLReportTypes.pre_call__v)?.FirstOrDefault() != null; // report found in db
        }

        private void PreparePreCallNavigation()
        {
            // Picks the pre_call__v report with the latest modified_date__v; when the repository
            // returns null or no reports, the parameter becomes null.
            MHTMLReport latestPreCallReport = RepoHTMLReports.GetReportsForType(HTMLReportTypes.pre_call__v)?
                                                             .OrderByDescending(report => report.modified_date__v).FirstOrDefault();

            // We still show the menu item even if no report is found, the view will show a "No records" message
            _preCallItem.NavigationParameter = latestPreCallReport is null ? null : new OrderReport(latestPreCallReport);
        }
        
        private void openVInsights()
        {
            // Opens the VInsights target through IGoOnlineService, using the localized name with
            // VInsights as the default.
            var envName = MessageManager.getMessageCatalogWithDefault("VINSIGHTS", 
                                                                       MessageCatalogConstants.MSG_CAT_TABLET, "VInsights");

            var goOnlineService = ServiceLocator.Current.GetInstance<IGoOnlineService>();
            goOnlineService.OpenTabOrAnalytics(envName);
        }

        private void goOnline()
        {
            // Hands Go Online to IGoOnlineService.OpenHomePage; the bar item has no destination
            // page of its own.
            var goOnlineService = ServiceLocator.Current.GetInstance<IGoOnlineService>();
            goOnlineService.OpenHomePage();
        }
	
		/// <summary>
		/// Click handler that ignores empty clicks and clicks on the already selected item, and
		/// otherwise selects the item and navigates. A clicked object that is not a
		/// VmTortenexSunriseBottomBarItem becomes null, which clears all selection and navigates
		/// nowhere.
		/// </summary>
		public void OnItemClick(ItemClickEventArgs args)
        {
            // If the item is already selected or we double click it, do not navigate
            if (args == null || args.ClickedItem == null)
            {
                return;
            }

            VmTortenexSunriseBottomBarItem item = args.ClickedItem as VmTortenexSunriseBottomBarItem;
            if (item != null && item.IsSelected)
            {
                return;
            }

            UpdateSelectedItem(item);
            GoToPage(item);
        }
    }
}
