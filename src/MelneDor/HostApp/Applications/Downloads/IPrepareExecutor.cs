/*
 * Preparation-stage executor exposing the initial, prepared, finalizer and error queues.
 */
namespace MelneDor.HostApp.Applications.Downloads {
    public interface IPrepareExecutor : IExecutor {
        InitialQueue InitialQueue { get; }
        PreparedQueue PreparedQueue { get; }
        FinializerQueue FinializerQueue { get; }
        ErrorQueue ErrorQueue { get; }
    }
}
