/*
 * Coordinates the prepare, download, finalizer and error executors and reports download progress.
 * AddDownloads adds the records to TotalDownloads, queues them and starts a 5-second timer. While
 * any executor is active, the timer Kicks all of them; once none is, the timer is disposed,
 * AllDownloadsComplete fires and both counters reset. The finalizer's finished event ends things
 * the same way when nothing remains active. Cancel blocks new adds until MakeAvailable is called,
 * stops the timer, cancels each executor in pipeline order and raises CancelComplete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelneDor.Common.Wrappers;

namespace MelneDor.HostApp.Applications.Downloads
{
    public class PresentationDownloadController : IPresentationDownloadController
    {
        private ILogWrapper _logger;
        private object _lock = new object();

        private InitialQueue _initQueue;
        private Timer _kickTimer;

        private const int InterlockedTrue = 1;
        private const int InterlockedFalse = 0;
        /// <summary>
        /// This is 1 while cancelled. AddDownloads ignores new records until MakeAvailable sets it
        /// back to 0.
        /// </summary>
        private int _inCancel;

        public event EventHandler<DownloadStartedEventArgs> DownloadStarted;

        public event EventHandler<DownloadFinishedEventArgs> DownloadFinished;

        public event EventHandler AllDownloadsComplete;

        public event EventHandler CancelComplete;


        public PresentationDownloadController(ILogWrapper logger,
            IPrepareExecutor prepareExecutor,
            IDownloadExecutor downloadExecutor,
            IFinalizerExecutor finalizerExecutor,
            InitialQueue initialQueue,
            IErrorExecutor errorExecutor)
        {
            _logger = logger;

            this.PrepareExecutor = prepareExecutor;
            this.DownloadExecutor = downloadExecutor;
            this.FinalizerExecutor = finalizerExecutor;
            this.ErrorExecutor = errorExecutor;

            _initQueue = initialQueue;

            FinalizerExecutor.DownloadFinished += FinalizerExecutor_DownloadFinished;
            DownloadExecutor.DownloadStarted += DownloadExecutor_DownloadStarted;
        }

        private void DownloadExecutor_DownloadStarted(object sender, DownloadStartedEventArgs e)
        {
            DownloadStarted?.Invoke(this, e);
        }

        /// <summary>
        /// Each finished download adds one to the count. The last one, found when no executor is
        /// active, also ends the run.
        /// </summary>
        private void FinalizerExecutor_DownloadFinished(object sender, DownloadFinishedEventArgs e)
        {
            CompletedDownloads++;
            DownloadFinished?.Invoke(this, e);

            if (IsActive() == false)
            {
                disposeTimer();
                AllDownloadsComplete?.Invoke(this, new EventArgs());
                CompletedDownloads = 0;
                TotalDownloads = 0;
            }
        }

        public bool IsActive()
        {
            return PrepareExecutor.IsActive() || DownloadExecutor.IsActive()
                || FinalizerExecutor.IsActive() || ErrorExecutor.IsActive();
        }

        public IPrepareExecutor PrepareExecutor { get; }

        public IDownloadExecutor DownloadExecutor { get; }

        public IFinalizerExecutor FinalizerExecutor { get; }

        public IErrorExecutor ErrorExecutor { get; }

        public int CompletedDownloads { get; private set; }

        public int TotalDownloads { get; private set; }

        public void AddDownloads(IEnumerable<KeyMessageDownloadInfo> downloadInfos)
        {
            if (downloadInfos.Count() == 0)
                return;

            // CompareExchange with the same value as comparand and replacement changes nothing, so
            // it works as an atomic read of the flag.
            if (Interlocked.CompareExchange(ref _inCancel, InterlockedFalse, InterlockedFalse) == InterlockedFalse)
            {
                TotalDownloads += downloadInfos.Count();
                _initQueue.EnqueueRange(downloadInfos);

                lock (_lock)
                {
                    if (_kickTimer == null)
                    {
                        // The first tick comes after 5000 ms and later ones every 5000 ms. The
                        // lock keeps concurrent adds from creating a second timer.
                        _kickTimer = new Timer(kickExecutors, null, 5000, 5000);
                    }
                }
            }
        }

        /// <summary>
        /// This timer callback runs on a thread-pool thread. It nudges executors that may be
        /// stalled, or ends the run when none is active.
        /// </summary>
        private void kickExecutors(object state)
        {
            if (IsActive() == true)
            {
                _logger.Info("Download Operation: Kicking executors");
                PrepareExecutor?.Kick();
                DownloadExecutor?.Kick();
                FinalizerExecutor?.Kick();
                ErrorExecutor?.Kick();
            }
            else
            {
                disposeTimer();
                AllDownloadsComplete?.Invoke(this, new EventArgs());
                CompletedDownloads = 0;
                TotalDownloads = 0;
            }
            
        }

        private void disposeTimer()
        {
            lock(_lock)
            {
                if (_kickTimer != null)
                {
                    _logger.Info("Download Operation: Disposing of kicker");
                    _kickTimer.Dispose();
                    _kickTimer = null;
                }
            }
            
        }

        public void MakeAvailable()
        {
            Interlocked.Exchange(ref _inCancel, InterlockedFalse);
        }

        /// <summary>
        /// With stopAdds false, work in flight is cancelled but new downloads are still accepted
        /// afterwards.
        /// </summary>
        public async Task Cancel(bool stopAdds = true)
        {
            if (stopAdds == true)
                Interlocked.Exchange(ref _inCancel, InterlockedTrue);

            disposeTimer();
            // Executors are cancelled one after another, each awaited before the next, following
            // the order of the pipeline.
            await PrepareExecutor?.Cancel();
            await DownloadExecutor?.Cancel();
            await FinalizerExecutor?.Cancel();
            await ErrorExecutor?.Cancel();

            CompletedDownloads = 0;
            TotalDownloads = 0;

            CancelComplete?.Invoke(this, new EventArgs());
        }
    }
}
