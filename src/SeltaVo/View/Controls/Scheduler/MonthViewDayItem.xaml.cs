/*
 * A single calendar entry inside a month day cell, created through GetControl, which fills its
 * MonthViewDayItemData from a calendar item and date, uses that data as the DataContext and stores
 * the control that created it. A tap hands the entry back to that parent's ShowCalendarPopupAsync.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.UI;
using SeltaVo.ViewModel.MySchedule;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Navigation;

namespace SeltaVo.View.Controls.Scheduler
{
    /// <summary>
    /// User control for Month view data.
    /// </summary>
    public sealed partial class MonthViewDayItem : UserControl
    {
        public UIElement parentView;
        #region Properties

        public MonthViewDayItemData Data { get { return _data; } }
        public UserControl CallAttendeeCount
        {
            get
            {
                // Each read builds a new compact CallAttendeeCount from the wrapped calendar item.
                return new CallAttendeeCount(Data.Data) { UseCompactMode = true };
            }
        }
        #endregion

        #region Constructor

        public MonthViewDayItem()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Created with the control, so Data is never null; GetControl fills it in place through
        /// SetData.
        /// </summary>
        public MonthViewDayItemData _data = new MonthViewDayItemData();

        public static MonthViewDayItem GetControl(VMCalendarItem data, UIElement caller, DateTime dataDate)
        {
            var result = new MonthViewDayItem();
            result.Data.SetData(data, dataDate);
            // The DataContext is the same object SetData has just filled.
            result.DataContext = result.Data;
            result.parentView = caller;
            return result;
        }

        #endregion

        /// <summary>
        /// A tap shows a popup only when the parent is a MonthControl or a MonthDayPopup; with any
        /// other parent it does nothing.
        /// </summary>
        private async void Button_Tapped(object sender, TappedRoutedEventArgs e)
        {
            if (parentView is MonthControl)
            {
                await ((MonthControl)parentView).ShowCalendarPopupAsync(this);
            }
            else if (parentView is MonthDayPopup)
            {
                await ((MonthDayPopup)parentView).ShowCalendarPopupAsync(this);
            }
        }

    }
}
