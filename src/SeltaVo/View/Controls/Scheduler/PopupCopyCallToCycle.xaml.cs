/*
 * Shows a flyout listing twelve cycle weeks, each labeled with its title and how many entries of
 * the scheduler's DataCycle fall in it, and lets the user pick one. Pressing OK hides the flyout
 * and calls the supplied handler with this control as sender, which can then read
 * SelectedWeekIndex and SelectedWeekEntryCount.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System;
using System.Collections.ObjectModel;
using SeltaVo.Repository;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MySchedule;

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class PopupCopyCallToCycle : UserControl
    {
        private VMScheduler data;
        public VMScheduler Data
        {
            get { return data; }
        }

        public int SelectedWeekIndex
        {
            get 
            {
                return cbCycleWeek.SelectedIndex;
            }
        }

        public int SelectedWeekEntryCount
        {
            get
            {
                // Counts are indexed by combo box position, since the list is built in week order
                // from 0 to 11.
                return aryCount[this.SelectedWeekIndex];
            }
        }

        private int[] aryCount = new int[12];

        ObservableCollection<MyKeyValue> listCycleWeeks = new ObservableCollection<MyKeyValue>();

        private Flyout parentFlyout;
        public PopupCopyCallToCycle(VMScheduler data, Flyout parentFlyout, RoutedEventHandler action)
        {
            this.data = data;
            this.parentFlyout = parentFlyout;
            this.DataContext = this.data;
            InitializeComponent();
            // The handler gets this control as sender, not the button, so it can read the selected
            // week.
            btnOK.Click += (s, e) => { parentFlyout.Hide(); action(this, e); };
        }

        private void BuildCycleWeekList()
        {
            listCycleWeeks.Clear();
            // Counts are reset first because Loaded can rebuild the list more than once.
            Array.Clear(aryCount, 0, aryCount.Length);
            foreach (var item in data.DataCycle)
            {
                int index = SchedulerInfo.GetCycleWeekIndex(item.CurrentDate);
                // Dates whose week index falls outside 0 to 11 are not counted.
                if (index >= 0 && index <= 11)
                {
                    aryCount[index]++;
                }
            }
            DateTime date = SchedulerInfo.BaseCycleDate;
            for (int i = 0; i < 12; i++)
            {
                // Each label adds its count, e.g. three entries in week 2 give that week's title
                // plus " (3)"; each later week's title comes from a date seven days on.
                listCycleWeeks.Add(new MyKeyValue(i.ToString(), 
                    SchedulerInfo.GetCycleWeekTitle(date) + string.Format(" ({0})", aryCount[i])));
                date = date.AddDays(7);
            }
        }

        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            labelTitle.Text = SchedulerInfo.LABEL_COPY_TO_CYCLE;
            btnOK.Content = SchedulerInfo.LABEL_OK;
            BuildCycleWeekList();
            cbCycleWeek.ItemsSource = listCycleWeeks;
            // The first week is preselected, so SelectedWeekIndex starts at 0.
            cbCycleWeek.SelectedIndex = 0;
        }
    }
}
