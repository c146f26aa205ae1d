/*
 * Webinar options contract: Prepare takes meeting data, and Options, IsWebinar and the
 * string-returning ShowWebinarOptions expose the webinar settings.
 */
using MelneDor.Common.Wrappers.ZoomSdk;
using static MelneDor.HostApp.Applications.Models.RemoteMeetingModel;

namespace MelneDor.HostApp.Utils
{
    public interface IPrepareWebinarOptions
    {
        void Prepare(MeetingData data);
        WebinarOptions Options { get; }
        string ShowWebinarOptions();
        bool IsWebinar { get; }
    }
}
