/*
 * Enumerates the callers of call scheduling. Because None is not the first member, the default
 * value is Day.
 */
namespace SeltaVo.ViewModel.Call
{
    public enum CallScheduleCallerType
    {
        Day,
        Week,
        Scheduler,
        None,
        Native,
        CallCycle,
        CallNotesWeb,
        MySchedule,
        CalendarSidebar,
        CST_TERRITORY,
        PlanCallFromMyScheduleDialog
    }
}
