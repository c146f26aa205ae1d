namespace SeltaVo.ViewModel.MySchedule
{
    /// <summary>
    /// The sort direction of the scheduler sidebar.
    /// </summary>
    public enum SidebarSortOrder
    {
        Ascending,
        ASC
    }
}
