// Stand-in for Prism.Events (package Prism.Core / Prism.Events, not served): ThreadOption.
namespace Prism.Events
{
    /// <summary>Where a subscriber is called when its event is published.</summary>
    public enum ThreadOption
    {
        /// <summary>On the thread that publishes, before Publish returns.</summary>
        PublisherThread,

        /// <summary>Posted to the SynchronizationContext the aggregator was built on (the UI thread).</summary>
        UIThread,

        /// <summary>On a thread-pool thread.</summary>
        BackgroundThread
    }
}
