/*
 * Base remote-meeting settings that only store the metadata passed to Prepare; any use of the
 * input object is left to overriding classes.
 */
using DataModelsShared.RemoteMeeting;

namespace MelneDor.Common.Applications.MeetingSettings
{
    public class BaseRemoteMeetingSettings : IRemoteMeetingSettings
    {
        public EngageMetadata EngageMetadata { get; private set; }

        public BaseRemoteMeetingSettings()
        {

        }

        public virtual void Prepare(object input, EngageMetadata engageMetadata)
        {
            EngageMetadata = engageMetadata;
        }
    }
}
