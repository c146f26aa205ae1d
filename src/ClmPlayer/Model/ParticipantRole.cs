/*
 * Two roles: Host is 0 and so the default value; Participant is 1.
 */
namespace ClmPlayer.Model;

public enum ParticipantRole
{
    Host,
    Participant
}
