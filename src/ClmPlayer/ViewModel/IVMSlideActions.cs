/*
 * Reports whether more actions are enabled, updates slide selection, and cleans up.
 */
namespace ClmPlayer.ViewModel;

public interface IVMSlideActions
{
    bool IsMoreActionsEnabled { get; }

    void Cleanup();

    void UpdateSlideSelection();
}
