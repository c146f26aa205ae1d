/*
 * Loads the schedule's call-cycle items into a picker for applying call cycles. GetData places the
 * items on the 84 days from SchedulerInfo.BaseCycleDate and drops days without data. It then
 * builds lookup rows in _mainData: one per day, only when asked, and one per non-empty week.
 * CallCycleData exposes those rows, and selecting one enables ApplyCommand. Applying hides the
 * flyout and passes the selected cycle to the scheduler; ApplyCallCycleDayData instead applies the
 * selected single day to a given date.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using ReactiveUI;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.ViewModels;
using SeltaVo.View.Controls;

namespace SeltaVo.ViewModel.MySchedule
{
    public class VMApplyCallCycle : TortenexObservableObject
    {
        public VMScheduler VMScheduler { get; set; }
        /// <summary>
        /// Holds the rows shown by CallCycleData: DataLookup for everything GetData built, and
        /// FilteredResult, which takes precedence only when non-empty.
        /// </summary>
        private MainData _mainData = new MainData();
        private GenLookupData _selectedCallCycleData = null;
        private readonly ICallCycleFlyoutManager _callCycleFlyoutManager;
        private DayViewData _selectedCallCycleDay = null;

        public VMApplyCallCycle(ICallCycleFlyoutManager callCycleFlyoutManager)
        {
            _callCycleFlyoutManager = callCycleFlyoutManager;
            VMScheduler = callCycleFlyoutManager.VMSchedular;
            BackCommand = new RelayCommand(ExecuteBackCommand, CanExecuteBackCommand);
            ApplyCommand = new RelayCommand(ExecuteApplyCommand, CanExecuteApplyCommand);
            GetData(true);
            RaisePropertyChanged("CallCycleData");
        }

        /// <summary>
        /// Leaves the commands, the flyout manager and VMScheduler null, so only data loading works
        /// through this constructor.
        /// </summary>
        public VMApplyCallCycle()
        {
            GetData(true);
            RaisePropertyChanged("CallCycleData");
        }

        /// <summary>
        /// Passes false, so this returns DataLookup whenever FilteredResult is empty; after GetData
        /// clears both, that is the freshly built rows.
        /// </summary>
        public ObservableCollection<GenLookupData> CallCycleData => GetFilteredData(false);

        public GenLookupData SelectedCallCycleData
        {
            get => _selectedCallCycleData;
            set
            {
                _selectedCallCycleData = value;
                // A new cycle choice invalidates any previously chosen day, so the day selection
                // is reset.
                SelectedCallCycleDay = null;
                RaisePropertyChanged("SelectedCallCycleData");
                // Null-conditional because the parameterless constructor never creates
                // ApplyCommand.
                ApplyCommand?.NotifyCanExecuteChanged();
            }
        }

        public DayViewData SelectedCallCycleDay
        {
            get => _selectedCallCycleDay;
            set => this.SetProperty(ref _selectedCallCycleDay, value, "SelectedCallCycleDay");
        }

        public string ApplyButtonLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_APPLY, MessageCatalogConstants.MSG_CAT_COMMON, "Apply");

        public string BackButtonLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_BACK, MessageCatalogConstants.MSG_CAT_COMMON, "Back");

        public string ApplyCycleViewHeader => MessageManager.getMessageCatalogWithDefault("APPLY_CALL_CYCLE", MessageCatalogConstants.MSG_CAT_IPAD, "Apply Call Cycle");

        public RelayCommand ApplyCommand { get; private set; }

        public RelayCommand BackCommand { get; private set; }

        /// <summary>
        /// With onlyIncludeWeekData true, which both constructors pass, no per-day rows are added;
        /// days still feed the week rows.
        /// </summary>
        public void GetData(bool onlyIncludeWeekData)
        {
            ObservableCollection<DayViewData> dayData = new ObservableCollection<DayViewData>();
            _mainData.DataLookup.Clear();
            _mainData.FilteredResult.Clear();

            List<VMCalendarItem> data = new List<VMCalendarItem>();
            MyScheduleCallCycleFunc.AddScheduleItemsToList(data);
            data.Sort();

            dayData.Clear();

            // Creates 84 consecutive days, 12 weeks, with the end date excluded.
            for (DateTime d = SchedulerInfo.BaseCycleDate, end = SchedulerInfo.BaseCycleDate.AddDays(84); d < end; d = d.AddDays(1))
            {
                dayData.Add(new DayViewData(d));
            }

            DayViewData targetDay = null;
            foreach (VMCalendarItem item in data)
            {
                // Items whose date falls outside the 84-day window find no day and are dropped.
                targetDay = DayViewData.FindByDate(dayData, item.CurrentDate.Date);
                if (targetDay != null)
                {
                    targetDay.DayData.Add(item);
                }
            }

            foreach (DayViewData dayViewData in dayData)
            {
                dayViewData.UpdateCycleHeader();
            }

            // Iterates backwards so RemoveAt does not shift indexes still to be visited.
            for (int i = dayData.Count - 1; i >= 0; i--)
            {
                if (!dayData[i].HasData)
                {
                    dayData.RemoveAt(i);
                }
            }

            List<CycleData> weekData = new List<CycleData>();
            // Twelve week buckets, labelled with numbers 1 through 12, match the 84-day window.
            for (int i = 0; i < 12; i++)
            {
                var week = new CycleData { IsWeekData = true };
                week.Name = SchedulerInfo.LABEL_WEEK + " " + (i + 1);
                weekData.Add(week);
            }

            foreach (DayViewData day in dayData)
            {
                var newCycle = new CycleData();
                newCycle.Name = day.LabelDowFullWithCycleNumber;
                newCycle.Add(day);
                newCycle.UpdateInfo();
                if (!onlyIncludeWeekData)
                {
                    GenLookupData newRow = new GenLookupData();
                    newRow.Cycle = newCycle;
                    newRow.Value0.Data = newCycle.Name;
                    newRow.Value0.AlternateSortData = day.SortableDowCycleString;
                    newRow.Value1.Data = newCycle.Description;
                    _mainData.DataLookup.Add(newRow);
                }

                int weekIndex = SchedulerInfo.GetCycleWeekIndex(day.Date);
                // Each kept day is added to a week bucket as well as, optionally, to its own row.
                weekData[weekIndex].Add(day);
            }

            for (int i = 0; i < weekData.Count; i++)
            {
                CycleData week = weekData[i];
                // Weeks with no days produce no row, so the list may hold fewer than 12 week
                // entries.
                if (week.Data.Count == 0)
                {
                    continue;
                }
                week.UpdateInfo();
                GenLookupData newRow = new GenLookupData();
                newRow.Cycle = week;
                newRow.Value0.Data = week.Name;
                // The sort key is "7 " followed by the character whose code is the week index, so
                // week rows order by index among themselves. For example, the third week (i = 2)
                // gets "7 " plus the character with code 2.
                newRow.Value0.AlternateSortData = 7.ToString() + ' ' + (char)i;
                newRow.Value1.Data = week.Description;
                _mainData.DataLookup.Add(newRow);
            }
        }

        /// <summary>
        /// With forcedToFilter true, FilteredResult is returned even when empty. Otherwise it falls
        /// back to DataLookup while FilteredResult is empty.
        /// </summary>
        private ObservableCollection<GenLookupData> GetFilteredData(bool forcedToFilter = false)
        {
            if (forcedToFilter)
            {
                return _mainData.FilteredResult;
            }
            else if (_mainData.FilteredResult.Count > 0)
            {
                return _mainData.FilteredResult;
            }
            else
            {
                return _mainData.DataLookup;
            }
        }

        private void ExecuteCancelCommand()
        {
            _callCycleFlyoutManager.HideApplyCallCycleView();
        }

        private bool CanExecuteApplyCommand()
        {
            return this.SelectedCallCycleData != null;
        }

        private void ExecuteApplyCommand()
        {
            // The flyout is hidden before the cycle is applied. A null date is passed with the
            // selected row, whose Cycle may be a week or a day.
            _callCycleFlyoutManager.HideApplyCallCycleView();

            DateTime? nullDate = null;
            _callCycleFlyoutManager.VMSchedular.ApplyCallCycle(nullDate, SelectedCallCycleData);
        }

        /// <summary>
        /// Requires SelectedCallCycleDay to be set, since its label is read while building the row.
        /// Wraps that one day in a non-week CycleData without calling UpdateInfo, and skips
        /// applying when VMScheduler is null.
        /// </summary>
        public void ApplyCallCycleDayData(DateTime targetDate)
        {
            GenLookupData newRow = new GenLookupData();
            newRow.Cycle = new CycleData { IsWeekData = false, Data = new ObservableCollection<DayViewData> { SelectedCallCycleDay }, Name = SelectedCallCycleDay.LabelDowFullWithCycleNumber };

            if (VMScheduler != null)
            {
                VMScheduler.ApplyCallCycle(targetDate, newRow);
            }
        }

        private bool CanExecuteBackCommand()
        {
            return true;
        }

        private void ExecuteBackCommand()
        {
            _callCycleFlyoutManager.ShowCallCyclesMenu();
        }
    }
}
