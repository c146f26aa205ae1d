/*
 * Hands each finished item, successful or failed, to DownloadFinished listeners one at a time in
 * queue order. Passes start on WorkArrived events or Kick, and a single semaphore keeps one pass
 * running. A pass that drained the queue without an exception runs again if items arrived
 * meanwhile. Cancel discards queued items without raising the event and renews the token source.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;

namespace MelneDor.HostApp.Applications.Downloads
{
    public class FinalizerExecutor : IFinalizerExecutor, IExecutor
    {
        ILogWrapper _logger;
        private CancellationTokenSource _source;
        private CancellationToken _cancelToken;

        /// <summary>
        /// One permit, so one pass at a time; Cancel also takes it before draining.
        /// </summary>
        private SemaphoreSlim _executeSemafore = new SemaphoreSlim(1);
        public FinializerQueue FinializerQueue { get; }

        public event EventHandler<DownloadFinishedEventArgs> DownloadFinished;

        public FinalizerExecutor(FinializerQueue finalQueue, ILogWrapper logger)
        {
            this.FinializerQueue = finalQueue;
            _logger = logger;
            _source = new System.Threading.CancellationTokenSource();
            _cancelToken = _source.Token;

            this.FinializerQueue.WorkArrived += FinializerQueue_WorkArrived;
        }

        private async void FinializerQueue_WorkArrived(object sender, EventArgs e)
        {
            if (_cancelToken.IsCancellationRequested)
                return;

            await Execute();
        }

        public void Kick()
        {
            if (_executeSemafore.CurrentCount != 0)
            {
                Execute();
            }
        }

        public async Task Cancel()
        {
            _source.Cancel();
            try
            {
                await _executeSemafore.WaitAsync();

                while (this.FinializerQueue.Count > 0)
                {
                    KeyMessageDownloadInfo keyInfo;
                    if (!this.FinializerQueue.TryDequeue(out keyInfo)) // Kick off a delay to try to empty the queue
                        await Task.Delay(20);
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"Exception in Finalizer Executor Cancel {ex}");
            }
            finally
            {
                _executeSemafore.Release();
            }

            _source.Dispose();
            _source = new System.Threading.CancellationTokenSource();
            _cancelToken = _source.Token;
        }

        /// <summary>
        /// Counts only queued items, so a pass still delivering its last item is already reported
        /// idle.
        /// </summary>
        public bool IsActive()
        {
            if (this.FinializerQueue.Count > 0)
                return true;

            return false;
        }
        public async Task Execute()
        {
            // Fast path only: a second caller that passes this check waits on the semaphore and
            // then runs.
            if (_executeSemafore.CurrentCount == 0)
                return;

            // Stays false when an exception ended the pass, so the trailing re-run does not keep
            // restarting a pass whose handler throws.
            bool drained = false;

            try
            {
                await _executeSemafore.WaitAsync();


                // No token check here: a running pass delivers everything queued before Cancel can
                // take the semaphore.
                while (this.FinializerQueue.Count > 0)
                {
                    KeyMessageDownloadInfo keyInfo;
                    if (!this.FinializerQueue.TryDequeue(out keyInfo))
                    {
                        await Task.Delay(20);
                    }
                    else
                    {
                        // Lets let the world know we are done and let UI do what it wants
                        _logger.Info($"Download Operation: Sending {keyInfo.Media_File_Name} to UI layer. HasError:{keyInfo.HasFatalError}");
                        var finishedEventArgs = new DownloadFinishedEventArgs(keyInfo.HasFatalError, keyInfo);
                        // Handlers run synchronously on the pass thread; an exception from one
                        // ends the pass and leaves the remaining items for a later Kick or
                        // enqueue.
                        DownloadFinished?.Invoke(this, finishedEventArgs);
                    }
                }
                drained = true;
            }
            catch (Exception ex)
            {
                _logger.Error($"Exception in Finalizer Executor {ex}");
            }
            finally
            {
                _executeSemafore.Release();
            }

            // An item enqueued while this pass was finishing would have been skipped; pick it up now.
            if (drained && this.FinializerQueue.Count > 0 && !_cancelToken.IsCancellationRequested)
                await Execute();
        }
    }

    /// <summary>
    /// HasError copies KeyMessageDownloadInfo.HasFatalError as it was at delivery.
    /// </summary>
    public class DownloadFinishedEventArgs : EventArgs
    {
        public DownloadFinishedEventArgs(bool hasError, KeyMessageDownloadInfo keyInfo)
        {
            KeyMessageDownloadInfo = keyInfo;
            HasError = hasError;
        }
        public KeyMessageDownloadInfo KeyMessageDownloadInfo { get; }
        public bool HasError { get; }
    }
}
