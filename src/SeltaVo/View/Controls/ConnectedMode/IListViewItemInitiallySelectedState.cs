/*
 * The return type is bool?, so null is a third answer beside true and false.
 */
namespace SeltaVo.View.Controls.ConnectedMode
{
    public interface IListViewItemInitiallySelectedState
    {
        bool? IsInitiallySelected(object item);
    }
}
