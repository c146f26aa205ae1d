/*
 * Groups three sub-presentation navigation flags; they remain false unless a constructor is given
 * them, and public setters let callers change them after construction.
 */
namespace ClmPlayer.ViewModel
{
    public class SubPresentationParams
    {
        public bool SkipSubPresNextRequiredSlideCheck { get; set; }
        public bool GoToParentPresBeforeNavigate { get; set; }
        public bool SkipIsSubPresentationViewedCheck { get; set; }

        public SubPresentationParams(bool skipSubPresNextRequiredSlideCheck, bool goToParentPresBeforeNavigate, bool skipIsSubPresentationViewedCheck)
        {
            SkipSubPresNextRequiredSlideCheck = skipSubPresNextRequiredSlideCheck;
            GoToParentPresBeforeNavigate = goToParentPresBeforeNavigate;
            SkipIsSubPresentationViewedCheck = skipIsSubPresentationViewedCheck;
        }
        /// <summary>
        /// Only the first flag is set here, so this call matches the full constructor with false,
        /// false.
        /// </summary>
        public SubPresentationParams(bool skipSubPresNextRequiredSlideCheck) : this(skipSubPresNextRequiredSlideCheck, false, false) { }
        /// <summary>
        /// Every flag is false.
        /// </summary>
        public SubPresentationParams() : this(false, false, false) { }
    }
}
