/*
 * Registers, refreshes, pauses and unregisters mirroring, and tests a window handle for
 * membership.
 */
namespace ClmPlayer.Utils;

public interface IBrowserPopupMirroring
{
    void Register();
    void Unregister();

    bool ContainsHwnd(nint hWnd);

    void Refresh();

    void PauseMirroring();
}
