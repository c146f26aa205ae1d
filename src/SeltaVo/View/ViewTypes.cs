/*
 * TileView is 0, so default(ViewTypes) is TileView.
 */
namespace SeltaVo.View
{
    public enum ViewTypes
    {
        TileView,
        ListView,
        GroupView
    }
}
