namespace SeltaVo.ViewModel.MySchedule
{
    /// <summary>
    /// Keeps the calendar item selected in the agenda (day) view across scheduler view models, so
    /// the selection can be restored when the schedule is shown again
    /// (VMScheduler.RestoreSelectedCalendarItem).
    /// </summary>
    public static class AgendaViewHelper
    {
        public static VMCalendarItem SelectedCalendarItem { get; set; }
    }
}
