/*
 * ViewOnly is 0, so default(EditorMode) is ViewOnly.
 */
namespace SeltaVo.View.Controls
{
    public enum EditorMode
    {
        ViewOnly,
        EditRead,
        EditWrite
    }
}
