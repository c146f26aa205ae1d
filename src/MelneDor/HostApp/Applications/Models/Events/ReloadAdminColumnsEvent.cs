/*
 * Internal Prism event with no payload, visible only inside this assembly.
 */
using Prism.Events;

namespace MelneDor.HostApp.Applications.Models.Events
{
    internal class ReloadAdminColumnsEvent : PubSubEvent
    {
    }
}
