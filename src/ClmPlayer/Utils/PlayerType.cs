/*
 * Player kinds; Embedded is 0 and so the default value.
 */
namespace ClmPlayer.Utils;

public enum PlayerType
{
    Embedded,
    RemoteClm,
    PPT,
    Word,
    Excel,
    WebsitePresentation
}
