/*
 * Prepare takes an input object and EngageMetadata, which is then exposed for reading.
 */
using DataModelsShared.RemoteMeeting;

namespace MelneDor.Common.Applications.MeetingSettings;

public interface IRemoteMeetingSettings
{
    EngageMetadata EngageMetadata { get; }
    void Prepare(object input, EngageMetadata engageMetadata);
}
