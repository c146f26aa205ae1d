/*
 * Applies search results to the media library's visible presentation list and runs the optional
 * server-side advanced search. A local search reports its text and a list of presentation ids to
 * SearchComplete, which rebuilds SearchedAndFilteredPresentations under _PresentationsLock's write
 * lock, drops entries the current mode disallows, picks a sort comparer, and then calls PostFilter
 * outside the lock to restore a single selection. LoadSearchIndex must run once before matching
 * can use the stored index data: it copies each database index entry into its presentation and
 * marks the view model initialized. Advanced search posts the query over HTTP with a timeout,
 * reauthenticates and retries on auth failures, and uploads timing metrics for every outcome.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using ClmPlayer.Interfaces;
using CommonServiceLocator;
using DynamicData;
using Newtonsoft.Json;
using Polly;
using Polly.Timeout;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Models.MediaLibrary;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Core;
using Tortenex.CrmDesktop.ViewModels.Interfaces.MediaLibrary;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;
using Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Wrappers;
using SeltaVo;
using SeltaVo.Service;
using SeltaVo.ViewModel;
using MediaType = Tortenex.CrmDesktop.Common.Features.MediaType;

namespace MelneDor.HostApp.Applications.ViewModels;

public partial class MediaLibraryViewModel : BindableBaseThreadSafe, IMediaLibraryViewModel, IMediaLibraryViewModelCommon, ISendPresentationParentContainer, INewPresentationNaming, IMediaUpdateTrigger, IMediaLibraryPresentationProvider
{
    /// <summary>
    /// Chooses the selected presentation after the visible list changes.
    /// PreviousSingleSelectedPresentation wins only when it is still visible and the current
    /// selection is not. Otherwise a still-visible selection is kept, or the first visible item
    /// flagged IsSelected is used, or the first visible item.
    /// </summary>
    private void PostFilter()
    {
        try
        {
            if (PreviousSingleSelectedPresentation != null &&
                SearchedAndFilteredPresentations.Any(x => x.Presentation.Id.Equals(PreviousSingleSelectedPresentation.Presentation.Id)))
            {
                if (SelectedPresentation == null ||
                    !SearchedAndFilteredPresentations.Any(x => x.Presentation.Id.Equals(SelectedPresentation.Presentation.Id)))
                {
                    // The early return still runs the finally block, so the reset and deselection
                    // below happen on this path too.
                    SelectedPresentation = PreviousSingleSelectedPresentation;
                    return;
                }
            }

            if (SelectedPresentation == null ||
                !SearchedAndFilteredPresentations.Any(x => x.Presentation.Id.Equals(SelectedPresentation.Presentation.Id)))
            {
                if (SearchedAndFilteredPresentations.Count > 0)
                {
                    // Example: with visible [A, B, C] and only B flagged IsSelected, B is chosen;
                    // with none flagged, A is chosen. An empty list leaves the selection
                    // unchanged.
                    SelectedPresentation = SearchedAndFilteredPresentations.FirstOrDefault(x => x.IsSelected) ??
                                           SearchedAndFilteredPresentations.First();
                }
            }
        }
        finally
        {
            // One-shot value: cleared on every pass so an old selection cannot be restored by a
            // later, unrelated filter.
            PreviousSingleSelectedPresentation = null;
            if (SelectedPresentation != null)
            {
                SelectedPresentation.IsSelected = true;
            }

            _allPresentations.ForEach(x =>
            {
                // A check survives only on a visible item while some presentation is selected; if
                // nothing is selected, every check is cleared.
                x.IsSelected = x.IsSelected && SearchedAndFilteredPresentations.Contains(x) && SelectedPresentation != null;
            });
        }
    }

    /// <summary>
    /// The == true comparison turns a null KeyMessages list into false, as does a null
    /// presentation.
    /// </summary>
    private bool HasWebsiteTypeKeyMessage(IMediaLibraryClmPresentationViewModel pres)
    {
        if (pres == null)
        {
            return false;
        }

        return pres.KeyMessages?.Any(x => x.IsWebsitePresentationSupported) == true;
    }

    /// <summary>
    /// Read and then reset to null by PostFilter, so it affects only the next selection pass.
    /// </summary>
    public IMediaLibraryClmPresentationViewModel PreviousSingleSelectedPresentation { get; set; } = null;

    /// <summary>
    /// Built anew on each read from all presentations flagged IsSelected, so callers get a fresh
    /// list that does not track later changes.
    /// </summary>
    public List<IMediaLibraryClmPresentationViewModel> SelectedPresentations
    {
        get
        {
            if (_allPresentations != null)
            {
                return _allPresentations?.Where(x => x.IsSelected).ToList();
            }
            else
            {
                return new List<IMediaLibraryClmPresentationViewModel>();
            }
        }
    }

    /// <summary>
    /// IndexOf returns -1 for ids absent from _selectedPresIdsVisualOrder, so those sort first, and
    /// OrderBy is stable among them. Example: order ["b","a"] with selected a, b, c (c unlisted)
    /// gives c, b, a.
    /// </summary>
    public List<IMediaLibraryClmPresentationViewModel> SelectedPresentationsVisualOrder
    {
        get
        {
            return SelectedPresentations.OrderBy(x => _selectedPresIdsVisualOrder.IndexOf(x.PresId)).ToList();
        }
    }

    /// <summary>
    /// Each presentation scores itself through ExecuteSearch, and only those with positive
    /// MatchPoints are kept and told to refresh their result display. Invalid text, a null input or
    /// an empty input yields an empty list. ConcurrentBag does not promise insertion order, so
    /// callers that need ranking must sort the result.
    /// </summary>
    private IEnumerable<IMediaLibraryClmPresentationViewModel> weightedSearch(IEnumerable<IMediaLibraryClmPresentationViewModel> results,
        string searchText, IEnumerable<string> splitSearchText)
    {
        var retVal = new List<IMediaLibraryClmPresentationViewModel>();
        if (IsValidSearchText(searchText) && results != null && results.Any())
        {
            var pset = new ConcurrentBag<IMediaLibraryClmPresentationViewModel>();
            foreach (var pres in results)
            {
                pres.ExecuteSearch(searchText, splitSearchText);
                if (pres.MatchPoints > 0)
                {
                    pres.UpdateSearchResult(searchText);
                    pset.Add(pres);
                }
            }

            retVal = pset.ToList();
        }

        return retVal;
    }

    private bool IsValidSearchText(string searchText)
    {
        // Trimmed text needs at least two characters, or must match AppConst.CjkRegex. Example: "
        // ab " passes with trimmed length 2, and "a" fails unless the regex matches it.
        return !string.IsNullOrWhiteSpace(searchText) && (searchText.Trim().Length >= 2 || AppConst.CjkRegex.IsMatch(searchText.Trim()));
    }

    /// <summary>
    /// Item1 is the text the search ran for and Item2 its matching ids. Results whose text no
    /// longer equals the current StandardSearchText are ignored, unless both are blank, so a slow,
    /// outdated search cannot overwrite a newer one.
    /// </summary>
    private void SearchComplete(Tuple<string, IList<string>> result)
    {
        if (result.Item1 == MediaLibraryTopBarVM.StandardSearchText
            || (result.Item1.IsNothing(considerWhiteSpaceNothing: true) && MediaLibraryTopBarVM.StandardSearchText.IsNothing(considerWhiteSpaceNothing: true)))
        {
            // Stopping here fixes the elapsed time that LogSearchStats later uploads.
            _SearchStopwatch.Stop();
            bool changedCollection = false;
            try
            {
                _PresentationsLock.EnterWriteLock();
                List<IMediaLibraryClmPresentationViewModel> searchedPresentations = null;

                // A null id list means "no search", so the full list is restored. The visible list
                // is rebuilt below only when its set of ids differs.
                if (result.Item2 == null)
                {
                    searchedPresentations = Presentations;
                }
                else
                {
                    searchedPresentations = new List<IMediaLibraryClmPresentationViewModel>();
                    // PresId must be unique and non-null here, because ToDictionary throws
                    // otherwise and the rebuild then stops.
                    var presentationsDictionary = Presentations.ToDictionary(item => item.PresId);

                    if (result.Item2 != null)
                    {
                        // The result keeps the order of the returned ids, and ids with no loaded
                        // presentation are skipped.
                        foreach (string pres in result.Item2)
                        {
                            if (presentationsDictionary.TryGetValue(pres, out var vm))
                            {
                                searchedPresentations.Add(vm);
                            }
                        }
                    }
                }

                // Queued to the UI thread, so this reset may run after the write lock below has
                // been released.
                DispatcherHelper.CheckBeginInvokeOnUi(() =>
                {
                    foreach (var pres in Presentations)
                    {
                        pres.IsSearchResult = false;
                    }
                });

                // Notifications are suspended so the Clear and AddRange below reach bindings as
                // one change.
                using (SearchedAndFilteredPresentations.SuspendNotifications())
                {
                    searchedPresentations ??= new List<IMediaLibraryClmPresentationViewModel>();
                    // Drops null entries and presentations whose IsAllowedByCall is false.
                    searchedPresentations = searchedPresentations.Where(x => x?.IsAllowedByCall ?? false).ToList();
                    if (IsAnyFindPresentationMode)
                    {
                        var presToRemove = new List<IMediaLibraryClmPresentationViewModel>();

                        if (IsFindPresentationMode)
                        {
                            // The open presentation matches by Id, or by MobileId when the open
                            // one has a non-blank MobileId; && binds tighter than ||.
                            if (_clmPlayerService.SingleWindowCurrentlyOpenClmPlayerInfo is { IsEmpty: false, ClmPlayer.Pres: { } openPres })
                            {
                                var foundCurrentlyOpenClm = searchedPresentations.SingleOrDefault(x =>
                                    (string.Equals(x.Presentation.Id, openPres.Id) || openPres.MobileId.IsSomething(considerWhiteSpaceNothing: true) &&
                                     string.Equals(x.Presentation.MobileId, openPres.MobileId)));
                                if (foundCurrentlyOpenClm is not null)
                                {
                                    presToRemove.Add(foundCurrentlyOpenClm);
                                }
                            }
                        }

                        presToRemove.AddRange(searchedPresentations.Where(x => x.MediaType == MediaType.WebsitePresentation));
                        presToRemove.AddRange(searchedPresentations.Where(x => x.IsTraining));
                        presToRemove.AddRange(searchedPresentations.Where(x => x.IsWebsitePresentation));

                        // One presentation can be queued several times by the checks above;
                        // List.Remove returns false for an item already removed, so repeats do no
                        // harm.
                        foreach (var pres in presToRemove)
                        {
                            searchedPresentations.Remove(pres);
                            pres.IsSelected = false;
                        }
                    }

                    // The list is replaced only when the id sets differ. Example: visible [A, B]
                    // and new [B, A] have equal counts and sets, so the current order stays and
                    // changedCollection remains false.
                    if (searchedPresentations.Count != SearchedAndFilteredPresentations.Count || !searchedPresentations.Select(x => x.PresId).ToHashSet()
                            .SetEquals(SearchedAndFilteredPresentations.Select(x => x.PresId).ToHashSet()))
                    {
                        SearchedAndFilteredPresentations.Clear();
                        SearchedAndFilteredPresentations.AddRange(searchedPresentations);
                        changedCollection = true;
                    }

                    foreach (IMediaLibraryClmPresentationViewModel pres in SearchedAndFilteredPresentations)
                    {
                        // Every visible presentation refreshes its match display against the
                        // current text, even when the list was not rebuilt.
                        pres.UpdateSearchResult(MediaLibraryTopBarVM.StandardSearchText);
                    }

                    // Text longer than one character switches to score ranking and clears the
                    // column sort. Null text gives a null length, which fails the comparison and
                    // selects the non-score comparer.
                    if (MediaLibraryTopBarVM.StandardSearchText?.Length > 1)
                    {
                        PresentationComparer = _PresentationScoreComparer;
                        SortColumn = string.Empty;
                    }
                    else
                    {
                        PresentationComparer = _PresentationNonScoreComparer;
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // Released on every path, including the one where the empty catch above swallowed
                // an exception.
                _PresentationsLock.ExitWriteLock();
            }

            try
            {
                // Runs outside the write lock; any exception here is only logged.
                UpdateLabelDirectoryCounts();
                UpdateIsPresentationsVisible(changedCollection);
                PostFilter();
            }

            catch (Exception e)
            {
                _logger.WriteException(e);
            }
        }
    }

    /// <summary>
    /// Loads only while _searchIndex is null. Afterwards the dictionary is cleared but left
    /// non-null, so later calls skip loading and only set the initialized flag. If loading fails,
    /// the empty dictionary left by loadIndex also prevents any retry.
    /// </summary>
    public void LoadSearchIndex()
    {
        if (_searchIndex == null)
        {
            loadIndex();

            List<IMediaLibraryClmPresentationViewModel> currentPresentations = null;
            try
            {
                _PresentationsLock.EnterReadLock();
                // Copies the list under the read lock so the SetIndex loop below runs without
                // holding it.
                currentPresentations = Presentations.Where(x => x.PresId != null).ToList();
            }
            finally
            {
                _PresentationsLock.ExitReadLock();
            }

            foreach (var pres in currentPresentations!.Where(x => x.PresId != null))
            {
                if (_searchIndex.ContainsKey(pres.PresId))
                {
                    pres.SetIndex(_searchIndex[pres.PresId].PresentationSearchDataIndex,
                        _searchIndex[pres.PresId].KeyMessagesSearchDataIndex);
                }
            }

            _searchIndex.Clear();
        }

        lock (_isInitializedLock)
        {
            _isInitialized = true;
        }
    }

    /// <summary>
    /// The empty dictionary is assigned first, so _searchIndex is non-null even when the table read
    /// fails. A null table result keeps it empty, and duplicate Ids make ToDictionary throw into
    /// the logging catch.
    /// </summary>
    private void loadIndex()
    {
        try
        {
            _searchIndex = new Dictionary<string, EnhancedSearchIndex>();
            var res = _dataBaseService.Table<EnhancedSearchIndex>(_dataBaseService.MainDbConn);

            if (res != null)
            {
                _searchIndex = res.ToDictionary(x => x.Id);
            }
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }
    }

    /// <summary>
    /// Stops both timers, then uploads on a thread-pool task. A positive rank adds the rank and an
    /// incremented launch count. The query text and counter are read when the task runs, and
    /// exceptions inside the task are not caught by this try.
    /// </summary>
    public void LogSearchStats(int rank)
    {
        try
        {
            _SearchTimer.Stop();
            _SearchStopwatch.Stop();
            var logHeler = ServiceLocator.Current.GetInstance<IEngageLogUploadService>();
            Task.Run(() =>
            {
                if (rank > 0)
                {
                    logHeler.UploadLog(EngageLogMessageType.SearchMetricsWindows, _UniqueSearchId,
                        _SearchStopwatch.ElapsedMilliseconds.ToString(), $"query: {MediaLibraryTopBarVM.StandardSearchText}", rank.ToString(),
                        (++_PresentationLaunchCount).ToString());
                }
                else
                {
                    logHeler.UploadLog(EngageLogMessageType.SearchMetricsWindows, _UniqueSearchId,
                        _SearchStopwatch.ElapsedMilliseconds.ToString(), $"query: {MediaLibraryTopBarVM.StandardSearchText}");
                }
            });
        }

        catch (Exception e)
        {
            _logger.Error(e);
        }
    }

    /// <summary>
    /// Slide results are cleared for every request; the server search runs only for valid text with
    /// advanced mode on, where == true also excludes null.
    /// </summary>
    private void SearchRequested(string searchTerm)
    {
        SlideListVM.ClearSearchResults();
        if (IsValidSearchText(searchTerm) && MediaLibraryTopBarVM.IsSearchAdvanced == true)
        {
            IsShowingAdvancedResults = true;
            PerformAdvancedSearch.ExecuteSafe(searchTerm);
        }
    }

    /// <summary>
    /// Blank terms return an empty response without any request. Otherwise one POST is sent with a
    /// 10-second limit. Unauthorized, Forbidden or null responses trigger reauthentication and a
    /// recursive retry, and every outcome uploads a metric and may show a dialog.
    /// </summary>
    private async Task<ContentSearchResponse> PerformAdvancedSearchAsync(string searchTerm)
    {
        var retVal = new ContentSearchResponse(searchTerm);
        if (!string.IsNullOrWhiteSpace(searchTerm))
        {
            _CurrentShareCount = 0;
            // The first eight characters of a new GUID form an id that ties this search's log
            // uploads together; a retry replaces it.
            _UniqueAdvancedSearchId = Guid.NewGuid().ToString().Substring(0, 8);
            var httpRequest = new HttpRequestMessage(HttpMethod.Post, $"{_SessionContextProvider.AuthContext.RestApiParams.BaseApiAddress}/api/v1/gateway-webapi/vaultcrm/clm-search");
            var sessionToken = _SessionContextProvider.AuthContext.RestApiParams.SecurityToken;

            var endpoint = _SessionContextProvider.AuthContext.RestApiParams.EndPoint;
            // An endpoint ending in "/api" loses those four characters before being sent in the
            // X-Vault-Endpoint header.
            if (endpoint.EndsWith("/api"))
            {
                endpoint = endpoint.Substring(0, endpoint.Length - "/api".Length);
            }
            httpRequest.Headers.Add("X-Vault-Session", sessionToken);
            httpRequest.Headers.Add("X-Vault-Endpoint", endpoint);
            httpRequest.Headers.Add("capabilityLevel", "3");
            // The request already holds an absolute URI, so this base address is not needed to
            // resolve it.
            var httpClient = new HttpClientWithProxyCredentials()
            {
                BaseAddress = httpRequest.RequestUri
            };
            var searchParams = new ContentSearchRequest()
            {
                Query = searchTerm,
                Limit = 200,
            };
            httpRequest.Content = new StringContent(JsonConvert.SerializeObject(searchParams));
            httpRequest.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            try
            {
                if (ServiceLocator.Current.GetInstance<INetworkWrapper>()?.IsNetworkAvailable() == true)
                {
                    _AdvancedStopwatch.Restart();
                    // The pessimistic strategy stops waiting after 10 seconds and throws
                    // TimeoutRejectedException, which is handled below.
                    var responseMessage = await Policy.TimeoutAsync(10, TimeoutStrategy.Pessimistic).ExecuteAsync(async () => await httpClient.SendAsync(httpRequest));
                    if (responseMessage == null || responseMessage.StatusCode == HttpStatusCode.Unauthorized || responseMessage.StatusCode == HttpStatusCode.Forbidden)
                    {
                        var loginVM = ServiceLocator.Current.GetInstance<ILogInVM>();
                        // The retry builds a new request, so it picks up whatever token the
                        // reauthentication stored in the session context.
                        await loginVM.AttemptReauthenticate();

                        // Example: starting from 0, failures raise the count to 1, 2 and 3, each
                        // followed by a retry; a fourth failure reaches 4 and gives up, so at most
                        // four requests are sent. Only a response that is not an auth failure
                        // resets the count.
                        _AdvancedSearchFailSafeCount++;
                        if (_AdvancedSearchFailSafeCount <= 3)
                        {
                            retVal = await PerformAdvancedSearchAsync(searchTerm);
                        }
                        else
                        {
                            _logger.Error($"Advanced search token error: {searchTerm}", false);
                            ServiceLocator.Current.GetInstance<IEngageLogUploadService>().UploadLog(EngageLogMessageType.AdvancedSearchCompleted,
                                _UniqueAdvancedSearchId, _AdvancedStopwatch.Elapsed.TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture), $"query: {MediaLibraryTopBarVM.SearchText}",
                                "Windows CRM Desktop", "Token Error");

                            _dialogService.ShowAdvancedSearchUnavailable();
                        }
                    }
                    else
                    {
                        _AdvancedSearchFailSafeCount = 0;

                        var responseContent = await responseMessage.Content.ReadAsStringAsync();

                        // Only a 400 response whose body contains a "message" field counts as an
                        // invalid query; any other status falls through and is parsed as a result.
                        if (responseContent.Contains("\"message\":") && responseMessage.StatusCode == HttpStatusCode.BadRequest)
                        {
                            _dialogService.ShowAdvancedSearchInvalid();
                            _logger.Error($"Advanced search server error: {responseContent}", false);
                            ServiceLocator.Current.GetInstance<IEngageLogUploadService>().UploadLog(EngageLogMessageType.AdvancedSearchCompleted,
                                _UniqueAdvancedSearchId, "0",
                                $"query: {MediaLibraryTopBarVM.SearchText}", "Windows CRM Desktop", responseContent);
                        }
                        else
                        {
                            // A body that deserializes to null still yields an empty response that
                            // carries the term.
                            retVal = JsonConvert.DeserializeObject<ContentSearchResponse>(responseContent) ?? new ContentSearchResponse(searchTerm);

                            if (retVal?.Data?.Total == 0)
                            {
                                // tell user that results found on server, but not found due to bad data/connectivity issues
                                _dialogService.ShowAdvancedSearchFilteredResultsError();

                                _logger.Error($"Advanced search filtered results error: {responseContent}", false);
                                ServiceLocator.Current.GetInstance<IEngageLogUploadService>().UploadLog(EngageLogMessageType.AdvancedSearchCompleted, 
                                    _UniqueAdvancedSearchId, _AdvancedStopwatch.Elapsed.TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture), $"query: {MediaLibraryTopBarVM.SearchText}",
                                    "Windows CRM Desktop", responseContent);
                            }
                            else
                            {
                                ServiceLocator.Current.GetInstance<IEngageLogUploadService>().UploadLog(EngageLogMessageType.AdvancedSearchCompleted, 
                                    _UniqueAdvancedSearchId, _AdvancedStopwatch.Elapsed.TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture), $"query: {MediaLibraryTopBarVM.SearchText}",
                                    "Windows CRM Desktop", responseContent);
                            }
                        }
                    }
                }
                else
                {
                    // When offline, no request is sent, and the upload reports "0" seconds with
                    // the reason "Offline".
                    _dialogService.ShowInternetRequired();
                    ServiceLocator.Current.GetInstance<IEngageLogUploadService>().UploadLog(EngageLogMessageType.AdvancedSearchCompleted, 
                        _UniqueAdvancedSearchId, "0",
                        $"query: {MediaLibraryTopBarVM.SearchText}", "Windows CRM Desktop", "Offline");
                }
            }
            catch (TimeoutRejectedException)
            {
                _AdvancedStopwatch.Stop();
                _logger.Error($"Advanced search timeout: {searchTerm}", false);
                ServiceLocator.Current.GetInstance<IEngageLogUploadService>().UploadLog(EngageLogMessageType.AdvancedSearchCompleted, _UniqueAdvancedSearchId,
                    _AdvancedStopwatch.Elapsed.TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture), $"query: {MediaLibraryTopBarVM.SearchText}",
                    "Windows CRM Desktop", "Timeout");

                _dialogService.ShowAdvancedSearchUnavailable();
            }
            catch (Exception e)
            {
                _AdvancedStopwatch.Stop();
                _logger.Error($"Advanced search exception: {e.Message} *** Search text: {searchTerm}", false);
                ServiceLocator.Current.GetInstance<IEngageLogUploadService>().UploadLog(EngageLogMessageType.AdvancedSearchCompleted, _UniqueAdvancedSearchId,
                    _AdvancedStopwatch.Elapsed.TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture), $"query: {MediaLibraryTopBarVM.SearchText}",
                    "Windows CRM Desktop", e.Message);

                _dialogService.ShowAdvancedSearchUnavailable();
            }

            // Runs for success and every handled failure, so callers always receive the term and
            // the Slides list built by RefreshAdvancedSearchResults.
            retVal.SearchTerm = searchTerm;
            retVal.Slides = RefreshAdvancedSearchResults(retVal);
        }
        return retVal;
    }
}
