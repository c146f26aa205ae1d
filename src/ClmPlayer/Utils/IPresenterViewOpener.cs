/*
 * Decides from an initial presenter-view state and a single-screen flag whether to open, and
 * cleans up.
 */
using Tortenex.CrmDesktop.Common.Features;
using Windows.Win32.Graphics.Gdi;

namespace ClmPlayer.Utils;
public interface IPresenterViewOpener
{
    bool ShouldOpen(ClmInitialPresenterViewState initialState, bool isSingleScreen);

    void CleanUp();
}
