/*
 * Contract for the coordinator of key message downloads. Callers queue KeyMessageDownloadInfo
 * items, subscribe to start, finish, all-complete and cancel-complete events, read completed and
 * total counts, and reach the four stage executors directly.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelneDor.HostApp.Applications.Downloads {
    public interface IPresentationDownloadController {
        void AddDownloads(IEnumerable<KeyMessageDownloadInfo> downloadInfos);
        Task Cancel(bool stopAdds = true);
        event EventHandler<DownloadFinishedEventArgs> DownloadFinished;
        event EventHandler AllDownloadsComplete;
        event EventHandler CancelComplete;
        event EventHandler<DownloadStartedEventArgs> DownloadStarted;
        IPrepareExecutor PrepareExecutor { get; }
        IDownloadExecutor DownloadExecutor { get; }
        IFinalizerExecutor FinalizerExecutor { get; }
        IErrorExecutor ErrorExecutor { get; }
        int CompletedDownloads { get; }
        int TotalDownloads { get; }
        void MakeAvailable();
        bool IsActive();
    }

    /// <summary>
    /// Reasons a download can end with. NoError is the first member, so it is also the enum's
    /// default value of zero.
    /// </summary>
    public enum ErrorState {
        NoError,
        ErrorGettingCDNAuthKey,
        RetryExhausted,
        BadURL,
        BadPath,
        IntermittantError,
        Download403Error,
        HardFailure,
        UnZipFailed
    }
}
