namespace SeltaVo.ViewModel.MySchedule
{
    /// <summary>
    /// An action offered on a calendar item (VMCalendarItem.Actions). No caller names a member.
    /// </summary>
    public enum EnumItemAction
    {
    }
}
