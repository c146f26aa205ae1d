/*
 * A Prism pub/sub event that passes a RemoteClmPlayerController to its subscribers.
 */
using ClmPlayer.Controllers;
using Prism.Events;

namespace ClmPlayer.ViewModel
{
    public class RemoteClmPlayerOpenedEvent : PubSubEvent<RemoteClmPlayerController>
    {
    }
}
