namespace SeltaVo.ViewModel.MySchedule
{
    /// <summary>
    /// How many days the list scheduler shows, or the last-activity view.
    /// </summary>
    public enum ListSchedulerMode
    {
        Days5,
        Days7,
        Days10,
        Days14,
        LastActivityDates
    }
}
