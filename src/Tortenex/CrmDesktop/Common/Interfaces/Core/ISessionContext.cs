/*
 * Groups an auth context and a meeting context for one session, both read-only.
 */
namespace Tortenex.CrmDesktop.Common.Interfaces.Core;

public interface ISessionContext
{
    IAuthContext AuthContext { get; }
    IMeetingContext MeetingContext { get; }
}
