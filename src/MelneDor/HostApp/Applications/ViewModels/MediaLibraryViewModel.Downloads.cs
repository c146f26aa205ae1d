/*
 * Loads the presentation list and schedules media downloads for it. getPresentationsAsync fetches
 * presentations on a background task and then replaces the contents of _presentations. It updates
 * the UI through dispatcher posts, cleans up the previous view models and publishes
 * PresentationsLoadedEvent. It then runs downloadAllNeededPresentationUpdates on the thread pool.
 * downloadPresentations serves explicit download requests, and both paths hand
 * KeyMessageDownloadInfo lists to _downloadController. updateDownloadProgress turns the
 * controller's counters into status text and a completion fraction, at most once every two
 * seconds.
 */
using DynamicData;
using DynamicData.Binding;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Interfaces.MediaLibrary;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.MediaLibrary;
using Tortenex.CrmDesktop.ViewModels.Models.AI;

using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Services;
using MelneDor.HostApp.Applications.Downloads;
using MelneDor.HostApp.Applications.Models;
using MelneDor.HostApp.Applications.Models.Events;
using MelneDor.Common.Wrappers;
using SeltaVo.AI;
using SeltaVo.Settings;
using SeltaVo.ViewModel;

namespace MelneDor.HostApp.Applications.ViewModels
{
    public partial class MediaLibraryViewModel : BindableBaseThreadSafe, IMediaLibraryViewModel, IMediaLibraryViewModelCommon, ISendPresentationParentContainer, INewPresentationNaming, IMediaUpdateTrigger,
        Tortenex.CrmDesktop.ViewModels.Interfaces.Providers.IMediaLibraryPresentationProvider
    {
        /// <summary>
        /// Queues key message downloads for the given presentations. Website-supported
        /// presentations are queued whenever some key message is missing, but they never get the
        /// Downloading status. Other presentations are queued only when their status is NotUpdated.
        /// If nothing ends up queued, the status of every requested presentation is recomputed at
        /// once instead.
        /// </summary>
        private void downloadPresentations(List<IMediaLibraryClmPresentationViewModel> presentationsToRefresh, bool isDownloadAll)
        {
            // A null or empty list returns before _isDownloadAll is touched, so the previous flag
            // value stays in place.
            if (presentationsToRefresh == null || presentationsToRefresh.Count == 0)
            {
                return;
            }
            _isDownloadAll = isDownloadAll;

            // Turning NotApplicable into NotUpdated lets those presentations pass the NotUpdated
            // test in the filter below.
            foreach (var pres in presentationsToRefresh.Where(x => x.Status == PresentationStatus.NotApplicable))
            {
                pres.Status = PresentationStatus.NotUpdated;
            }
            var stp = Stopwatch.StartNew();
            var downloadInfos = new List<KeyMessageDownloadInfo>();
            // For example, a NotUpdated presentation is always selected, while a website-supported
            // presentation in any other status is selected only if at least one of its key
            // messages is not downloaded.
            var presentationsToProcess = presentationsToRefresh.Where(x => 
                x.Status == PresentationStatus.NotUpdated || 
                (ClmHelperService.IsWebsitePresentationSupported(x.KeyMessages) && !x.IsAllKeyMessagesDownloaded())).ToList();

            if (presentationsToProcess.Any())
            {
                foreach (var pres in presentationsToProcess)
                {
                    var keyMessages = pres.GetKeyMessageDownloadInfos();
                    // A presentation with no download infos gets no status change and adds nothing
                    // to the queue.
                    if (keyMessages.Count > 0)
                    {
                        // Only non-website presentations show Downloading, both in the slide list
                        // and in each conversation. Website ones are queued without a visible
                        // status change.
                        if (!ClmHelperService.IsWebsitePresentationSupported(pres.KeyMessages))
                        {
                            pres.Status = PresentationStatus.Downloading;
                            SlideListVM.UpdateSlideStatus(pres.PresId, PresentationStatus.Downloading, true);
                            foreach (var convo in Conversations)
                            {
                                convo.UpdateSlideStatus(pres.PresId, PresentationStatus.Downloading, true);
                            }
                        }
                        downloadInfos.AddRange(keyMessages);
                    }
                }
            }

            if (downloadInfos.Count > 0)
            {
                this._downloadController.AddDownloads(downloadInfos);
                startMediaInternetChecktimer();
            }
            else
            {
                // Every requested presentation is recomputed here, not only the filtered ones, and
                // no error is forced when a download is unfinished.
                UpdatePresentationsDownloadStatus(presentationsToRefresh.Select(x => x.PresId), forceShowErrorAtEndIfNotFinishDownload: false);
            }
            // Set in both branches, so the syncing flag follows whatever the controller reports
            // after this call.
            IsMediaSyncing = this._downloadController.IsActive();
        }

        /// <summary>
        /// Throttles progress updates. A call within two seconds of the last posted update does
        /// nothing. For example, calls at 0 s, 1.5 s and 2.1 s post UI work only at 0 s and 2.1 s.
        /// Exceptions are logged and swallowed.
        /// </summary>
        private void updateDownloadProgress()
        {
            try
            {
                if ((DateTime.Now - _lastProgressUpdate).TotalSeconds < 2)
                {
                    return;
                }

                // The counters are read inside the UI callback, so the values shown are the ones
                // current when the callback runs, not when it was posted.
                DispatcherHelper.CheckBeginInvokeOnUi(() =>
                {
                    updateDownloadingStatusText(_downloadController.CompletedDownloads, _downloadController.TotalDownloads);
                    updateDownloadingPercentComplete(_downloadController.CompletedDownloads, _downloadController.TotalDownloads);

                    // Raising SelectedPresentation makes bindings on the selected presentation
                    // re-read it, so its changed download state appears.
                    RaisePropertyChanged(nameof(SelectedPresentation));
                });

                // The timestamp is taken after posting, not after the UI callback has finished.
                _lastProgressUpdate = DateTime.Now;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// With no presentations there is nothing to refresh, so the filter pass and status loads
        /// are skipped.
        /// </summary>
        private void refreshAllPresDownloadStatus()
        {
            if (Presentations.Count > 0)
            {
                updatePresetationsStatus();
            }
        }

        /// <summary>
        /// Walks Presentations on the calling thread and posts TriggerInitialStatusLoad to the UI
        /// for each presentation that has key messages. Filters are applied at the start, then
        /// after the first second, then every ten seconds, and once more at the end if any load was
        /// triggered. For example, a 25 s loop applies them at about 0, 1, 11 and 21 s, then at the
        /// end.
        /// </summary>
        private void updatePresetationsStatus()
        {
            DispatcherHelper.CheckBeginInvokeOnUi(() =>
            {
                applyFilters();
            });

            var stopWatch = Stopwatch.StartNew();
            int topbarFilterDelay = 1000;
            bool hasMetadataUpdates = false;
            // Cleared here so that only a trigger raised during this loop stops it.
            _updatetriggered = false;
            
            for (int i = 0; i < Presentations.Count; ++i)
            {
                if(_updatetriggered)
                {
                    // An early return also skips the final applyFilters below.
                    return;
                }

                var pres = Presentations[i];
                
                // A null KeyMessages list makes the comparison false, so that presentation is
                // skipped.
                if (pres.KeyMessages?.Count > 0)
                {
                    DispatcherHelper.CheckBeginInvokeOnUi(() =>
                    {
                        pres.TriggerInitialStatusLoad();
                    });
                    hasMetadataUpdates = true;
                }
                

                if (stopWatch.ElapsedMilliseconds > topbarFilterDelay)
                {
                    DispatcherHelper.CheckBeginInvokeOnUi(() =>
                    {
                        applyFilters();
                    });
                    // After the first reapply, the interval widens from one second to ten.
                    topbarFilterDelay = 10000;
                    stopWatch.Restart();
                }
            }
            if (hasMetadataUpdates)
            {
                DispatcherHelper.CheckBeginInvokeOnUi(() =>
                {
                    applyFilters();
                });
            }
        }
        /// <summary>
        /// Collects presentations that need work from three sources. The first is visible
        /// presentations that are not up to date. The second is hidden, non-transactional
        /// presentations that are not downloaded or not up to date. The third is website-supported
        /// presentations that are not fully downloaded or not up to date. These are added to the
        /// given auto-download list. The method returns early only when all three lists are empty.
        /// Statuses and the queue are changed inside a UI callback.
        /// </summary>
        private void downloadAllNeededPresentationUpdates(List<IMediaLibraryClmPresentationViewModel> presentationsRequiringAutoDownload)
        {
            var stopWatch = Stopwatch.StartNew();
            refreshAllPresDownloadStatus();

            if (Presentations.Count > 0)
            {
                // Downloads
                stopWatch.Restart();
                List<IMediaLibraryClmPresentationViewModel> neededUpdates = Presentations.Where(x => !x.IsAllKeyMessagesUpToDate()).ToList();

                // Hidden Downloads
                var hiddenPresentations = _allPresentations.Where(x => x.Presentation != null && x.Presentation.IsHidden && !x.Presentation.IsTransactional).ToList();


                var neededToDownload = new List<IMediaLibraryClmPresentationViewModel>();
                if (hiddenPresentations.Any())
                {
                    // Hidden presentations that are not downloaded at all go to the full-download
                    // list, while outdated ones go to the update list.
                    var hiddenNeededToDownload = hiddenPresentations.Where(x => !x.IsDownloaded).ToList();
                    var hiddenNeededUpdates = hiddenPresentations.Where(x => !x.IsAllKeyMessagesUpToDate()).ToList();
                    neededToDownload.AddRange(hiddenNeededToDownload);
                    neededUpdates.AddRange(hiddenNeededUpdates);
                }

                // Taken from _allPresentations whether hidden or not, so a hidden website
                // presentation can also appear in the hidden lists above.
                var presentationsWithWebsite = _allPresentations.Where(x => ClmHelperService.IsWebsitePresentationSupported(x.KeyMessages)).ToList();

                if (presentationsWithWebsite.Any())
                {
                    var websiteNeededToDownload = presentationsWithWebsite.Where(x => !x.IsAllKeyMessagesDownloaded()).ToList();
                    var websiteNeededUpdates = presentationsWithWebsite.Where(x => !x.IsAllKeyMessagesUpToDate()).ToList();
                    neededToDownload.AddRange(websiteNeededToDownload);
                    neededUpdates.AddRange(websiteNeededUpdates);
                }

                // Distinct collapses a presentation gathered from more than one source, for
                // example a hidden website presentation, into one entry per list.
                neededUpdates = neededUpdates?.Distinct().ToList();
                neededToDownload = neededToDownload?.Distinct().ToList();

                // Returns only when updates, downloads and auto-downloads are all empty. A single
                // non-empty source is enough to continue.
                if ((neededUpdates == null) || !neededUpdates.Any())
                {
                    if ((neededToDownload == null) || !neededToDownload.Any())
                    {
                        if ((presentationsRequiringAutoDownload == null) || !presentationsRequiringAutoDownload.Any())
                        {
                            return;
                        }
                    }
                }

                try
                {
                    DispatcherHelper.CheckBeginInvokeOnUi(() =>
                    {
                        var downloadInfos = new List<KeyMessageDownloadInfo>();
                        foreach (var pres in neededUpdates)
                        {
                            if (!ClmHelperService.IsWebsitePresentationSupported(pres.KeyMessages))
                            {
                                pres.Status = PresentationStatus.Downloading;
                            }
                            // Updates queue only the key messages that need an update, while the
                            // two lists below queue every download info of the presentation.
                            downloadInfos.AddRange(pres.GetKeyMessagesNeedingUpdate());
                        }

                        foreach (var pres in neededToDownload)
                        {
                            if (!ClmHelperService.IsWebsitePresentationSupported(pres.KeyMessages))
                            {
                                pres.Status = PresentationStatus.Downloading;
                            }
                            downloadInfos.AddRange(pres.GetKeyMessageDownloadInfos());
                        }

                        foreach (var pres in presentationsRequiringAutoDownload)
                        {
                            if (!ClmHelperService.IsWebsitePresentationSupported(pres.KeyMessages))
                            {
                                pres.Status = PresentationStatus.Downloading;
                            }
                            // An auto-download presentation with nothing to fetch gets its
                            // download status recalculated instead of being queued.
                            if (pres.GetKeyMessageDownloadInfos().Count == 0)
                            {
                                pres.UpdateDownloadStatus(false);
                            }
                            else
                            {
                                downloadInfos.AddRange(pres.GetKeyMessageDownloadInfos());
                            }
                        }

                        _downloadController.AddDownloads(downloadInfos);
                        // Refreshed after queuing, so the flag reflects the newly added downloads.
                        IsMediaSyncing = _downloadController.IsActive();
                    });
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// With total 0 the text is empty. With 3 of 10 the catalog message, or the built-in
        /// template "Downloading {0} of {1} media files", becomes "Downloading 3 of 10 media
        /// files".
        /// </summary>
        private void updateDownloadingStatusText(int finished, int total)
        {
            DownloadingStatusText = total > 0
                ? string.Format(_messageService.GetMessageText("SUM_DOWNLOADING_MEDIA_PRESENTATIONS",
                        MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Downloading {0} of {1} media files"), finished,
                    total)
                : string.Empty;
        }

        /// <summary>
        /// Stores a fraction, not a percentage, so 3 of 12 gives 0.25. With total 0 the previous
        /// value is kept, which avoids a division by zero.
        /// </summary>
        private void updateDownloadingPercentComplete(int finished, int total)
        {
            if (total > 0)
            {
                PercentComplete = finished / (double)total;
            }
        }

        private void getPresentationsAsync()
        {
            // Resets the pending-load flag atomically before the load starts.
            Interlocked.Exchange(ref _shouldLoadPresentations, 0);
            _logger.Info("GetPresentations");

            var stp = Stopwatch.StartNew();
            stp.Restart();

            HasLoadedPresentations = false;

            // Clearing _isInitialized and making the controller available share one lock, so code
            // holding _isInitializedLock sees both changes together.
            lock (_isInitializedLock)
            {
                _isInitialized = false;
                _downloadController.MakeAvailable();
            }

            List<IMediaLibraryClmPresentationViewModel> previousAllPresentations = null;
            // The task is created unstarted so the continuation can be attached before task.Start
            // runs it. The fetch and the continuation both take _getPresLockObj, which makes
            // overlapping reloads wait for each other.
            var task = new Task<List<IMediaLibraryClmPresentationViewModel>>(() =>
            {
                lock(_getPresLockObj)
                {
                    // Captured inside the lock, so these are the presentations that this reload
                    // replaces and later cleans up.
                    previousAllPresentations = _allPresentations;
                    Stopwatch GPStp = Stopwatch.StartNew();
                    return GetPresentations();
                }
            });
            // Runs whatever the outcome. A null result cleans up the old presentations and updates
            // the background UI without replacing the list.
            task.ContinueWith(res =>
            {
                lock(_getPresLockObj)
                {
                    // A faulted or cancelled fetch logs any exception, marks loading as finished
                    // and returns without cleaning up the previous presentations.
                    if (res.Status != TaskStatus.RanToCompletion)
                    {
                        if (res.Exception != null)
                        {
                            _logger.Error(res.Exception);
                        }
                        HasLoadedPresentations = true;
                        return;
                    }
                    var newPresentations = res.Result;
                    if (newPresentations == null)
                    {
                        HasLoadedPresentations = true;
                        DispatcherHelper.CheckBeginInvokeOnUi(() =>
                        {
                            UpdateBackgroundUI();
                        });
                        CleanUpPresentations(previousAllPresentations);
                        return;
                    }

                    // Must run before _presentations is cleared, because it compares the old
                    // downloaded state with the new list.
                    var presentationsRequiringAutoDownload = GetPresentationsRequiringAutoDownload(_presentations, newPresentations);

                    _presentations.Clear();
                    _presentations.AddRange(newPresentations);
                    foreach (var p in _presentations)
                    {
                        // New view models receive the current enhanced-search setting.
                        p.IsEnhancedSearchTestingEnabled = this.IsEnhancedSearchTestingEnabled;
                    }
                    // The null-forgiving operator assumes _aiClient is set. Presentations with a
                    // null Presentation are skipped.
                    _aiClient!.UpdateListOfClmPresentationIds(_presentations.Where(x => x.Presentation != null && x.Presentation.CanBeSentToAi).Select(x => x.PresId).ToList());

                    stp.Restart();

                    DispatcherHelper.CheckBeginInvokeOnUi(() =>
                    {
                        UpdateIsPresentationsVisible(scrollListToTop: false);
                        IsSyncing = Sync.IsSyncing;
                    });

                    DispatcherHelper.CheckBeginInvokeOnUi(() =>
                    {
                        UpdateTopBar();
                        stp.Restart();
                        // The searched list is repopulated only when presentations are visible.
                        // This happens under the write lock, with change notifications suspended
                        // while the list is cleared and refilled.
                        if (IsPresentatonsVisible)
                        {
                            try
                            {
                                _PresentationsLock.EnterWriteLock();

                                using (
                                    SearchedAndFilteredPresentations.SuspendNotifications()
                                    )
                                {
                                    SearchedAndFilteredPresentations.Clear();
                                    SearchedAndFilteredPresentations.AddRange(Presentations);
                                }
                                stp.Restart();

                                // The logged duration runs from login completion to now, in
                                // seconds with three decimals and invariant culture. Without a
                                // recorded login time the start is now, giving about 0.000.
                                var endDateTime = DateTime.Now;
                                string runType = string.Empty;
                                DateTime startDateTime = DateTime.Now;
                                runType = "Start Up";
                                startDateTime = RunTimeInfo.LoginCompleteDateTime.HasValue
                                    ? RunTimeInfo.LoginCompleteDateTime.Value
                                    : DateTime.Now;

                                var numberOfPresentations = CommonServiceLocator.ServiceLocator.Current
                                    .GetInstance<ICustomPresentationService>().GetRecordCount();

                                CommonServiceLocator.ServiceLocator.Current.GetInstance<IEngageLogUploadService>().
                                    UploadLog(EngageLogMessageType.PRESENTATION_LIST_DETAILS, RunTimeInfo.GetSystemInfoString(),
                                        endDateTime.Subtract(startDateTime).TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture),
                                        runType,
                                        numberOfPresentations.ToString("0", CultureInfo.InvariantCulture), null, null);

                                stp.Restart();
                            }
                            finally
                            {
                                _PresentationsLock.ExitWriteLock();
                            }
                        }

                        // Cleanup of the old view models starts only after the new ones are in
                        // place, and it runs on the thread pool.
                        CleanUpPresentations(previousAllPresentations);
                        HasLoadedPresentations = true;

                        UpdateBackgroundUI();
                        stp.Restart();

                        UpdateLabelsAndFavorites();
                        stp.Restart();

                        UpdateAdminColumns();
                        stp.Restart();
                        LoadChatHistoryFireAndForget();

                        // Subscribers receive _allPresentations and a copy of the shared-source
                        // key messages.
                        _eventAggregator.GetEvent<PresentationsLoadedEvent>().Publish(new PresentationsLoadedEventModel(_allPresentations, _sharedSourceKeyMessages.ToList()));

                        // Building the download lists runs off the UI thread. The method posts
                        // back to the UI only for the status and queue changes.
                        Task.Run(() =>
                        {
                            downloadAllNeededPresentationUpdates(presentationsRequiringAutoDownload);
                        });
                    });
                }
            });
            task.Start();
        }
        /// <summary>
        /// Starts CleanUp for each given presentation on the thread pool and returns without
        /// waiting.
        /// </summary>
        private static void CleanUpPresentations(List<IMediaLibraryClmPresentationViewModel> presentations)
        {
            Task.Run(() =>
            {
                foreach (var pres in presentations)
                {
                    pres.CleanUp();
                }
            });
        }

        /// <summary>
        /// Returns new presentations whose PresId was downloaded in the existing set but that are
        /// no longer fully downloaded. For example, existing A is downloaded and B is not. New A is
        /// missing a key message, and B and C are new. The result is [A].
        /// </summary>
        public List<IMediaLibraryClmPresentationViewModel> GetPresentationsRequiringAutoDownload(IEnumerable<IMediaLibraryClmPresentationViewModel> existingPresentations, IEnumerable<IMediaLibraryClmPresentationViewModel> updatedPresentations)
        {
            // A HashSet gives constant-time id lookups, and duplicate ids collapse harmlessly.
            var existingDownloadedIds = existingPresentations.Where(p => p.IsDownloaded).Select(p => p.PresId).ToHashSet();
            return updatedPresentations
                .Where(p => existingDownloadedIds.Contains(p.PresId))
                .Select(p =>
                {
                    // Reads HasThumb and discards the value, so the getter runs for each matched
                    // presentation before the download check.
                    _ = p.HasThumb;
                    return p;
                })
                .Where(p => !p.IsAllKeyMessagesDownloaded()).ToList();
        }

        /// <summary>
        /// Shows the list only when four conditions hold. There must be presentations and no "no
        /// matches" state under standard search. Vault fields must be readable, and the
        /// presentation table must have data. The service checks run only when a locator is set,
        /// and their failures are ignored. Both default to true, so a failed check counts as
        /// passing unless it has already set its value to false.
        /// </summary>
        private void UpdateIsPresentationsVisible(bool scrollListToTop = false)
        {
            bool presentationMoreThanZero = false;
            var noMatchingPresentationsFound = false;
            try
            {
                _PresentationsLock.EnterReadLock();
                presentationMoreThanZero = _presentations.Count > 0;
                // True only when filters are applied, the filtered list exists and is empty, and
                // standard search is active. A null FilteredPresentations gives false.
                noMatchingPresentationsFound = _mediaLibraryFiltersViewModel.IsFiltersApplied &&
                                               FilteredPresentations?.Count == 0 && this.MediaLibraryTopBarVM.IsSearchStandard;
            }
            finally
            {
                _PresentationsLock.ExitReadLock();
            }
            bool metaDataReadPermission = true;
            bool metaDataPresentationRecords = true;
            if (CommonServiceLocator.ServiceLocator.IsLocationProviderSet)
            {
                try
                {
                    metaDataReadPermission = HasReadPermissionsOnVaultFields();
                    metaDataPresentationRecords = CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Service.IClmConfigService>()
                        .DoesPresentationTableExistAndHaveData();
                }
                catch { }
            }
            IsPresentatonsVisible = presentationMoreThanZero && !noMatchingPresentationsFound && metaDataReadPermission && metaDataPresentationRecords;
            // Publishes that background updating has finished, each time visibility is evaluated.
            _eventAggregator.GetEvent<UpdateBackgroundInfoEvent>()?.Publish(new UpdateProgressStatus { IsUpdating = false });

            if (scrollListToTop)
            {
                // The counter changes only so that its property change can prompt a scroll to the
                // top.
                ScrollListToTopToggle++;
            }
            _logger.Info($"Set IsPresentationVisible to {IsPresentatonsVisible.ToString()}, presentationMoreThanZero = {presentationMoreThanZero.ToString()}, metaDataReadPermission = {metaDataReadPermission.ToString()}, metaDataPresentationRecords = {metaDataPresentationRecords.ToString()}");
        }

        public bool HasReadPermissionsOnVaultFields()
        {
            return CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Service.IClmConfigService>().HasReadPermissions();
        }

        /// <summary>
        /// Returns the first wrapper whose presentation Id matches, or null when none does.
        /// </summary>
        public IMediaLibraryClmPresentationViewModel GetPresentation(string presId)
        {
            // Entries with a null Presentation are skipped, as AllPresentations also filters them
            // out.
            return _allPresentations.FirstOrDefault(p => p.Presentation != null && p.Presentation.Id == presId);
        }

        /// <summary>
        /// Builds a new list on every access, so callers get a snapshot of the non-null
        /// presentations.
        /// </summary>
        public IReadOnlyList<LogicalPresentation> AllPresentations => _allPresentations.Where(p => p.Presentation != null).Select(p => p.Presentation).ToList();
    }
}
