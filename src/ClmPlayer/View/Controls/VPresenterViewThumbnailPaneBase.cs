/*
 * Gives presenter-view thumbnail pane views a shared ReactiveUI base typed to
 * VMPresenterViewThumbnailPane.
 */
using ClmPlayer.ViewModel;
using ReactiveUI;

namespace ClmPlayer.View.Controls;

public abstract class VPresenterViewThumbnailPaneBase : ReactiveUserControl<VMPresenterViewThumbnailPane>
{
    protected VPresenterViewThumbnailPaneBase() : base()
    {

    }
}
