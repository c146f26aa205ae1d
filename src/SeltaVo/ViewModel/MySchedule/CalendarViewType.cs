namespace SeltaVo.ViewModel.MySchedule
{
    /// <summary>
    /// The views of the My Schedule calendar.
    /// </summary>
    public enum CalendarViewType
    {
        None,
        Default,
        Day,
        Week,
        Month,
        Scheduler,
        Cycle
    }
}
