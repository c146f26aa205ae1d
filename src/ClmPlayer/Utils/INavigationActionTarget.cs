/*
 * Processes an Actions value, returning a bool, and ensures focus.
 */
namespace ClmPlayer.Utils;

public interface INavigationActionTarget
{
    bool ProcessNaviAction(Actions eAction);
    void EnsureFocus();
}
