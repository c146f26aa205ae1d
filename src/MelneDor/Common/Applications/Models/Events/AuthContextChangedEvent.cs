/*
 * Prism event that carries the new authentication context to its subscribers.
 */
using Prism.Events;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace MelneDor.Common.Applications.Models.Events
{
    public class AuthContextChangedEvent : PubSubEvent<IAuthContext>
    {

    }
}
