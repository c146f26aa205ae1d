/*
 * Prism event with no payload that closes find-presentation in present mode.
 */
using Prism.Events;

namespace MelneDor.Common.Applications.Models.Events
{
    public class PresentModeFindPresentationCloseEvent : PubSubEvent { }
}
