/*
 * Keeps a searched, filtered and sorted list of presentation slides for a grid. SetSearchResults
 * stores every slide of a search, and SetFilteredPresentationIds supplies the allowed presentation
 * ids. UpdateSlides then copies up to 100 matching slides into SearchedAndFilteredSlides. A
 * DynamicData pipeline sorts that collection with the current comparer and binds the result into
 * FinalSlides on the main thread. Column headers run the Sort command, which swaps the comparer to
 * re-sort, and selection changes toggle IsSelected on the old and new slide. A lock on
 * SearchedAndFilteredSlides guards the full list, the id list and the visible collection together.
 */
using DynamicData;
using DynamicData.Binding;

using ReactiveUI;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.ViewModels.Controls;
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;
using Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary;

using MelneDor.Common.Wrappers;

using SeltaVo;
using SeltaVo.Settings;

namespace Tortenex.CrmDesktop.ViewModels.MediaLibrary;

public class SlideListVM : ViewModelBase
{
    /// <summary>
    /// Unsorted input of the sort pipeline; the view reads FinalSlides, which is its sorted, bound
    /// copy.
    /// </summary>
    public ObservableCollectionExtended<PresentationSlide> SearchedAndFilteredSlides { get; } = new();

    /// <summary>
    /// Assigned by Bind in the constructor's pipeline, not by any setter.
    /// </summary>
    private ReadOnlyObservableCollection<PresentationSlide> _FinalSlides;

    public ReadOnlyObservableCollection<PresentationSlide> FinalSlides
    {
        get => _FinalSlides;
    }

    private PresentationSlide _SelectedSlide;

    public PresentationSlide SelectedSlide
    {
        get => _SelectedSlide;
        set => this.RaiseAndSetIfChanged(ref _SelectedSlide, value);
    }

    private IDataViewModeProvider _DataViewModeProvider;

    public IDataViewModeProvider DataViewModeProvider
    {
        get => _DataViewModeProvider;
        set => this.RaiseAndSetIfChanged(ref _DataViewModeProvider, value);
    }

    private IMessageService MessageService { get; }

    private ILogWrapper LogWrapper { get; }

    public GridHeaderVM SlideNameHeaderVM { get; }

    public GridHeaderVM MediaNameHeaderVM { get; }

    public GridHeaderVM SlideTypeHeaderVM { get; }

    public GridHeaderVM ProductHeaderVM { get; }

    public GridHeaderVM DownloadStatusHeaderVM { get; }

    public GridHeaderVM LastOpenedHeaderVM { get; }

    private string _NoResultsMessage;

    public string NoResultsMessage
    {
        get => _NoResultsMessage;
        set => this.RaiseAndSetIfChanged(ref _NoResultsMessage, value);
    }

    public bool IsShowingResults
    {
        get => _IsShowingResults;
        set => this.RaiseAndSetIfChanged(ref _IsShowingResults, value);
    }

    public ReactiveCommand<PresentationSlide, PresentationSlide> SelectSlide { get; }

    public ReactiveCommand<PresentationSlide, Unit> OpenSlideRequested { get; }

    public ReactiveCommand<PresentationSlide, PresentationSlide> DownloadSlideRequested { get; }

    private PresentationSlideComparer _PresentationSlideComparer;

    /// <summary>
    /// Each new value reaches Sort's comparerChanged through WhenAnyValue, so assigning here
    /// re-sorts FinalSlides.
    /// </summary>
    public PresentationSlideComparer PresentationSlideComparer
    {
        get => _PresentationSlideComparer;
        private set => this.RaiseAndSetIfChanged(ref _PresentationSlideComparer, value);
    }

    private ReactiveCommand<SortParameter, Unit> _Sort;

    public ReactiveCommand<SortParameter, Unit> Sort
    {
        get => _Sort;
    }

    /// <summary>
    /// Presentation ids allowed by the current filter. A slide is shown only when its presentation
    /// id is listed here, so an empty list shows nothing.
    /// </summary>
    private readonly List<string> _FilteredPresentationIds = new();
    /// <summary>
    /// Every slide from the last search, before filtering and the 100-slide cap; UpdateSlideStatus
    /// updates these, not only the visible ones.
    /// </summary>
    private readonly List<PresentationSlide> _AllSlides = new();

    /// <summary>
    /// Starts true so an empty result is not reported before any search has run.
    /// </summary>
    private bool _IsShowingResults = true;
    /// <summary>
    /// Starts at SlideName to match the Slide Name comparer assigned in the constructor.
    /// </summary>
    private SortParameter CurrentSort { get; set; } = SortParameter.SlideName;
    private PresentationSlideComparer _SlideNameComparer = new(PresentationSlideColumn.SlideName);
    /// <summary>
    /// Term passed to the latest SetSearchResults or cleared by ClearSearchResults;
    /// SetFilteredPresentationIds ignores ids sent for any other term.
    /// </summary>
    private string _LastSearchText = string.Empty;
    /// <summary>
    /// Maps each sort parameter to its column header, filled by CreateGridHeaderVM; SortSlides uses
    /// it to find both the header to update and the header to reset.
    /// </summary>
    private Dictionary<SortParameter, GridHeaderVM> _GridHeaderCynoTec = new();

    public SlideListVM(ILogWrapper logWrapper,
                       IDataViewModeProvider dataViewModeProvider,
                       IMessageService messageService)
    {
        LogWrapper = logWrapper;
        DataViewModeProvider = dataViewModeProvider;
        MessageService = messageService;

        // The commands are created before the headers because CreateGridHeaderVM hands _Sort to
        // each header.
        _Sort = ReactiveCommand.Create((SortParameter sortParameter) => SortSlides(sortParameter));

        SelectSlide = ReactiveCommand.Create((PresentationSlide presentationSlide) => SelectedSlide = presentationSlide);

        // Here opening or downloading only selects the slide; DownloadSlideRequested also emits
        // the slide as its result.
        OpenSlideRequested = ReactiveCommand.Create((PresentationSlide presentationSlide) =>
        {
            SelectedSlide = presentationSlide;
            return Unit.Default; 
        });
        
        DownloadSlideRequested = ReactiveCommand.Create((PresentationSlide presentationSlide) => SelectedSlide = presentationSlide);

        // This header gets _SlideNameComparer, the same instance used below as the starting
        // comparer.
        SlideNameHeaderVM = CreateGridHeaderVM("Slide Name", SortParameter.SlideName, _SlideNameComparer);

        MediaNameHeaderVM = CreateGridHeaderVM("Media Name", SortParameter.MediaName, new(PresentationSlideColumn.MediaName));

        SlideTypeHeaderVM = CreateGridHeaderVM("Type", SortParameter.SlideType, new(PresentationSlideColumn.SlideType));

        ProductHeaderVM = CreateGridHeaderVM("Product", SortParameter.Product, new(PresentationSlideColumn.Product));

        DownloadStatusHeaderVM = CreateGridHeaderVM("Download Status", SortParameter.DownloadStatus, new(PresentationSlideColumn.DownloadStatus));

        LastOpenedHeaderVM = CreateGridHeaderVM("Last Opened", SortParameter.LastOpened, new(PresentationSlideColumn.LastOpened));

        SetNoResultsLabel();

        // Set before the pipeline is built so Sort starts with slide-name order.
        PresentationSlideComparer = _SlideNameComparer;

        // Sort re-sorts whenever PresentationSlideComparer changes, and Bind writes the sorted
        // items into _FinalSlides on the main thread scheduler.
        SearchedAndFilteredSlides.ToObservableChangeSet()
                                 .Sort(PresentationSlideComparer, comparerChanged: this.WhenAnyValue(vm => vm.PresentationSlideComparer))
                                 .ObserveOn(RxApp.MainThreadScheduler)
                                 .Bind(out _FinalSlides)
                                 .Subscribe();
    }

    protected override bool Activated(CompositeDisposable disposable)
    {
        bool subscriptionsValid = base.Activated(disposable);

        _Sort.ThrownExceptions.Subscribe(x => LogWrapper.Error(x));
        SelectSlide.ThrownExceptions.Subscribe(x => LogWrapper.Error(x));
        OpenSlideRequested.ThrownExceptions.Subscribe(x => LogWrapper.Error(x));
        DownloadSlideRequested.ThrownExceptions.Subscribe(x => LogWrapper.Error(x));

        // Buffer(2, 1) pairs each selection with the one before it. For example, selecting B after
        // A gives (A, B), so A is deselected and B selected. WhenAnyValue emits the current value
        // first, so the first real selection arrives as (null, A).
        this.WhenAnyValue(vm => vm.SelectedSlide)
            .Buffer(2, 1)
            .Select(x => (x[0], x[1]))
            .Subscribe(x =>
            {
                if (x.Item1 != null) x.Item1.IsSelected = false;
                if (x.Item2 != null) x.Item2.IsSelected = true;
            })
            .DisposeWith(disposable);

        return subscriptionsValid;
    }

    /// <summary>
    /// Every header shares the one _Sort command and is registered under its sort parameter;
    /// registering the same parameter again replaces the earlier header.
    /// </summary>
    private GridHeaderVM CreateGridHeaderVM(string headerText,
                                            SortParameter sortParameter,
                                            PresentationSlideComparer presentationSlideComparer,
                                            bool isSortable = true)
    {
        GridHeaderVM gridHeaderVM = new()
        {
            HeaderText = headerText,
            Command = _Sort,
            SortParameter = sortParameter,
            IsSortable = isSortable,
            PresentationSlideComparer = presentationSlideComparer
        };

        lock (_GridHeaderCynoTec)
        {
            _GridHeaderCynoTec[sortParameter] = gridHeaderVM;
        }

        return gridHeaderVM;
    }

    /// <summary>
    /// Clicking the active column inverts its direction. Clicking another column clears the old
    /// header's direction, sets the new one to Up and makes it current. For example, with Slide
    /// Name active, clicking Product sets Slide Name to None and Product to Up, and a second click
    /// on Product inverts it. Parameters with no header are ignored.
    /// </summary>
    public void SortSlides(SortParameter sortParameter)
    {
        if (_GridHeaderCynoTec.ContainsKey(sortParameter))
        {
            GridHeaderVM gridHeaderVM = _GridHeaderCynoTec[sortParameter];

            if (CurrentSort == sortParameter)
            {
                gridHeaderVM.SortDirection = gridHeaderVM.SortDirection.Invert();
            }
            else
            {
                _GridHeaderCynoTec[CurrentSort].SortDirection = Direction.None;
                gridHeaderVM.SortDirection = Direction.Up;
                CurrentSort = sortParameter;
            }

            // Creates a new instance each time so DynamicData can re-sort the list
            PresentationSlideComparer = gridHeaderVM.PresentationSlideComparer.Clone();
        }

    }

    /// <summary>
    /// Replaces the full slide list and reapplies the current id filter. The stored term is what
    /// later SetFilteredPresentationIds calls must match.
    /// </summary>
    public void SetSearchResults(string searchTerm, List<PresentationSlide> presentationSlides)
    {
        _LastSearchText = searchTerm;

        lock (SearchedAndFilteredSlides)
        {
            _AllSlides.Clear();
            _AllSlides.AddRange(presentationSlides);

            UpdateSlides();
        }
    }

    /// <summary>
    /// The rebuild runs inside SuspendNotifications so bound observers see the change once, when
    /// the scope ends, rather than once per item.
    /// </summary>
    private void UpdateSlides()
    {
        lock (SearchedAndFilteredSlides)
        {
            using (SearchedAndFilteredSlides.SuspendNotifications())
            {
                SearchedAndFilteredSlides.Clear();

                // Keeps the slides whose presentation id passes the filter, in _AllSlides order,
                // and stops at 100. For example, 250 matches show only the first 100, and sorting
                // happens afterwards.
                List<PresentationSlide> currentSlides =
                    _AllSlides.Where(x => _FilteredPresentationIds.Contains(x.Presentation.Id))
                              .Take(100)
                              .ToList();

                if (currentSlides.Any())
                {
                    SearchedAndFilteredSlides.AddRange(currentSlides);
                }

                // Reports false when nothing passed the filter, so an empty result is visible to
                // the view.
                UpdateShowingResults(SearchedAndFilteredSlides.Any());
            }
        }
    }

    /// <summary>
    /// Empties only the visible list; _AllSlides and the filter ids stay as they were.
    /// </summary>
    public void ClearSearchResults()
    {
        _LastSearchText = string.Empty;

        lock (SearchedAndFilteredSlides)
        {
            SearchedAndFilteredSlides.Clear();
        }

        // Resets the flag to true, as at start-up, instead of reporting an empty result.
        UpdateShowingResults(true);
    }

    /// <summary>
    /// The flag is set through the UI dispatcher, so this can be called from any thread.
    /// </summary>
    private void UpdateShowingResults(bool showStatus)
    {
        DispatcherHelper.CheckBeginInvokeOnUi(() =>
        {
            IsShowingResults = showStatus;
        });
    }

    public void SetFilteredPresentationIds(string searchText, List<string> presentationIds)
    {
        // make sure these results are for the same search text
        // may have been a race condition on really quick back-to-back searches
        if (searchText == _LastSearchText)
        {
            lock (SearchedAndFilteredSlides)
            {
                _FilteredPresentationIds.Clear();

                // A null list leaves the filter empty, which hides every slide.
                if (presentationIds != null)
                {
                    _FilteredPresentationIds.AddRange(presentationIds);
                }

                UpdateSlides();
            }
        }
    }

    /// <summary>
    /// Updates every slide of the presentation in the full list on the UI thread at low priority.
    /// When isDownloading is omitted, it becomes true only for the Downloading status.
    /// </summary>
    public void UpdateSlideStatus(string presId, PresentationStatus presentationStatus, bool? isDownloading = default)
    {
        DispatcherHelper.CheckBeginInvokeOnUi(() =>
        {
            lock (SearchedAndFilteredSlides)
            {
                foreach (PresentationSlide presentationSlide in _AllSlides.Where(x => x.Presentation.Id == presId))
                {
                    presentationSlide.PresentationStatus = presentationStatus;
                    presentationSlide.IsDownloading = isDownloading ?? presentationStatus == PresentationStatus.Downloading;
                    presentationSlide.UpdateThumbnailPath();
                }
            }
        }, Microsoft.UI.Dispatching.DispatcherQueuePriority.Low);
    }

    /// <summary>
    /// Renames all six headers and reloads the no-results text.
    /// </summary>
    public void UpdateLabelText(string mediaNameLabel,
                                string slideNameLabel,
                                string typeLabel,
                                string productLabel,
                                string downloadStatusLabel,
                                string lastOpenedLabel)
    {
        MediaNameHeaderVM.HeaderText = mediaNameLabel;
        SlideNameHeaderVM.HeaderText = slideNameLabel;
        SlideTypeHeaderVM.HeaderText = typeLabel;
        ProductHeaderVM.HeaderText = productLabel;
        DownloadStatusHeaderVM.HeaderText = downloadStatusLabel;
        LastOpenedHeaderVM.HeaderText = lastOpenedLabel;

        SetNoResultsLabel();
    }

    private void SetNoResultsLabel()
    {
        NoResultsMessage = MessageService.GetMessageText(MessageCatalogConstants.MSG_CLM_NO_SEARCH_RESULTS,
                                                         MessageCatalogConstants.MSG_CAT_CLM,
                                                         "No results found");
    }
}
