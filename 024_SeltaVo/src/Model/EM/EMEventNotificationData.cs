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

    public interface IEMAttendeeObjectResponding
    {
        string eventId { get; }
    }

    public interface IEMEventSpeakerObjectResponding : IEMObjectResponding
    {
        string emSpeakerId { get; }
        string eventId { get; }
        string status { get; }
    }

    public interface IEMEventConfiguration : IEMObjectResponding
    {
        string EventType { get; }
        string StartDateString { get; }
        string EndDateString { get; }
    }

    public interface IEMCatalogResponding : IEMObjectResponding
    {
        string EMCatalogName { get; }
    }

    public interface IEMEventConfigurationCountry : IEMObjectResponding
    {
        string EventConfigId { get; }
        string CountryId { get; }
    }
}
