/*
 * A Prism pub/sub event with no payload. Subscribers are called without arguments when it is
 * published.
 */
using Prism.Events;

namespace ClmPlayer.ViewModel
{
    public class OverlayOpenedEvent : PubSubEvent
    {
    }
}
