/*
 * Code-behind of the home page. On forward navigation it creates and initializes a fresh
 * VMHomePage and applies the navigation parameters, restoring the zoom state and the account delta
 * widget's settings. It then adds the title bar and sunrise bar to mainGrid. The sunrise bar's
 * Overview error count is refreshed on each auto-sync status change while the bar is attached.
 * Leaving the page removes both bars and the status subscription, and back navigation re-adds them
 * to the retained view model. After setup, an authentication check runs without blocking the
 * navigation.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using System.Linq;
using MelneDor.Common.Wrappers;
using SeltaVo.Settings;
using SeltaVo.Service;
using SeltaVo.View.Controls;
using SeltaVo.View.HomePage;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.HomePage;
using SeltaVo.Sync;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MyInsights;
using Windows.System;

namespace SeltaVo.View
{
    public sealed partial class VHomePage
    {
        private INavigationService _navigationService;
        private IMSIntegrationAuthService _msAuthService;

        /// <summary>
        /// Null until the first forward navigation; back navigation reuses it instead of building a
        /// new one.
        /// </summary>
        private VMHomePage _vm;

        public VHomePage()
        {
            _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
            _msAuthService = ServiceLocator.Current.GetInstance<IMSIntegrationAuthService>();
            InitializeComponent();
        }

        private void AutoSyncStatusManager_Instance_StatusChanged(object sender, AutoSyncStatusChangedEventArgs e)
        {
            UpdateSunrisebar();
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            // Returning on back navigation keeps the view model set up on the earlier visit; the
            // title bar and sunrise bar removed on leaving are added again.
            if (e.NavigationMode == NavigationMode.Back)
            {
                if (_vm is not null)
                {
                    AddTitlebar();
                    AddSunrisebar();
                }
                return;
            }

            //Check NavParams
            TortenexNavigationContext navContext = e.Parameter as TortenexNavigationContext;
            // A new view model is built and initialized before any navigation parameters are
            // applied to it.
            _vm = new VMHomePage();
            _vm.Initialize();
            if (navContext != null)
            {
                _vm.NavParam = navContext.Parameters;
                // The zoom flag is applied only when the parameter holds a bool; a missing or
                // other-typed value leaves the view model's default.
                if (_vm.GetNavParam(HomePageUtils.NavigateIsZoomedInViewActive) is bool navIsZoomedInViewActive)
                {
                    _vm.IsZoomInActive = navIsZoomedInViewActive;
                }
                RestoreAccountDeltaSetting(_vm);
            }

            if (TopAppBar is not null) { TopAppBar.Visibility = Microsoft.UI.Xaml.Visibility.Visible; }
            DataContext = _vm;
            hpControlActive.HomePageProxy = this;
            AddTitlebar();
            AddSunrisebar();

            // Content tracking is prepared before the sign-in check starts; the check's task is
            // discarded so the navigation does not wait for it.
            await Utils.HomePageContentTracking.Prepare();
            _ = ShowMSSignInModalIfNeeded();
        }

        /// <summary>
        /// Checks the MS Graph sign-in only when the main authentication succeeds; the Graph result
        /// itself is not used here.
        /// </summary>
        private async Task ShowMSSignInModalIfNeeded()
        {
            bool authenticated = await ServiceLocator.Current.GetInstance<MelneDor.Common.Applications.Interfaces.Core.Auth.IAuthService>().EnsureAuthenticated(false);

            if (!authenticated)
            {
                return;
            }

            await _msAuthService.IsUserMSGraphAuthenticated(false);
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // Resets the zoom parameter to false for the next navigation when the view model's
            // data config is active.
            if (_vm != null && _vm.DataConfig.IsActive)
            {
                _navigationService.AddParameter(HomePageUtils.NavigateIsZoomedInViewActive, false);
            }
            RemoveTitlebar();
            RemoveSunrisebar();
        }

        /// <summary>
        /// Finds the widget whose Identifier equals the type name "HPSectionAccountDelta" and hands
        /// it the saved settings dictionary; nothing happens unless both the list data and a
        /// dictionary-typed parameter exist.
        /// </summary>
        private void RestoreAccountDeltaSetting(VMHomePage vm)
        {
            if (vm != null && vm.HomePageListData != null
                && vm.GetNavParam("HPSectionAccountDelta") is Dictionary<string, object> metadata)
            {
                var adItem = vm.HomePageListData.FirstOrDefault(x => x.HomePageWidget.Identifier == typeof(HPSectionAccountDelta).Name);
                if (adItem != null)
                {
                    if (adItem.HomePageWidget is HPSectionAccountDelta delta) { delta.RestoreSettings(vm.GetNavParam("HPSectionAccountDelta") as Dictionary<string, object>); }
                }
            }
        }

        private void AddSunrisebar()
        {
            CachedSunrisebarType cachedSunrisebarType = GetSunrisebarType();
            TortenexSunrisebar sunrisebar = SunrisebarUtils.GetSunrisebar(cachedSunrisebarType);
            sunrisebar?.AddSunrisebar(_vm, mainGrid, 1);

            if (sunrisebar is not null)
            {
                // The Overview header is selected each time the bar is added, including on return
                // by back navigation.
                sunrisebar.SelectHeaderByName("Overview");
            }

            UpdateSunrisebar();

            // Removing before adding keeps a single subscription when the bar is added again on
            // back navigation.
            AutoSyncStatusManager.Instance.StatusChanged -= AutoSyncStatusManager_Instance_StatusChanged;
            AutoSyncStatusManager.Instance.StatusChanged += AutoSyncStatusManager_Instance_StatusChanged;
        }

        private void RemoveSunrisebar()
        {
            CachedSunrisebarType cachedSunrisebarType = GetSunrisebarType();
            TortenexSunrisebar sunrisebar = SunrisebarUtils.GetSunrisebar(cachedSunrisebarType);

            sunrisebar?.RemoveSunrisebar(mainGrid);
            AutoSyncStatusManager.Instance.StatusChanged -= AutoSyncStatusManager_Instance_StatusChanged;
        }

        /// <summary>
        /// Does nothing before a view model exists; the error count is read before the bar lookup
        /// and discarded when no bar is returned.
        /// </summary>
        private void UpdateSunrisebar()
        {
            if (_vm is null) { return; }

            CachedSunrisebarType cachedSunrisebarType = GetSunrisebarType();
            TortenexSunrisebar sunrisebar = SunrisebarUtils.GetSunrisebar(cachedSunrisebarType);
            (bool showErrorCount, int syncErrorCount) = _vm.SyncErrorsCount();

            if (sunrisebar is null) { return; }

            sunrisebar.SetHeaderErrorsCountByName("Overview", showErrorCount, syncErrorCount);
        }

        private CachedSunrisebarType GetSunrisebarType()
        {
            // None is used unless MyInsights custom reports are enabled.
            CachedSunrisebarType cachedSunrisebarType = CachedSunrisebarType.None;

            if (VMTerritoryInsightsXPage.IsMyInsightsCustomReportsEnabled())
            {
                cachedSunrisebarType = CachedSunrisebarType.HomePageMyInsights;
            }

            return cachedSunrisebarType;
        }

        private void AddTitlebar()
        {
            CachedTitlebarType cachedTitlebarType = GetTitlebarType();
            TortenexTitlebar titlebar = TitlebarUtils.GetTitlebar(cachedTitlebarType);
            titlebar?.AddTitlebar(_vm, mainGrid);
            TitlebarUtils.SetTitlebarParentDataContext(titlebar, _vm);
        }

        private void RemoveTitlebar()
        {
            CachedTitlebarType cachedTitlebarType = GetTitlebarType();
            TortenexTitlebar titlebar = TitlebarUtils.GetTitlebar(cachedTitlebarType);

            titlebar?.RemoveTitlebar(mainGrid);
        }

        private CachedTitlebarType GetTitlebarType()
        {
            // Unlike the sunrise bar, the title bar type does not depend on any setting.
            return CachedTitlebarType.HomePageMyInsights;
        }

    }
}
