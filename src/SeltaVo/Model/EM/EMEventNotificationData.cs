/*
 * Read-only interfaces for objects answering an event notification: a base with id, name, owner
 * and object type, extended separately for speakers and event speakers.
 */
using Newtonsoft.Json;

namespace SeltaVo.Model.EM
{
    public interface IEMObjectResponding
    {
        string id { get; }
        string Name { get; }
        string OwnerId { get; }
        string object_type__v { get; }
    }

    public interface IEMSpeakerObjectResponding : IEMObjectResponding
    {
        string name { get; }
        string Identifier { get; }
    }

    public interface IEMEventSpeakerObjectResponding : IEMObjectResponding
    {
        string emSpeakerId { get; }
        string eventId { get; }
        string status { get; }
    }
}
