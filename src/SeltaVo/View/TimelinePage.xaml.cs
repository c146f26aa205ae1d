/*
 * Runs the account timeline page: on forward navigation it asks an AccountOverviewInitializer for
 * the overview result and takes its view model as DataContext. It then realizes the timeline
 * element and puts the title bar and sunrise bar into rows 0 and 1 of mainGrid. On leaving, it may
 * record the focused activity on the view model so the timeline can return to it. It removes both
 * bars and hands the same result back to a new initializer. GetTitle resolves the page title from
 * the account record.
 */
using System;
using System.Diagnostics;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.ViewModel.Account.Overview;
using Tortenex.CrmDesktop.ValroNor;
using SeltaVo.Service;
using SeltaVo.Utils;
using SeltaVo.View.Controls;
using SeltaVo.View.Utility;
using SeltaVo.Metadata;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Service.InitializationHelpers;
using SeltaVo.ViewModel;
using SeltaVo.Repository;
using SeltaVo.Model;

namespace SeltaVo.View;

public sealed partial class TimelinePage : Page, IModalPage
{
    private VMAccountOverview _vm;
    private AccountOverviewResult _AccountOverviewResult;

    public TimelinePage()
    {
        this.InitializeComponent();
    }

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        // On back navigation the method returns before anything else, so the initializer is not
        // called again and _vm keeps its earlier value.
        if (e.NavigationMode == NavigationMode.Back)
        {
            //we are already initalized
            return;
        }

        AccountOverviewInitializer _AccountOverviewInitializer = new();
        // The initializer works from the source page type and the navigation parameter; any result
        // that is not an AccountOverviewResult becomes null here.
        var _AccountOverviewResultbase = await _AccountOverviewInitializer.NavigateToPage(e.SourcePageType, e.Parameter);
        _AccountOverviewResult = _AccountOverviewResultbase as AccountOverviewResult;

        // Returning here leaves _vm null, which OnNavigatingFrom checks before removing the bars.
        if (_AccountOverviewResult == null) return;
        _vm = _AccountOverviewResult.VMAccountOverview;
        DataContext = _vm;
        // The timeline takes its view model from its DataContext when it loads, so it is realized only now.
        FindName("timeline");
        // Both bars read _vm.Account, so they can only be added after _vm is set above.
        AddTitlebar();
        AddSunrisebar();
    }

    /// <summary>
    /// Title fallback order: empty when the parameter has no account id or the account is not
    /// found, otherwise formatted_name__v when non-empty, else name__v.
    /// </summary>
    public string GetTitle(object parameter)
    {
        string accountId = (parameter as VMAccountOverview)?.AccountId;
        if (accountId.IsNothing())
        {
            return string.Empty;
        }

        var account = DataServiceUtils.GetObjectFromId("account__v", accountId) as MAccount;
        if (account == null)
        {
            return string.Empty;
        }

        if (!string.IsNullOrEmpty(account.formatted_name__v))
        {
            return account.formatted_name__v;
        }

        return account.name__v;
    }

    private void AddSunrisebar()
    {
        // The cached sunrisebar is looked up by account object type, id and kol_cda__v;
        // RemoveSunrisebar passes the same keys to reach the same instance.
        TortenexSunrisebar sunrisebar = SunrisebarUtils.GetSunrisebar(CachedSunrisebarType.AccountDetail, _vm.Account?.object_type__v, _vm.Account?.id, _vm.Account?.kol_cda__v);
        sunrisebar?.AddSunrisebar(_vm, mainGrid, 1);
        // Selects the header whose name equals this page's class name.
        sunrisebar?.SelectHeaderByName(nameof(TimelinePage));
    }
    
    private void RemoveSunrisebar()
    {
        // Arguments must match AddSunrisebar exactly, or a different cached bar would be removed.
        TortenexSunrisebar sunrisebar = SunrisebarUtils.GetSunrisebar(CachedSunrisebarType.AccountDetail, _vm.Account?.object_type__v, _vm.Account?.id, _vm.Account?.kol_cda__v);
        sunrisebar?.RemoveSunrisebar(mainGrid);
    }

    private void AddTitlebar()
    {
        // The title bar is cached per account id; a missing one asserts in debug builds and is
        // skipped otherwise.
        TortenexTitlebar titlebar = TitlebarUtils.GetTitlebar(CachedTitlebarType.AccountDetail, _vm.Account?.id);
        if (titlebar == null)
        {
            Debug.Assert(false);
            return;
        }
        // Left, top and right margins of 16 and no bottom margin.
        titlebar.Margin = new Thickness(16, 16, 16, 0);

        titlebar.AddTitlebar(_vm, mainGrid, 0);
    }

    private void RemoveTitlebar()
    {
        TortenexTitlebar titlebar = TitlebarUtils.GetTitlebar(CachedTitlebarType.AccountDetail, _vm.Account?.id);
        titlebar?.RemoveTitlebar(mainGrid);
    }

    protected override async void OnNavigatingFrom(NavigatingCancelEventArgs e)
    {
        // Focus is read before the bars are removed, while it still points at the element the user
        // left from.
        var element = FocusManager.GetFocusedElement() as FrameworkElement;
        if (element != null)
        {
            // Move the focus to another page other UI element which had the focus before user leave this page.
            if (element.DataContext is VMActivityDetails && _vm != null)
            {
                // We are navigating back from check-in/channel detail page if focused element is an VMActivityDetails.
                // Try to recover the timeline activity scroll position.
                _vm.SelectedActivity = element.DataContext as VMActivityDetails;
                _vm.SetTimelineActivityScrollPos = true;
                // These flags are set on the view model kept across navigation, next to the
                // selected activity, so the timeline can restore its scroll position on return.
                _vm.AllowCleanUp = false;
            }
        }

        // Bars were only added when initialization produced a view model.
        if (_vm != null)
        {
            RemoveTitlebar();
            RemoveSunrisebar();
        }

        AccountOverviewInitializer _AccountOverviewInitializer = new();
        // The result is passed back even when initialization failed and it is null.
        await _AccountOverviewInitializer.NavigateFromPage(_AccountOverviewResult);
        base.OnNavigatingFrom(e);
    }

}
