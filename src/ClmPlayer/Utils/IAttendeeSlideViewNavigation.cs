/*
 * Next and previous slide commands, paired with flags reporting whether each is enabled.
 */
namespace ClmPlayer.Utils;

public interface IAttendeeSlideViewNavigation
{
    bool IsNextSlideEnabled { get; }
    bool IsPrevSlideEnabled { get; }

    void GoNextSlide();
    void GoPrevSlide();
}
