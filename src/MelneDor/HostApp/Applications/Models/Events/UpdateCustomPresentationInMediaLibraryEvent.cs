/*
 * Prism event carrying one media library presentation view model to its subscribers.
 */
using Prism.Events;
using MelneDor.HostApp.Applications.ViewModels;

namespace MelneDor.HostApp.Applications.Models.Events
{
    public class UpdateCustomPresentationInMediaLibraryEvent : PubSubEvent<IMediaLibraryClmPresentationViewModel>
    {
    }
}
