/*
 * Builds and maintains the presenter view's thumbnail list from the slideshow's CLM player, and
 * keeps its selection, navigation buttons and hide/unhide context menu in step with that player.
 * The constructor wires everything up: an event-aggregator subscription for hidden-state changes,
 * a key-message-viewed handler, and Rx subscriptions on the content viewer's Pres and
 * IsNavigationDisabled and on this pane's SelectedThumbnail and ContextMenuTargetThumbnail. When
 * Pres changes, InitSlides rebuilds the list from the parent presentation at idle priority, then
 * mirrors the slideshow's current selection. A user selection goes through SelectThumbnail, which
 * moves the viewer to the chosen slide. The static
 * SkipPresenterViewThumbnailSelectionChangedNotification scope stops these selection paths from
 * re-entering each other. Cleanup undoes the constructor's subscriptions and has to be called when
 * the container closes.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Threading;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.Core;
using ReactiveUI;
using MelneDor.Common.Applications;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Services;
using Prism.Events;
using CommonServiceLocator;
using ClmPlayer.Utils;
using MelneDor.Common.Applications.Infrastructure;
using SeltaVo.Settings;
using static ClmPlayer.Utils.IPresenterView;
using ClmPlayer.View.Controls;
using ClmPlayer.Metadata;
using GalaSoft.MvvmLight.Command;

namespace ClmPlayer.ViewModel
{
    /// <summary>
    /// This is the corresponding viewmodel of the presenter view thumbnail pane.
    /// </summary>
    public class VMPresenterViewThumbnailPane : ViewModelBase, IAttendeeSlideViewNavigation
    {
        /// <summary>
        /// Every ClmPlayerVM lookup goes through this reference, via its SlideshowMirrorSource, so
        /// the pane never holds the player itself.
        /// </summary>
        private IPresenterView _presenterView;
        private readonly IClmHiddenSlideService _hiddenSlideService;
        private readonly IEventAggregator _eventAggregator;
        private ObservableCollection<VMPresenterViewThumbnail> _thumbnails;
        private VMPresenterViewThumbnail _selectedThumbnail;
        private double _scrollBarThumbWidth = ConstantsClm.SCROLLBAR_COLLAPSED_WIDTH;
        private IMessageService _messageService;
        /// <summary>
        /// The thumbnail the context menu acts on; the constructor's Rx bindings derive
        /// IsHideSlideAvailable and HideSlideLabel from it.
        /// </summary>
        private VMPresenterViewThumbnail _contextMenuTargetThumbnail;
        private bool _isHideSlideAvailable;
        private string _hideSlideLabel;

        public VMPresenterViewThumbnailPane(IPresenterView presenterView, IMessageService messageService)
        {
            _presenterView = presenterView;

            _messageService = messageService;

            // Resolved through ServiceLocator rather than the constructor, so both services must
            // be registered before the pane is created or GetInstance throws.
            _hiddenSlideService = ServiceLocator.Current.GetInstance<IClmHiddenSlideService>();
            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            // Paired with the Unsubscribe in Cleanup; this pane also receives the events it
            // publishes itself in ToggleHideContextMenuTargetSlide.
            _eventAggregator.GetEvent<SlideHiddenStateChangedEvent>().Subscribe(OnSlideHiddenStateChanged);
            HideSlideCommand = new RelayCommand(ToggleHideContextMenuTargetSlide);

            // Removing before adding keeps at most one copy of this handler on the tracker, even
            // if it was already attached.
            ClmPlayerVM.KeyMessageTracker.KeyMsgViewedEvent -= OnKeyMsgViewedEvent;
            ClmPlayerVM.KeyMessageTracker.KeyMsgViewedEvent += OnKeyMsgViewedEvent;
            // WhenAnyValue emits the current Pres as soon as it is subscribed, so the list is
            // first built here and then rebuilt on every later Pres change.
            AddRxDisposable(ClmPlayerVM.VmClmContentViewer.WhenAnyValue(x => x.Pres)
                                                          .ObserveOn(RxApp.MainThreadScheduler)
                                                          .Subscribe(_ => 
                                                          { 
                                                              InitSlides(); 
                                                          }));
            // IsHideSlidesEnabled is read each time the target changes and is not observed itself;
            // grouped sub-presentation rows have a null Slide, so they never offer hide.
            AddRxDisposable(this.WhenAnyValue(x => x.ContextMenuTargetThumbnail)
                .Select(contextMenuTargetThumbnail => IsHideSlidesEnabled && contextMenuTargetThumbnail?.Slide != null)
                .BindTo(this, x => x.IsHideSlideAvailable));
            // Watches both the target and the target's IsHidden, so the label flips after a toggle
            // as well as when a new target is chosen: hidden gives the unhide text (fallback
            // "Show"), otherwise the hide text (fallback "Hide").
            AddRxDisposable(this.WhenAnyValue(x => x.ContextMenuTargetThumbnail, x => x.ContextMenuTargetThumbnail.IsHidden,
                (contextMenuTargetThumbnail, isHidden) => isHidden ?
                    _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_UNHIDE_SLIDE, MessageCatalogConstants.MSG_CAT_CLM, "Show") :
                    _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_HIDE_SLIDE, MessageCatalogConstants.MSG_CAT_CLM, "Hide"))
                .BindTo(this, x => x.HideSlideLabel));

            // Whenever the viewer's navigation lock flips, the next-slide thumbnail after a
            // required sub-presentation slide is refreshed.
            AddRxDisposable(ClmPlayerVM.VmClmContentViewer.WhenAnyValue(x => x.IsNavigationDisabled)
                                         .ObserveOn(RxApp.MainThreadScheduler)
                                         .Subscribe(_ => 
                                         {
                                             OnSlideNavigationEnabled();
                                         }));
            // Selection changes reach OnSelectedThumbnailChanged on the main scheduler; that
            // method ignores them while a skip scope is open.
            AddRxDisposable(this.WhenAnyValue(x => x.SelectedThumbnail)
                                    .ObserveOn(RxApp.MainThreadScheduler)
                                    .Subscribe(_ =>
                                    {
                                        OnSelectedThumbnailChanged();
                                    }));
        }


        /// <summary>
        /// Gets/Sets the Thumbnails.
        /// </summary>
        /// <value>Observable collection of thumbnails seen in the list view.</value>
        public ObservableCollection<VMPresenterViewThumbnail> Thumbnails
        {
            get
            {
                // Created lazily, so the getter returns null only if the setter was given null.
                if (_thumbnails == null)
                {
                    _thumbnails = new ObservableCollection<VMPresenterViewThumbnail>();
                }
                return _thumbnails;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _thumbnails, value, nameof(Thumbnails));
            }
        }

        /// <summary>
        /// Gets/Sets the current SelectedThumbnail.
        /// </summary>
        public VMPresenterViewThumbnail SelectedThumbnail
        {
            get
            {
                return _selectedThumbnail;
            }
            set
            {
                // Keeps IsSelected true on at most one thumbnail: the old one is cleared before
                // the swap and the new one set after, so re-assigning the same thumbnail leaves it
                // selected.
                if (_selectedThumbnail != null)
                    _selectedThumbnail.IsSelected = false;
                this.RaiseAndSetIfChangedTS(ref _selectedThumbnail, value, nameof(SelectedThumbnail));
                if (_selectedThumbnail != null)
                    _selectedThumbnail.IsSelected = true;
            }
        }

        /// <summary>
        /// Gets the CLM player VM.
        /// </summary>
        /// <value>The CLM player VM.</value>
        private VMClmPlayer ClmPlayerVM => _presenterView.SlideshowMirrorSource.ClmPlayerVM;

        /// <summary>
        /// Gets the slideshow PaneVM.
        /// </summary>
        private VMThumbnailPane SlideshowThumbnailPaneVM => ClmPlayerVM.VMThumbnailPane;

        /// <summary>
        /// Is the clmPlayerVM valid? by checking if pres is loaded.
        /// </summary>
        private bool IsValidClmPlayer => _presenterView?.SlideshowMirrorSource?.ClmPlayerVM?.Pres != null;

        /// <summary>
        /// Finds the parent presentation of the current presentation.
        /// </summary>
        private LogicalPresentation ParentPres => ClmPlayerVM.VmClmContentViewer.IsSubPres ? ClmPlayerVM.VmClmContentViewer.ParentPres : CurrentPres;


        /// <summary>
        /// Finds the current presentation.
        /// </summary>
        private LogicalPresentation CurrentPres => ClmPlayerVM.VmClmContentViewer.Pres;

        /// <summary>
        /// Gets/Sets the ScrollBarThumbWidth .
        /// </summary>
        /// <value>The scroll bar thumb width.</value>
        public double ScrollBarThumbWidth
        {
            get
            {
                return _scrollBarThumbWidth;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _scrollBarThumbWidth, value, nameof(ScrollBarThumbWidth));
            }
        }

        /// <summary>
        /// Computed on every read, and the out values are discarded; bindings see a change only
        /// when OnSlideHiddenStateChanged raises PropertyChanged for it.
        /// </summary>
        public bool IsNextSlideEnabled
        {
            get
            {
                return !ClmPlayerVM.VmClmContentViewer.IsNavigationDisabled && ClmPlayerVM.VmClmContentViewer.GetPresenterViewNextSlideInfo(out _, out _, out _);
            }
        }

        public bool IsPrevSlideEnabled
        {
            get
            {
                return !ClmPlayerVM.VmClmContentViewer.IsNavigationDisabled && ClmPlayerVM.VmClmContentViewer.GetPresenterViewPrevSlideInfo(out _, out _);
            }
        }

        /// <summary>
        /// Inits the slides.
        /// </summary>
        private void InitSlides()
        {
            // Runs on the dispatcher at ApplicationIdle priority after pending work, so the old
            // thumbnails stay visible until the rebuild runs. The caller observes on the main
            // scheduler, so CurrentDispatcher is the UI dispatcher.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new System.Action(() =>
            {
                // Checked again inside the deferred action because the presentation may have
                // unloaded between scheduling and running.
                if (!IsValidClmPlayer)
                    return;
                // The scope stops clearing and refilling the list from triggering selection-driven
                // navigation.
                using (new SkipPresenterViewThumbnailSelectionChangedNotification())
                {
                    Thumbnails.Clear();
                    // Counts main-presentation rows only; sub-presentation rows don't advance it.
                    // Example: main slides A, B (owning sub-presentation S, not current), C give
                    // rows A(0), grouped S, B(1), C(2).
                    int mainPresSlideIdx = 0;
                    // foreach main pres slide
                    foreach (var mainSlide in ParentPres.ExistingPresentationSlides)
                    {
                        // add the sub pres of the slide once
                        if (!string.IsNullOrWhiteSpace(mainSlide.SubPresentationId) &&
                            !Thumbnails.Any(x => x.Pres.Id.Equals(mainSlide.SubPresentationId)))
                        {
                            // get the sub pres for the mainslide's subpres id
                            var subPres = ClmPlayerVM.SubPresentations.FirstOrDefault(x => x.Id.Equals(mainSlide.SubPresentationId));
                            if (subPres is not null)
                            {
                                // Only the sub-presentation being shown is expanded into one row
                                // per slide, indexed from 0; any other becomes a single grouped
                                // row.
                                if (subPres.Id.Equals(CurrentPres.Id))
                                {
                                    // we are in the sub pres so list out the sub pres slides
                                    for (int subIdx = 0; subIdx < subPres.ExistingPresentationSlides.Count; subIdx++)
                                    {
                                        AddSubPresSlide(subPres, subPres.ExistingPresentationSlides[subIdx], subIdx);
                                    }
                                }
                                else
                                {
                                    // add a panel with the subPres
                                    AddGroupedSubPres(subPres);
                                }
                            }
                        }

                        // The main slide is always added after its sub-presentation rows, and
                        // still added when the sub-presentation id has no match.
                        AddMainPresSlide(ref mainPresSlideIdx, ParentPres, mainSlide);
                    }

                    UpdateThumbWidth();
                    PreloadThumbnails();
                }

                // Called outside the rebuild scope so the slideshow selection is mirrored; the
                // method opens its own scope for the assignment.
                OnSlideshowSelectedThumbnailChanged();
            }));
        }


        /// <summary>
        /// Adds the main pres slide.
        /// </summary>
        /// <param name="i">The row index for listing out the slides</param>
        /// <param name="mainPres"></param>
        /// <param name="slide">The slide.</param>
        private void AddMainPresSlide(ref int i, LogicalPresentation mainPres, LogicalPresentationSlide slide)
        {
            // Receives i by ref so that each call both uses and advances the caller's main-slide
            // counter.
            Thumbnails.Add(new VMPresenterViewThumbnail(
                ClmPlayerVM.VmClmContentViewer,
                _messageService,
                PresenterViewThumbnailState.MainPresSlide,
                mainPres,
                slide,
                i)
            { IsSelected = false });
            i++;
        }

        /// <summary>
        /// Adds the pres sub pres.
        /// </summary>
        /// <param name="subPres">The sub pres.</param>
        /// <param name="slide">The slide.</param>
        /// <param name="subIdx">The row index for listing out the slides</param>
        private void AddSubPresSlide(LogicalPresentation subPres, LogicalPresentationSlide slide, int subIdx)
        {
            var viewer = ClmPlayerVM.VmClmContentViewer;
            var vmThumb = new VMPresenterViewThumbnail(
                viewer,
                _messageService,
                PresenterViewThumbnailState.SubPresSlide,
                subPres,
                slide,
                subIdx,
                delegate ()
                {
                    var cItems = viewer.ContentItems;
                    // Evaluated lazily whenever the thumbnail asks. It reads the viewer content
                    // item at the slide's index within the sub-presentation, and returns false
                    // when the list is null or too short.
                    return cItems != null && cItems.Count > subIdx && viewer.ContentItems[subIdx].IsViewed;
                })
            { IsSelected = false };
            Thumbnails.Add(vmThumb);
        }

        private void AddGroupedSubPres(LogicalPresentation subPres)
        {
            var vmThumb = new VMPresenterViewThumbnail(
                ClmPlayerVM.VmClmContentViewer,
                _messageService,
                subPres.ExistingPresentationSlides.Count == 1 ? PresenterViewThumbnailState.GroupedSubPresSingleSlide : PresenterViewThumbnailState.GroupedSubPresSlide,
                subPres,
                null,
                -1)
            { IsSelected = false };
            Thumbnails.Add(vmThumb);
        }


        /// <summary>
        /// Preloads the thumbnails.
        /// </summary>
        private void PreloadThumbnails()
        {
        }

        /// <summary>
        /// Updates the width of the thumb.
        /// </summary>
        public void UpdateThumbWidth()
        {
            // Fixed 120 height; the width is 479/361 × 120 ≈ 159.2, truncated by the cast to 159.
            int height = 120;
            int width = (int)((479.0 / 361.0) * height);
            foreach (var thumb in Thumbnails)
            {
                thumb.ThumbHeight = height;
                thumb.ThumbWidth = width;
            }
        }


        /// <summary>
        /// Raises the slideshow SelectedThumbnail changed event.
        /// </summary>
        public void OnSlideshowSelectedThumbnailChanged()
        {
            // Returns early when a rebuild or SelectThumbnail scope is already open, so mirroring
            // never fights an in-progress change.
            if (SkipPresenterViewThumbnailSelectionChangedNotification.isSet())
                return;

            using (new SkipPresenterViewThumbnailSelectionChangedNotification())
            {
                // Becomes null when the slideshow has no selection or no row matches its slide id.
                SelectedThumbnail = SlideshowSelectedThumbnail;
            }
        }

        /// <summary>
        /// Raises the SelectedThumbnail changed event.
        /// </summary>
        private void OnSelectedThumbnailChanged()
        {
            if (SkipPresenterViewThumbnailSelectionChangedNotification.isSet())
                return;
            SelectThumbnail(SelectedThumbnail);
            OnSlideNavigationEnabled();
        }

        private VMPresenterViewThumbnail SlideshowSelectedThumbnail
        {
            get
            {
                // Matches rows by slide id, because the slideshow pane holds its own thumbnail
                // objects.
                if (SlideshowThumbnailPaneVM.SelectedThumbnail != null)
                {
                    var thumb = Thumbnails.FirstOrDefault(x => x.Slide.Id.Equals(SlideshowThumbnailPaneVM.SelectedThumbnail.Slide.Id));
                    if (thumb != null)
                        return thumb;
                }
                return null;
            }
        }


        /// <summary>
        /// Selects a thumbnail in the thumbnail list
        /// </summary>
        /// <param name="thumb">the thumbnail</param>
        private void SelectThumbnail(VMPresenterViewThumbnail thumb)
        {
            if (SkipPresenterViewThumbnailSelectionChangedNotification.isSet())
                return;

            if (thumb != null)
            {
                // A using declaration, so the scope covers every SelectedThumbnail assignment
                // through to the end of the method.
                using var skipScope = new SkipPresenterViewThumbnailSelectionChangedNotification();
                // don't allow selection changing if navigation is disabled but update the grid view selection
                if (ClmPlayerVM.VmClmContentViewer.IsNavigationDisabled &&
                    SlideshowSelectedThumbnail is not null && thumb.Slide.Id != SlideshowSelectedThumbnail.Slide.Id)
                {
                    // keep the backwards navigation blocked
                    SelectedThumbnail = SlideshowSelectedThumbnail;
                    return;
                }
                // if the thumbnail is a grouped sub presentation, go to the first slide in the sub presentation
                var targetslide = thumb.Slide;
                // Direction decides the entry slide of a grouped sub-presentation. Example: the
                // current row is 2 and the group is at row 5, so the first slide; the current row
                // is 7, so the last slide.
                if (thumb.ThumbnailState == PresenterViewThumbnailState.GroupedSubPresSlide && SlideshowSelectedThumbnail is not null)
                {
                    var currentSlideIdx = Thumbnails.IndexOf(SlideshowSelectedThumbnail);
                    var targetslideIdx = Thumbnails.IndexOf(thumb);
                    if (currentSlideIdx >= 0 && targetslideIdx >= 0)
                    {
                        // if the user is coming from something in front, go back to the first slide
                        // if the user is coming from somewhere after, go to the last slide available
                        targetslide = currentSlideIdx < targetslideIdx ? thumb.Pres.ExistingPresentationSlides.First() : thumb.Pres.ExistingPresentationSlides.Last();
                    }
                }

                SelectedThumbnail = thumb;
                // Navigation uses the target slide's position within the thumbnail's own
                // presentation, not the row index in Thumbnails.
                ClmPlayerVM.VmClmContentViewer.GotoPresenterViewSlide(thumb.Pres.Id, thumb.Pres.ExistingPresentationSlides.IndexOf(targetslide));
            }
        }


        public void OnThumbnailClick(VMPresenterViewThumbnail vmThumbnail)
        {
            SelectThumbnail(vmThumbnail);
        }

        /// <summary>
        /// Called when [key msg viewed event].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="kmId">The km id.</param>
        private void OnKeyMsgViewedEvent(object sender, string kmId)
        {
            // Only the first row carrying that key message id is refreshed.
            var thumb = Thumbnails.FirstOrDefault(x => x.Slide.KeyMessage.KeyMessageId.Equals(kmId));
            thumb?.UpdateProperties(false);
        }

        private void OnSlideNavigationEnabled()
        {
            OnNavigationEnabled(SelectedThumbnail);
        }
        private void OnNavigationEnabled(VMPresenterViewThumbnail thumb)
        {
            // update the available and required thumbs with the navigation enabled/disabled changes
            if (thumb != null && thumb.ThumbnailState == PresenterViewThumbnailState.SubPresSlide && thumb.IsRequired)
            {
                bool nextSlideVisible = !ClmPlayerVM.VmClmContentViewer.IsNavigationDisabled;
                ClmPlayerVM.VmClmContentViewer.GetPresenterViewNextSlideInfo(out LogicalPresentation nextPres, out int lpSlideIndex, out _);
                if (nextPres != null && lpSlideIndex >= 0)
                {
                    // If the next slide is in the same sub-presentation, its row is found through
                    // the content item's key message id. Otherwise the main rows that own this
                    // sub-presentation are updated.
                    if (nextPres.Id == thumb.Pres.Id)
                    {
                        // translate the results from the clm player to the slideshow panel
                        var nextSlideContent = ClmPlayerVM.VmClmContentViewer.ContentItems[lpSlideIndex];
                        var nextThumb = Thumbnails.FirstOrDefault(x => x.Slide.KeyMessage.KeyMessageId.Equals(nextSlideContent.KeyMessage.KeyMessageId));
                        nextThumb?.UpdateProperties(nextSlideVisible);
                    }
                    else
                    {
                        // check if the nextSlide is the grouped slideshow with the panels
                        foreach(var target in Thumbnails.Where(x => thumb.Pres.Id.Equals(x.Slide.SubPresentationId)))
                        {
                            target.UpdateProperties(nextSlideVisible);
                        }
                    }
                }
            }
        }


        public void GoNextSlide()
        {
            // The guard already queries the next-slide info, and the query runs again below to get
            // the target.
            if (!IsNextSlideEnabled)
            {
                return;
            }
            if (ClmPlayerVM.VmClmContentViewer.GetPresenterViewNextSlideInfo(out LogicalPresentation nextPres, out int nextSlideIdx, out _))
            {
                if (nextPres != null && nextSlideIdx >= 0)
                {
                    GoTo(nextPres, nextSlideIdx);
                }
            }
        }

        private void GoTo(LogicalPresentation pres, int slideIdx)
        {
            // Navigation happens only for a non-null presentation and slide index that pass these
            // bounds checks.
            if (pres != null && slideIdx >= 0 && slideIdx < Thumbnails.Count && pres.ExistingPresentationSlides[slideIdx] != null)
            {
                ClmPlayerVM.VmClmContentViewer.GotoPresenterViewSlide(pres.Id, slideIdx);
            }
        }

        public void GoPrevSlide()
        {
            if (!IsPrevSlideEnabled)
            {
                return;
            }
            // The previous index isn't range-checked here; GoTo does that.
            if (ClmPlayerVM.VmClmContentViewer.GetPresenterViewPrevSlideInfo(out LogicalPresentation prevPres, out int prevSlideIdx))
            {
                GoTo(prevPres, prevSlideIdx);
            }
        }

        public VMPresenterViewThumbnail ContextMenuTargetThumbnail
        {
            get
            {
                return _contextMenuTargetThumbnail;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _contextMenuTargetThumbnail, value, nameof(ContextMenuTargetThumbnail));
            }
        }


        public bool IsHideSlidesEnabled => _hiddenSlideService.IsHideSlidesEnabled;

        public bool IsHideSlideAvailable
        {
            get
            {
                return _isHideSlideAvailable;
            }
            private set
            {
                this.RaiseAndSetIfChangedTS(ref _isHideSlideAvailable, value, nameof(IsHideSlideAvailable));
            }
        }

        public string HideSlideLabel
        {
            get
            {
                return _hideSlideLabel;
            }
            private set
            {
                this.RaiseAndSetIfChangedTS(ref _hideSlideLabel, value, nameof(HideSlideLabel));
            }
        }

        public RelayCommand HideSlideCommand { get; private set; }

        private void ToggleHideContextMenuTargetSlide()
        {
            // Read once into a local so the toggle, state copy and publish all act on the same
            // thumbnail even if the property changes meanwhile.
            var contextMenuTargetThumbnail = ContextMenuTargetThumbnail;
            if (contextMenuTargetThumbnail?.Slide == null)
            {
                return;
            }

            // Toggle the hidden state for the target slide
            var slide = contextMenuTargetThumbnail.Slide;
            // The slide's current flag picks the service call, and the flag it leaves afterwards
            // is copied to the thumbnail. That copy updates HideSlideLabel through the nested
            // WhenAnyValue.
            if (slide.IsHidden)
            {
                _hiddenSlideService.UnhideSlide(contextMenuTargetThumbnail.Pres, slide);
            }
            else
            {
                _hiddenSlideService.HideSlide(contextMenuTargetThumbnail.Pres, slide);
            }
            contextMenuTargetThumbnail.IsHidden = slide.IsHidden;

            // Notify any attendee panels of the changed state
            _eventAggregator.GetEvent<SlideHiddenStateChangedEvent>().Publish(contextMenuTargetThumbnail.Pres.Id);
        }

        private void OnSlideHiddenStateChanged(string presId)
        {
            // Matches the current or the parent presentation, because hiding a slide in either can
            // change what next and previous reach.
            if (CurrentPres?.Id == presId || ParentPres?.Id == presId)
            {
                // Enabled/disabled states might need to be updated on prev/next slide buttons
                this.RaisePropertyChanged(nameof(IsNextSlideEnabled));
                this.RaisePropertyChanged(nameof(IsPrevSlideEnabled));
            }
        }

        /// <summary>
        /// Cleanup this instance when closing the container
        /// </summary>
        internal void Cleanup()
        {
            // Releases everything the constructor attached; ClmPlayerVM must still be reachable
            // here to detach the tracker handler.
            CleanupRxDisposables();

            _eventAggregator.GetEvent<SlideHiddenStateChangedEvent>().Unsubscribe(OnSlideHiddenStateChanged);

            ClmPlayerVM.KeyMessageTracker.KeyMsgViewedEvent -= OnKeyMsgViewedEvent;
            foreach (var thumb in Thumbnails)
            {
                // Each thumbnail is cleaned up before the list is emptied, so no row is left
                // holding its own resources.
                thumb?.CleanUp();
            }
            Thumbnails.Clear();
        }
    }

    /// <summary>
    /// Both backing fields are static, so whatever state the base class sets while a scope is open
    /// is seen by every pane instance, not just the one that opened it.
    /// </summary>
    public class SkipPresenterViewThumbnailSelectionChangedNotification : ScopedStateBase
    {
        static private int _refCount = 0;
        static private bool _isSet = false;

        /// <summary>
        /// Storage for the base class's reference count, shared process-wide through the static
        /// field.
        /// </summary>
        override protected int refCount { get => _refCount; set => _refCount = value; }
        override protected bool state { get => _isSet; set => _isSet = value; }

        /// <summary>
        /// A static read, so handlers can test the flag without creating a scope.
        /// </summary>
        static public bool isSet()
        {
            return _isSet;
        }
    }
}
