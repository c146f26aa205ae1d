/*
 * Prism event that carries a bool for the remote-presenting share dialog.
 */
using Prism.Events;

namespace MelneDor.Common.Applications.Models.Events
{
    public class PresentRemotelyShareModalEvent : PubSubEvent<bool>
    {
    }
}
