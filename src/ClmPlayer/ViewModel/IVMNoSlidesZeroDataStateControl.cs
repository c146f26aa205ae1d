/*
 * Holds no-slides labels, one of them settable, a settable no-slides flag, and cleanup.
 */
namespace ClmPlayer.ViewModel;

public interface IVMNoSlidesZeroDataStateControl
{
    public string ContentNoSlidesLabel { get; }
    public string CustomPresentationEditNoSlidesLabel { get; set; }

    public bool IsNoSlidesState { get; set; }

    void CleanUp();
}
