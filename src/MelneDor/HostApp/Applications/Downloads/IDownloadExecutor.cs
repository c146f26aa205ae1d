/*
 * Download stage of the executor pipeline: exposes its prepared and error queues and raises
 * DownloadStarted.
 */
using System;

namespace MelneDor.HostApp.Applications.Downloads {

    public interface IDownloadExecutor : IExecutor {
        PreparedQueue PreparedQueue { get; }
        ErrorQueue ErrorQueue { get; }
        event EventHandler<DownloadStartedEventArgs> DownloadStarted;
    }

}
