/*
 * Declares per-user audio mute and unmute calls returning bool; allowUnmuteBySelf defaults to
 * true.
 */
#nullable enable

using MelneDor.Common.Applications.MeetingSettings;

namespace MelneDor.Common.Wrappers.ZoomSdk;

public interface IHonorZoomMeetingSettings : IHonorRemoteMeetingSettings
{
    bool UnMuteAudio(ulong userId);

    bool MuteAudio(ulong userId, bool allowUnmuteBySelf = true);
}
