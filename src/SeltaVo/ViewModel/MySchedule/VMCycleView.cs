/*
 * Backs the call cycle view: it builds twelve weekly cycle entries from the scheduler's cycle
 * items, selects the first, and keeps SelectedCallCycle and SelectedCallCycleIndex in step with
 * each other. Choosing a cycle by either property also closes the selection flyout. The side bar
 * visibility is taken from whether the scheduler shows the logged-in user, once, at construction.
 */
using System;
using System.Collections.ObjectModel;
using SeltaVo.Settings;
using SeltaVo.Model.MySchedule;

namespace SeltaVo.ViewModel.MySchedule
{
    public class VMCycleView : TortenexObservableObject
    {

        #region Constructor/Destroyer
        public VMCycleView(VMScheduler vmScheduler)
        {
            // Assigned before loading, since LoadCallCycleList reads VMScheduler.DataCycle.
            this.VMScheduler = vmScheduler;
            IsSideBarVisible = vmScheduler.IsLastSelectedSameAsLoginUser;
            LoadCallCycleList();
        }
        #endregion Constructor/Destroyer
        #region Public Properties

        // ViewModel of the Parent
        public VMScheduler VMScheduler
        {
            get;
            private set;
        }

        private bool _isSideBarVisible = true;
        public bool IsSideBarVisible
        {
            get { return _isSideBarVisible; }
            set { SetProperty(ref _isSideBarVisible, value, nameof(IsSideBarVisible)); }
        }

        private bool _isCycleViewSelectionFlyoutVisible;
        public bool IsCycleViewSelectionFlyoutVisible
        {
            get { return _isCycleViewSelectionFlyoutVisible; }
            set { SetProperty(ref _isCycleViewSelectionFlyoutVisible, value, nameof(IsCycleViewSelectionFlyoutVisible)); }
        }

        private CallCycleModel _selectedCallCycle;
        public CallCycleModel SelectedCallCycle
        {
            get
            {
                return _selectedCallCycle;
            }
            set
            {
                IsCycleViewSelectionFlyoutVisible = false;
                // value must not be null, since its Index is read here. Setting the index
                // re-enters this setter with CallCycles[index]; that inner call finds the index
                // unchanged and stops, so the loop ends after one round.
                SelectedCallCycleIndex = value.Index;
                SetProperty(ref _selectedCallCycle, value, nameof(SelectedCallCycle));
            }
        }
        
        public ObservableCollection<CallCycleModel> CallCycles { get; set; } = new ObservableCollection<CallCycleModel>();

        private int _selectedCallCycleIndex;
        public int SelectedCallCycleIndex
        {
            get
            {
                return _selectedCallCycleIndex;
            }
            set
            {
                if (SetProperty(ref _selectedCallCycleIndex, value, nameof(SelectedCallCycleIndex)))
                {
                    // Value must lie within the range LoadCallCycleList fills, 0 to 11; the
                    // collection indexer throws otherwise.
                    SelectedCallCycle = CallCycles[value];
                }
            }
        }
        #endregion Public Properties

        #region Private Methods
        private void LoadCallCycleList()
        {
            int[] arrCycleCount = new int[12];

            foreach (VMCalendarItem data in this.VMScheduler.DataCycle)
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
                baseDate = baseDate.AddDays(7);
            }

            // With the index field still 0, this sets the selection without re-entering through
            // the index setter.
            SelectedCallCycle = CallCycles[0];
        }
        #endregion Private Methods
    }
}
