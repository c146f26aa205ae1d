/*
 * Takes a meeting type name through SetType and exposes which category, if any, it matched.
 */
namespace MelneDor.Common.Applications.MeetingSettings;

public interface IGetTortenexMeetingType
{
    bool SetType(string inputTypeName);
    bool IsMeetingType { get; }
    bool IsWebinarType { get; }
    bool IsEventType { get; }
    bool HasValidType { get; }
}
