// Written from its callers (MediaLibraryViewModel.2.cs, where entering a find mode or call mode
// resets the transition and the controls): the media library's transition part is not in the
// first commit, so this piece holds only what those callers use.

namespace MelneDor.HostApp.Applications.ViewModels
{
    /// <summary>
    /// The display states of the media library's transition; the code names only Default.
    /// </summary>
    public enum TransitionDisplayMode
    {
        Default
    }

    public partial class MediaLibraryViewModel
    {
        private TransitionDisplayMode _TransitionDisplayMode = TransitionDisplayMode.Default;

        /// <summary>
        /// Sets the view model's control visibility for the mode. Default is the standard
        /// visibility the view model sets elsewhere: the presentation list from what is loaded and
        /// filtered, the context menu entries from the selection.
        /// </summary>
        private void ControlsVisibility(TransitionDisplayMode mode)
        {
            switch (mode)
            {
                case TransitionDisplayMode.Default:
                    UpdateIsPresentationsVisible();
                    UpdateContextMenuVisibility();
                    break;
            }
        }

        /// <summary>
        /// Puts the transition back to Default and applies its visibility. Nothing in the view
        /// model animates, so animate changes nothing here.
        /// </summary>
        private void ResetTransitionToDefaultState(bool animate)
        {
            _TransitionDisplayMode = TransitionDisplayMode.Default;
            ControlsVisibility(_TransitionDisplayMode);
        }
    }
}
