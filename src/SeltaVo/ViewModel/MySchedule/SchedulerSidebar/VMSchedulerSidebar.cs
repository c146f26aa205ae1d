/*
 * Chooses which scheduler sidebar pane, accounts or calendars, is visible, and remembers the last
 * choice across instances. The constructor takes both child view models from the parent scheduler,
 * so visibility changes made here are seen wherever the parent's instances are used. Static state
 * decides the first pane: the first sidebar ever built opens on accounts, and later ones reopen
 * the last pane shown.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Windows.Input;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.MySchedule.SchedulerSidebar;

public partial class VMSchedulerSidebar : VMBase
{

    public enum SchedulerSidebarTab
    {
        None,
        Accounts,
        Calendars
    }
    /// <summary>
    /// Static, so it is shared by all instances and is cleared by the first constructor that runs.
    /// </summary>
    public static bool IsFirstTime = true;

    /// <summary>
    /// Each Show method rewrites this, so a new sidebar can reopen the pane that the previous one
    /// last showed.
    /// </summary>
    public static SchedulerSidebarTab LastSelectedTab = SchedulerSidebarTab.Accounts;

    [ObservableProperty]
    private SchedulerSidebarTab _selectedTab;

    public VMSchedulerSidebarAccounts SidebarAccountsVm { get; }
    public VMSchedulerSidebarCalendars SidebarCalendarsVm { get; }

    public bool IsSchedulerSidebar => true;

    public ICommand ShowAccountsViewCommand { get; }
    public ICommand ShowCalendarsViewCommand { get; }

    public VMScheduler VMScheduler { get; }

    /// <summary>
    /// Visibility is not stored here; it passes through to the shared calendars child view model.
    /// </summary>
    public bool IsCalendarsViewVisible
    {
        get => this.SidebarCalendarsVm.IsCalendarsViewVisible;
        set
        {
            if (this.SidebarCalendarsVm.IsCalendarsViewVisible != value)
            {
                this.SidebarCalendarsVm.IsCalendarsViewVisible = value;
            }
        }
    }

    public bool IsAccountsViewVisible
    {
        get => this.SidebarAccountsVm.IsAccountsViewVisible;
        set
        {
            if (this.SidebarAccountsVm.IsAccountsViewVisible != value)
            {
                this.SidebarAccountsVm.IsAccountsViewVisible = value;
            }
        }
    }


    public VMSchedulerSidebar(VMScheduler parentVM)
    {
        VMScheduler = parentVM;

        // These are the parent's own instances, not copies.
        this.SidebarAccountsVm = VMScheduler.SideBarAccountsVM;
        this.SidebarCalendarsVm = VMScheduler.SideBarCalendarsVM;

        this.ShowAccountsViewCommand = new RelayCommand(this.ShowAccountsView);
        this.ShowCalendarsViewCommand = new RelayCommand(this.ShowCalendarsView);


        if (IsFirstTime)
        {
            this._selectedTab = SchedulerSidebarTab.Accounts;
            IsFirstTime = false;
        }
        else
        {
            this._selectedTab = LastSelectedTab;
        }

        // The chosen pane is applied through the Show methods, which also write LastSelectedTab
        // back.
        this.ShowSelectedTab(this._selectedTab);

    }

    private void ShowSelectedTab(SchedulerSidebarTab selectedTab)
    {
        switch (selectedTab)
        {
            case SchedulerSidebarTab.Accounts:
                ShowAccountsView();
                break;
            case SchedulerSidebarTab.Calendars:
                ShowCalendarsView();
                break;
            // None falls back to accounts, so one pane is always visible.
            default:
                ShowAccountsView();
                break;
        }
    }

    public void ShowAccountsView()
    {
        // Both flags are set on every call, so the two panes stay mutually exclusive.
        this.IsAccountsViewVisible = true;
        this.IsCalendarsViewVisible = false;
        LastSelectedTab = SchedulerSidebarTab.Accounts;
    }

    public void ShowCalendarsView()
    {
        this.IsAccountsViewVisible = false;
        this.IsCalendarsViewVisible = true;
        LastSelectedTab = SchedulerSidebarTab.Calendars;
    }
}
