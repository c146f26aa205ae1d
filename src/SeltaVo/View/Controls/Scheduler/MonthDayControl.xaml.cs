/*
 * Shows one day cell of a month calendar: the header date, up to MaxVisibleItems item controls,
 * and a "more" label when the day holds more items than that. Callers fill the day with ClearData
 * and AddData, or empty it with ResetDataAndControls, then call RefreshDisplay to bring the item
 * panel in line with the data. Tapping the "more" label opens a MonthDayPopup that works on the
 * same MonthDayHeaderData object. Items the popup takes away therefore also leave this cell's
 * list, and when the popup closes they are passed on to the MonthControl parent.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Views.Features;
using SeltaVo.View.MySchedule;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.MySchedule;

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class MonthDayControl : UserControl
    {
        public MonthControl ParentView { get; set; }
        public StackPanel ContainerPanel { get; set; }
        public StackPanel ItemPanel => panelItems;
        /// <summary>
        /// The constructor sets this instance as DataContext, and the same object is later handed
        /// to the popup.
        /// </summary>
        public MonthDayHeaderData Data { get; private set; } = new MonthDayHeaderData();

        public MonthDayControl()
        {
            this.InitializeComponent();
            this.DataContext = Data;
        }

        /// <summary>
        /// The date goes into Data before the parent is set; ParentView is needed later by the item
        /// controls and by popup_Closed.
        /// </summary>
        public static MonthDayControl GetControl(DateTime date, MonthControl caller)
        {
            MonthDayControl c = new MonthDayControl();
            c.Data.SetData(date);
            c.ParentView = caller;
            return c;
        }

        /// <summary>
        /// With the list emptied, the "more" label ends up hidden for any non-negative
        /// MaxVisibleItems, since 0 is not greater than it.
        /// </summary>
        public void ResetDataAndControls()
        {
            ClearData();
            RefreshMoreButtonVisibility();
        }

        public void ClearData()
        {
            Data.DayData.Clear();
        }

        /// <summary>
        /// Nothing is redrawn here; RefreshDisplay must run afterwards for the item to appear.
        /// </summary>
        public void AddData(VMCalendarItem item)
        {
            Data.DayData.Add(item);
        }

        /// <summary>
        /// For example, 5 items with MaxVisibleItems 3 shows the label, while 3 items with 3 hides
        /// it.
        /// </summary>
        public void RefreshMoreButtonVisibility()
        {
            Data.UpdateMaxVisibleItemCount(MaxVisibleItems);
            Data.ShowMoreLabel = Data.DayData.Count > MaxVisibleItems;
        }

        public int MaxVisibleItems { get; set; }

        /// <summary>
        /// Existing item controls are reused and only the missing ones are created, so the panel
        /// keeps its largest size and surplus controls just stay collapsed. Example: 5 items,
        /// MaxVisibleItems 3 and 2 existing children creates one control, collapses all three, then
        /// fills and shows the first three.
        /// </summary>
        public void RefreshDisplay()
        {
            int count = Math.Min(Data.DayData.Count, MaxVisibleItems);

            //create new
            for (int i = ItemPanel.Children.Count; i < count; i++)
            {
                MonthViewDayItem item = new MonthViewDayItem();
                item.parentView = this.ParentView;
                ItemPanel.Children.Add(item);
            }

            //hide all items
            foreach (var item in ItemPanel.Children)
            {
                item.Visibility = Visibility.Collapsed;
            }

            //show items that have data
            for (int i = 0; i < count; i++)
            {
                // Controls are bound in DayData order, so the first MaxVisibleItems entries are
                // the ones shown.
                if (ItemPanel.Children[i] is MonthViewDayItem item)
                {
                    item.Data.SetData(this.Data.DayData[i], this.Data.HeaderDate);
                    item.DataContext = item.Data;
                    item.Visibility = Visibility.Visible;
                }
            }

            RefreshMoreButtonVisibility();
        }

        private void linkDate_Click(object sender, RoutedEventArgs e)
        {
            MyScheduleView parentForm = (sender as FrameworkElement)?.GetFirstAncestorOfType<MyScheduleView>();
            // Navigation happens only in scheduler mode, inside a MyScheduleView, and for a date
            // within the scheduler's allowed range; otherwise the click does nothing.
            if (SchedulerInfo.IsSchedulerMode && parentForm != null && !SchedulerInfo.IsOverDateRangeInSchedulerMode(Data.HeaderDate))
            {
                parentForm.ShowDayViewWithTargetDate(Data.HeaderDate);
            }
        }

        #region MonthDayPopup

        private void MoreLabel_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Light dismiss is off, so the popup closes only when the popup control sets IsOpen to
            // false, which then raises Closed.
            Popup popupWindow = new Popup { XamlRoot = App.XamlRoot };
            popupWindow.VerticalOffset = 0;
            popupWindow.HorizontalOffset = 0;
            popupWindow.IsLightDismissEnabled = false;
            // The same Data object is passed, so removals made inside the popup change this cell's
            // DayData directly.
            popupWindow.Child = MonthDayPopup.GetMonthDayPopup(this.ParentView, popupWindow, Data);
            popupWindow.Closed += popup_Closed;
            popupWindow.IsOpen = true;
        }

        private void popup_Closed(object sender, object e)
        {
            Popup popup = sender as Popup;
            if (popup != null)
            {
                MonthDayPopup mdp = popup.Child as MonthDayPopup;
                // A forced close skips forwarding, and the recorded deletions and removals are
                // then not reported to the parent.
                if (mdp != null && !mdp.forcedClose)
                {
                    // Deleted items are passed on with true, then removed-only items from the
                    // same session with false.
                    if (mdp.DataDeleted.Count > 0)
                    {
                        ParentView.DeleteCalendarItems(mdp.DataDeleted, true);
                    }
                    if (mdp.DataRemoved.Count > 0)
                    {
                        ParentView.DeleteCalendarItems(mdp.DataRemoved, false);
                        return;
                    }
                }
            }

        }

        #endregion
    }
}
