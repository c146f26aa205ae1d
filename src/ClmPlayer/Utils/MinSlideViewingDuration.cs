namespace ClmPlayer.Utils;

/// <summary>
/// How long a slide of a sub-presentation must be shown before it counts as viewed and navigation away from it is
/// unlocked. The content viewers lock navigation for MinDurationTimeout seconds and then check the elapsed seconds
/// with IsMinDuration, so both use the same minimum.
/// </summary>
public class MinSlideViewingDuration : IMinSlideViewingDuration
{
    /// <summary>The minimum viewing time of a slide, in seconds.</summary>
    private const int MinimumViewingSeconds = 3;

    public int MinDuration => MinimumViewingSeconds;

    public int MinDurationTimeout => MinimumViewingSeconds;

    public bool IsMinDuration(long duration)
    {
        return duration >= MinDuration;
    }
}
