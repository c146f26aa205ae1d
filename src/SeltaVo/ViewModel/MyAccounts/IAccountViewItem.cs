using Microsoft.UI.Xaml.Media.Imaging;

namespace SeltaVo.ViewModel.MyAccounts
{
    /// <summary>
    /// A row of the My Accounts table (AccountDetail, ChildAccountDetail). The table view sets
    /// IsRowHovered while the pointer is over the row or its "more" menu is open; the classic view's
    /// row template (x:DataType) shows its AccountImageSource.
    /// </summary>
    public interface IAccountViewItem
    {
        bool IsRowHovered { get; set; }

        SvgImageSource AccountImageSource { get; }
    }
}
