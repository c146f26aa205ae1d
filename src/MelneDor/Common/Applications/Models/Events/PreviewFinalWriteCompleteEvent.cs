/*
 * Prism event with no payload, published when the preview's final write completes.
 */
using Prism.Events;

namespace MelneDor.Common.Applications.Models.Events
{
    public class PreviewFinalWriteCompleteEvent : PubSubEvent
    {
    }
}
