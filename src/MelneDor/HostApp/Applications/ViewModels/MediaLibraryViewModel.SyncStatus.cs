/*
 * Keeps the media library view model in step with background work: AI chat history and paging,
 * presentation sorting, cache and label refreshes, CLM player launches, sync completion, a network
 * watchdog and download status updates. Most methods do their data work on the calling thread and
 * then post property notifications and collection changes to the UI through
 * DispatcherHelper.CheckBeginInvokeOnUi. Sorting stores SortColumn and IsSortDescending so
 * resetSort and RefreshSort can rebuild the comparer later. Sync completion runs through
 * syncFinished, UpdateBackgroundUI and then UpdateTopBar, which refreshes filters, labels, the
 * download-all button and the status column. Download status changes spread from the requested
 * presentations to the slide list, every conversation, and other presentations that share their
 * key messages.
 */
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.Interfaces;
using MelneDor.HostApp.Applications.Models;
using MelneDor.HostApp.Applications.Models.Events;
using MelneDor.HostApp.Applications.Services;
using MelneDor.HostApp.Applications.ViewModels.Features;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Models.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.ViewModels.Events;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Interfaces.MediaLibrary;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;
using Tortenex.CrmDesktop.ViewModels.Models.AI;
using Tortenex.CrmDesktop.Views.Features;
using SeltaVo.AI;
using SeltaVo.Localization;
using SeltaVo.Settings;

namespace MelneDor.HostApp.Applications.ViewModels
{
    public partial class MediaLibraryViewModel : BindableBaseThreadSafe, MelneDor.HostApp.Applications.ViewModels.IMediaLibraryViewModel, Tortenex.CrmDesktop.Common.Interfaces.IMediaLibraryViewModelCommon, Tortenex.CrmDesktop.ViewModels.Interfaces.ISendPresentationParentContainer, Tortenex.CrmDesktop.ViewModels.Interfaces.MediaLibrary.INewPresentationNaming, SeltaVo.ViewModel.IMediaUpdateTrigger, Tortenex.CrmDesktop.ViewModels.Interfaces.Providers.IMediaLibraryPresentationProvider
    {
        #region AI Chat
        /// <summary>
        /// Pages older chat messages into the selected conversation, using its oldest timestamped
        /// item as the cutoff; items whose DateTimeStamp is default are ignored, so the cutoff is
        /// always a real time.
        /// </summary>
        private async Task LoadEarlierMessagesAsync()
        {
            if (SelectedConversation is null)
            {
                return;
            }

            var firstTimestamped = SelectedConversation.ChatItems
                .Where(x => x.DateTimeStamp != default)
                .OrderBy(x => x.DateTimeStamp)
                .FirstOrDefault();

            if (firstTimestamped is null)
            {
                return;
            }

            // The conversation is captured before the await, so if the user switches conversations
            // meanwhile, the fetched page still goes to the conversation it was requested for.
            var requestedConversation = SelectedConversation;
            var list = await _aiClient.GetMessagesBeforeAsync(
                requestedConversation.ConversationId,
                firstTimestamped.DateTimeStamp);

            List<AiChatMessage> messages = list;

            // An empty page is the only signal that no older messages remain; nothing is posted to
            // the UI in that case.
            if (messages.Count == 0)
            {
                _hasMoreMessages.OnNext(false);
                return;
            }

            // The loading flag is raised and cleared inside the same UI callback, around
            // AddMessages, so anything bound to it sees it set only while the insertion runs.
            DispatcherHelper.CheckBeginInvokeOnUi(() =>
            {
                IsLoadingEarlierMessages = true;
                requestedConversation.AddMessages(messages);
                IsLoadingEarlierMessages = false;
            });
        }

        /// <summary>
        /// Removes a conversation only after the user confirms; any dialog result other than
        /// Primary cancels the delete without contacting the AI client.
        /// </summary>
        private async Task DeleteConversationAsync(ConversationViewModel conversation)
        {
            if (conversation is null) return;

            var result = await ServiceLocator.Current.GetInstance<IDialogService>().ShowDialogAsync(
                new UserPromptInfo(
                    CrmAIMessageManager.DeleteChatMessage,
                    CrmAIMessageManager.DeleteChatConfirmationMessage,
                    CommonMessageManager.CancelMessage,
                    CommonMessageManager.DeleteMessage));

            if (result != Microsoft.UI.Xaml.Controls.ContentDialogResult.Primary)
            {
                return;
            }

            await _aiClient.DeleteConversationAsync(conversation.ConversationId);

            // The server delete is awaited first, so the list changes only after it returns; if
            // the removed conversation was the selected one, a new empty conversation replaces it.
            DispatcherHelper.CheckBeginInvokeOnUi(() =>
            {
                Conversations.Remove(conversation);
                if (SelectedConversation == conversation)
                {
                    NewConversation();
                }
            });
        }
        /// <summary>
        /// Starts the chat history load at most once: CompareExchange moves the flag from false to
        /// true, and only the caller that wins that switch starts the load. Later callers just
        /// refresh citation info on the UI thread.
        /// </summary>
        private void LoadChatHistoryFireAndForget()
        {
            if (Interlocked.CompareExchange(ref _hasChatHistoryLoaded, InterlockedTrue, InterlockedFalse) != InterlockedFalse)
            {
                DispatcherHelper.CheckBeginInvokeOnUi(UpdateCitationInfo);
                return;
            }

            // The returned task is not awaited, so failures are handled inside
            // LoadChatHistoryAsync rather than here.
            LoadChatHistoryAsync();
        }

        /// <summary>
        /// Builds one view model per server conversation summary and appends them all to
        /// Conversations in a single UI callback.
        /// </summary>
        private async Task LoadChatHistoryAsync()
        {
            try
            {
                // Summaries are sorted newest first, with a null LastMessageAt treated as MinValue
                // so it sorts last. For example, times t5, null and t3 give t5, t3, null.
                // Task.WhenAll runs the per-conversation message fetches concurrently and returns
                // the results in that same order.
                var conversationCynoTec = await Task.WhenAll(
                    (await _aiClient.GetChatHistoryAsync())
                        .OrderByDescending(s => s.LastMessageAt ?? DateTimeOffset.MinValue)
                        .Select(async summary =>
                        {
                            var vm = new ConversationViewModel
                            {
                                ConversationId = summary.Id,
                                Title = summary.Title
                            };

                            // A null cutoff is passed, so no before-time limit is given for the
                            // initial page of each conversation.
                            var messages = await _aiClient.GetMessagesBeforeAsync(summary.Id, null);

                            vm.AddMessages(messages);

                            return vm;
                        }));

                DispatcherHelper.CheckBeginInvokeOnUi(() =>
                {
                    foreach (var vm in conversationCynoTec)
                        Conversations.Add(vm);
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                // Resetting the flag lets the next LoadChatHistoryFireAndForget call try the full
                // load again.
                Interlocked.Exchange(ref _hasChatHistoryLoaded, InterlockedFalse);
            }
        }
        #endregion
        /// <summary>
        /// Wraps one presentation in a list so it becomes both the whole selection and the focused
        /// presentation.
        /// </summary>
        public void UpdateSelectedPresentation(IMediaLibraryClmPresentationViewModel pres)
        {
            UpdateSelectedPresentations(new List<IMediaLibraryClmPresentationViewModel> { pres }, pres);
        }
        public void UpdateSelectedPresentations()
        {
            UpdateSelectedPresentations(SelectedPresentations, SelectedPresentation);
        }
        public void UpdateDataViewMode(DataViewMode selectedView)
        {
            SelectedDataViewMode = selectedView;
        }

        // Sorting methods
        private void sort(SortData sortData)
        {
            // A null request or an empty column name leaves both the sort settings and the
            // comparer unchanged.
            if (sortData == null || string.IsNullOrEmpty(sortData.SortBy)) { return; }

            // The direction and column are stored before the column is resolved, so they are kept
            // even when neither lookup below finds a match. In that case the comparer and the
            // filtered list stay as they were.
            IsSortDescending = sortData.Descending;
            SortColumn = sortData.SortBy;

            // Built-in columns are tried first, so an admin-defined column with the same name as a
            // standard one is never used for sorting.
            Columns? standardColumn = MediaLibraryColumns.ColumnNameToEnum(SortColumn);
            if (standardColumn != null)
            {
                _PresentationNonScoreComparer = new PresentationComparer(standardColumn.Value, IsSortDescending);
                // Both comparer fields get the same instance, and PreFilter(false) then runs again
                // with it.
                PresentationComparer = _PresentationNonScoreComparer;
                PreFilter(false);
                return;
            }

            // Admin-defined columns are matched by exact, case-sensitive Name; a null column list
            // gives no match.
            DynamicField matchingCustomColumn = ServiceLocator.Current.GetInstance<IAdminDefinedColumnsService>().AdminDefinedColumns?.FirstOrDefault(f => f.Name == sortData.SortBy);
            if (matchingCustomColumn != null)
            {
                _PresentationNonScoreComparer = new PresentationComparer(matchingCustomColumn, IsSortDescending);
                PresentationComparer = _PresentationNonScoreComparer;
                PreFilter(false);
                return;
            }
        }

        private void resetSort()
        {
            // Acts only when some column is set and the current sort is not already ascending by
            // Name. For example, "Date" descending switches to "Name" ascending, while "Name"
            // ascending or no column at all does nothing.
            if (!string.IsNullOrEmpty(SortColumn) && (!"Name".Equals(SortColumn) || IsSortDescending))
            {
                IsSortDescending = false;
                sort(new SortData("Name", IsSortDescending));
            }
        }

        public void RefreshSort()
        {
            // Rebuilds the comparer from the stored column and direction, so a newly built
            // comparer picks up refreshed column definitions; does nothing when no sort has been
            // chosen.
            if (string.IsNullOrEmpty(SortColumn)) { return; }
            sort(new SortData(SortColumn, IsSortDescending));
        }

        private void UpdateIsStatusColumnEnabled()
        {
            // Clears the cached value behind IsStatusColumnEnabled and raises its change
            // notification on the UI thread, so bindings read the property again.
            DispatcherHelper.CheckBeginInvokeOnUi(() =>
            {
                _isStatusColumnEnabled = null;
                RaisePropertyChanged(nameof(IsStatusColumnEnabled));
            });
        }

        private void UpdateLabelsAndFavorites()
        {
            // The preference, favorites and label caches are cleared before the filters are
            // rebuilt, so the filters read fresh data.
            ServiceLocator.Current.GetInstance<IContentPreferenceService>().ClearCache();
            _favoritesUtils.UpdateFavoritesCache();
            _labelUtils.ClearCache();

            // The filters view model is marked uninitialized before it receives the current
            // presentations.
            _mediaLibraryFiltersViewModel.IsInitialized = false;
            _mediaLibraryFiltersViewModel.SetPresentations(Presentations);

            // Both Id and MobileId are included, so a label stored under either identifier still
            // matches a presentation.
            _labelUtils.ValidPresentationIds = Presentations.Select(x => x.Presentation.Id).Union(Presentations.Select(x => x.Presentation.MobileId)).ToHashSet();
            // Training is enabled when at least one presentation is flagged as training.
            _isTrainingEnabled = Presentations.Where(x => x.IsTraining).ToList().Count > 0;

            DispatcherHelper.CheckBeginInvokeOnUi(() =>
            {
                UpdateNavigationModes();
                RaisePropertyChanged(nameof(IsLabelsEnabled));
                RaisePropertyChanged(nameof(IsFavoritesEnabled));
            });
        }

        /// <summary>
        /// Clears and re-initializes the admin column definitions before rebuilding the dynamic
        /// data cache, then publishes ReloadAdminColumnsEvent so subscribers reload their columns
        /// from the fresh definitions.
        /// </summary>
        public void UpdateAdminColumns()
        {
            IAdminDefinedColumnsService acService = ServiceLocator.Current.GetInstance<IAdminDefinedColumnsService>();
            acService.ClearCache();
            acService.Init();
            UpdateDynamicDataCache();
            _eventAggregator.GetEvent<ReloadAdminColumnsEvent>().Publish();
        }

        /// <summary>
        /// Opens a presentation in the CLM player. Find-presentation flags are copied into the
        /// slide parameters, which are created when the caller passed none.
        /// </summary>
        private void launchClmPlayer(IMediaLibraryClmPresentationViewModel presentation, GoToSlideParameters goToSlideParameters = null, ClmPlayerEditMode initialEditMode = ClmPlayerEditMode.None)
        {
            if (IsAnyFindPresentationMode)
            {
                if(goToSlideParameters == null)
                {
                    goToSlideParameters = new GoToSlideParameters();
                }
                goToSlideParameters.IsFindPresentationMode = IsFindPresentationMode;
                goToSlideParameters.IsPresentModeFindPresentationMode = IsPresentModeFindPresentationMode;
            }

            // A null presentation, one not allowed by the call, or one in error is ignored without
            // any prompt.
            if (presentation != null && presentation.IsAllowedByCall && !presentation.IsError)
            {
                // A presentation that is neither downloaded nor a website presentation triggers a
                // download prompt instead of opening.
                if (!presentation.IsDownloaded && !presentation.IsWebsitePresentation)
                {
                    PromptUserToDownload(presentation);
                }
                else
                {
                    try
                    {
                        // With a valid search active, the 1-based position of the presentation in
                        // the final list is logged; for example, index 0 is logged as position 1.
                        if (this.IsValidSearchText(this.MediaLibraryTopBarVM.SearchText) && presentation != null && this.FinalPresentations.Contains(presentation))
                        {
                            int index = FinalPresentations.IndexOf(presentation);
                            if (index >= 0)
                            {
                                int searchPositionResult = index + 1;
                                LogSearchStats(searchPositionResult);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                    }
                    
                    _clmPlayerService.LaunchClmPlayer(presentation, _allPresentations, _sharedSourceKeyMessages, goToSlideParameters, initialEditMode);                    
                }
            }
        }

        /// <summary>
        /// Opens the selected presentation at slide index 0 in the given present state, carrying
        /// the current find-presentation flags along.
        /// </summary>
        private void launchClmPlayer(ClmPlayerEditMode clmPlayerEditMode, ClmPresentState clmPresentState)
        {
            launchClmPlayer(SelectedPresentation, new GoToSlideParameters(0, false, clmPresentState) { IsFindPresentationMode = this.IsFindPresentationMode, IsPresentModeFindPresentationMode = this.IsPresentModeFindPresentationMode }, clmPlayerEditMode);
        }

        private async Task LaunchRemoteClmPlayer(IMediaLibraryClmPresentationViewModel pres, GoToSlideParameters goToSlideParameters = null)
        {
            await _clmPlayerService.LaunchRemoteClmPlayer(pres, _sharedSourceKeyMessages, SendPresentationVM, goToSlideParameters);
        }

        private void launchRemoteClmPlayer()
        {
            LaunchRemoteClmPlayer(SelectedPresentation);  // not awaited here
        }

        // RemoteMeeting initiated
        private void OnOpenPresentRemotelyEvent(PresentRemotelyRequest req)
        {
            // The lookup uses the full presentation list, not the filtered one, so a remote
            // request can open a presentation hidden by the current search.
            var presentationToOpen = _allPresentations.FirstOrDefault(p => p.PresId == req.PresentationId);
            if (presentationToOpen != null && presentationToOpen.IsAllowedByCall)
            {
                // Remote requests for presentations that are not downloaded or not allowed by the
                // call are ignored without any prompt.
                if (presentationToOpen.IsDownloaded)
                {
                    _clmPlayerService.LaunchRemoteClmPlayer(presentationToOpen, _sharedSourceKeyMessages, req.SendPresentationVM, new GoToSlideParameters(req.StartIndex, false, ClmPresentState.Normal, req.OriginatingPresentationId, false));
                }
            }
        }

        private void LogOutExecute(bool success)
        {
            // On a successful logout the search results, presentation cache and search text are
            // cleared; on a failed logout nothing is cleared.
            if (success)
            {
                this.SearchedAndFilteredPresentations.Clear();
                this.clearPresentationCache();
                this.MediaLibraryTopBarVM.SearchText = String.Empty;
            }
        }

        /// <summary>
        /// Only the concrete MediaLibraryClmPresentationViewModel gets sub-presentations and shared
        /// resources; other implementations are left unchanged.
        /// </summary>
        public void PreparePresentation(IMediaLibraryClmPresentationViewModel presenation)
        {
            if( presenation is MediaLibraryClmPresentationViewModel pres)
            {
                initSubPresentations(pres, _subPresentationsDict);
                initSharedResources(pres);
            }
        }

        /// <summary>
        /// Same type check as PreparePresentation, but sub-presentations are built from the
        /// presentation's slides, and the unsaved-resource setup is used.
        /// </summary>
        public void PrepareUnsavedPresentation(IMediaLibraryClmPresentationViewModel presenation)
        {
            if (presenation is MediaLibraryClmPresentationViewModel pres)
            {
                initSubFromSlidesPresentations(pres, _subPresentationsDict);
                initUnsavedSharedResources(pres);
            }
        }

        private void syncFinished()
        {
            // Runs on the UI thread. After the background UI refresh, an update check starts only
            // once the update service reports its initial check as complete.
            DispatcherHelper.CheckBeginInvokeOnUi(() => {
                UpdateBackgroundUI();
                if (_UpdateService.IsInitialCheckComplete)
                {
                    _UpdateService.CheckForUpdatesAsync();
                }
            });
        }

        public void InitializeLibrary()
        {
            // The flag is set before any work is done, so any later call returns immediately and
            // the cache clear and player reset run only once.
            if (_isLibraryInitialized)
            {
                return;
            }

            _isLibraryInitialized = true;

            clearPresentationCache();

            // Must be on UI thread for RaisePropertyChanged calls.
            DispatcherHelper.CheckBeginInvokeOnUi(() =>
            {
                RaisePropertyChanged(nameof(Presentations));
                RaisePropertyChanged(nameof(MediaNameHeaderLabel));
                RaisePropertyChanged(nameof(PresentationProductHeaderLabel));
                
                RaisePropertyChanged(nameof(SelectedPresentation));
                RaisePropertyChanged(nameof(PresentationStatusHeaderLabel));
                RaisePropertyChanged(nameof(PresentationMediaTypeHeaderLabel));                
            });
            _clmPlayerService.Reset();
        }

        public void UpdateTopBar()
        {
            var watch = Stopwatch.StartNew();
            // Clears the custom presentation cache first, so the label and filter updates below
            // read fresh data.
            _customPresentationService.ClearCache();
            watch.Restart();
            UpdateTopBarMediaLabel();
            watch.Restart();
            MediaLibraryTopBarVM.UpdateLabelText();
            watch.Restart();
            _mediaLibraryFiltersViewModel.SetPresentations(Presentations);
            watch.Restart();
            _labelUtils.ValidPresentationIds = Presentations.Select(x => x.Presentation.Id).Union(Presentations.Select(x => x.Presentation.MobileId)).ToHashSet();
            watch.Restart();
            // The download-all button state is true only when the list is not empty and every
            // presentation has all key messages downloaded; an empty list gives false.
            MediaLibraryTopBarVM.UpdateDownloadAllButton(_presentations.Count > 0 && _presentations.All(x => x.IsAllKeyMessagesDownloaded()), false, _isMerging);
            watch.Restart();
            UpdateLabelText();
            watch.Restart();
            UpdateIsStatusColumnEnabled();  // updating the label text potentially affects the status column
            watch.Restart();
        }

        private void UpdateBackgroundUI()
        {
            // Merging is shown while presentations have not finished loading, and the sync flags
            // are copied from the sync service before the labels that depend on them are raised.
            IsMerging = !this.HasLoadedPresentations;
            IsSyncing = Sync.IsSyncing;
            IsSyncError = Sync.IsSyncError;
            RaisePropertyChanged(nameof(ApplyUpdatesLabel));
            RaisePropertyChanged(nameof(BackgroundSyncLabel));
            RaisePropertyChanged(nameof(SyncErrorMessage));
            RaisePropertyChanged(nameof(MediaNameHeaderLabel));
            RaisePropertyChanged(nameof(PresentationProductHeaderLabel));
            RaisePropertyChanged(nameof(PresentationStatusHeaderLabel));
            RaisePropertyChanged(nameof(RunSyncLabelStoryboard));
            UpdateTopBar();
        }

        #region Start Media Internet Check time

        private void startMediaInternetChecktimer()
        {
            // A new five-second DispatcherTimer is created on each start, so the Tick handler runs
            // on the dispatcher thread.
            _internetChecktimer = new DispatcherTimer();
            _internetChecktimer.Tick -= new EventHandler(internetChecktimer_Tick);
            _internetChecktimer.Tick += new EventHandler(internetChecktimer_Tick);
            _internetChecktimer.Interval = new TimeSpan(0, 0, 5);
            _internetChecktimer.Start();
        }
        
        /// <summary>
        /// Runs on each tick. When the network is gone, it stops polling, shows a prompt that waits
        /// for connectivity, and afterwards either restarts the timer or cancels downloads.
        /// </summary>
        private async void internetChecktimer_Tick(object sender, EventArgs e)
        {
            INetworkWrapper netWrapper = CommonServiceLocator.ServiceLocator.Current.GetInstance<INetworkWrapper>();
            if (!netWrapper.IsNetworkAvailable())
            {
                // stop the timer before we handle the upcoming UI prompt because they can't handle the Internet if they don't
                // have mo Internerz!  :-)
                stopMediaInternetChecktimer();

                // We need to run this code on the dispatcher thread because we can't release UI visual elements (used when we
                // put up the UserPromptWindow) from a non-dispatcher thread...
                await DispatcherHelper.CheckBeginInvokeOnUiAsync(() =>
                {
                    var windowService = CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Views.Features.ICrmWindowProvider>();
                    windowService.ShowUserPromptWindow(new UserPromptInfo(string.Empty, _messageService.GetMessageText("ERR_WIFI_REQUIRED", MessageCatalogConstants.MSG_CAT_IPAD, "Please connect to wifi in order to use this feature."), _messageService.GetMessageText("CANCEL", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Cancel")), DialogSize.Flex, WaitForInternetConnection);

                    // The network is checked again after the prompt call: polling restarts if it
                    // is back, and otherwise the download controller is cancelled with false.
                    if (netWrapper.IsNetworkAvailable())
                    {
                        startMediaInternetChecktimer();
                    }
                    else
                    {
                        _downloadController.Cancel(false);
                    }
                });
            }
        }

        /// <summary>
        /// Polls every 500 ms until the network is available. The do-while always waits at least
        /// one interval, even when the network is already up.
        /// </summary>
        private async Task WaitForInternetConnection()
        {
            INetworkWrapper netWrapper = CommonServiceLocator.ServiceLocator.Current.GetInstance<INetworkWrapper>();
            do
            {
                await Task.Delay(500);
            } while (!netWrapper.IsNetworkAvailable());
        }

        /// <summary>
        /// Stops the timer, detaches the handler and drops the timer, so the next start builds a
        /// fresh one; does nothing when no timer exists.
        /// </summary>
        private void stopMediaInternetChecktimer()
        {
            try
            {
                if (_internetChecktimer != null)
                {
                    _internetChecktimer.Stop();
                    _internetChecktimer.Tick -= new EventHandler(internetChecktimer_Tick);
                    _internetChecktimer = null;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        #endregion Start Media Internet Check time

        #region Ready status for the presentations
        /// <summary>
        /// Refreshes download status for the given presentation ids. A null or empty id set means
        /// all presentations only in download-all mode, and none otherwise.
        /// </summary>
        private void UpdatePresentationsDownloadStatus(IEnumerable<string> presIds, bool forceShowErrorAtEndIfNotFinishDownload)
        {
            List<IMediaLibraryClmPresentationViewModel> presToUpdate = new List<IMediaLibraryClmPresentationViewModel>();
            if (presIds == null || presIds.Count() == 0)
            {
                if (_isDownloadAll)
                {
                    presToUpdate = Presentations.ToList();
                }
            }
            else
            {
                presToUpdate = Presentations.Where(x => presIds.Contains(x.PresId)).ToList();
            }
            foreach (IMediaLibraryClmPresentationViewModel presentation in presToUpdate)
            {
                // Presentations with an update available whose key messages do not support website
                // presentations keep their current status: UpdateDownloadStatus is skipped, but
                // that status is still pushed to the slide list and to every conversation.
                if (presentation.Status != PresentationStatus.UpdateAvailable || ClmHelperService.IsWebsitePresentationSupported(presentation.KeyMessages))
                {
                    presentation.UpdateDownloadStatus(forceShowErrorAtEndIfNotFinishDownload);
                    SlideListVM.UpdateSlideStatus(presentation.PresId, presentation.Status);
                    foreach (var conversation in Conversations)
                    {
                        conversation.UpdateSlideStatus(presentation.PresId, presentation.Status);
                    }
                }
                else
                {
                    // No support for current website presentations on offline laptops.
                    SlideListVM.UpdateSlideStatus(presentation.PresId, presentation.Status);
                    foreach (var conversation in Conversations)
                    {
                        conversation.UpdateSlideStatus(presentation.PresId, presentation.Status);
                    }
                }
            }

            // The returned task is not awaited; since that method contains no await, it runs to
            // completion before this call returns.
            OtherPresentationsRefreshStatus(presToUpdate);

            // The selected presentation is re-raised and SelectionChanged is re-run on the UI
            // thread, so any status change on the selection shows up.
            DispatcherHelper.CheckBeginInvokeOnUi(()=> 
            {
                RaisePropertyChanged(nameof(SelectedPresentation));
                SelectionChanged();
            });
        }

        /// <summary>
        /// Spreads a status change to other presentations that share a key message id with an
        /// updated one, or that contain an updated presentation as a sub-presentation. For example,
        /// if A was updated and owns key message k1, presentation B that also uses k1 is refreshed.
        /// </summary>
        private async Task OtherPresentationsRefreshStatus(List<IMediaLibraryClmPresentationViewModel> presToUpdate)
        {
            if (presToUpdate == null || presToUpdate.Count == 0)
            {
                return;
            }

            HashSet<string> kmDownloadIds = new HashSet<string>();
            // Collects the key message ids of all updated presentations into one set, so each
            // candidate needs only set lookups.
            presToUpdate.ForEach(p => kmDownloadIds.UnionWith(p.KeyMessages.Select(km => km.KeyMessageId)));
            List<IMediaLibraryClmPresentationViewModel> otherPres = null;
            try
            {
                // The updated presentations themselves are excluded, so none of them is refreshed
                // twice.
                otherPres = Presentations.ToList().Where(p =>
                    !presToUpdate.Contains(p) &&
                    (p.GetAllKeyMessages().Any(km => kmDownloadIds.Contains(km.KeyMessageId)) || p.SubPresentations.Any(x => presToUpdate.Any(up => up.PresId == x.PresId)) )).
                    ToList();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            if (otherPres != null)
            {
                foreach (IMediaLibraryClmPresentationViewModel presentation in otherPres)
                {
                    if (presentation.Status != PresentationStatus.UpdateAvailable || ClmHelperService.IsWebsitePresentationSupported(presentation.KeyMessages))
                    {
                        // These dependent presentations are always refreshed with false, so they
                        // are never forced to show an error when their download has not finished.
                        presentation.UpdateDownloadStatus(false);
                    }
                    SlideListVM.UpdateSlideStatus(presentation.PresId, presentation.Status);
                    foreach (var conversation in Conversations)
                    {
                        conversation.UpdateSlideStatus(presentation.PresId, presentation.Status);
                    }
                }
            }
        }
        #endregion Ready status for the presentations
    }
}
