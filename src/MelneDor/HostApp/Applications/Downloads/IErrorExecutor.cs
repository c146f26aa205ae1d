/*
 * Error-stage executor that can reach all four pipeline queues: prepared, error, initial and
 * finalizer.
 */
namespace MelneDor.HostApp.Applications.Downloads {
    public interface IErrorExecutor : IExecutor {
        PreparedQueue PreparedQueue { get; }
        ErrorQueue ErrorQueue { get; }
        InitialQueue InitialQueue { get; }
        FinializerQueue FinializerQueue { get; }
    }
}
