/*
 * Moves key-message downloads from the prepared queue into at most ten concurrent tasks. Each
 * finished task goes to the finalizer queue, the error queue or back to the prepared queue.
 * Execute is the single scheduling pass: it sweeps the tracked tasks by status, then starts new
 * ones. It runs on each prepared-queue arrival, on Kick and at the end of every download. Two
 * semaphores keep one pass running with at most two waiting, and Cancel takes both before
 * draining. Items sharing a Hash are downloaded once; the duplicates are parked, then released
 * with the first item's copied state.
 */
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models.Services;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications.Services.ContentFeature;
using MelneDor.Common.Applications.Utils;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.ViewModels.Sync;
using SeltaVo.Service;

namespace MelneDor.HostApp.Applications.Downloads
{
    public class DownloadExecutor : IDownloadExecutor, IExecutor
    {
        /// <summary>
        /// Appended as the SyncId parameter of media-server URLs; one value per executor instance,
        /// so every URL that instance builds carries the same id.
        /// </summary>
        private string _syncId = $"SYNCID{Guid.NewGuid()}";
        private ILogWrapper _logger;
        /// <summary>
        /// A failed attempt is counted once per sweep and the count must exceed this, so the fourth
        /// counted failure (retries 4 &gt; 3) marks the item RetryExhausted.
        /// </summary>
        private const int MAX_RETRIES = 3;
        /// <summary>
        /// Caps the tracked tasks in _ActiveDownloads, including finished ones not yet swept, so a
        /// sweep must remove entries before new slots open.
        /// </summary>
        private const int MAX_DL_THREADS = 10;

        private CancellationTokenSource _source;
        private CancellationToken _cancelToken;

        // Presentations we are in the process of downloading. Maps the already active presentation id to a list of ids that we stopped being dl. Once the originally active download is finished, the waiting KeyMessageIds will be added to the Prepared Queue
        private Dictionary<string, List<KeyMessageDownloadInfo>> _waitingKeyMessageDownloadInfo = new Dictionary<string, List<KeyMessageDownloadInfo>>();
        /// <summary>
        /// A task's status is its only completion signal: DownloadKeyMessage records the outcome in
        /// the paired item's ErrorState, and the sweep in Execute reads both. Only Execute and
        /// Cancel change this list, each while holding both semaphores.
        /// </summary>
        private List<Tuple<Task, KeyMessageDownloadInfo>> _ActiveDownloads = new List<Tuple<Task, KeyMessageDownloadInfo>>();
        /// <summary>
        /// One permit, so an Execute pass and Cancel never work on the list, the waiting map and
        /// the queues at the same time.
        /// </summary>
        private SemaphoreSlim _executeSemafore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Admits three callers: one running under _executeSemafore and up to two waiting behind
        /// it. A fourth caller finds the count at zero and returns, since a waiting pass will still
        /// see its work.
        /// </summary>
        private SemaphoreSlim _executeGateSemafore = new SemaphoreSlim(3, 3);        

        public PreparedQueue PreparedQueue { get; }
        public ErrorQueue ErrorQueue { get; }
        public FinializerQueue FinializerQueue { get; }

        public event EventHandler<DownloadStartedEventArgs> DownloadStarted;

        public DownloadExecutor(PreparedQueue prepQueue, FinializerQueue finalQueue, ErrorQueue errorQueue, ILogWrapper logger)
        {
            this.FinializerQueue = finalQueue;
            this.PreparedQueue = prepQueue;
            this.ErrorQueue = errorQueue;
            _logger = logger;

            _source = new System.Threading.CancellationTokenSource();
            _cancelToken = _source.Token;

            // Every enqueue into the prepared queue starts a pass, so producers never need to call
            // Execute themselves.
            this.PreparedQueue.WorkArrived += PreparedQueue_WorkArrived;
        }
        public void Kick()
        {
            
            // Starts a pass only when none is running or waiting; the returned task is not
            // awaited, so Kick returns before the pass ends.
            if (_executeSemafore.CurrentCount == 1 && _executeGateSemafore.CurrentCount == 3)
            {
                Execute();
            }
        }

        public bool IsActive()
        {
            // Busy while work is queued, a pass holds or waits on either semaphore, or any task,
            // finished or not, is still tracked.
            if (this.PreparedQueue.Count > 0)
                return true;
            if (_executeSemafore.CurrentCount == 0)
                return true;
            if (_executeGateSemafore.CurrentCount < 3)
                return true;
            if (_ActiveDownloads.Count > 0)
                return true;

            return false;
        }

        /// <summary>
        /// async void because it is an event handler; Execute wraps all its work in try/catch, so
        /// exceptions do not escape here.
        /// </summary>
        private async void PreparedQueue_WorkArrived(object sender, EventArgs e)
        {
            if (_cancelToken.IsCancellationRequested)
                return;

            await Execute();
        }

        public async Task Cancel()
        {
            // Signalling first makes running passes return at their next token check and running
            // downloads stop at their next ThrowIfCancellationRequested.
            _source.Cancel();
            try
            {
                // Takes the gate before the execute semaphore, the same order Execute uses, so the
                // two can never each hold one permit while waiting for the other.
                await _executeGateSemafore.WaitAsync();
                await _executeSemafore.WaitAsync();

                // Queued items are discarded; a failed TryDequeue while Count is still positive
                // only delays and tries again.
                while (this.PreparedQueue.Count > 0)
                {
                    KeyMessageDownloadInfo keyInfo;
                    if (!this.PreparedQueue.TryDequeue(out keyInfo)) // Kick off a delay to try to empty the queue
                        await Task.Delay(20);
                }

                // Drops only the references; tasks already running continue until they observe the
                // cancelled token.
                _ActiveDownloads.Clear();
            }
            catch (Exception ex)
            {
                _logger.Error($"Exception in Download Executor Cancel {ex}");
            }
            finally
            {                
                _executeGateSemafore.Release();
                _executeSemafore.Release();
            }

            // A fresh source lets later WorkArrived events and Kick calls start passes again; it
            // is swapped in only after both semaphores are released.
            _source.Dispose();
            _source = new System.Threading.CancellationTokenSource();
            _cancelToken = _source.Token;
        }

        public async Task Execute()
        {
            // A fast path only: checking and waiting are separate steps, so a caller that passes
            // here just as another takes the last slot still waits on the gate.
            if (_executeGateSemafore.CurrentCount == 0)
                return ;

            try
            {
                await _executeGateSemafore.WaitAsync();
                await _executeSemafore.WaitAsync();
                await Task.Delay(20); // Always call delay first. We dont want to run this at a high rate. 
                if (_cancelToken.IsCancellationRequested)
                    return;

                if (_ActiveDownloads.Count > 0)
                {
                    // Walks backwards so RemoveAt(i) shifts only entries already visited. Example:
                    // with three tasks where index 2 is done, removing it leaves indices 0 and 1
                    // in place for the next steps.
                    for (int i = _ActiveDownloads.Count - 1; i >= 0; i--)
                    {
                        if (_cancelToken.IsCancellationRequested)
                            return;

                        // Every terminal status removes the entry; only tasks still scheduled or
                        // running (the default case) stay tracked for a later sweep.
                        bool removeFromDownloads = true;
                        switch (_ActiveDownloads[i].Item1.Status)
                        {
                            case TaskStatus.RanToCompletion:
                                var keyInfo = _ActiveDownloads[i].Item2;
                                // DownloadKeyMessage records HTTP and unzip failures in ErrorState
                                // instead of throwing, so a task that ran to completion can still
                                // carry a failure.
                                if (keyInfo.ErrorState == ErrorState.NoError)
                                {
                                    _logger.Info("Download Operation: Moving " + keyInfo.Media_File_Name + " to finalizer queue");
                                    TransitionToNextQueue(this.FinializerQueue, _waitingKeyMessageDownloadInfo, keyInfo);
                                }
                                else
                                {
                                    // The item goes to the error queue in both cases, and
                                    // ErrorExecutor chooses between retry and finish by
                                    // ErrorState. Example: an IntermittantError on the fourth
                                    // attempt raises retries to 4, which is over 3, so it becomes
                                    // RetryExhausted and is handled as fatal there.
                                    keyInfo.DownloadRetries++;
                                    if (keyInfo.DownloadRetries > MAX_RETRIES)
                                    {
                                        keyInfo.ErrorState = ErrorState.RetryExhausted;
                                        _logger.Info("Retries exhausted for " + keyInfo.Media_File_Name);
                                    }
                                                                                 
                                    _logger.Info("Download Operation: Moving " + keyInfo.Media_File_Name + " to error queue");
                                    TransitionToNextQueue(this.ErrorQueue, _waitingKeyMessageDownloadInfo, keyInfo);
                                }
                                break;

                            // Faulted means an exception escaped DownloadKeyMessage, for example
                            // from a service lookup or UriBuilder, so ErrorState may still be
                            // NoError.
                            case TaskStatus.Faulted:

                                if (_ActiveDownloads[i].Item1.Exception != null && _ActiveDownloads[i].Item1.Exception.InnerException != null)
                                {
                                    _logger.Error(_ActiveDownloads[i].Item1.Exception.InnerException);
                                }

                                keyInfo = _ActiveDownloads[i].Item2;
                                if (keyInfo.ErrorState == ErrorState.NoError)
                                {
                                    // With no recorded error, the item goes straight back to the
                                    // prepared queue without passing through ErrorExecutor, until
                                    // its retries exceed MAX_RETRIES.
                                    keyInfo.DownloadRetries++;
                                    
                                    DownloadQueue<KeyMessageDownloadInfo> nextQueue = this.PreparedQueue;
                                    string logQueueName = "prepared";
                                    if (keyInfo.DownloadRetries > MAX_RETRIES)
                                    {
                                        nextQueue = this.ErrorQueue;
                                        keyInfo.ErrorState = ErrorState.RetryExhausted;
                                        logQueueName = "error";
                                    }

                                    _logger.Info($"Download Operation: Moving {keyInfo.Media_File_Name} to {logQueueName} queue");
                                    TransitionToNextQueue(nextQueue, _waitingKeyMessageDownloadInfo, keyInfo);
                                }
                                else
                                {
                                    _logger.Info("Download Operation: Moving " + keyInfo.Media_File_Name + " to error queue");
                                    TransitionToNextQueue(this.ErrorQueue, _waitingKeyMessageDownloadInfo, keyInfo);
                                }
                                break;

                            // The entry is still removed below, but the item is not placed on any
                            // queue.
                            case TaskStatus.Canceled:

                                // We do nothing. 
                                break;

                            default:
                                removeFromDownloads = false;
                                break;

                        }

                        if (removeFromDownloads)
                        {
                            _ActiveDownloads.RemoveAt(i);
                        }
                    }
                }

                // Try to go through the prepared queue
                while (_ActiveDownloads.Count < MAX_DL_THREADS && this.PreparedQueue.Count > 0)
                {
                    if (_cancelToken.IsCancellationRequested)
                        return ;

                    KeyMessageDownloadInfo nextKey;
                    // On PreparedQueue this may raise PreparedQueueLow. A failed dequeue while
                    // Count was positive waits briefly, and the loop checks again.
                    if (!this.PreparedQueue.TryDequeue(out nextKey))
                    {
                        await Task.Delay(20);
                    }
                    else
                    {
                        // Content already extracted (its crc.txt exists) skips the download and
                        // goes straight to finalization.
                        if (nextKey.IsDownloaded())
                        {
                            this.FinializerQueue.Enqueue(nextKey);
                        }
                        else if (_ActiveDownloads.Any(x => x.Item2.Hash == nextKey.Hash))
                        {
                            //We are in the process of downloading this key message. Add it to a list to be looked at later
                            if (_waitingKeyMessageDownloadInfo.ContainsKey(nextKey.Hash))
                            {
                                _waitingKeyMessageDownloadInfo[nextKey.Hash].Add(nextKey);
                            }
                            else
                            {
                                _waitingKeyMessageDownloadInfo[nextKey.Hash] = new List<KeyMessageDownloadInfo>() { nextKey };
                            }
                        }
                        else
                        {
                            // Created unstarted so it is tracked before it runs. Passing the token
                            // makes it end Canceled if the token fires before it starts, or when
                            // DownloadKeyMessage throws on that token.
                            var dlTask = new Task(() => DownloadKeyMessage(nextKey, _cancelToken), _cancelToken);
                            // Raised on a pool thread so handlers cannot delay or break the pass;
                            // it is not ordered with respect to the download itself.
                            Task.Run(() => DownloadStarted?.Invoke(this, new DownloadStartedEventArgs(nextKey.PresentationId)));
                            _ActiveDownloads.Add(new Tuple<Task, KeyMessageDownloadInfo>(dlTask, nextKey));
                            dlTask.Start();

                        }
                    }                                        
                }

            }
            catch (Exception ex)
            {
                // An exception ends the pass early; the remaining prepared items wait for the next
                // WorkArrived event, Kick or finished download.
                _logger.Error($"Exception in Download Executor {ex}");
            }
            finally
            {
                // Both permits are returned on every exit, including the early returns on
                // cancellation.
                _executeGateSemafore.Release();
                _executeSemafore.Release();
            }                      
        }

        /// <summary>
        /// Runs on a pool thread and reports its result only through keyInfo.ErrorState. Each exit
        /// schedules Execute so the finished task is collected promptly.
        /// </summary>
        private void DownloadKeyMessage(KeyMessageDownloadInfo keyInfo, CancellationToken tok)
        {
            var fileService = ServiceLocator.Current.GetInstance<IFileSystemService>();

            // Throwing on this token, the one the task was created with, ends the task as Canceled
            // rather than Faulted, and the sweep then drops it without routing.
            tok.ThrowIfCancellationRequested();

            // Get the URL for the key message
            var theUrl = buildUrl(keyInfo);
            if (string.IsNullOrEmpty(theUrl))
            {
                keyInfo.ErrorState = ErrorState.BadURL;
                
                Task.Run(() => Execute());
                
                return;
            }

            // Break down the URL to get rid of the server specific stuff so we get just the path with the .zip file name. That is our download url.
            var uriBuilder = new UriBuilder(theUrl);
            // downloadUrl keeps the address without its query, so the CDN access key is not part
            // of it. The request itself still uses theUrl with the query.
            uriBuilder.Query = string.Empty;
            keyInfo.downloadUrl = uriBuilder.Uri.AbsoluteUri;

            tok.ThrowIfCancellationRequested();

            tok.ThrowIfCancellationRequested();

            // If we already have this KM, short circuit 
            if (keyInfo.IsDownloaded())
            {
                Task.Run(() => Execute());
                return;
            }

            // Yields the full folder path, or null when the helper created no folder. The folder
            // comes from the key message id, CDN path and CRC, the same inputs as Hash.
            var path = createKeyMessageFolder(keyInfo);

            // We may have been in the process of downloading this key message already with a separate key message. This way outcome A and Outcome B get the same content folder. 
            if (keyInfo.IsDownloaded())
            {
                Task.Run(() => Execute());
                return;
            }

            if (string.IsNullOrEmpty(path))
            {
                keyInfo.ErrorState = ErrorState.BadPath;
                
                Task.Run(() => Execute());
                
                return;
            }

            tok.ThrowIfCancellationRequested();


            _logger.Info("Downloading " + keyInfo.Media_File_Name);

            // Download .zip file as a temp .zip file and them unzip

            string downloadFileName = keyInfo.KeyMessageId + ".zip";

            // Runs the transfer on a pool task and blocks this download thread until it ends, so
            // ErrorState holds the outcome before the check below.
            Task.Run(async () =>
            {
                try
                {
                    // ResponseHeadersRead lets the status be checked and the body streamed to the
                    // file without first buffering it in memory.
                    using (HttpResponseMessage response = await HttpClientInstanceAuto.Instance.GetAsync(theUrl, HttpCompletionOption.ResponseHeadersRead))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            // Create replaces a zip of this name left from an earlier attempt.
                            using (var outputStream = new FileStream(fileService.BuildPath(new[] { path, downloadFileName }), FileMode.Create))
                            {
                                await response.Content.CopyToAsync(outputStream);
                            }
                        }
                        else
                        {
                            // Did this fail as a 403 or a real error and do we have a retry left?
                            keyInfo.HttpErrorCode = (int)response.StatusCode;
                            // Example: 401 or 403 gives Download403Error, 503 gives
                            // IntermittantError and 404 gives HardFailure. ErrorExecutor then
                            // sends these to the initial queue, the prepared queue and the
                            // finalizer respectively.
                            if ((int)response.StatusCode == 403 || (int)response.StatusCode == 401) // 403 Forbidden, 401 Unauthorized
                            {
                                keyInfo.ErrorState = ErrorState.Download403Error;
                            }
                            else if ((int)response.StatusCode >= 500 && (int)response.StatusCode <= 599) // 500 - 511 are various server errors. we want to report and retry
                            {
                                keyInfo.ErrorState = ErrorState.IntermittantError;
                            }
                            else
                            {
                                keyInfo.ErrorState = ErrorState.HardFailure;
                            }
                        }
                    }
                }
                catch (WebException wex)
                {
                    switch (wex.Status)
                    {
                        case WebExceptionStatus.ProtocolError:

                            // Same mapping as the status branch above, applied to the response
                            // carried by the exception; without a response the failure is hard.
                            if (wex.Response != null && wex.Response is HttpWebResponse)
                            {
                                // Did this fail as a 403 or a real error and do we have a retry left?
                                keyInfo.HttpErrorCode = (int)(wex.Response as HttpWebResponse).StatusCode;
                                if ((int)(wex.Response as HttpWebResponse).StatusCode == 403 || (int)(wex.Response as HttpWebResponse).StatusCode == 401) // 403 Forbidden, 401 Unauthorized
                                {
                                    keyInfo.ErrorState = ErrorState.Download403Error;
                                }
                                else if ((int)(wex.Response as HttpWebResponse).StatusCode >= 500 && (int)(wex.Response as HttpWebResponse).StatusCode <= 599) // 500 - 511 Microsoft defined intermittant service errors. We want to report and retry
                                {
                                    keyInfo.ErrorState = ErrorState.IntermittantError;
                                }
                                else
                                    keyInfo.ErrorState = ErrorState.HardFailure;
                            }
                            else
                                keyInfo.ErrorState = ErrorState.HardFailure;                                
                            break;

                        // These network-level failures are classed as intermittent, so
                        // ErrorExecutor retries them through the prepared queue.
                        case WebExceptionStatus.NameResolutionFailure: // Intermittant error
                            keyInfo.ErrorState = ErrorState.IntermittantError;
                            break;

                        case WebExceptionStatus.ConnectFailure: // Intermittant error
                            keyInfo.ErrorState = ErrorState.IntermittantError;
                            break;

                        case WebExceptionStatus.ReceiveFailure:// Intermittant error
                            keyInfo.ErrorState = ErrorState.IntermittantError;
                            break;

                        case WebExceptionStatus.Timeout:
                            keyInfo.ErrorState = ErrorState.IntermittantError;
                            break;

                        default:
                            keyInfo.ErrorState = ErrorState.HardFailure;
                            break;
                    }


                }
                catch (Exception ex)
                {
                    // A failed request or a transfer cut off mid-file is retried, so a missing or
                    // partial zip is never unzipped.
                    _logger.Error(ex);
                    keyInfo.ErrorState = ErrorState.IntermittantError;
                }
            }).Wait();

            // check to see if the download failed
            if (keyInfo.ErrorState != ErrorState.NoError)
            {
                _logger.Info("Download Operation: Download " + keyInfo.Media_File_Name + " had a download error");
                Task.Run(() => Execute());
                return;
            }

            _logger.Info("Download Operation: Unzipping " + keyInfo.Media_File_Name);

            string zipFilePath = fileService.BuildPath(new[] { path, downloadFileName });

            // Only a successful extraction writes crc.txt, the marker IsDownloaded checks, so a
            // folder counts as downloaded only once it is fully unpacked. The zip is deleted
            // afterwards.
            if (fileService.ExtractToDirectory(zipFilePath, path, ZipOverwrite.Always))
            {
                fileService.WriteToFile(fileService.BuildPath(new[] { path, "crc.txt" }), keyInfo.Media_File_CRC);
                fileService.DeleteFile(zipFilePath);
            }
            else
                keyInfo.ErrorState = ErrorState.UnZipFailed;

            // The pass waits 20 ms before sweeping, and a task still running at the sweep stays
            // tracked for a later pass.
            Task.Run(() => Execute());
            return;
        }

        /// <summary>
        /// Prefers the CDN path with its access key, optionally rewritten for the alternate CDN,
        /// and falls back to the media server when only a vault guid exists. Returns null when
        /// neither is set, or when keyInfo is null.
        /// </summary>
        public string buildUrl(KeyMessageDownloadInfo keyInfo)
        {
            if (keyInfo == null)
                return null;

            string theUrl = null;
            if (!string.IsNullOrEmpty(keyInfo.Cdn_Auth_Key))
            {
                // The access key becomes the whole query string after the encoded CDN path.
                theUrl = CDNContentFilePathHelper.ProperlyEncodeHttpFileUrl(keyInfo.CDN_Path) + "?" + keyInfo.Cdn_Auth_Key;
                var alternateCDN = ServiceLocator.Current.GetInstance<IAlternateCdnUtils>();
                if (alternateCDN.IsAlternateCdnEnabled)
                {
                    theUrl = alternateCDN.BuildAlternateCdnKeyMsgUrl(theUrl);
                }
            }
            else if (!string.IsNullOrEmpty(keyInfo.vault_guid__v))
            {
                var sessionContext = ServiceLocator.Current.GetInstance<SessionContextProvider>();
                theUrl = $"{sessionContext.AuthContext.MCServerURL}&oType=mediasrv&id={keyInfo.KeyMessageId}&SyncId={_syncId}";
            }

            return theUrl;
        }

        public string createKeyMessageFolder(KeyMessageDownloadInfo keyInfo)
        {
            // DownloadKeyMessage turns a null or empty result from here into BadPath.
            var folder = ServiceLocator.Current.GetInstance<IMultiProductFileHelper>().CreateKMFolder(keyInfo.KeyMessageId, keyInfo.CDN_Path, keyInfo.Media_File_CRC);

            if (folder == null)
                return null;

            return folder.FullName;
        }

        /// <summary>
        /// Only error state, message and retry count are copied; HttpErrorCode and downloadUrl on
        /// the parked items keep their own values.
        /// </summary>
        private void CopyKeyInfoState(KeyMessageDownloadInfo mainInfo, List<KeyMessageDownloadInfo> otherInfos)
        {
            foreach (var otherInfo in otherInfos)
            {
                otherInfo.ErrorState = mainInfo.ErrorState;
                otherInfo.ErrorMessage = mainInfo.ErrorMessage;
                otherInfo.DownloadRetries = mainInfo.DownloadRetries;
            }
        }

        /// <summary>
        /// Parked duplicates share the finished item's outcome. They are enqueued together, the
        /// main item last, with one WorkArrived event. Removing the Hash entry makes a later
        /// duplicate start a fresh download.
        /// </summary>
        private void TransitionToNextQueue(DownloadQueue<KeyMessageDownloadInfo> queue, Dictionary<string, List<KeyMessageDownloadInfo>> waitingDl,  KeyMessageDownloadInfo mainInfo)
        {
            List<KeyMessageDownloadInfo> others;
            if (waitingDl.TryGetValue(mainInfo.Hash, out others))
            {
                CopyKeyInfoState(mainInfo, others);
                others.Add(mainInfo);
                queue.EnqueueRange(others);
                waitingDl.Remove(mainInfo.Hash);
            }
            else
            {
                queue.Enqueue(mainInfo);
            }
        }
    }

    /// <summary>
    /// Names the presentation whose key message began downloading; it is raised once per started
    /// task, so several times for a presentation with several key messages.
    /// </summary>
    public class DownloadStartedEventArgs : EventArgs
    {
        public DownloadStartedEventArgs(string PresId)
        {
            PresentationId = PresId;
        }
        public string PresentationId { get; }
    }
}
