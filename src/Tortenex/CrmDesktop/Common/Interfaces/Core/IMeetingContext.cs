/*
 * Read-only meeting data: several meeting and call identifiers, a password and the host operation
 * type. Because it extends IParameters, another parameter set can be overlaid onto it.
 */
namespace Tortenex.CrmDesktop.Common.Interfaces.Core;

using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;

public interface IMeetingContext : IParameters
{
    public string MeetingId { get; }
    public string CallId { get; }
    public string TortenexMeetingId { get; }
    public string RemoteMeetingId { get; }
    public string Password { get; }
    HostOperationType OperationType { get; }

    void ClearMeetingAndCallIds();
}
