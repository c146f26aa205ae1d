using Prism.Events;
using MelneDor.Common.Storage;

namespace MelneDor.Common.Applications.Models.Events {
    /// <summary>
    /// Each of these events carries a presentation id as its string payload.
    /// </summary>
    public class SlidesChangedEvent : PubSubEvent<string> { } // Changes to the presentations slides
    public class PresentationSavedEvent : PubSubEvent<string> { } // Manual or system save
    public class DeletePresentationEvent : PubSubEvent<string> { } // User deletes presentaion
    public class DuplicatePresentationEvent : PubSubEvent<string> { } // User clones presentation
}
