/*
 * Detects video player files by URI, opens their Stream, and gets a key message's video path.
 */
using MelneDor.Common.Applications.Models;
using System.IO;

namespace ClmPlayer.Utils;

public interface IVideoUtils
{
    public bool IsVideoPlayerFile(string uri);
    public Stream GetVideoPlayerFileStream(string uri);

    public string GetVideoPath(LogicalKeyMessage keyMessage);
}
