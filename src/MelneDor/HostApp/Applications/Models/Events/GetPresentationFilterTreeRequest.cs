using Prism.Events;

namespace MelneDor.HostApp.Applications.Models.Events
{
    /// <summary>
    /// Asks for the presentation filter tree to be built again; the media library publishes it
    /// each time one of its find-presentation modes changes. The event is its own payload.
    /// </summary>
    public class GetPresentationFilterTreeRequest : PubSubEvent<GetPresentationFilterTreeRequest>
    {
    }
}
