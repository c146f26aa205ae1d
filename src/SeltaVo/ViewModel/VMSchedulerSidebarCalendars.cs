/*
 * View model for the scheduler sidebar's calendar list. It exposes three groups as CalendarItem
 * collections: the signed-in user's CRM calendar, other team members, and Outlook calendars. Each
 * item's selection is taken from the shared VMScheduler.SelectedCalendarIds, and selection changes
 * are forwarded to the parent VmScheduler. The constructor subscribes to the Outlook state
 * service's status and syncing streams. Each status change rebuilds the Outlook list and raises
 * change notifications for the derived Outlook flags, which do not raise their own. Dispose
 * releases the subscriptions.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.Core;
using MelneDor.Common.Applications.Interfaces.Core.Auth;
using MelneDor.Common.Applications.Services;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.ViewModel.MySchedule;

namespace SeltaVo.ViewModel
{
    public partial class VMSchedulerSidebarCalendars : VMBase
    {
        private readonly IOutlookStateService _outlookStateService;
        private readonly IMSAuthProvider _msAuthProvider;
        /// <summary>
        /// Subscription handles kept only so that Dispose can end them.
        /// </summary>
        private readonly IDisposable _statusSubscription;
        private readonly IDisposable _isSyncingSubscription;
        private readonly IDisposable? _msAuthSubscription;

        private bool _isCalendarsViewVisible = false;

        public ObservableCollection<CalendarItem> CrmCalendars { get; } = new ObservableCollection<CalendarItem>();
        public ObservableCollection<CalendarItem> OutlookCalendars { get; } = new ObservableCollection<CalendarItem>();
        public ObservableCollection<CalendarItem> TeamMembers { get; } = new ObservableCollection<CalendarItem>();
        /// <summary>
        /// These flags derive from OutlookStatus and raise no notifications of their own; NotifyUI
        /// raises them.
        /// </summary>
        public bool IsInitialSigninAllowed => OutlookStatus == OutlookAuthState.NotAuthenticated;
        public bool IsOutlookTokenExpired
        {
            // Reading this has a side effect. When the token is expired, every selected Outlook
            // calendar is reloaded with the selection flag false. NotifyUI raises this property,
            // so a bound view re-reads it and triggers this after each status change.
            get
            {
                var isTokenExpired = OutlookStatus == OutlookAuthState.TokenExpired;

                if (isTokenExpired) {
                    RemoveOutlookCalendarEvents();
                }

                return isTokenExpired;
            }
        }

        public bool IsOutlookRefreshRequired => OutlookStatus == OutlookAuthState.AuthenticatedPendingSync;
        public bool IsOutlookActive => OutlookStatus == OutlookAuthState.Active;
        /// <summary>
        /// Badges appear only when the Outlook calendar option is allowed for the user.
        /// </summary>
        public bool ShowWarningBadge => OutlookStatus == OutlookAuthState.TokenExpired && IsAllowedOutlookCalendar;
        public bool ShowRefreshBadge => OutlookStatus == OutlookAuthState.AuthenticatedPendingSync && IsAllowedOutlookCalendar;

        /// <summary>
        /// The generated IsSyncing property is kept in step with the service's IsSyncingObservable.
        /// </summary>
        [ObservableProperty]
        private bool _isSyncing;

        public OutlookAuthState OutlookStatus => _outlookStateService.Status;
        public string MyCalendarsLabel => SchedulerInfo.LABEL_MY_CALENDARS;
        public string CrmCalendarsLabel => SchedulerInfo.LABEL_CRM_CALENDARS;
        public string TeamCalendarsLabel => SchedulerInfo.LABEL_MY_TEAM;
        public string OutlookCalendarsLabel => SchedulerInfo.LABEL_MICROSOFT_OUTLOOK;
        public string SignInLabel => SchedulerInfo.LABEL_SIGN_IN;
        public string TokenExpiredMessageText => SchedulerInfo.LABEL_UPDATE_MICROSOFT_CREDENTIALS;
        public string RefreshMessageText => SchedulerInfo.LABEL_REFRESH_TO_VIEW_MICROSOFT_OUTLOOK;
        public string RefreshButtonLabel => SchedulerInfo.LABEL_REFRESH;
        public string SignInButtonLabel => SchedulerInfo.LABEL_SIGN_IN;

        public VMScheduler VmScheduler { get; }
        /// <summary>
        /// Set once in the constructor, and raises no change notification when assigned.
        /// </summary>
        public bool IsAllowedOutlookCalendar { get; set; }
        public bool IsCalendarsViewVisible
        {
            get { return _isCalendarsViewVisible; }
            set { SetProperty(ref _isCalendarsViewVisible, value); }
        }

        public bool IsOutlookSectionVisible
        {
            // Example: allowed and TokenExpired with no calendars gives true, so the warning can
            // still show. Allowed and Active with no calendars gives false.
            get
            {
                if (!IsAllowedOutlookCalendar)
                {
                    return false;
                }

                //If Outlook is active but no calendars then hide the section
                if (IsOutlookActive && !OutlookCalendars.Any())
                {
                    return false;
                }

                return true;
            }
        }

        public VMSchedulerSidebarCalendars(VMScheduler parentVM)
        {
            VmScheduler = parentVM;
            _outlookStateService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IOutlookStateService>();

            // OnOutlookStateChanged runs for each status value the service publishes.
            _statusSubscription = _outlookStateService.StatusObservable
                .Subscribe(OnOutlookStateChanged);
            _isSyncingSubscription = _outlookStateService.IsSyncingObservable
                .Subscribe(isSyncing => IsSyncing = isSyncing);

            _msAuthProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMSAuthProvider>();
            // Set before LoadData so that the NotifyUI call at its end reports visibility using
            // the final value.
            IsAllowedOutlookCalendar = VaultLogInVM.IsAllowedOutlookCalendar();

            LoadData();

            CheckIfTokenExpired();
        }

        // Check if token is expired if user is already logged in to Microsoft Graph
        private async Task CheckIfTokenExpired()
        {
            var authService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IAuthService>();
            var authenticated = await authService.EnsureAuthenticated(false);
            if (!authenticated)
                return;

            var msAuthService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMSIntegrationAuthService>();
            await msAuthService.IsUserMSGraphAuthenticated();
        }

        /// <summary>
        /// The Outlook list is filled only in the Active state. Any other status leaves it empty.
        /// </summary>
        private void OnOutlookStateChanged(OutlookAuthState status)
        {
            OutlookCalendars.Clear();

            if (status == OutlookAuthState.Active)
            {
                foreach (var outlookCalendar in VmScheduler.OutlookCalendars)
                {
                    OutlookCalendars.Add(MapToCalendarItem(outlookCalendar.title__v, outlookCalendar.id, CalendarType.Outlook));
                }
            }

            NotifyUI();
        }

        /// <summary>
        /// Walks the static VMScheduler.SelectedCalendarIds and reloads only entries whose type is
        /// Outlook.
        /// </summary>
        private void RemoveOutlookCalendarEvents()
        {
            foreach (var selectedCalendarIds in VMScheduler.SelectedCalendarIds)
            {
                var type = selectedCalendarIds.Value;

                if (type != CalendarType.Outlook)
                {
                    continue;
                }

                var id = selectedCalendarIds.Key;

                VmScheduler?.LoadCalendarItems(id, false, type);
            }
        }

        [RelayCommand]
        private async Task OutlookSignIn()
        {
            var sessionProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<SessionContextProvider>();
            // Starts the Microsoft sign-in for the Outlook product, using the auth server URL from
            // the current session context.
            await CommonServiceLocator.ServiceLocator.Current.GetInstance<IMSIntegrationAuthService>().LaunchMSIntegrationServiceAuthAsync(sessionProvider.AuthContext.MSAuthServerUrl, MSIntegrationProduct.OUTLOOK);
        }

        [RelayCommand]
        private async Task RefreshOutlook()
        {
            // Sets the static flag before the refresh is awaited.
            VMScheduler.DoNotRebuildMyScheduleView = true;

            await _outlookStateService.RefreshOutlookAsync();
        }

        public void CalendarSelectionChangedCommand(CalendarItem calendarItem)
        {
            // Passes the item's id, its new selection state and its calendar type to the parent
            // scheduler.
            VmScheduler.LoadCalendarItems(calendarItem.Id, calendarItem.IsSelected, calendarItem.Type);
        }

        private void LoadData()
        {
            var userInfo = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>()?.GetUserInfo();

            // Without user info, every list keeps its previous contents and no notifications are
            // raised.
            if (userInfo == null)
            {
                return;
            }

            CrmCalendars.Clear();
            CrmCalendars.Add(MapToCalendarItem(userInfo.userFullName, userInfo.userId, CalendarType.Crm));

            TeamMembers.Clear();
            // Excludes the signed-in user by id, because that calendar is already in the CRM
            // group.
            foreach (var emp in VmScheduler.EmployeeViews.Where(employee => userInfo.userId != employee.id))
            {
                TeamMembers.Add(MapToCalendarItem(emp.Name, emp.id, CalendarType.Team));
            }

            OutlookCalendars.Clear();

            if (OutlookStatus == OutlookAuthState.Active)
            {
                foreach (var outlookCalendar in VmScheduler.OutlookCalendars)
                {
                    OutlookCalendars.Add(MapToCalendarItem(outlookCalendar.title__v, outlookCalendar.id, CalendarType.Outlook));
                }
            }

            NotifyUI();
        }

        private CalendarItem MapToCalendarItem(string name, string id, CalendarType type)
        {
            // Selection is restored from the shared dictionary by id alone, so rebuilt items keep
            // the user's earlier choices.
            var selected = VMScheduler.SelectedCalendarIds.ContainsKey(id);

            return new CalendarItem(this)
            {
                Type = type,
                Name = name,
                Id = id,
                IsSelected = selected
            };
        }

        /// <summary>
        /// Raises change notifications for every computed Outlook property, because none of them
        /// notify on their own.
        /// </summary>
        private void NotifyUI()
        {
            OnPropertyChanged(nameof(IsInitialSigninAllowed));
            OnPropertyChanged(nameof(IsOutlookTokenExpired));
            OnPropertyChanged(nameof(IsOutlookRefreshRequired));
            OnPropertyChanged(nameof(IsOutlookActive));
            OnPropertyChanged(nameof(ShowWarningBadge));
            OnPropertyChanged(nameof(ShowRefreshBadge));
            OnPropertyChanged(nameof(IsOutlookSectionVisible));
        }

        /// <summary>
        /// The null-conditional calls skip any subscription that was never created.
        /// </summary>
        public void Dispose()
        {
            _msAuthSubscription?.Dispose();
            _statusSubscription?.Dispose();
            _isSyncingSubscription?.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
