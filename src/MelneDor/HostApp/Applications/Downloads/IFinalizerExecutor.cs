/*
 * Final pipeline stage: exposes the finalizer queue and raises DownloadFinished.
 */
using System;

namespace MelneDor.HostApp.Applications.Downloads {

    public interface IFinalizerExecutor : IExecutor {
        FinializerQueue FinializerQueue { get; }
        event EventHandler<DownloadFinishedEventArgs> DownloadFinished;
    }

}
