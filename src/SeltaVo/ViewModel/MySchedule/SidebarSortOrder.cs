namespace SeltaVo.ViewModel.MySchedule
{
    /// <summary>
    /// The sort direction of the scheduler sidebar. The names are the text of a sort definition
    /// ("account__v.formatted_name__v::ASC", SidebarSortCriteria.sort_definition__v).
    /// </summary>
    public enum SidebarSortOrder
    {
        ASC,
        DESC
    }
}
