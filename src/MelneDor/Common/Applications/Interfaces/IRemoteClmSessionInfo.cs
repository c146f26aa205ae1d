/*
 * Session details: UUID, PIN, presenter, participant and short participant URLs, and open state.
 */
namespace MelneDor.Common.Applications.Interfaces;

public interface IRemoteClmSessionInfo
{
    string sessionUUID { get; }
    string pin { get; }
    string presenterUrl { get; }
    string participantUrl { get; }
    string shortParticipantUrl { get; }
    bool IsOpen { get; }
}
