/*
 * Code-behind for the cycle plan page, which saves and restores its view state across navigation.
 * Leaving a loaded page with a plan selected records the active tab and team-activity flag in
 * RepoMCCP. It also packs the targets tab's scroll offsets, pick-list indexes, filters, sort,
 * selection and grouped columns into an MCCPTargetTabState, attached to the current navigation
 * entry and kept in a static field. A fresh navigation builds a new VMMCCP, reselects the plan and
 * tab from RepoMCCP and applies the saved target state, while a back navigation only re-attaches
 * the existing view model. Tab changes drive visual states, and the bottom app bar is kept open.
 */
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Service;
using Tortenex.CrmDesktop.Common.Utils;
using Tortenex.CrmDesktop.ValroNor.Services;
using Tortenex.VExtensions;
using SeltaVo.Common;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Utils;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.MCCP;
using SeltaVo.ViewModel.MCCP;
using SeltaVo.ViewModel;

namespace SeltaVo.View.MCCP;

public sealed partial class MCCPPage : Page
{
    /// <summary>
    /// Resolved from the service locator when the page instance is created.
    /// </summary>
    INavigationService _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();

    /// <summary>
    /// Static, so the last saved targets state outlives this page instance; InitPage uses it when
    /// the navigation parameter carries no state.
    /// </summary>
    static MCCPTargetTabState _savedTargetTabState;

    /// <summary>
    /// Set in Page_Loaded; until then, leaving the page saves no state.
    /// </summary>
    bool _pageLoaded;

    VMMCCP _vm;

    public MCCPPage()
    {
        InitializeComponent();
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
        base.OnNavigatedFrom(e);
        // State is saved only for a loaded page whose current plan has a non-empty id.
        if (_pageLoaded && _vm != null && _vm.CurrentMCCyclePlan != null && _vm.CurrentMCCyclePlan.CyclePlan != null && !string.IsNullOrEmpty(_vm.CurrentMCCyclePlan.CyclePlan.id))
        {
            if (_vm.SelectedMCCPTab == MCCPTab.Details)
            {
                RepoMCCP.TabState = MCCPTab.Details;
            }
            else if (_vm.SelectedMCCPTab == MCCPTab.Status)
            {
                RepoMCCP.TabState = MCCPTab.Status;
                if (_vm.VMStatus != null)
                {
                    RepoMCCP.IsTeamActivityOn = _vm.VMStatus.IsTeamActivityOn;
                }
            }
            else if (_vm.SelectedMCCPTab == MCCPTab.Targets)
            {
                RepoMCCP.TabState = MCCPTab.Targets;

                if (_vm.VMTargets != null)
                {
                    // For an event channel, the team-activity flag comes from
                    // MCCPUtils.GetActivityStatus rather than from the targets view model.
                    if (!_vm.VMTargets.IsEventChannel)
                    {
                        RepoMCCP.IsTeamActivityOn = _vm.VMTargets.IsTeamActivityOn;
                    }
                    else
                    {
                        RepoMCCP.IsTeamActivityOn =
                            MCCPUtils.GetActivityStatus() == MCCPActivityType.TeamActivity;
                    }
                }
            }

            // Without a current navigation entry, the targets state is neither attached to it nor
            // kept in the static field.
            var currentNavState = _navigationService.Peek();
            if (currentNavState != null)
            {
                var myState = new MCCPTargetTabState();
                // Scroll offsets are read from the targets control even when VMTargets is null.
                myState.LastScrollVerticalOffSet = this.ctrlTargets.GetVerticalScrollOffSet();
                myState.LastScrollHorizontalOffSet = this.ctrlTargets.GetHorizontalScrollOffSet();
                if (_vm.VMTargets != null)
                {
                    myState.SelectedChannelPickListIndex = _vm.VMTargets.SelectedChannelPickListIndex;
                    myState.SelectedProductPickListIndex = _vm.VMTargets.SelectedProductPickListIndex;
                    myState.SelectedFilters = _vm.VMTargets.SelectedFilters;
                    if (_vm.VMTargets.CurrentSortButton != null && _vm.VMTargets.CurrentSortButton.Tag != null)
                    {
                        myState.SortCmdParam = _vm.VMTargets.CurrentSortButton.Tag as MCCPTargetsRelatedListSortCmdParam;
                    }
                    if (ctrlTargets != null && ctrlTargets.TargetsListView != null && ctrlTargets.TargetsListView.SelectedItems != null && ctrlTargets.TargetsListView.SelectedItems.Count > 0)
                    {
                        myState.SelectedVMMCCPTargets = ctrlTargets.TargetsListView.SelectedItems.Cast<VMMCCPTarget>().ToList();
                    }

                    // Only the grouped columns of the active related-list type are saved; the
                    // other collection stays null, and InitPage skips null collections when
                    // restoring.
                    if (_vm.VMTargets.RelatedListType == MCCPTargetRelatedListType.ChannelAndTarget)
                    {
                        myState.ChannelGroupedColumns = _vm.VMTargets.ChannelGroupedColumns;
                    }
                    else if (_vm.VMTargets.RelatedListType == MCCPTargetRelatedListType.ProductAndTarget)
                    {
                        myState.ProductsGroupedColumns = _vm.VMTargets.ProductsGroupedColumns;
                    }
                }

                currentNavState.AddParameter("MCCPTargetTabState", myState);
                _savedTargetTabState = myState;
                // Also tags the navigation entry with the plan's name under the "MC Cycle Plan"
                // filter key.
                currentNavState.ApplyFilter("MC Cycle Plan", _vm.CurrentMCCyclePlan.CyclePlan.name__v);
            }
        }

        // Detaching runs even when no state was saved, so a page left in the back stack stops
        // reacting to the view model until OnNavigatedTo re-attaches it.
        if (this._vm != null)
        {
            this._vm.PropertyChanged -= MCCPPage_PropertyChanged;
            this._vm.UnregisterMessage();
        }
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        // Back navigation keeps the existing view model and its state: it only re-attaches what
        // OnNavigatedFrom detached, skipping InitPage and the app bar.
        if (e.NavigationMode == NavigationMode.Back)
        {
            if (this._vm != null)
            {
                this._vm.RegisterMessage();
                this._vm.PropertyChanged += MCCPPage_PropertyChanged;
            }
            return;
        }

        InitPage(e.Parameter);
        OpenBottomAppBar();
    }

    void OpenBottomAppBar()
    {
        // A sticky bar does not close when the user taps elsewhere on the page.
        if (BottomAppBar != null)
        {
            BottomAppBar.IsOpen = true;
            BottomAppBar.IsSticky = true;
        }
    }

    void InitPage(object parameters)
    {
        // Every non-back navigation replaces the view model, so handlers and messages are attached
        // to the new instance.
        this.DataContext = _vm = new VMMCCP();
        this._vm.RegisterMessage();
        this._vm.PropertyChanged += MCCPPage_PropertyChanged;
        // Must follow the assignment of _vm, since it writes MaxTitleWidth on it.
        SetMaxTitleWidth();
        // Looks for the plan whose id matches RepoMCCP.CyclePlanIdState and stops at the first
        // match.
        if (!string.IsNullOrEmpty(RepoMCCP.CyclePlanIdState) && _vm.MCCPListData != null && _vm.MCCPListData.Count > 0)
        {
            var found = false;

            foreach (var item in _vm.MCCPListData)
            {
                if (item.CyclePlan != null && item.CyclePlan.id == RepoMCCP.CyclePlanIdState)
                {
                    found = true;
                    _vm.CurrentMCCyclePlan = item;
                    if (RepoMCCP.TabState == MCCPTab.Details)
                    {
                        _vm.SelectedMCCPTab = MCCPTab.Details;
                        break;
                    }

                    // Status and Targets are restored only when their sub-view model exists;
                    // otherwise the tab is left as the new view model set it.
                    if (RepoMCCP.TabState == MCCPTab.Status && _vm.VMStatus != null)
                    {
                        _vm.SelectedMCCPTab = MCCPTab.Status;
                        _vm.VMStatus.IsTeamActivityOn = RepoMCCP.IsTeamActivityOn;
                        break;
                    }

                    if (RepoMCCP.TabState == MCCPTab.Targets && _vm.VMTargets != null)
                    {
                        _vm.SelectedMCCPTab = MCCPTab.Targets;
                        _vm.VMTargets.IsTeamActivityOn = RepoMCCP.IsTeamActivityOn;
                        break;
                    }

                    // The plan matched but its saved tab could not be restored: the search still
                    // ends here.
                    break;
                }
            }

            // No plan matched, so the page falls back to the Details tab.
            if (!found && _vm.SelectedMCCPTab != MCCPTab.Details)
            {
                _vm.SelectedMCCPTab = MCCPTab.Details;
            }
        }

        if (_vm != null && _vm.VMTargets != null)
        {
            // A MCCPTargetTabState in a dictionary parameter wins over the static copy; a value
            // stored under that key with another type turns into null, and then nothing is
            // restored.
            var mccpTargetTabState = _savedTargetTabState;
            if (parameters is Dictionary<string, object> navState &&
                navState.TryGetValue("MCCPTargetTabState", out var myState))
            {
                mccpTargetTabState = myState as MCCPTargetTabState;
            }

            if (mccpTargetTabState != null)
            {
                _vm.VMTargets.TargetState = mccpTargetTabState;
                if (mccpTargetTabState.ProductsGroupedColumns != null)
                {
                    _vm.VMTargets.ProductsGroupedColumns = mccpTargetTabState.ProductsGroupedColumns;
                }

                if (mccpTargetTabState.ChannelGroupedColumns != null)
                {
                    _vm.VMTargets.ChannelGroupedColumns = mccpTargetTabState.ChannelGroupedColumns;
                }
            }
        }

        // Runs last, after any saved target state has been applied to VMTargets.
        ctrlTargets.BuildListView();
    }

    public double TargetsTabHeight => ctrlTargets.ActualHeight;

    void SetMaxTitleWidth()
    {
        const double bufferWidth = 120;
        const double sunriseBarMaxWidth = 300;
        const double saveCloseWidth = 150;
        const double moreButtonWidth = 50;
        // Reserves 620 units for the other header parts; for example, a window 1920 wide leaves
        // 1920 − 300 − 120 − 150 − 50 = 1300 for the title, and a window narrower than 620 yields
        // a negative width.
        _vm.MaxTitleWidth = App.Window.Bounds.Width - sunriseBarMaxWidth - bufferWidth - saveCloseWidth - moreButtonWidth;
    }

    void View_Click(object sender, ItemClickEventArgs e)
    {
        if (_vm != null)
        {
            // A clicked item that is not a VMMCCyclePlan sets the current plan to null.
            _vm.CurrentMCCyclePlan = e.ClickedItem as VMMCCyclePlan;
            _vm.IsViewFlyoutOpen = false;
        }
    }

    void MCCPPage_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (_vm == null)
        {
            return;
        }

        if (e.PropertyName == nameof(VMMCCP.SelectedMCCPTab))
        {
            // The timeline is refreshed on every tab change, and each tab then maps to the visual
            // state named after its section; any other tab value changes no state.
            this.timelineControl.RefreshTimeline();
            switch (_vm.SelectedMCCPTab)
            {
                case MCCPTab.Details:
                    VisualStateManager.GoToState(this, nameof(MCCPDetails), true);
                    break;

                case MCCPTab.Status:
                    VisualStateManager.GoToState(this, nameof(MCCPStatus), true);
                    break;

                case MCCPTab.Targets:
                    VisualStateManager.GoToState(this, nameof(MCCPTargets), true);
                    break;
            }
        }
    }

    void Page_Loaded(object sender, RoutedEventArgs e)
    {
        if (BottomAppBar != null)
        {
            // Attached on load and removed on unload, so repeated loads do not stack handlers.
            BottomAppBar.Closing += BottomAppBar_Closing;
        }

        _pageLoaded = true;
    }

    void Page_Unloaded(object sender, RoutedEventArgs e)
    {
        if (BottomAppBar != null)
        {
            BottomAppBar.Closing -= BottomAppBar_Closing;
        }
    }

    void BottomAppBar_Closing(object sender, object e)
    {
        // Reopens the bar whenever it starts closing, so it stays open while the page is loaded.
        OpenBottomAppBar();
    }
}
