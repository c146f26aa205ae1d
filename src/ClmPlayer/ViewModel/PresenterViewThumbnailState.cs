namespace ClmPlayer.ViewModel;

public enum PresenterViewThumbnailState
{
    /// <summary>
    /// MainPresSlide shows key messages of the main presentation; the other states show
    /// sub-presentation slides.
    /// </summary>
    MainPresSlide,          // contains all the main pres keymessages
    SubPresSlide,
    GroupedSubPresSlide,    // a slide that is part of a subpres with multiple slides grouped together
    GroupedSubPresSingleSlide   // a slide that is part of a subpres with a single slide, including the title slide (regular presentation)
                                // if there are more slides then they are grouped
}
