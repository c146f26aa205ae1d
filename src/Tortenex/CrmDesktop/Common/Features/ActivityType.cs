/*
 * Names the host and participant steps of a shared session, from start or join tries through
 * success, failure and leaving, plus whether content was shared.
 */
namespace Tortenex.CrmDesktop.Common.Features
{
    public enum ActivityType
    {
        host_start_try,
        host_start_success,
        host_start_failure,
        host_leave,
        host_end,
        participant_join_try,
        participant_join_wait,
        participant_join_success,
        participant_join_failure,
        participant_leave,
        shared,
        did_not_share
    }
}
