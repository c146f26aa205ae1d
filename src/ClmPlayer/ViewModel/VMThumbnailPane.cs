/*
 * Shows the slides of one logical presentation as a list of VMThumbnail items and keeps mouse
 * selection, keyboard focus, thumbnail size and the availability of delete, cut, copy, paste,
 * select-all, hide and show in step with the player's mode. The constructor subscribes to player
 * properties and event-aggregator events so these flags are recomputed whenever modes change, and
 * Init then supplies the presentation they read. Drops, pastes, cuts and deletes edit
 * Pres.PresentationSlides and the DisplayOrder values in place after recording a player snapshot;
 * ReloadSlides then publishes SlidesChangedEvent and rebuilds every thumbnail. A static clipboard
 * is shared by all panes, and CleanUp tears down subscriptions, commands and thumbnails.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ClmPlayer.Interfaces;
using ClmPlayer.Metadata;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Command;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Prism.Events;
using ReactiveUI;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.DisplayFunctions;
using Tortenex.CrmDesktop.Universal;
using Tortenex.CrmDesktop.Universal.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.Views.Windows;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using SeltaVo;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;

namespace ClmPlayer.ViewModel
{
    /// <summary>
    /// Each reactive subscription is kept in _rxDisposables through AddRxDisposable, and
    /// CleanupRxDisposables disposes all of them when CleanUp runs.
    /// </summary>
    public class VMThumbnailPane : ReactiveObject, IRxDisposer
    {
        /// <summary>
        /// Holds the last accepted pane width; UpdateThumbSize only stores widths at or above the
        /// default, and InitSlides passes this stored value back in.
        /// </summary>
        private double _thumbPaneWidth = ConstantsClm.THUMBNAIL_PANE_DEFAULT_WIDTH;
        private bool _thumbnailPanelEnabled = true;
        private bool _isPreviewPaneVisible = true;
        /// <summary>
        /// Multiplies the base thumbnail width and height in UpdateThumbSize; 1 leaves them
        /// unscaled.
        /// </summary>
        private double _thumbnailZoomFactor = 1;
        /// <summary>
        /// Set from the view and used only to call ScrollIntoView; while it is null, scrolling
        /// requests are ignored.
        /// </summary>
        private ListView _thumbListView;
        private ObservableCollection<VMThumbnail> _thumbnails;
        private double _scrollBarThumbWidth = ConstantsClm.SCROLLBAR_COLLAPSED_WIDTH;
        private VMThumbnail _selectedThumbnail;
        private VMThumbnail _keyboardSelectedThumbnail;
        private IEventAggregator _eventAggregator;
        private IVMClmPlayer _vmClmPlayer;
        private IMessageService _messageService;
        private ICustomPresentationService _customPresentationService;
        private readonly IClmPlayerServiceCommon _clmPlayerServiceCommon;
        private readonly IClmHiddenSlideService _hiddenSlideService;
        private LogicalPresentation _pres;
        private bool _allowDragDrop;
        private bool _allowMultiSelection;
        private bool _allowDrop;
        /// <summary>
        /// Mirrors the player's PresentMode; it is nulled in CleanUp, after which PresentState
        /// reports Normal.
        /// </summary>
        private ObservableAsPropertyHelper<ClmPresentState> _PresentState;
        private List<IDisposable> _rxDisposables = new List<IDisposable>();
        /// <summary>
        /// Static, so one clipboard is shared by every pane in the process; a cut or copy in one
        /// presentation's pane can be pasted in another's.
        /// </summary>
        private static CopyPasteInfo _copyPasteInfo;
        private bool _isCopySlidesAvailable;
        private bool _isCutSlidesAvailable;
        private bool _isPasteSlidesAvailable;
        private bool _isPasteSlidesVisible;
        private bool _isDeleteSlidesAvailable;
        private bool _isSelectAllSlidesAvailable;
        private bool _isContextMenuEnabled;
        private bool _isDeleteSlidesVisible = false;
        private bool _isCutSlidesVisible;
        private bool _isHideSlideVisible;
        private bool _isHideSlideAvailable;
        private bool _isShowSlideVisible;
        private bool _isShowSlideAvailable;
        private IVMNoSlidesZeroDataStateControl _noSlidesZeroDataStateVM;

        /// <summary>
        /// Raised with null sender and args, queued on the parent window from
        /// InvokeThumbnailSelectionChanged.
        /// </summary>
        public RoutedEventHandler ThumbnailSelectionChanged;
        /// <summary>
        /// Raised when a thumbnail that is already selected is clicked, in place of a selection
        /// change.
        /// </summary>
        public RoutedEventHandler RefreshSlide;

        public ListView ThumbListView
        {
            get
            { return _thumbListView;}

            set
            {
                _thumbListView = value;
                this.RaisePropertyChanged("ThumbListView");
            }
        }

        public bool ThumbnailPanelEnabled
        {
            get
            { return _thumbnailPanelEnabled;}

            set
            {
                _thumbnailPanelEnabled = value;
                this.RaisePropertyChanged("ThumbnailPanelEnabled");
            }
        }

        public bool IsPreviewPaneVisible {
               get { return _isPreviewPaneVisible; }

               set {
                   _isPreviewPaneVisible = value;
                   this.RaisePropertyChanged("IsPreviewPaneVisible");
               }
           }

        public double ThumbnailZoomFactor
        {
            get { return _thumbnailZoomFactor; }
            set { this.RaiseAndSetIfChangedTS(ref _thumbnailZoomFactor, value);}
        }

        /// <summary>
        /// The getter creates an empty collection on first read, so callers never get null; the
        /// setter replaces the whole collection and raises a change.
        /// </summary>
        public ObservableCollection<VMThumbnail> Thumbnails
        {
            get
            {
                if (this._thumbnails == null)
                {
                    this._thumbnails = new ObservableCollection<VMThumbnail>();
                }

                return this._thumbnails;
            }

            set
            {
                this._thumbnails = value;
                this.RaisePropertyChanged("Thumbnails");
            }
        }

        public VMThumbnail SelectedThumbnail
        {
            get
            {
                return _selectedThumbnail;
            }
            set 
            {
                // Assigning the thumbnail that is already selected raises nothing and starts no
                // selection-changed processing.
                if(_selectedThumbnail != value)
                {
                    _selectedThumbnail = value;
                    this.RaisePropertyChanged("SelectedThumbnail");
                    OnSelectedThumbnailValueChanged();
                }
            }
        }

        /// <summary>
        /// Returns when the skip flag is set. If the left button is held while the player is in
        /// Normal mode, the selection change may be the start of a drag, so the notification is
        /// delayed; otherwise it is sent at once.
        /// </summary>
        private void OnSelectedThumbnailValueChanged()
        {
            if (SkipThumbnailSelectionChangedNotification.isSet())
                return;

            // Detect elements draged into the left slide pane
            if (Mouse.GetMouseButtonStateNative(MouseButton.Left) == MouseButtonState.Pressed &&
                _vmClmPlayer.PresentMode == ClmPresentState.Normal)
            {
                // The continuation runs off the UI thread, so the call is sent back through
                // DispatcherHelper; InvokeThumbnailSelectionChanged checks the skip flag again
                // when it finally runs.
                Task.Delay(500).ContinueWith((t)=> DispatcherHelper.CheckBeginInvokeOnUiAsync(InvokeThumbnailSelectionChanged));  // yield a wee bit to allow the drag drop event to function
            }
            else
            {
                InvokeThumbnailSelectionChanged();

            }
        }



        /// <summary>
        /// Tracks the item with keyboard focus separately from SelectedThumbnail; FocusNextSlide
        /// and FocusPreviousSlide move it, and the Buffer(2, 1) subscription in the constructor
        /// moves HasKeyboardFocus from the previous item to the new one.
        /// </summary>
        public VMThumbnail KeyboardSelectedThumbnail
        {
            get { return _keyboardSelectedThumbnail; }
            internal set
            {
                _keyboardSelectedThumbnail = value;
                this.RaisePropertyChanged("KeyboardSelectedThumbnail");
            }
        }

        /// <summary>
        /// Creates a SkipThumbnailSelectionChangedNotification for the rest of the method, as
        /// UpdateSelected does, and checks the same flag first, so a call made while one of these
        /// scopes is active returns without raising anything.
        /// </summary>
        private void InvokeThumbnailSelectionChanged()
        {
            if (SkipThumbnailSelectionChangedNotification.isSet())
                return;

            using var _ = new SkipThumbnailSelectionChangedNotification();
            var parentWindow = _vmClmPlayer?.ParentWindow;
            // With no parent window, for example after CleanUp has nulled _vmClmPlayer, the event
            // is not raised.
            if (parentWindow == null) return;
            parentWindow.ForceOnUILow(() =>
            {
                ThumbnailSelectionChanged?.Invoke(null, null);
            });
       }

        public double ScrollBarThumbWidth
        {
            get
            { return _scrollBarThumbWidth;}

            set
            {
                _scrollBarThumbWidth = value;
                this.RaisePropertyChanged("ScrollBarThumbWidth");
            }
        }

        /// <summary>
        /// Read-only; reports the width last accepted by UpdateThumbSize.
        /// </summary>
        public double ThumbPaneWidth
        {
            get { return _thumbPaneWidth; }
        }

        public IVMClmPlayer VMClmPlayer
        {
            get
            { return _vmClmPlayer; }
        }

        public LogicalPresentation Pres { get { return _pres; } set { this.RaiseAndSetIfChangedTS(ref _pres, value); } }

        public bool AllowDragDrop { get { return _allowDragDrop; } set { this.RaiseAndSetIfChangedTS(ref _allowDragDrop, value); } }

        public bool AllowMultiSelection { get { return _allowMultiSelection; } set { this.RaiseAndSetIfChangedTS(ref _allowMultiSelection, value); } }

        public bool AllowDrop { get { return _allowDrop; } internal set { _allowDrop = value; this.RaisePropertyChanged("AllowDrop"); } }

        /// <summary>
        /// Reads Pres.Id directly, so it needs Init to have set Pres first; copy, paste, drop and
        /// ClearPasteBuffer all go through it.
        /// </summary>
        public string PresentationId { get { return Pres.Id; } }

        public bool IsCopySlidesAvailable
        {
            get { return _isCopySlidesAvailable; }
            set { this.RaiseAndSetIfChangedTS(ref _isCopySlidesAvailable, value); }
        }
        public bool IsCutSlidesAvailable
        {
            get { return _isCutSlidesAvailable; }
            set { this.RaiseAndSetIfChangedTS(ref _isCutSlidesAvailable, value);
            }
        }
        public bool IsPasteSlidesVisible
        {
            get { return _isPasteSlidesVisible; }
            set { this.RaiseAndSetIfChangedTS(ref _isPasteSlidesVisible, value);
            }
        }
        public bool IsPasteSlidesAvailable
        {
            get { return _isPasteSlidesAvailable; }
            set { this.RaiseAndSetIfChangedTS(ref _isPasteSlidesAvailable, value);
            }
        }
        public bool IsDeleteSlidesAvailable
        {
            get { return _isDeleteSlidesAvailable; }
            set { this.RaiseAndSetIfChangedTS(ref _isDeleteSlidesAvailable, value);
            }
        }
        public bool IsSelectAllSlidesAvailable
        {
            get { return _isSelectAllSlidesAvailable; }
            set { this.RaiseAndSetIfChangedTS(ref _isSelectAllSlidesAvailable, value);
            }
        }

        public bool IsContextMenuEnabled
        {
            get { return _isContextMenuEnabled; }
            set { this.RaiseAndSetIfChangedTS(ref _isContextMenuEnabled, value); }
        }

        public bool IsCutSlidesVisible { get { return _isCutSlidesVisible; } set { this.RaiseAndSetIfChangedTS(ref _isCutSlidesVisible, value); } }

        public bool IsDeleteSlidesVisible { get { return _isDeleteSlidesVisible; } set { this.RaiseAndSetIfChangedTS(ref _isDeleteSlidesVisible, value); } }

        public bool IsHideSlideVisible
        {
            get => _isHideSlideVisible;
            set => this.RaiseAndSetIfChangedTS(ref _isHideSlideVisible, value);
        }

        public bool IsHideSlideAvailable
        {
            get => _isHideSlideAvailable;
            set => this.RaiseAndSetIfChangedTS(ref _isHideSlideAvailable, value);
        }

        public bool IsShowSlideVisible
        {
            get => _isShowSlideVisible;
            set => this.RaiseAndSetIfChangedTS(ref _isShowSlideVisible, value);
        }

        public bool IsShowSlideAvailable
        {
            get => _isShowSlideAvailable;
            set => this.RaiseAndSetIfChangedTS(ref _isShowSlideAvailable, value);
        }

        /// <summary>
        /// Each label is looked up in the message catalog on every read, with the literal English
        /// text as the fallback.
        /// </summary>
        public string HideSlideLabel => _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_HIDE_SLIDE, MessageCatalogConstants.MSG_CAT_CLM, "Hide");
        public string ShowSlideLabel => _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_UNHIDE_SLIDE, MessageCatalogConstants.MSG_CAT_CLM, "Show");
        public string DeleteSlidesLabel { get { return _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_DELETE, MessageCatalogConstants.MSG_CAT_CLM, "Delete"); } }
        public string CutSlidesLabel { get { return _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_CUT, MessageCatalogConstants.MSG_CAT_CLM, "Cut"); } }
        public string CopySlidesLabel { get { return _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_COPY, MessageCatalogConstants.MSG_CAT_CLM, "Copy"); } }
        public string PasteSlidesLabel { get { return _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_PASTE, MessageCatalogConstants.MSG_CAT_CLM, "Paste"); } }
        public string SelectAllSlidesLabel { get { return _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_SELECT_ALL, MessageCatalogConstants.MSG_CAT_CLM, "Select All"); } }

        public ClmPresentState PresentState
        {
            get { return _PresentState?.Value ?? ClmPresentState.Normal; }
        }

        public IVMNoSlidesZeroDataStateControl NoSlidesZeroDataStateVM
        {
            get { return _noSlidesZeroDataStateVM; }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _noSlidesZeroDataStateVM, value);
            }
        }

        /// <summary>
        /// Takes the concrete VMClmPlayer and gets the common player service and the hidden-slide
        /// service from the service locator. Commands are created before any binding can read them,
        /// and AllowDrop starts false until UpdateAllowDrop runs with a presentation.
        /// </summary>
        public VMThumbnailPane(IEventAggregator eventAggregator, VMClmPlayer vmClmPlayer, IMessageService messageService, ICustomPresentationService customPresentationService)
        {
            _eventAggregator = eventAggregator;
            _vmClmPlayer = vmClmPlayer;
            _messageService = messageService;
            _customPresentationService = customPresentationService;
            _clmPlayerServiceCommon = ServiceLocator.Current.GetInstance<IClmPlayerServiceCommon>();
            _hiddenSlideService = ServiceLocator.Current.GetInstance<IClmHiddenSlideService>();
            CreateCommands(true);
            NoSlidesZeroDataStateVM = new VMNoSlidesZeroDataStateControl();
            NoSlidesZeroDataStateVM.CustomPresentationEditNoSlidesLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_DRAGDROP_CREATE_PRESENTATION, MessageCatalogConstants.MSG_CAT_CLM, "Drag and drop presentation slides here to create a presentation.");
            //set default value of AllowDrop to false
            AllowDrop = false;
            // These three handlers are removed in CleanUp with the same method groups, so they
            // must stay method groups rather than lambdas.
            _eventAggregator.GetEvent<SlideCopyPasteUpdatedEvent>().Subscribe(OnSlideCopyPasteUpdated);
            _eventAggregator.GetEvent<CustomPresentationCacheClearedEvent>().Subscribe(UpdateCopyPasteState);
            _eventAggregator.GetEvent<SlideHiddenStateChangedEvent>().Subscribe(OnSlideHiddenStateChanged);

            // A null scheduler makes ToProperty emit synchronously, so PresentState is current as
            // soon as the constructor returns. Before it emits, the getter falls back to
            // Normal.
            this._PresentState = _vmClmPlayer.WhenAnyValue(vm => vm.PresentMode)
                .ToProperty(this, x => x.PresentState, scheduler:null);
            // Registering the helper disposes it together with the other subscriptions in
            // CleanupRxDisposables.
            AddRxDisposable(_PresentState);

            // have to subscribe to the main thread because WM_NEXT_SLIDE, WM_PREV_SLIDE events are sent by the Player Windows
            AddRxDisposable(this.WhenAnyValue(vm => vm.SelectedThumbnail)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(selectedThumbnail => UpdateKeyboardSelectedThumbnail(selectedThumbnail)));

            // WhenAnyValue emits the current value first, so Buffer(2, 1) pairs each value with
            // the one before it: values null, then A, then B give (null, A), which focuses A, and
            // then (A, B), which clears A and focuses B.
            AddRxDisposable(this.WhenAnyValue(vm => vm.KeyboardSelectedThumbnail)
                .Buffer(2, 1)
                .Select(x => (Previous: x[0], Current: x[1]))
                .Subscribe(x =>
                {
                    if (x.Previous != null)
                    {
                        x.Previous.HasKeyboardFocus = false;
                    }
                    if (x.Current != null)
                    {
                        x.Current.HasKeyboardFocus = true;
                    }
                }));

            // When the player returns to Normal, keyboard focus snaps back to the
            // selected thumbnail.
            AddRxDisposable(_vmClmPlayer.WhenAnyValue(vm => vm.PresentMode).Where(vm => vm == ClmPresentState.Normal)
                .Subscribe((_) => ResetKeyboardSelectedThumbnail()));

            // Any change to these four player properties recomputes AllowDrop, the multi-selection
            // mode and the copy/paste flags.
            AddRxDisposable(this._vmClmPlayer.WhenAnyValue(x => x.IsFindPresentationMode, x => x.IsPresentModeFindPresentationMode, x => x.EditMode, x => x.ClmSlideViewMode)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe((_) => { OnClmPlayerStateChange(); })); // This function raises property changed events, so it must run on the main UI thread.

            // IsEditModePending belongs to the common player service, so an edit started in
            // another player window also changes drop and clipboard availability here.
            AddRxDisposable(_clmPlayerServiceCommon.WhenAnyValue(x => x.IsEditModePending)
                .ObserveOn(RxApp.MainThreadScheduler)  // This function raises property changed events, so it must run on the main UI thread.
                .Subscribe(OpenedPlayersEditModeChanged));

            // Thumbnails is still empty here, so the zero-data state depends only on whether the
            // player is in slide sorter mode.
            UpdateZeroDataState();
            this.WhenAnyValue(vm => vm.ThumbnailZoomFactor)
                .Skip(1)  // changing the default value shouldn't update the slide sizes
                .ObserveOn(RxApp.MainThreadScheduler)  // This function raises property changed events, so it must run on the main UI thread.
                .Subscribe(UpdateThumbSize)
                .AddRxDisposable(this);
        }

        /// <summary>
        /// UpdateCopyPasteState runs last because it reads SelectedThumbnail, which
        /// UpdateSlideSlistSelectionMode has just reassigned.
        /// </summary>
        private void OnClmPlayerStateChange()
        {
            UpdateAllowDrop();
            UpdateSlideSlistSelectionMode();
            UpdateCopyPasteState();
        }

        /// <summary>
        /// Every change of SelectedThumbnail also moves keyboard focus to it, through the
        /// constructor subscription.
        /// </summary>
        private void UpdateKeyboardSelectedThumbnail(VMThumbnail vMThumbnail)
        {
            KeyboardSelectedThumbnail = vMThumbnail;
        }

        private void ResetKeyboardSelectedThumbnail()
        {
            UpdateKeyboardSelectedThumbnail(SelectedThumbnail);
        }

        private void OnSlideCopyPasteUpdated()
        {
            UpdateCopyPasteState();
        }

        /// <summary>
        /// Ignores events for other presentations, and copies the model's IsHidden onto a thumbnail
        /// only where the two differ, so thumbnails that already match are not written.
        /// </summary>
        private void OnSlideHiddenStateChanged(string presId)
        {
            if (Pres?.Id != presId) return;

            foreach (var t in Thumbnails)
            {
                if (t.Slide != null && t.IsHidden != t.Slide.IsHidden)
                {
                    t.IsHidden = t.Slide.IsHidden;
                }
            }
        }

        /// <summary>
        /// Sets the presentation, computes the drop flags, rebuilds the thumbnails inside a skip
        /// scope and then selects selectedIndex, which UpdateSelected resets to 0 when out of
        /// range. Each call adds two more subscriptions to the disposables list.
        /// </summary>
        public void Init(LogicalPresentation pres, int selectedIndex)
        {
            this.Pres = pres;
            this.UpdateAllowDrop();

            using (new SkipThumbnailSelectionChangedNotification())
            {
                InitSlides();
            }

            UpdateSelected(selectedIndex);
            
            // WhenAnyValue emits the current value at once, so the copy/paste flags are recomputed
            // as soon as Init finishes and again on every later selection change.
            AddRxDisposable(this.WhenAnyValue(vm => vm.SelectedThumbnail).Subscribe((_) => { UpdateCopyPasteState(); }));  // update the paste state after the slides panel is updated with new slides
            AddRxDisposable(_vmClmPlayer.WhenAnyValue(vm => vm.PresentMode, vm=>vm.IsNewOrEditMode, vm=>vm.IsAnyFindPresentationMode)
                .Subscribe((_) => { UpdateCopyPasteState(); }));
        }

        /// <summary>
        /// Handles IsEditModePending from the common service and runs the same three updates as
        /// OnClmPlayerStateChange; the flag value itself is not used because each update reads it
        /// again.
        /// </summary>
        private void OpenedPlayersEditModeChanged(bool isEditModePending)
        {
            UpdateAllowDrop();
            UpdateSlideSlistSelectionMode();
            UpdateCopyPasteState();
        }

        /// <summary>
        /// AllowDrop decides whether this pane accepts drops, while AllowDragDrop decides whether
        /// its slides can be dragged out. In a single-window layout with EditMode None and
        /// IsFindPresentationMode true, a Normal non-training presentation gets AllowDragDrop true
        /// but AllowDrop false, so find results can be dragged out but nothing can be dropped onto
        /// them.
        /// </summary>
        private void UpdateAllowDrop()
        {
            AllowDrop = _customPresentationService.IsAssemblePresentationsEnabled &&
                        this.Pres.IsCustom &&
                        this.PresentState == ClmPresentState.Normal &&
                        !this.VMClmPlayer.IsAnyFindPresentationMode &&
                        this.VMClmPlayer.EditMode != ClmPlayerEditMode.None &&
                        !this.Pres.IsTraining;
            // In a multi-window layout dragging depends on the common service's IsEditModePending;
            // in a single window it depends on this player's own edit mode or find mode.
            AllowDragDrop = _customPresentationService.IsAssemblePresentationsEnabled &&
                            this.VMClmPlayer.PresentMode == ClmPresentState.Normal &&
                            !this.VMClmPlayer.IsPresentModeFindPresentationMode &&
                            !this.Pres.IsTraining &&
                            ((!IClmWindowingLayout.IsSingleWindow && this._clmPlayerServiceCommon.IsEditModePending) ||
                            (IClmWindowingLayout.IsSingleWindow && (this.VMClmPlayer.EditMode != ClmPlayerEditMode.None || this.VMClmPlayer.IsFindPresentationMode)));
        }

        /// <summary>
        /// Multi-selection is allowed in any edit mode, in slide sorter view when there is more
        /// than one window (the IsMultipleWindow case), or in find results mode.
        /// </summary>
        private void UpdateSlideSlistSelectionMode()
        {
            VMThumbnail lastSelectedThumbnail = this.SelectedThumbnail;
            this.AllowMultiSelection = this.VMClmPlayer.EditMode != ClmPlayerEditMode.None ||
                 (!IClmWindowingLayout.IsSingleWindow && this.VMClmPlayer.ClmSlideViewMode == ClmSlideViewMode.SlideSorter) // IsMultipleWindow
                 || this.VMClmPlayer.IsFindPresentationMode; // IsFindResults Mode

            // Reset the SelectedThumbnail when switching between
            // multi/single slide selection mode
            this.SelectedThumbnail = lastSelectedThumbnail;
        }

        /// <summary>
        /// Rebuilds every thumbnail from ExistingPresentationSlides with SlideIndex equal to its
        /// position, which UpdateSelected and the focus methods rely on. All new thumbnails start
        /// unselected, so callers restore the selection afterwards; ReloadSlides passes true so the
        /// player also refreshes its sub-presentation.
        /// </summary>
        private void InitSlides(bool initSubPres = false)
        {
            this.Thumbnails.Clear();

            int index = 0;

            foreach (LogicalPresentationSlide slide in this.Pres.ExistingPresentationSlides)
            {
                this.Thumbnails.Add(new VMThumbnail(slide, index, this.VMClmPlayer.IsSlideSorterMode)
                {
                    IsSelected = false,
                    OnPresentInFullScreen = PresentInFullScreen,
                });
                // Index counts positions in the rebuilt list, so after a reload SlideIndex 0 is
                // always the first thumbnail.
                index++;
            }

            if (initSubPres)
            {
                _vmClmPlayer.InitSubPres();
            }

            // Allow the DragDrop to start right away
            UpdateThumbSize(this._thumbPaneWidth);
            PreloadThumbnails();
            UpdateZeroDataState();
        }

        /// <summary>
        /// Given to each thumbnail as its full-screen callback; it does nothing once CleanUp has
        /// nulled the player.
        /// </summary>
        private void PresentInFullScreen(VMThumbnail slideThumbnailVM)
        {
            this.VMClmPlayer?.PresentInFullScreen(slideThumbnailVM);
        }

        public void UpdateZeroDataState()
        {
            // The no-slides placeholder is shown only for an empty presentation in slide sorter
            // mode.
            NoSlidesZeroDataStateVM.IsNoSlidesState = Thumbnails.Count == 0 && this.VMClmPlayer.IsSlideSorterMode;
        }

        private void PreloadThumbnails()
        {
        }

        /// <summary>
        /// Recomputes every context-menu flag from the player mode, the presentation and the
        /// clipboard. For example, with assembling enabled, Normal mode, edit mode on, no find
        /// mode, a custom non-training presentation and a selected thumbnail, copy, cut and delete
        /// become available and paste becomes visible, but paste is only available when the shared
        /// clipboard holds something.
        /// </summary>
        public void UpdateCopyPasteState()
        {
            bool presenterMode = _vmClmPlayer.PresentMode == ClmPresentState.Normal;
            bool isCustomPresentation = _customPresentationService.IsAssemblePresentationsEnabled;
            bool editMode = _vmClmPlayer.IsNewOrEditMode;
            // The property pattern treats a null Pres as not training.
            bool isTraining = this.Pres is {IsTraining: true};
            // Runs first because IsContextMenuEnabled below reads IsHideSlideAvailable and
            // IsShowSlideAvailable.
            UpdateHideShowSlideState(_hiddenSlideService.IsHideSlidesEnabled && presenterMode);

            // Clear the cut buffer if not in edit mode (eg. no longer editing)
            if (!editMode)
            {
                // Passing true drops only a cut taken from this presentation, so copied slides can
                // still be pasted after editing ends.
                ClearPasteBuffer(true);
            }

            // AllowDrop isn't used in the UpdateContextMenuState so that ContextMenu operations are supported on non-custom presentations (eg. reordering a generated review list)
            // allow the context menu while in find mode to support presentation mode hide functionality
            this.IsContextMenuEnabled = (isCustomPresentation & presenterMode && editMode) ||
                                   this.IsHideSlideAvailable || this.IsShowSlideAvailable ||
                                   (_vmClmPlayer.IsAnyFindPresentationMode && !_vmClmPlayer.IsPresentModeFindPresentationMode) ||
                                   _clmPlayerServiceCommon.IsEditModePending;

            // Copying is also allowed in find mode or while another player has an edit pending, so
            // slides can be taken from a presentation that is not itself being edited.
            IsCopySlidesAvailable = (isCustomPresentation && (editMode || _vmClmPlayer.IsFindPresentationMode || _clmPlayerServiceCommon.IsEditModePending) &&
                                     presenterMode) && SelectedThumbnail != null &&
                                    !isTraining;

            IsCutSlidesAvailable = isCustomPresentation && editMode &&
                                   presenterMode && !_vmClmPlayer.IsAnyFindPresentationMode &&
                                   this.Pres.IsCustom && SelectedThumbnail != null &&
                                   !isTraining;

            // Cut and delete stay visible whenever the player is in new or edit mode, even when
            // their Available flags are false.
            IsCutSlidesVisible = _vmClmPlayer.IsNewOrEditMode;

            IsPasteSlidesVisible = isCustomPresentation && presenterMode && !_vmClmPlayer.IsAnyFindPresentationMode && this.Pres.IsCustom && editMode && !isTraining;

            // CopyPaste is the static clipboard, so a copy made in another pane enables paste here
            // once SlideCopyPasteUpdatedEvent reaches OnSlideCopyPasteUpdated and this method
            // runs.
            IsPasteSlidesAvailable = IsPasteSlidesVisible && CopyPaste != null;

            // Select all is only offered in slide sorter view and needs at least one slide.
            IsSelectAllSlidesAvailable = isCustomPresentation && presenterMode && this._vmClmPlayer.ClmSlideViewMode == ClmSlideViewMode.SlideSorter && !this.Pres.IsTraining && this.Pres.ExistingPresentationSlides.Count > 0;

            IsDeleteSlidesAvailable = isCustomPresentation && editMode &&
                                      presenterMode && !_vmClmPlayer.IsAnyFindPresentationMode &&
                                      this.Pres.IsCustom && SelectedThumbnail != null &&
                                      !isTraining;
            IsDeleteSlidesVisible = _vmClmPlayer.IsNewOrEditMode;
        }

        /// <summary>
        /// Looks at every selected thumbnail, not just SelectedThumbnail: selecting one hidden and
        /// one visible slide makes Hide and Show both visible. Available always matches Visible.
        /// </summary>
        private void UpdateHideShowSlideState(bool isHideShowEnabled)
        {
            var selectedThumbnails = Thumbnails.Where(t => t.IsSelected).ToList();
            IsHideSlideVisible = isHideShowEnabled && selectedThumbnails.Any(t => !t.IsHidden);
            IsHideSlideAvailable = IsHideSlideVisible;
            IsShowSlideVisible = isHideShowEnabled && selectedThumbnails.Any(t => t.IsHidden);
            IsShowSlideAvailable = IsShowSlideVisible;
        }

        /// <summary>
        /// Selects exactly one thumbnail by position and clears IsSelected on all others, so any
        /// multi-selection collapses. It opens the skip scope itself; callers that also need
        /// ThumbnailSelectionChanged raise it explicitly, as SelectSlides and SelectFirstSlide do.
        /// </summary>
        public void UpdateSelected(int selectedIndex)
        {
            if (SkipThumbnailSelectionChangedNotification.isSet())
                return;

            using var _ = new SkipThumbnailSelectionChangedNotification();
            if (this.Thumbnails.Count == 0) { return; }

            //if slide is invalid, select first one.
            // slide could be invalid if we other slide was deleted and this selected index is outside the new presentation count
            if (selectedIndex < 0 || selectedIndex >= this.Thumbnails.Count)
            {
                // With three thumbnails, a selectedIndex of 5 or -1 becomes 0.
                selectedIndex = 0;
            }

            foreach (var t in Thumbnails)
            {
                t.IsSelected = selectedIndex == t.SlideIndex;
            }

            // When the target is already SelectedThumbnail the IsSelected flags are still reset
            // above, but the setter and scroll are skipped.
            if (this.SelectedThumbnail == this.Thumbnails[selectedIndex])
                return;

            this.SelectedThumbnail = this.Thumbnails[selectedIndex];
                ScrollThumbIntoView(this.SelectedThumbnail);
        }

        /// <summary>
        /// Starts from the thumbnail that has keyboard focus, or from SelectedThumbnail if none has
        /// it. With four thumbnails and focus on index 3, 3 + 1 is past the last index, so focus
        /// stays and the current item is scrolled into view again.
        /// </summary>
        public void FocusNextSlide()
        {
            if (Thumbnails.Count == 0)
            {
                return;
            }

            int currentThumbnailIndex = Thumbnails.FirstOrDefault(x => x.HasKeyboardFocus)?.SlideIndex ?? SelectedThumbnail.SlideIndex;

            if (this.Thumbnails.Count - 1 >= currentThumbnailIndex + 1)
            {
                KeyboardSelectedThumbnail = this.Thumbnails[currentThumbnailIndex + 1];
            }

            ScrollThumbIntoView(KeyboardSelectedThumbnail);
        }

        /// <summary>
        /// At index 0 focus stays on the first thumbnail; otherwise it moves back by one position,
        /// which is the same as SlideIndex after InitSlides.
        /// </summary>
        public void FocusPreviousSlide()
        {
            if (Thumbnails.Count == 0)
            {
                return;
            }

            int currentThumbnailIndex = Thumbnails.FirstOrDefault(x => x.HasKeyboardFocus)?.SlideIndex ?? SelectedThumbnail.SlideIndex;

            if (currentThumbnailIndex > 0)
            {
                KeyboardSelectedThumbnail = Thumbnails[currentThumbnailIndex - 1];
            }

            ScrollThumbIntoView(KeyboardSelectedThumbnail);
        }

        /// <summary>
        /// Looks the item up again in the current Thumbnails by slide Id, because InitSlides
        /// creates new instances and the one passed in can come from an earlier rebuild; the first
        /// thumbnail with that Id is scrolled to.
        /// </summary>
        public void ScrollThumbIntoView(object item)
        {
            if (item is VMThumbnail thumbnail)
            {
                if (this.ThumbListView != null)
                {
                    var currentThumbnailItem = Thumbnails?.FirstOrDefault(t => t.Slide.Id == thumbnail.Slide.Id);
                    this.ThumbListView.ScrollIntoView(currentThumbnailItem);
                }
            }
        }

        /// <summary>
        /// Starts from a 159 by 120 base. Outside slide sorter mode with the presenter view closed,
        /// the width comes from the pane width minus two column widths and a 30 margin, and the
        /// height keeps the 120/159 ratio: a computed width of 200 gives a height of 150, and a
        /// zoom factor of 1.5 then makes every thumbnail 300 by 225.
        /// </summary>
        public void UpdateThumbSize(double thumbPaneWidth)
        {
            int thumbaspecResult = 120;
            int widthResult = 159;
            if (!this.VMClmPlayer.IsSlideSorterMode && !_vmClmPlayer.PresenterView.IsOpen)
            {
                // when thumbPaneWidth is set to -1 it doesn't change _thumbPaneWidth. We want to reuse the last valid width
                if (thumbPaneWidth >= ConstantsClm.THUMBNAIL_PANE_DEFAULT_WIDTH)
                {
                    this._thumbPaneWidth = thumbPaneWidth;
                }
                if (thumbPaneWidth >= 0)
                {
                    // Get Slide dimension ratio (height/width)
                    var ratio = (double)thumbaspecResult / widthResult;
                    widthResult = (int)(thumbPaneWidth - VMThumbnail.THUMB_COLUMN_0_WIDTH - VMThumbnail.THUMB_COLUMN_2_WIDTH - 30);
                    thumbaspecResult = (int)(widthResult * ratio);
                }
            }

            // When the pane is too narrow and either size works out zero or negative, the existing
            // thumbnail sizes are kept.
            if (thumbaspecResult > 0 && widthResult > 0)
            {
                //Apply the zoom factor
                foreach (VMThumbnail tn in this.Thumbnails)
                {
                    tn.ThumbHeight = thumbaspecResult * this.ThumbnailZoomFactor;
                    tn.ThumbWidth = widthResult * this.ThumbnailZoomFactor;
                }
            }
        }

        /// <summary>
        /// A click on an already selected thumbnail only refreshes the slide. Otherwise the
        /// selection is set inside a skip scope and OnSelectedThumbnailValueChanged is called after
        /// that scope ends, so the notification goes through its drag-aware path.
        /// </summary>
        public void OnThumbnailClick(VMThumbnail vmThumbnail)
        {
            if (vmThumbnail.IsSelected)
            {
                this.RefreshSlide?.Invoke(null, null);
                return;
            }

            using (new SkipThumbnailSelectionChangedNotification()) {
                SelectedThumbnail = vmThumbnail;
            }
            OnSelectedThumbnailValueChanged();
        }

        /// <summary>
        /// Handles a drop of slides onto this pane. A drop from the same presentation is a
        /// rearrange: the originals are removed and reinserted with their Ids kept. A drop from
        /// another presentation inserts copies after key-message duplicates are filtered out. Both
        /// paths record a snapshot, compute the insert position, insert, reload and select the
        /// inserted slides.
        /// </summary>
        internal void OnDropSlides(string sourcePresentationId, VMThumbnail dropTargetSlide, List<LogicalPresentationSlide> dropSourceSlides, bool insertBefore)
        {
            if (!this.AllowDrop)
            {
                // Drops are rejected unless UpdateAllowDrop has allowed them; the call is logged
                // rather than thrown.
                ServiceLocator.Current.GetInstance<LogWrapper>().Error($"OnDropSlides() was called for Read-Only presentation '{this.Pres.Name}'", true);
                return;
            }

            // && binds tighter than ||, so this returns for a null source list, or for a null
            // target while the presentation has slides; a null target on an empty presentation is
            // accepted and the slides go in as the first ones.
            if (dropSourceSlides == null || dropTargetSlide == null && this.Pres.ExistingPresentationSlides.Count > 0)
            {
                return;
            }

            if (IsPresentationTraining(sourcePresentationId))
            {
                return;
            }
            int? dropTargetDisplayOrderDelta = null;
            // Presentation Ids are compared without regard to case.
            bool isDragDropRearrange = PresentationId.Equals(sourcePresentationId, StringComparison.OrdinalIgnoreCase);
            if (isDragDropRearrange)
            {
                //requested slides for order change in dropSourceSlides should not contain bottom slides that will move below.
                //add valid source slides here
                List<LogicalPresentationSlide> sourceSlides = new List<LogicalPresentationSlide>();
                // Keeps only dragged slides that still exist here with the same Id and MobileId,
                // and uses this presentation's own instances, so the display-order updates in
                // RemoveSlides act on the real slides.
                foreach (LogicalPresentationSlide slide in dropSourceSlides)
                {
                    var matchingSlide = Pres.ExistingPresentationSlides.Where(x => string.Equals(x.Id, slide.Id) && string.Equals(x.MobileId, slide.MobileId)).FirstOrDefault();
                    if (matchingSlide != null)
                    {
                        sourceSlides.Add(matchingSlide);
                    }
                }
                // calculate dropTargetDisplayOrderDelta if there is a slide before slide to be moved (after move) in dropSourceSlides. Else moved slide will get flagged as duplicate and removed.
                if (dropTargetSlide != null)
                {
                    // When the target is itself one of the dragged slides, the insert index is
                    // counted directly. Slides A to E with DisplayOrder 1 to 5, dragging B and D
                    // and dropping after D: only A and C, neither moved, have DisplayOrder at most
                    // 4, giving a delta of 2. After removal A, C, E remain, index 2 is E, and the
                    // result is A, C, B, D, E.
                    LogicalPresentationSlide dropTargetInDragSourceSlides = sourceSlides.FirstOrDefault(x => x.Id == dropTargetSlide.Slide.Id);
                    if (dropTargetInDragSourceSlides != null)
                    {
                        HashSet<string> allSelectedMobileIds = new HashSet<string>(sourceSlides.Select(s => s.MobileId));
                        allSelectedMobileIds.Add(dropTargetInDragSourceSlides.MobileId);
                        // Null MobileIds are removed from the set, so slides without one are not
                        // treated as moved.
                        allSelectedMobileIds.RemoveWhere(x => x == null);
                        dropTargetDisplayOrderDelta = Pres.ExistingPresentationSlides.Count(s => !allSelectedMobileIds.Contains(s.MobileId) && (insertBefore ? s.DisplayOrder < dropTargetInDragSourceSlides.DisplayOrder : s.DisplayOrder <= dropTargetInDragSourceSlides.DisplayOrder));
                    }
                }
                dropSourceSlides = sourceSlides;
            }

            if (dropSourceSlides == null || dropSourceSlides.Count == 0)
            {
                return;
            }
            // Sorting by DisplayOrder keeps the dragged slides in their original relative order
            // within the inserted block, whatever order they were selected in.
            dropSourceSlides.Sort((s1, s2) => (s1.DisplayOrder > s2.DisplayOrder) ? 1 : -1);

            if (isDragDropRearrange)
            {
                List<LogicalPresentationSlide> slides = this.Pres.ExistingPresentationSlides;

                // check to see if the list of slides are same, in which case no action is needed
                if (dropSourceSlides.Count == this.Pres.ExistingPresentationSlides.Count)
                {
                    bool wereAnySlidesReordered = false;

                    for (int i = 0; i < dropSourceSlides.Count; ++i)
                    {
                        if (dropSourceSlides[i].Id != slides[i].Id)
                        {
                            wereAnySlidesReordered = true;
                        }
                    }
                    // next two lines are optimization to skip remove/insert operations if no moves
                    if (!wereAnySlidesReordered)
                    {
                        return;
                    }
                }

                // The snapshot is taken before RemoveSlides so that it holds the presentation as
                // it was before the move.
                _vmClmPlayer.RecordSlideSnapshot();

                RemoveSlides(dropSourceSlides);
            }
            else
            {
                // Remove duplicate Key Messages
                dropSourceSlides = this.RemoveDuplicateSlides(dropSourceSlides);
                if (dropSourceSlides.Count == 0)
                {
                    if (dropTargetSlide != null)
                    {
                        dropTargetSlide.DropTarget = false;
                    }
                    return;
                }
                _vmClmPlayer.RecordSlideSnapshot();
            }

            double dropTargetDisplayOrder = 1;
            int dropTargetSlideIdx = 0;

            // A computed delta is the insert index among the remaining slides: the new block takes
            // that slide's DisplayOrder, or the last DisplayOrder plus one when the index is past
            // the end, or 0 in an empty presentation.
            if (dropTargetDisplayOrderDelta != null)
            {
                dropTargetSlideIdx = dropTargetDisplayOrderDelta.Value;
                //find the display order of the item just before the insertion location to determine the new display order
                dropTargetDisplayOrder = dropTargetSlideIdx < Pres.ExistingPresentationSlides.Count ? Pres.ExistingPresentationSlides[dropTargetSlideIdx].DisplayOrder :
                    Pres.ExistingPresentationSlides.Count > 0 ? Pres.ExistingPresentationSlides.Last().DisplayOrder + 1 : 0;
            }
            else
            {
                // Otherwise the position comes from the target thumbnail and the before/after
                // flag, or from the end of the list when there is no target.
                this.FindDropLocation(dropTargetSlide, insertBefore, out dropTargetDisplayOrder, out dropTargetSlideIdx);
            }

            // For a rearrange moveSlides is true, so the clones keep the original Id and MobileId;
            // for a drop from elsewhere they get new ones.
            var insertedSlideSlidesDisplayOrder = this.InsertNewSlides(dropSourceSlides, dropTargetDisplayOrder, dropTargetSlideIdx, isDragDropRearrange);

            // Rebuilding the thumbnails clears every selection, so the inserted slides are
            // selected again afterwards by their new display orders.
            this.ReloadSlides();

            this.SelectSlides(insertedSlideSlidesDisplayOrder);

            // Queued at low priority on the parent window, so the scroll runs after the rebuilt
            // list and selection have been applied.
            _vmClmPlayer?.ParentWindow?.ForceOnUILow(() => ScrollThumbIntoView(SelectedThumbnail)); // need the selected Thumbnail index to match the selected indexes - otherwise the selection won't show up
        }

        /// <summary>
        /// An Id that matches no loaded presentation counts as not training, so the drop goes
        /// ahead.
        /// </summary>
        public bool IsPresentationTraining(string presentationId)
        {
            LogicalPresentation pres = this.VMClmPlayer.AllPresentations.FirstOrDefault(x => x.Id == presentationId);
            return pres != null && pres.IsTraining;
        }

        /// <summary>
        /// Shifts later slides down before removing each slide, which keeps the orders contiguous
        /// when slides come sorted. For orders 1 to 5, removing 2 turns 3, 4, 5 into 2, 3, 4; the
        /// slide that was 4 now has order 3, so removing it turns the old 5 into 3, leaving 1, 2,
        /// 3.
        /// </summary>
        private void RemoveSlides(List<LogicalPresentationSlide> removeSlides)
        {
            if (removeSlides == null)
            {
                return;
            }

            foreach (var removeSlide in removeSlides)
            {
                // Decrement display order for the slides following the slide being removed.
                this.DecrementDisplayOrder(removeSlide);
                // Remove the slide at current position
                this.Pres.PresentationSlides.RemoveFirst((x) => string.Equals(x.Id, removeSlide.Id) && string.Equals(x.MobileId, removeSlide.MobileId));
            }
        }

        /// <summary>
        /// Only slides with a strictly greater DisplayOrder move; the slide passed in keeps its own
        /// value.
        /// </summary>
        private void DecrementDisplayOrder(LogicalPresentationSlide afterSlide)
        {
            var slidesToShift = this.Pres.ExistingPresentationSlides.Where(s => s.DisplayOrder > afterSlide.DisplayOrder).ToList();
            foreach (var slide in slidesToShift)
            {
                slide.DisplayOrder -= 1;
            }
        }

        /// <summary>
        /// Defaults to DisplayOrder 1.0 at index 0 for an empty presentation. The target is found
        /// by matching DisplayOrder, and inserting after it adds one to both: a target with order 3
        /// at index 2 gives order 4 at index 3. With no target, the slides go after the last one.
        /// If no slide has the target's order, the defaults are kept.
        /// </summary>
        private void FindDropLocation(VMThumbnail dropTargetSlideVM, bool isInsertBefore, out double dropTargetDisplayOrder, out int dropTargetSlideIdx)
        {
            dropTargetDisplayOrder = 1.0;
            dropTargetSlideIdx = 0;

            LogicalPresentationSlide dropTargetSlide;
            if (dropTargetSlideVM != null)
            {
                dropTargetSlide = this.Pres.ExistingPresentationSlides.FirstOrDefault(s => s.DisplayOrder == dropTargetSlideVM.Slide.DisplayOrder);
            }
            else if (this.Pres.ExistingPresentationSlides.Count > 0)
            {
                dropTargetSlide = this.Pres.ExistingPresentationSlides.Last();
                isInsertBefore = false;
            }
            else
            {
                return;
            }

            if (dropTargetSlide != null)
            {
                dropTargetDisplayOrder = dropTargetSlide.DisplayOrder;
                if (!isInsertBefore)
                {
                    dropTargetDisplayOrder += 1.0;
                }

                // Find the new insert location after the drop target slide.
                dropTargetSlideIdx = this.Pres.ExistingPresentationSlides.IndexOf(dropTargetSlide);
                if (dropTargetSlideIdx < 0)
                {
                    return;
                }

                if (!isInsertBefore)
                {
                    dropTargetSlideIdx++;
                }
            }
        }
        /// <summary>
        /// Only filters when the document model is enabled; otherwise the list is returned
        /// unchanged. Key message Ids are compared without regard to case, and slides without one
        /// are always kept. With existing {KM1} and incoming KM1, KM2, KM2 and one slide without a
        /// key message, only the first KM2 and that slide are kept, because HashSet.Add also
        /// rejects a repeat within the incoming list; the warning is shown once.
        /// </summary>
        private List<LogicalPresentationSlide> RemoveDuplicateSlides(List<LogicalPresentationSlide> slides, bool excludeSlidesBeingMoved = false)
        {
            if (!ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled())
            {
                return slides;
            }
            IEnumerable<LogicalPresentationSlide> existingSlides = this.Pres.ExistingPresentationSlides;
            // For a cut pasted into the same presentation, the slides being moved still exist
            // here, so they are left out of the comparison; otherwise every one of them would
            // match itself.
            if (excludeSlidesBeingMoved)
            {
                // build a set of the slides that are being moved, so that we don't treat them as duplicates
                var movingSlideKeys = new HashSet<(string Id, string MobileId)>(slides.Select(s => (s.Id, s.MobileId)));
                existingSlides = existingSlides.Where(s => !movingSlideKeys.Contains((s.Id, s.MobileId)));
            }
            HashSet<string> existingKeyMessageIds = new HashSet<string>(existingSlides.Select(s => s.KeyMessage?.KeyMessageId).Where(id => !string.IsNullOrEmpty(id)), StringComparer.OrdinalIgnoreCase);
            List<LogicalPresentationSlide> uniqueSlides = new List<LogicalPresentationSlide>();
            foreach (LogicalPresentationSlide slide in slides)
            {
                string keyMessageId = slide.KeyMessage?.KeyMessageId;
                if (string.IsNullOrEmpty(keyMessageId) || existingKeyMessageIds.Add(keyMessageId))
                {
                    uniqueSlides.Add(slide);
                }
            }

            if (uniqueSlides.Count < slides.Count)
            {
                this._vmClmPlayer.ShowError(this._messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_WARNING, MessageCatalogConstants.MSG_CAT_COMMON, "Warning"),
                    CoreMessageManager.SlideAlreadyAddedMessage,
                    this._messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_OK, MessageCatalogConstants.MSG_CAT_COMMON, "OK"));
            }
            return uniqueSlides;
        }


        /// <summary>
        /// Insert Slides and return thier display orders
        /// If createNew is false then the original slide sent to be added will be inserted
        /// rather than making a copy of the slide. This is needed for slide reordering
        /// so that the same slides are being moved from the slides panel rather than
        /// copies of the slides being moved.
        /// However, the original slide must have been removed before this method is called because the slide MobileIds are unchanged
        /// </summary>
        private List<double> InsertNewSlides(List<LogicalPresentationSlide> insertSlides, double insertSlideDisplayOrder, int insertSlideIdx, bool moveSlides, bool createNew = true)
        {
            // Increment display order for all the slides after pivot display order since we are inserting a new slide at insertSlideDisplayOrder and the following slides' display order will need to be bumped up.
            List<LogicalPresentationSlide> slidesToShift = this.Pres.ExistingPresentationSlides.Where(s => s.DisplayOrder >= insertSlideDisplayOrder).ToList();

            // The insert position is after the current slide at index dropTargetSlideIdx.
            int currInsertIdx = insertSlideIdx;
            // slidesToShift is captured before anything is inserted, so the new slides are never
            // shifted. addedIndex both offsets each new slide's order and is the total shift:
            // inserting two slides at order 3 into orders 1 to 5 gives the new slides 3 and 4, and
            // the old 3, 4 and 5 become 5, 6 and 7.
            int addedIndex = 0;
            List<double> insertedSlideDisplayOrder = new List<double>();
            foreach (LogicalPresentationSlide slide in insertSlides)
            {
                LogicalPresentationSlide newSlide = null;
                if (createNew)
                {
                    // Create an entry for the added Slide
                    newSlide = slide.Clone(this.Pres.Id, true);
                    // Only cloned slides get a new DisplayOrder, cast to int; when createNew is
                    // false the inserted slide keeps its own DisplayOrder.
                    newSlide.DisplayOrder = (int)insertSlideDisplayOrder + addedIndex;
                    newSlide.IsDeleted = false;
                }
                else
                {
                    newSlide = slide;
                }
                // A move keeps Id and MobileId so the slide stays the same record; a copy gets one
                // newly generated value used for both.
                if (moveSlides)
                {
                    newSlide.Id = slide.Id;
                    newSlide.MobileId = slide.MobileId;
                }
                else
                {
                    newSlide.Id = newSlide.MobileId = SObject.GetNewMobileID();

                }
                // currInsertIdx advances by one each time, so the slides go in consecutively in
                // sorted order.
                this.InsertNewSlide(currInsertIdx, newSlide);
                currInsertIdx++;
                addedIndex++;
                insertedSlideDisplayOrder.Add(newSlide.DisplayOrder);
            }

            // Slides are inserted, now increment display order of the slides following the target slide.
            foreach (var slide in slidesToShift) {
                slide.DisplayOrder += addedIndex;
            }
            return insertedSlideDisplayOrder;
        }
        /// <summary>
        /// insertIdx is a position in ExistingPresentationSlides, so it is mapped through the guid
        /// of the slide at that position to the same slide's index in PresentationSlides, and the
        /// new slide goes in just before it; a position at or past the end appends.
        /// </summary>
        private void InsertNewSlide(int insertIdx, LogicalPresentationSlide newSlide)
        {
            if (this.Pres.ExistingPresentationSlides.Count > insertIdx)
            {
                string insertSlideGuid = this.Pres.ExistingPresentationSlides[insertIdx].guid;
                insertIdx = this.Pres.PresentationSlides.FindIndex(s => s.guid == insertSlideGuid);
                this.Pres.PresentationSlides.Insert(insertIdx, newSlide);
            }
            else
            {
                Pres.PresentationSlides.Add(newSlide);
            }
        }

        /// <summary>
        /// Clears SelectedThumbnail first so that UpdateSelected does not stop at its equality
        /// check. The first matching thumbnail becomes the primary selection, which also clears all
        /// other flags, and the rest are only flagged IsSelected, so the inserted block ends up
        /// selected.
        /// </summary>
        private void SelectSlides(List<double> slidesDisplayOrder)
        {
            SelectedThumbnail = null;

            // Matches by exact DisplayOrder value; slidesVM is in Thumbnails order, so the first
            // match is the earliest inserted slide.
            List<VMThumbnail> slidesVM = this.Thumbnails.Where(s => slidesDisplayOrder.Contains(s.Slide.DisplayOrder)).ToList();

            bool showFirstSlide = true;
            foreach (VMThumbnail slideVM in slidesVM)
            {
                if (showFirstSlide)
                {
                    showFirstSlide = false;
                    UpdateSelected(slideVM.SlideIndex);
                    //invoke slide selection changed as the selection did not change
                    InvokeThumbnailSelectionChanged();
                }
                else
                {
                    slideVM.IsSelected = true;
                }
            }
        }
        /// <summary>
        /// Soft-deletes every selected slide after recording a snapshot, rebuilds the pane and
        /// keeps the selection near where it was. With five thumbnails, the primary at index 4 and
        /// two slides deleted, three remain, 3 is not above 4, so index 2, the last one, is
        /// selected.
        /// </summary>
        private void DeleteSelectedSlides()
        {
            if (!this.IsDeleteSlidesAvailable)
            {
                return;
            }

            List<LogicalPresentationSlide> slides = this.Thumbnails.Where(t => t.IsSelected).Select(x => x.Slide).ToList();
            if (slides.Count == 0)
            {
                return;
            }

            // Only the primary selection's position is remembered, not the whole multi-selection.
            int selectedIndex = SelectedThumbnail == null ? 0 : Thumbnails.IndexOf(SelectedThumbnail);


            _vmClmPlayer.RecordSlideSnapshot();

            DeleteSlides(slides);

            try
            {
                //refresh thumbnail panel after deletion
                this.ReloadSlides();

                //if index is out of range, select last slide, else restore previous index
                if (Thumbnails.Count <= selectedIndex)
                {
                    // An empty presentation leaves index 0, and the queued assignment then sets
                    // SelectedThumbnail to null.
                    selectedIndex = Thumbnails.Count > 0 ? Thumbnails.Count - 1 : 0;
                }

                // Queued at low priority on the parent window so the selection is applied after
                // the rebuilt list is in place.
                _vmClmPlayer?.ParentWindow?.ForceOnUILow(() => SelectedThumbnail = Thumbnails.Count > 0 ? Thumbnails[selectedIndex] : null);
            }
            catch (Exception e)
            {
                ServiceLocator.Current.GetInstance<LogWrapper>().Error(e);
            }
        }

        /// <summary>
        /// Marks each slide IsDeleted without removing it from PresentationSlides, then closes the
        /// display-order gap behind it; deleting orders 2 and 3 out of 1 to 4 leaves the last slide
        /// at order 2.
        /// </summary>
        private void DeleteSlides(IEnumerable<LogicalPresentationSlide> slides)
        {
            foreach (LogicalPresentationSlide slide in slides)
            {
                slide.IsDeleted = true;
                DecrementDisplayOrder(slide);
            }
        }


        /// <summary>
        /// Slides are held through weak references, and the source pane as well for a cut, so the
        /// shared clipboard does not keep them alive; when any target has been collected,
        /// PasteSlides logs an error and does nothing.
        /// </summary>
        private class CopyPasteInfo
        {
            public bool IsCut { get; set; }
            public string SourcePresentationId { get; set; }

            public WeakReference<VMThumbnailPane> sourceVMThumbnailPane { get; set; }
            public List<WeakReference<LogicalPresentationSlide>> Items { get; set; }
        }

        /// <summary>
        /// Setting it through any pane replaces the static clipboard and publishes
        /// SlideCopyPasteUpdatedEvent, so every subscribed pane, this one included, recomputes its
        /// paste availability.
        /// </summary>
        private CopyPasteInfo CopyPaste
        {
            get => _copyPasteInfo;
            set
            {
                _copyPasteInfo = value;
                this.RaisePropertyChanged(nameof(CopyPaste));
                _eventAggregator.GetEvent<SlideCopyPasteUpdatedEvent>().Publish();
            }
        }
        /// <summary>
        /// Pastes the clipboard after the selected slide. A cut from this presentation moves the
        /// slides, keeping their Ids; a cut from another presentation soft-deletes them there and
        /// inserts copies here; a copy inserts copies. The inserted slides are then selected and
        /// scrolled to, and a cut clipboard is emptied.
        /// </summary>
        internal void PasteSlides()
        {
            if (!this.IsPasteSlidesAvailable || CopyPaste == null)
            {
                return;
            }

            VMThumbnailPane sourceVMThumbnailPane = null;
            // A cut needs its source pane still alive and that pane's player still in new or edit
            // mode; otherwise the paste stops and the clipboard is left as it is.
            if (CopyPaste.IsCut && (!CopyPaste.sourceVMThumbnailPane?.TryGetTarget(out sourceVMThumbnailPane) == true || sourceVMThumbnailPane?.VMClmPlayer?.IsNewOrEditMode != true))
            {
                ServiceLocator.Current.GetInstance<LogWrapper>().Error($"Cut Source Presentation reference was lost");
                return;
            }
            List<LogicalPresentationSlide> pasteSlides = new List<LogicalPresentationSlide>();
            // A single collected slide reference stops the whole paste, so partial pastes never
            // happen.
            foreach (var wentry in CopyPaste.Items)
            {
                if (wentry.TryGetTarget(out var entry))
                {
                    pasteSlides.Add(entry);
                }
                else
                {
                    ServiceLocator.Current.GetInstance<LogWrapper>().Error($"Copy/Paste slide reference was lost");
                    return;
                }
            }
            if (pasteSlides == null)
            {
                return;
            }

            // Sorting by DisplayOrder keeps the pasted block in the source order, whatever the
            // selection order was.
            pasteSlides.Sort((s1, s2) => (s1.DisplayOrder > s2.DisplayOrder) ? 1 : -1);

            bool isDragDropRearrange = PresentationId.Equals(CopyPaste.SourcePresentationId, StringComparison.OrdinalIgnoreCase);

            pasteSlides = RemoveDuplicateSlides(pasteSlides, excludeSlidesBeingMoved: isDragDropRearrange && CopyPaste.IsCut);
            if (pasteSlides.Count == 0)
            {
                return;
            }

            _vmClmPlayer.RecordSlideSnapshot();

            // Originals are removed before inserting: within the same presentation RemoveSlides
            // also closes the order gaps, while for another presentation the source pane
            // soft-deletes and reloads its own slides.
            if (CopyPaste.IsCut)
            {
                if (isDragDropRearrange)
                {
                    RemoveSlides(pasteSlides);
                }
                else
                {
                    sourceVMThumbnailPane.CutSlides(pasteSlides);
                }
            }

            double dropTargetDisplayOrder = 1;
            int dropTargetSlideIdx = 0;
            // With no selected thumbnail the paste goes after the last slide; in an empty
            // presentation it goes at order 1, index 0.
            FindDropLocation(SelectedThumbnail, false, out dropTargetDisplayOrder, out dropTargetSlideIdx);
            // createNew is true, so pasted slides are always clones; Ids are kept only for a cut
            // within the same presentation.
            var insertedSlideSlidesDisplayOrder = this.InsertNewSlides(pasteSlides, dropTargetDisplayOrder, dropTargetSlideIdx, isDragDropRearrange && CopyPaste.IsCut, true);

            this.ReloadSlides();

            this.SelectSlides(insertedSlideSlidesDisplayOrder);

            _vmClmPlayer?.ParentWindow?.ForceOnUILow(() => ScrollThumbIntoView(SelectedThumbnail)); // need the selected Thumbnail index to match the selected indexes - otherwise the selection won't show up

            // A cut can be pasted once, while copied slides stay on the clipboard for further
            // pastes.
            if (CopyPaste.IsCut)
            {
                CopyPaste = null;
            }

        }
        /// <summary>
        /// Publishes before rebuilding, and InitSlides(true) also has the player refresh its
        /// sub-presentation.
        /// </summary>
        private void ReloadSlides()
        {
            _eventAggregator.GetEvent<SlidesChangedEvent>().Publish(Pres.Id);

            InitSlides(true);
        }

        /// <summary>
        /// Used after the player restores a snapshot; the selection goes back to the first slide.
        /// </summary>
        internal void ReloadSlidesFromUndo()
        {
            ReloadSlides();
            SelectFirstSlide();
        }
        /// <summary>
        /// Runs on the source pane of a cross-presentation cut; it records its own snapshot,
        /// soft-deletes the slides, reloads and selects the first remaining thumbnail.
        /// </summary>
        private void CutSlides(List<LogicalPresentationSlide> slides)
        {
            _vmClmPlayer.RecordSlideSnapshot();

            DeleteSlides(slides);

            ReloadSlides();
            SelectedThumbnail = Thumbnails.Count > 0 ? Thumbnails[0] : null;
        }
        /// <summary>
        /// Captures every selected thumbnail, in Thumbnails order, as weak references and replaces
        /// whatever was on the shared clipboard. Only a cut keeps a reference to this pane, which
        /// PasteSlides uses to remove the originals.
        /// </summary>
        internal void CopySlides(bool isCut)
        {
            if ((!isCut && !IsCopySlidesAvailable) || (isCut && !IsCutSlidesAvailable))
            {
                return;
            }

            var selectedSlidesVM = this.Thumbnails.Where(t => t.IsSelected);

            List<WeakReference<LogicalPresentationSlide>> slides = new List<WeakReference<LogicalPresentationSlide>>();
            foreach (var slideVM in selectedSlidesVM)
            {
                slides.Add(new WeakReference<LogicalPresentationSlide>(slideVM.Slide));
            }
            if (slides == null)
            {
                return;
            }

            CopyPaste = new CopyPasteInfo()
            {
                IsCut = isCut,
                Items = slides,
                SourcePresentationId = PresentationId,
                sourceVMThumbnailPane = isCut ? new WeakReference<VMThumbnailPane>(this) : null
            };
        }

        /// <summary>
        /// Tears the pane down: commands are nulled, Rx subscriptions disposed and event handlers
        /// removed before the clipboard and thumbnails are released. _vmClmPlayer is nulled last,
        /// after which InvokeThumbnailSelectionChanged no longer raises anything.
        /// </summary>
        internal void CleanUp()
        {
            CreateCommands(false);

            CleanupRxDisposables();
            NoSlidesZeroDataStateVM?.CleanUp();
            NoSlidesZeroDataStateVM = null;
            _PresentState = null;
            _eventAggregator.GetEvent<SlideCopyPasteUpdatedEvent>().Unsubscribe(OnSlideCopyPasteUpdated);
            _eventAggregator.GetEvent<CustomPresentationCacheClearedEvent>().Unsubscribe(UpdateCopyPasteState);
            _eventAggregator.GetEvent<SlideHiddenStateChangedEvent>().Unsubscribe(OnSlideHiddenStateChanged);

            _thumbListView = null;

            // Without the flag, a clipboard taken from this presentation is cleared whether it
            // holds a cut or a copy.
            ClearPasteBuffer();
            this._selectedThumbnail?.CleanUp();
            this._selectedThumbnail = null;
            this._keyboardSelectedThumbnail?.CleanUp();
            this._keyboardSelectedThumbnail = null;
            foreach (VMThumbnail vMThumbnail in Thumbnails)
            {
                vMThumbnail?.CleanUp();
            }
            Thumbnails.Clear();

            _vmClmPlayer = null;
        }

        /// <summary>
        /// Only a clipboard whose source is this presentation is touched; with
        /// clearOnlyIfCutOperation set, copied slides are kept and only a cut is dropped.
        /// </summary>
        private void ClearPasteBuffer(bool clearOnlyIfCutOperation = false)
        {
            if (CopyPaste?.SourcePresentationId == PresentationId)
            {
                if (clearOnlyIfCutOperation && !CopyPaste.IsCut) return;
                CopyPaste = null;
            }
        }

        /// <summary>
        /// Sets IsSelected on every thumbnail but leaves SelectedThumbnail as it was.
        /// </summary>
        internal void SelectAllSlides()
        {
            if (!this.IsSelectAllSlidesAvailable)
            {
                return;
            }

            foreach (VMThumbnail vMThumbnail in Thumbnails)
            {
                vMThumbnail.IsSelected = true;
            }
        }

        public RelayCommand DeleteSlidesCommand { get; private set; }
        public RelayCommand CutSlidesCommand { get; private set; }
        public RelayCommand CopySlidesCommand { get; private set; }
        public RelayCommand PasteSlidesCommand { get; private set; }
        public RelayCommand SelectAllSlidesCommand { get; private set; }

        public RelayCommand HideSlideCommand { get; private set; }

        public RelayCommand ShowSlideCommand { get; private set; }

        /// <summary>
        /// Called with true in the constructor and with false in CleanUp, which nulls every command
        /// so bound controls drop their delegates to this pane.
        /// </summary>
        private void CreateCommands(bool isCreate)
        {
            DeleteSlidesCommand = isCreate ? new RelayCommand(DeleteSelectedSlides) : null;
            CutSlidesCommand = isCreate ? new RelayCommand(() => CopySlides(true)) : null;
            CopySlidesCommand = isCreate ? new RelayCommand(() => CopySlides(false)) : null;
            PasteSlidesCommand = isCreate ? new RelayCommand(PasteSlides) : null;
            SelectAllSlidesCommand = isCreate ? new RelayCommand(SelectAllSlides) : null;
            HideSlideCommand = isCreate ? new RelayCommand(HideSelectedSlides) : null;
            ShowSlideCommand = isCreate ? new RelayCommand(ShowSelectedSlides) : null;
        }

        /// <summary>
        /// Checks the flag again because a command can still be run after the flag has turned
        /// false.
        /// </summary>
        private void HideSelectedSlides()
        {
            if (!IsHideSlideAvailable)
            {
                return;
            }

            SetSelectedSlidesHidden(hide:true);
        }

        private void ShowSelectedSlides()
        {
            if (!IsShowSlideAvailable)
            {
                return;
            }
            SetSelectedSlidesHidden(hide: false);
        }

        /// <summary>
        /// Acts only on selected slides whose hidden state actually changes. In new or edit mode
        /// the change is staged and the presentation marked changed; otherwise it is applied
        /// directly. Thumbnails then copy the model's state, and SlideHiddenStateChangedEvent lets
        /// other panes, and this one through OnSlideHiddenStateChanged, update theirs.
        /// </summary>
        private void SetSelectedSlidesHidden(bool hide)
        {
            var selectedSlides = Thumbnails.Where(t => t.IsSelected && t.Slide != null && t.Slide.IsHidden != hide).ToList();
            if (selectedSlides.Count == 0)
            {
                return;
            }

            var logicalSlides = selectedSlides.Select(t => t.Slide).ToList();

            if (_vmClmPlayer.IsNewOrEditMode)
            {
                if (hide)
                {
                    _hiddenSlideService.StageHideSlides(Pres, logicalSlides);
                }
                else
                {
                    _hiddenSlideService.StageUnhideSlides(Pres, logicalSlides);
                }
                this.Pres.IsChanged = true;
            }
            else
            {
                if (hide)
                {
                    _hiddenSlideService.HideSlides(Pres, logicalSlides);
                }
                else
                {
                    _hiddenSlideService.UnhideSlides(Pres, logicalSlides);
                }
            }

            foreach (var slide in selectedSlides)
            {
                slide.IsHidden = slide.Slide.IsHidden;
            }

            _eventAggregator.GetEvent<SlideHiddenStateChangedEvent>().Publish(Pres.Id);
        }

        /// <summary>
        /// Disposables added here are released by CleanupRxDisposables.
        /// </summary>
        public void AddRxDisposable(IDisposable disposable)
        {
            _rxDisposables.Add(disposable);
        }

        /// <summary>
        /// Disposes every registered subscription in insertion order and then empties the list, so
        /// a second call has nothing to dispose.
        /// </summary>
        protected void CleanupRxDisposables()
        {
            _rxDisposables.ForEach(x =>
            {
                x.Dispose();
                x = null;
            });
            _rxDisposables.Clear();
        }

        /// <summary>
        /// After InitSlides the lowest SlideIndex is 0. ThumbnailSelectionChanged is raised even
        /// when there are no thumbnails.
        /// </summary>
        public void SelectFirstSlide()
        {
            if (Thumbnails.Any())
            {
                UpdateSelected(Thumbnails.Select(x => x.SlideIndex).Min());
            }
            InvokeThumbnailSelectionChanged();
        }
    }
}
