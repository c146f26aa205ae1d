namespace SeltaVo.ViewModel.MySchedule
{
    /// <summary>
    /// What was done to a calendar record.
    /// </summary>
    public enum EnumOperationType
    {
        Add,
        Edit,
        Delete
    }
}
