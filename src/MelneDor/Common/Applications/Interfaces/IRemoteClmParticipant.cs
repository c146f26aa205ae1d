/*
 * A remote CLM session participant: id, role, first and last name.
 */
namespace MelneDor.Common.Applications.Interfaces;

public interface IRemoteClmParticipant
{
    string id { get; }
    string role { get; }
    string firstName { get; }
    string lastName { get; }
}
