/*
 * Adds to the base remote-meeting preparation: when the input is MeetingData, each permission name
 * is recorded in DictSettings with the string value "True".
 */
using System.Collections.Generic;
using MelneDor.Common.Applications.MeetingSettings;
using static MelneDor.HostApp.Applications.Models.RemoteMeetingModel;

namespace MelneDor.HostApp.MeetingSettings
{
    public class ZoomMeetingSettings : BaseRemoteMeetingSettings
    {
        protected Dictionary<string, string> DictSettings = new Dictionary<string, string>();

        public ZoomMeetingSettings() { }

        public override void Prepare(object input, DataModelsShared.RemoteMeeting.EngageMetadata engageMetadata)
        {
            base.Prepare(input, engageMetadata);

            if (input is MeetingData)
            {
                foreach (var item in ((MeetingData)input).Permissions)
                {
                    // A repeated permission name overwrites the same key, and keys added by
                    // earlier Prepare calls are not removed here.
                    DictSettings[item.Name] = true.ToString();
                }
            }
        }
    }
}
