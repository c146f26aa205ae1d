/*
 * Drains the error queue and routes each item by ErrorState. Retryable items go back to the
 * prepared queue, authorization failures to the initial queue, and fatal ones to the finalizer,
 * flagged HasFatalError after a log upload. A single semaphore allows one pass at a time; a pass
 * starts on each WorkArrived event or Kick and repeats if items remain after it releases. Cancel
 * takes the semaphore, discards the queued items and renews the token source.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;


namespace MelneDor.HostApp.Applications.Downloads
{
    public class ErrorExecutor : IErrorExecutor, IExecutor
    {
        ILogWrapper _logger;

        public PreparedQueue PreparedQueue { get; }
        public ErrorQueue ErrorQueue { get; }
        public FinializerQueue FinializerQueue { get; }
        public InitialQueue InitialQueue { get; }

        private CancellationTokenSource _source;
        private CancellationToken _cancelToken;

        /// <summary>
        /// One permit, so a pass and Cancel never take items from the queue at the same time.
        /// </summary>
        private SemaphoreSlim _executeSemafore = new SemaphoreSlim(1, 1);

        public ErrorExecutor(PreparedQueue prepQueue, FinializerQueue finalQueue, ErrorQueue errorQueue, InitialQueue initQueue, ILogWrapper logger)
        {
            this.FinializerQueue = finalQueue;
            this.PreparedQueue = prepQueue;
            this.ErrorQueue = errorQueue;
            this.InitialQueue = initQueue;
            _logger = logger;
            _source = new System.Threading.CancellationTokenSource();
            _cancelToken = _source.Token;

            this.ErrorQueue.WorkArrived += ErrorQueue_WorkArrived;
        }

        public void Kick()
        {
            // Starts a pass only when none holds the semaphore; the returned task is not awaited.
            if (_executeSemafore.CurrentCount != 0)
            {
                Execute();
            }
        }

        /// <summary>
        /// Execute catches its own exceptions, so this async void handler does not throw on the
        /// pool thread.
        /// </summary>
        private async void ErrorQueue_WorkArrived(object sender, EventArgs e)
        {
            if (_cancelToken.IsCancellationRequested)
                return;

            await Execute();
        }

        public async Task Cancel()
        {
            _source.Cancel();
            try
            {
                // Waits for a running pass to release; that pass returns at its next token check.
                await _executeSemafore.WaitAsync();

                while (this.ErrorQueue.Count > 0)
                {
                    KeyMessageDownloadInfo keyInfo;
                    if (!this.ErrorQueue.TryDequeue(out keyInfo)) // Kick off a delay to try to empty the queue
                        await Task.Delay(20);
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"Exception in Error Executor {ex}");
            }
            finally
            {
                _executeSemafore.Release();
            }

            // Swapped in after the release so later WorkArrived events are handled again.
            _source.Dispose();
            _source = new System.Threading.CancellationTokenSource();
            _cancelToken = _source.Token;
        }

        public bool IsActive()
        {
            if (this.ErrorQueue.Count > 0)
                return true;

            if (_executeSemafore.CurrentCount == 0)
                return true;

            return false;
        }

        public async Task Execute()
        {
            // Fast path only: a caller that passes this check as another pass starts waits for it,
            // then runs its own pass.
            if (_executeSemafore.CurrentCount == 0)
                return;

            try
            {
                await _executeSemafore.WaitAsync();

                while (this.ErrorQueue.Count > 0)
                {
                    if (_cancelToken.IsCancellationRequested)
                        return;

                    KeyMessageDownloadInfo keyInfo;

                    if (!this.ErrorQueue.TryDequeue(out keyInfo))
                    {
                        await Task.Delay(20);
                    }
                    else
                    {
                        if (_cancelToken.IsCancellationRequested)
                            return;

                        _logger.Info($"Processing error for {keyInfo.Media_File_Name}, error state: {keyInfo.ErrorState}");

                        switch (keyInfo.ErrorState)
                        {
                            // Recovers an item that has no error: already extracted content is
                            // finished, and anything else restarts from the initial queue.
                            case ErrorState.NoError:
                                {
                                    _logger.Error("Invalid entry in error queue. KeyIfo with no error found");
                                    if (keyInfo.IsDownloaded())
                                    {
                                        _logger.Info("Moving "+ keyInfo.Media_File_Name + " to FinalizerQueue");
                                        this.FinializerQueue.Enqueue(keyInfo);
                                    }
                                    else
                                    {
                                        _logger.Info("Moving " + keyInfo.Media_File_Name + " to InitialQueue");
                                        this.InitialQueue.Enqueue(keyInfo);
                                    }
                                }
                                break;

                            case ErrorState.ErrorGettingCDNAuthKey:
                            case ErrorState.RetryExhausted:
                            case ErrorState.BadURL:
                            case ErrorState.BadPath:
                            case ErrorState.HardFailure:
                            case ErrorState.UnZipFailed:
                                // These states are not retried. The item is finished with
                                // HasFatalError so the finalizer reports it as failed.
                                // RetryExhausted is set by DownloadExecutor once DownloadRetries
                                // exceeds three.
                                keyInfo.HasFatalError = true;
                                // Reports the key message id, CDN path, query-free download URL
                                // and last HTTP status; HttpErrorCode stays 0 when no attempt
                                // recorded a status.
                                CommonServiceLocator.ServiceLocator.Current.GetInstance<IEngageLogUploadService>().UploadLog("CLM Content Download", "Media download failed", String.Empty, keyInfo.KeyMessageId, keyInfo.CDN_Path, keyInfo.downloadUrl, keyInfo.HttpErrorCode.ToString());
                                _logger.Info("Moving " + keyInfo.Media_File_Name + " to FinializerQueue. Has a fatal error.");
                                this.FinializerQueue.Enqueue(keyInfo);
                                
                                break;


                            case ErrorState.IntermittantError:
                                _logger.Info("Moving " + keyInfo.Media_File_Name + " to PreparedQueue");
                                 // DownloadRetries is not changed here; DownloadExecutor counts
                                 // the attempt when the download task completes.
                                 this.PreparedQueue.Enqueue(keyInfo);
                                break;

                            case ErrorState.Download403Error:
                                _logger.Info("Moving " + keyInfo.Media_File_Name + " to InitialQueue");
                                // Sent back to the start of the pipeline rather than straight to
                                // download; its retry count travels with it.
                                this.InitialQueue.Enqueue(keyInfo);
                                break;

                            default:
                                {
                                    // Shouldnt get here, but log an error and trash it...
                                    _logger.Error("This should not be possible. Moving " + keyInfo.Media_File_Name + " to FinializerQueue");
                                    // Unlike the fatal states, HasFatalError is left as it was, so
                                    // the finalizer reports whatever that flag holds.
                                    this.FinializerQueue.Enqueue(keyInfo);
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"Exception in Error Executor {ex}");
            }
            finally
            {
                _executeSemafore.Release();
            }

            // Items enqueued just before the release found the semaphore taken, so look again.
            if (this.ErrorQueue.Count > 0 && !_cancelToken.IsCancellationRequested)
                await Execute();
        }
    }
}
