/*
 * Prism event that carries the new REST API request context to its subscribers.
 */
using Prism.Events;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace MelneDor.Common.Applications.Models.Events
{
    public class RestApiRequestContextChangedEvent : PubSubEvent<IRestApiRequestContext>
    {
    }
}
