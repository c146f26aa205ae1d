/*
 * Drives the copy to call cycle panel: on construction it builds twelve weekly cycle entries, each
 * with the number of scheduler cycle items falling in that week, and the user picks one. Done
 * hides this panel, shows the call cycles view and asks the scheduler to copy into the chosen
 * cycle, while Back returns to the call cycles menu. All scheduler access goes through the flyout
 * manager passed in.
 */
using System;
using SeltaVo.Settings;
using System.Collections.ObjectModel;
using SeltaVo.Model.MySchedule;
using Tortenex.CrmDesktop.ViewModels.MySchedule;

namespace SeltaVo.ViewModel.MySchedule
{
    public class VMCopyToCallCycle : TortenexObservableObject
    {
        #region Fields
        private readonly ICallCycleFlyoutManager _callCycleFlyoutManager;
        private CallCycleModel _selectedCallCycle;
        private ObservableCollection<CallCycleModel> _callCycles = new ObservableCollection<CallCycleModel>();
        #endregion Fields

        #region Constructor/Destroyer
        public VMCopyToCallCycle(ICallCycleFlyoutManager callCycleFlyoutManager)
        {
            _callCycleFlyoutManager = callCycleFlyoutManager;
            CopyToCallCycleCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(ExecuteCopyToCallCycleCommand, CanExecuteCopyToCallCycleCommand);
            BackCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(ExecuteBackCommand, CanExecuteBackCommand);
            // Needs _callCycleFlyoutManager already assigned, since loading reads the scheduler's
            // DataCycle.
            LoadCallCycleList();
        }
        #endregion Constructor/Destroyer

        #region Public Properties
        public ObservableCollection<CallCycleModel> CallCycles
        {
            get { return _callCycles; }
            set
            {
                // Reference comparison: assigning the same collection raises no change
                // notification.
                if (_callCycles != value)
                {
                    _callCycles = value;
                    RaisePropertyChanged(nameof(CallCycles));
                }
            }
        }

        public CallCycleModel SelectedCallCycle
        {
            get { return _selectedCallCycle; }
            set
            {
                if (_selectedCallCycle != value)
                {
                    _selectedCallCycle = value;
                    RaisePropertyChanged(nameof(SelectedCallCycle));
                    // Done depends on a selection, so its enabled state is re-evaluated whenever
                    // the selection changes.
                    CopyToCallCycleCommand.NotifyCanExecuteChanged();
                }
            }
        }

        public string CopyToCallCycleViewHeader { get { return SchedulerInfo.LABEL_COPY_TO_CYCLE; } }
        public string BackButtonLabel { get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_BACK, MessageCatalogConstants.MSG_CAT_COMMON, "Back"); } }
        public string DoneButtonLabel { get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DONE, MessageCatalogConstants.MSG_CAT_COMMON, "Done"); } }
        public CommunityToolkit.Mvvm.Input.RelayCommand CopyToCallCycleCommand { get; private set; }
        public CommunityToolkit.Mvvm.Input.RelayCommand BackCommand { get; private set; }
        #endregion Public Properties

        #region Private Methods
        private void LoadCallCycleList()
        {
            // One counter per cycle week 0 to 11; indexes outside that range are dropped, so an
            // item with index 12 or -1 is not counted. For items with indexes 0, 0 and 3, counts
            // become 2 at slot 0 and 1 at slot 3.
            int[] arrCycleCount = new int[12];

            foreach (VMCalendarItem data in _callCycleFlyoutManager.VMSchedular.DataCycle)
            {
                var calCyclekWeek = SchedulerInfo.GetCycleWeekIndex(data.CurrentDate);

                if (calCyclekWeek >= 0 && calCyclekWeek <= 11)
                {
                    arrCycleCount[calCyclekWeek] += 1;
                }
            }

            DateTime baseDate = SchedulerInfo.BaseCycleDate;

            for (int index = 0; index < 12; index++)
            {
                CallCycles.Add(new CallCycleModel(index, arrCycleCount[index], baseDate));
                // Each entry starts one week after the previous: entry 2 starts at BaseCycleDate
                // plus 14 days.
                baseDate = baseDate.AddDays(7);
            }

            RaisePropertyChanged(nameof(CallCycles));
        }

        private bool CanExecuteCopyToCallCycleCommand()
        {
            // Data availability is only read when the command is re-queried, which here happens on
            // a selection change.
            return SelectedCallCycle != null && _callCycleFlyoutManager.VMSchedular.IsDataAvailableInWeekView;
        }

        private void ExecuteCopyToCallCycleCommand()
        {
            // The panel is hidden and the call cycles view shown before the copy call runs.
            _callCycleFlyoutManager.HideCopyToCallCyleView();
            _callCycleFlyoutManager.VMSchedular.IsCallCyclesVisible = true;
            _callCycleFlyoutManager.VMSchedular.CopyToCallCycle(SelectedCallCycle);
        }

        private bool CanExecuteBackCommand()
        {
            return true;
        }

        private void ExecuteBackCommand()
        {
            _callCycleFlyoutManager.ShowCallCyclesMenu();
        }
        #endregion Private Methods
    }
}
