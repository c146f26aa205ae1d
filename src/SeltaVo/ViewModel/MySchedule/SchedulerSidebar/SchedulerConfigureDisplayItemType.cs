namespace SeltaVo.ViewModel.MySchedule.SchedulerSidebar
{
    /// <summary>
    /// The source of a field the scheduler sidebar can be set to show.
    /// </summary>
    public enum SchedulerConfigureDisplayItemType
    {
        Default,
        Object,
        TSF,
        MCCP
    }
}
