/*
 * Week view operations: showing best times from a string and hiding them, reloading data, moving
 * and resizing items, and updating labels and a popup. CalculateAreaAllowedToDrag returns the drag
 * bounds as a Windows.Foundation.Rect.
 */
using System;
using Windows.Foundation;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.MySchedule;

namespace SeltaVo.View.Controls.Scheduler
{
    public interface IWeekView
    {
        void ShowBestTimes(string bestTimeString);

        /// <summary>
        /// clearCache is false and both dates are null when omitted, so a bare call passes no date
        /// range.
        /// </summary>
        void ReloadData(bool clearCache = false, DateTime? startDate = null, DateTime? endDate = null);

        Canvas ProxyWeekCanvas { get; }

        void HideBestTimes();

        void RefreshDisplay(bool forceRefresh = false);

        /// <summary>
        /// Takes both the old and the new date along with the item being moved.
        /// </summary>
        void MoveCalendarItem(DateTime oldDate, DateTime newDate, VMCalendarItem item);

        void ResizeCalendarItem(VMCalendarItem item, int newDuration);

        void UpdateCalendarLabels();

        void ShowCalendarPopup(Button btn);

        Rect CalculateAreaAllowedToDrag();
    }
}
