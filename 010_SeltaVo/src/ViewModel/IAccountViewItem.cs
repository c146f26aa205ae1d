namespace SeltaVo.ViewModel
{
    /// <summary>
    /// A row of the My Accounts table (AccountDetail, ChildAccountDetail). The table view sets
    /// IsRowHovered while the pointer is over the row or its "more" menu is open.
    /// </summary>
    public interface IAccountViewItem
    {
        bool IsRowHovered { get; set; }
    }
}
