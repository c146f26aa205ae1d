/*
 * Exposes two int durations and a bool check taking a long duration.
 */
namespace ClmPlayer.Utils;

public interface IMinSlideViewingDuration
{
    int MinDuration { get; }
    int MinDurationTimeout { get; }
    bool IsMinDuration(long duration);
}
