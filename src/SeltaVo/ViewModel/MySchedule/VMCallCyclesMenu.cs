/*
 * Backs the call cycles menu with three commands: copy the shown week into a call cycle, apply a
 * call cycle, and open the call cycles view. Each command hands off to the flyout manager, and the
 * first two are enabled only in week view, for the logged-in user's own calendar and with create
 * rights. It listens to the scheduler's PropertyChanged from construction until Cleanup, and
 * re-queries both guarded commands only when IsWeekViewMode changes.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using SeltaVo.Settings;
using SeltaVo.Model;
using SeltaVo.Common;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;

namespace SeltaVo.ViewModel.MySchedule
{
    public class VMCallCyclesMenu : TortenexObservableObject
    {
        #region Fields
        private readonly ICallCycleFlyoutManager _callCycleFlyoutManager;
        /// <summary>
        /// Resolved through the service locator when the object is created, before the constructor
        /// body runs, so the locator must already be set up.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        #endregion Fields

        #region Constructor/Destroyer
        public VMCallCyclesMenu(ICallCycleFlyoutManager callCycleFlyoutManager)
        {
            _callCycleFlyoutManager = callCycleFlyoutManager;
            // This subscription keeps the menu reachable from the scheduler until Cleanup removes
            // it.
            _callCycleFlyoutManager.VMSchedular.PropertyChanged += VMScheduler_PropertyChanged;
            ShowCopyToCallCycleViewCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(ExecuteShowCopyToCallCycleViewCommand, CanExecuteShowCopyToCallCycleViewCommand);
            ShowApplyCallCycleViewCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(ExecuteShowApplyCallCycleViewCommand, CanShowApplyCallCycleViewCommand);
            ShowCallCycleViewCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(ExecuteShowCallCycleViewCommand);
        }
        #endregion Constructor/Destroyer

        #region Public Properties
        public bool IsWeekViewMode { get { return _callCycleFlyoutManager.VMSchedular.IsWeekViewMode; } }
        public string CopyToCallCycleButtonLabel { get { return SchedulerInfo.LABEL_COPY_TO_CYCLE; } }
        public string ApplyCallCycleButtonLabel { get { return SchedulerInfo.LABEL_APPLY_CALL_CYCLE; } }
        public string GoToCallCyclesButtonLabel { get { return SchedulerInfo.LABEL_VIEW_CALL_CYCLES; } }
        public CommunityToolkit.Mvvm.Input.RelayCommand ShowCopyToCallCycleViewCommand { get; private set; }
        public CommunityToolkit.Mvvm.Input.RelayCommand ShowApplyCallCycleViewCommand { get; private set; }
        public CommunityToolkit.Mvvm.Input.RelayCommand ShowCallCycleViewCommand { get; private set; }
        #endregion Public Properties

        #region Private Methods
        private bool CanExecuteShowCopyToCallCycleViewCommand()
        {
            return IsWeekViewMode && IsCopyToCallCycleViewButtonEnabled();
        }

        /// <summary>
        /// Every condition must hold: the copy setting flag, a saved Week view mode, data in the
        /// current week, create rights on call_cycle_entry__v, and the calendar showing the
        /// logged-in user.
        /// </summary>
        private bool IsCopyToCallCycleViewButtonEnabled()
        {
            var isDataAvailable = _callCycleFlyoutManager.VMSchedular.IsDataAvailableInWeekView;
            return SchedulerInfo.enable_copy_to_call_cycle_button__v
                && SchedulerInfo.SaveViewMode.Equals(CalendarViewType.Week)
                && isDataAvailable && CanCreateCallCycleEntryObj
                &&_callCycleFlyoutManager.VMSchedular.IsLastSelectedSameAsLoginUser;
        }

        public bool CanCreateCallCycleEntryObj
        {
            get
            {
                return _metadataProvider.CanCreate("call_cycle_entry__v", true);
            }
        }

        public bool CanCreateCalls
        {
            get
            {
                return SchedulerInfo.GetOperations(EnumCalendarDataType.call2__v, EnumOperationType.Add);
            }
        }

        private void ExecuteShowCopyToCallCycleViewCommand()
        {
            _callCycleFlyoutManager.ShowCopyToCallCyleView();
        }

        private bool CanShowApplyCallCycleViewCommand()
        {
            // Unlike copy, applying needs no data in the week, only week view, add rights on calls
            // and the logged-in user's own calendar.
            return IsWeekViewMode && CanCreateCalls && _callCycleFlyoutManager.VMSchedular.IsLastSelectedSameAsLoginUser;
        }

        private void ExecuteShowApplyCallCycleViewCommand()
        {
            _callCycleFlyoutManager.ShowApplyCallCycleView();
        }

        private void ExecuteShowCallCycleViewCommand()
        {
            // The call cycles view is shown first, then the menu flyout is closed.
            _callCycleFlyoutManager.VMSchedular.IsCallCyclesVisible = true;
            _callCycleFlyoutManager.HideCallCyclesMenu();
        }

        private void VMScheduler_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only this property name triggers a re-check; changes to the other inputs of
            // CanExecute, such as data availability or the selected user, do not refresh the
            // commands here.
            if (e.PropertyName == "IsWeekViewMode")
            {
                RaisePropertyChanged(nameof(IsWeekViewMode));
                ShowApplyCallCycleViewCommand.NotifyCanExecuteChanged();
                ShowCopyToCallCycleViewCommand.NotifyCanExecuteChanged();
            }
        }

        public override void Cleanup()
        {
            // Skips unsubscribing when the manager no longer holds a scheduler.
            if (_callCycleFlyoutManager.VMSchedular != null)
            {
                _callCycleFlyoutManager.VMSchedular.PropertyChanged -= VMScheduler_PropertyChanged;
            }

            base.Cleanup();
        }
        #endregion Private Methods
    }
}
