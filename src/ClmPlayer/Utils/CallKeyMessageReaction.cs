/*
 * Reaction choices; None is 0, so an unset field reads as None.
 */
namespace ClmPlayer.Utils;

public enum CallKeyMessageReaction
{
    None,
    Positive,
    Neutral,
    Negative
}
