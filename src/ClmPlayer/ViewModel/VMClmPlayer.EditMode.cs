/*
 * Manages the player's edit-mode lifecycle, undo and redo of the slide list, command wiring,
 * toolbar state and start-up of the thumbnail pane and content viewer. Entering Edit keeps the
 * loaded presentation as a rollback copy and edits a clone. Returning to None restores that copy
 * if the clone changed. Undo and redo swap Pres.PresentationSlides and push the result to the
 * content viewer and thumbnail pane. init builds the thumbnail pane, and FinishInitAfterLoaded
 * then builds the content viewer once, picks the first view mode and may start presenting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using ClmPlayer.Interfaces;
using ClmPlayer.Utils;
using ClmPlayer.View.Controls;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Command;
using Microsoft.UI.Xaml;
using Prism.Events;
using ReactiveUI;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CrmDesktop.ValroNor;
using Tortenex.CrmDesktop.Views.Utils;
using Tortenex.CrmDesktop.Views.Windows;
using MelneDor.Common;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Services;
using SeltaVo.Model;

namespace ClmPlayer.ViewModel 
{
    public partial class VMClmPlayer : VMBase, INavigationActionTarget, ISavePresentationCore, ISendPresentationParentContainer, ISlideshowMirrorSource, IVMClmPlayer, IModalHost 
    {
        /// <summary>
        /// Rebuilds both product lists from scratch so repeated calls never duplicate entries;
        /// Products keeps the ProductNone entry ahead of the filtered, name-sorted products.
        /// </summary>
        private void UpdateProducts()
        {
            Products.Clear();
            // Added before the query results, so the "none" choice stays at index 0 whatever the
            // sort order does.
            Products.Add(MProduct.ProductNone);

            // The service is scoped to the main database connection and the current call id, so
            // the product set follows the active call.
            var svc = ProductServiceFactory.GetProductService(_dataBaseService.MainDbConn, _callReportService.CallId);
            var allProducts = svc.GetAllMySetupProducts()
                .Where(x => _allowedProductTypes.Contains(x.product_type__v))
                .OrderBy(x => x.name__v)
                .ToList();
            Products.AddRange(allProducts);

            MultiSelectProducts.Clear();
            // Only company detail products whose id passes IsSomething are offered for
            // multi-select, ordered by name.
            MultiSelectProducts.AddRange(svc.GetCompanyDetailProducts().Where(p => p.id.IsSomething())
                .OrderBy(p => p.name__v));
        }

        private void UpdateKeywords()
        {
            // Cleared before the table check, so a database without keyword__v yields an empty
            // list instead of stale keywords.
            Keywords.Clear();
            if (_dataBaseService.DoesTableExist(_dataBaseService.MainDbConn, "keyword__v"))
            {
                Keywords.AddRange(
                    _dataBaseService.QueryTable<MKeyword>(_dataBaseService.MainDbConn, "keyword__v").OrderBy(x => x.name__v));
            }
        }

        /// <summary>
        /// Ends this player's present mode when a different presentation (ids compared
        /// case-insensitively) reports a window that is not CLOSED while this one is presenting; a
        /// report about this same presentation, or a null info, changes nothing.
        /// </summary>
        private void OnPresentStateChanged(ClmPlayerWindowInfo info)
        {
            if (info != null && !string.Equals(info.PresentationId, Pres.Id, StringComparison.OrdinalIgnoreCase) &&
                info.PresentMode != CLM_PLAYER_WINDOW_STATE.CLOSED && PresentMode == ClmPresentState.Present)
            {
                OnEndPresentMode(false, false);
            }
        }
            
        private void OnGobackCommand()
        {
            ServiceLocator.Current.GetInstance<INavigationServiceBase>().GoBack();
        }

        /// <summary>
        /// Every command is either freshly created (isCreate true) or set to null (false), so one
        /// call wires or unhooks the whole toolbar and menu surface.
        /// </summary>
        private void CreateCommands(bool isCreate)
        {
            EditModeButtonCommand = isCreate ? new RelayCommand(() => EditMode = ClmPlayerEditMode.Edit) : null; 
            CancelEditModeCommand = isCreate ? new RelayCommand(OnCancelEditMode) : null;
            CloseButtonCommand = isCreate ? new RelayCommand(() => { CloseClmPlayer(); }) : null; 
            CancelEditModeDoNotSaveCmd = isCreate ? new RelayCommand(CancelEditModeDoNotSave) : null;
            DoNotCancelEditModeCmd = isCreate ? new RelayCommand(OnDoNotCancelEditMode) : null;
            ShowPropertiesCmd = isCreate ? new RelayCommand(ShowPropertiesDialog) : null;
            StorePropertiesCmd = isCreate ? new RelayCommand(StorePropertiesAction) : null;
            CancelPropertiesCmd = isCreate ? new RelayCommand(CancelProperties) : null;
            NewPresentationCommand = isCreate ? new RelayCommand(OnNewPresentation) : null;
            OpenSlideTrayCmd = isCreate ? new RelayCommand(OpenSlideTray) : null;
            MoreActionsCmd = isCreate ? new RelayCommand(MoreActionsCmdAction) : null;
            NextSlideCmd = isCreate ? new RelayCommand(OnNextSlide) : null;
            PreviousSlideCmd = isCreate ? new RelayCommand(OnPreviousSlide) : null;
            ReactionPositiveCmd = isCreate ? new RelayCommand(OnReactionPositive) : null;
            ReactionNeutralCmd = isCreate ? new RelayCommand(OnReactionNeutral) : null;
            ReactionNegativeCmd = isCreate ? new RelayCommand(OnReactionNegative) : null;
            MaximizeButtonCommand = isCreate ? new RelayCommand(maximizeButtonAction) : null;
            MinimizeButtonCommand = isCreate ? new RelayCommand(minimizeButtonAction) : null;
            BackBtnCommand = isCreate ? new RelayCommand(backButtonAction) : null;
            RefreshPresentationCommand = isCreate ? new RelayCommand(RefreshPresentation) : null;
            SavePresentationCommand = isCreate ? new RelayCommand(OnSavePresentationCommand) : null;
            DuplicatePresentationCommand = isCreate ? new RelayCommand(OnDuplicatePresentationCommand) : null;
            RenamePresentationCommand = isCreate ? new RelayCommand(OnRenamePresentationCommand) : null;
            DeletePresentationCommand = isCreate ? new RelayCommand(OnDeletePresentationCommand) : null;
            ShowAddLabelsWindowCommand = isCreate ? new RelayCommand(ShowAddLabelsWindow) : null;
            ShowMediaLibraryCommand = isCreate ? new RelayCommand(ShowMediaLibrary) : null;
            SendPresentationCommand = isCreate ? new RelayCommand(SendPresentationAction) : null;
            // The slide-editing commands are the thumbnail pane's own instances; if
            // VMThumbnailPane is still null here they stay null even when isCreate is true, so the
            // pane must exist before this runs for them to work.
            DeleteSlidesCommand = isCreate ? VMThumbnailPane?.DeleteSlidesCommand : null;
            CutSlidesCommand = isCreate ? VMThumbnailPane?.CutSlidesCommand : null;
            CopySlidesCommand = isCreate ? VMThumbnailPane?.CopySlidesCommand : null;
            PasteSlidesCommand = isCreate ? VMThumbnailPane?.PasteSlidesCommand : null;
            SelectAllSlidesCommand = isCreate ? VMThumbnailPane?.SelectAllSlidesCommand : null;
            GobackCommand = isCreate ? new RelayCommand(OnGobackCommand) : null;
            FindPresentationCmd = isCreate ? new RelayCommand(OnFindPresentation) : null;
            UndoCommand = isCreate ? new RelayCommand(OnUndo) : null;
            RedoCommand = isCreate ? new RelayCommand(OnRedo) : null;
        }

        /// <summary>
        /// Stores the current slide list in the history and refreshes the CanUndo/CanRedo bindings
        /// so the undo buttons reflect the new entry.
        /// </summary>
        public void RecordSlideSnapshot()
        {
            _slideHistory.RecordSnapshot(Pres.PresentationSlides);
            NotifyUndoRedoState();
        }

        private void OnUndo()
        {
            // The current slides are handed to the history along with the request; a null result
            // means there is nothing to restore and state is left untouched.
            var slides = _slideHistory.Undo(Pres.PresentationSlides);
            if (slides == null)
            {
                return;
            }

            ApplyRestoredSlides(slides);
        }

        private void OnRedo()
        {
            var slides = _slideHistory.Redo(Pres.PresentationSlides);
            if (slides == null)
            {
                return;
            }

            ApplyRestoredSlides(slides);
        }

        /// <summary>
        /// Marking the presentation changed matters beyond display: OnCancelEditMode then asks for
        /// confirmation, and leaving edit mode rolls back to the saved original.
        /// </summary>
        private void ApplyRestoredSlides(List<LogicalPresentationSlide> slides)
        {
            Pres.PresentationSlides = slides;
            Pres.IsChanged = true;

            // Both views are refreshed from the same Pres so the content viewer and thumbnail pane
            // show the restored list together.
            VmClmContentViewer.UpdatePresentation(Pres);
            VMThumbnailPane.ReloadSlidesFromUndo();

            NotifyUndoRedoState();
        }

        private void NotifyUndoRedoState()
        {
            OnPropertyChanged(nameof(CanUndo));
            OnPropertyChanged(nameof(CanRedo));
        }

        /// <summary>
        /// A New presentation always asks before closing; an Edit session asks only if
        /// Pres.IsChanged. For example, opening Edit and undoing nothing leaves IsChanged false, so
        /// the edit is dropped without a prompt.
        /// </summary>
        private void OnCancelEditMode()
        {
            if (EditMode == ClmPlayerEditMode.New || (EditMode == ClmPlayerEditMode.Edit && Pres.IsChanged))
            {
                IsCloseConfirmationOpen = true;
                return;
            }
            CancelEditModeDoNotSave();
        }

        /// <summary>
        /// Reacts to EditMode per value; an Edit change while a rollback copy already exists
        /// matches no case and only runs the shared refresh and event publish below.
        /// </summary>
        private void OnEditModeChanged()
        {
            switch (EditMode)
            {
                case ClmPlayerEditMode.New:
                    // A new presentation starts with an empty undo history.
                    _slideHistory.Clear();
                    NotifyUndoRedoState();
                    break;
                // Only the first switch into Edit captures the rollback copy. A repeated
                // Edit change must not overwrite the untouched original with the edited
                // clone.
                case ClmPlayerEditMode.Edit when _editRollbackPres == null:
                    _editRollbackPres = Pres;
                    // From here on Pres is the clone, so edits never touch _editRollbackPres;
                    // hidden-slide state is loaded onto the clone before the viewers are rebound
                    // to it.
                    Pres = _editRollbackPres.Clone(true);
                    ServiceLocator.Current.GetInstance<IClmHiddenSlideService>().LoadHiddenState(Pres);
                    VmClmContentViewer?.UpdatePresentation(Pres);
                    presentationChanged(Pres, _isSubPres);
                    // The current slide view mode is remembered so it can be restored on exit,
                    // while editing always uses the slide sorter.
                    _preEditModeClmSlideViewMode = VMBottomNavBar.ClmSlideViewMode;
                    VMBottomNavBar.ClmSlideViewMode = ClmSlideViewMode.SlideSorter;
                    break;
                case ClmPlayerEditMode.None:
                    _slideHistory.Clear();
                    NotifyUndoRedoState();
                    if (_editRollbackPres != null)
                    {
                        // A changed clone is discarded by swapping the original back in and
                        // rebinding both viewers; selection resets to the first slide.
                        if (Pres.IsChanged)
                        {
                            Pres = _editRollbackPres;
                            this.VmClmContentViewer.UpdatePresentation(Pres);
                            presentationChanged(Pres, this._isSubPres);
                            VMThumbnailPane.SelectFirstSlide();
                        }
                        else if (VMThumbnailPane.SelectedThumbnail == null)
                        {
                            VMThumbnailPane.SelectFirstSlide();
                        }
                        // Clearing the rollback allows the next Edit change to capture a
                        // fresh copy.
                        _editRollbackPres = null;
                        // The saved view mode is restored only when a rollback copy existed, which
                        // is only after an Edit session.
                        VMBottomNavBar.ClmSlideViewMode = _preEditModeClmSlideViewMode;
                    }

                    // A blur request held in _pendingEditModeBlur is applied once the mode is back
                    // to None; the field is cleared before the call so the blur is applied once.
                    var pendingEditModeBlur = _pendingEditModeBlur;
                    if (pendingEditModeBlur.HasValue)
                    {
                        var (blurType, callingSlideNotes) = pendingEditModeBlur.Value;
                        _pendingEditModeBlur = null;
                        DisableCLMPlayerForBlur(blurType, callingSlideNotes);
                    }
                    break;
            }

            // These run for every mode change, then ClmPlayerEditModeEvent publishes the new mode
            // with the presentation id for other listeners.
            IsNewOrEditMode = EditMode != ClmPlayerEditMode.None;
            UpdateEditModeButtonVisibility();
            UpdateMenus();

            _eventAggregator.GetEvent<ClmPlayerEditModeEvent>().Publish(
                new ClmPlayerEditModeInfo
                {
                    EditMode = EditMode,
                    PresId = Pres.Id
                });
        }

        /// <summary>
        /// The edit button shows only for an editable, custom, non-training presentation with at
        /// least one slide, outside edit, find and media-unavailable states. For example, a custom
        /// editable deck of three slides in None mode shows it; switching to Edit hides it.
        /// </summary>
        private void UpdateEditModeButtonVisibility()
        {
            IsEditModeButtonVisible = Pres != null && _customPresentationService.GetIsPresentationEditable(Pres)
                                      && Pres.ExistingPresentationSlides.Count > 0 && Pres.IsCustom
                                      && !Pres.IsTraining && EditMode == ClmPlayerEditMode.None
                                      && !IsMediaUnavailable && !IsAnyFindPresentationMode;
        }

        private void OnCallModeChanged()
        {
            // The property pattern fails for a null service, so without a call report service
            // presenting is never stopped here; otherwise disabling call mode drops an active
            // presentation back to Normal.
            if (_callReportService is { IsCallModeEnabled: false } && PresentMode == ClmPresentState.Present)
            {
                SetPresentState(ClmPresentState.Normal);
            }

            UpdateEditModeButtonVisibility();
        }

        /// <summary>
        /// These four setters raise change notification on every assignment, even when the value is
        /// the same.
        /// </summary>
        public bool IsPreviousSlideEnabled
        {
            get => _isPreviousSlideEnabled;
            set
            {
                _isPreviousSlideEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool IsNextSlideEnabled
        {
            get => _isNextSlideEnabled;
            set
            {
                _isNextSlideEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool IsMoreActionsEnabled
        {
            get => _isMoreActionsEnabled;
            set
            {
                _isMoreActionsEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool IsSlideTrayEnabled
        {
            get => _isSlideTrayEnabled;
            set
            {
                _isSlideTrayEnabled = value;
                OnPropertyChanged();
            }
        }

        private void OnPresenterViewOpen()
        {
            UpdateToolBarButtons();
        }

        private void UpdateToolBarButtons()
        {
            // Once close is confirmed the toolbar is left as it is; otherwise each button's
            // enabled state and reaction availability are recomputed.
            if (IsCloseConfirmed)
            {
                return;
            }

            IsPreviousSlideEnabled = isPrevSlideEnabled();
            IsNextSlideEnabled = isNextSlideEnabled();
            IsSlideTrayEnabled = isSlideTrayEnabled();
            IsMoreActionsEnabled = CanOpenNaviPopup();
            UpdateReactionsAvailability();
        }

        public void UpdateReactionsAvailability()
        {
            AreReactionsAvailable = GetStandardReactionsAvailability();
        }

        public bool IsRefreshPresentationEnabled
        {
            get { return _isRefreshPresentationEnabled; }
            // Unlike the four properties above, this one goes through SetProperty.
            set { SetProperty(ref _isRefreshPresentationEnabled, value, nameof(IsRefreshPresentationEnabled)); }
        }

        public void OnScreenSharingChanged(bool isSharingScreen, nint windowId)
        {
            // Sharing counts for this player only when the shared window id equals this player's
            // window; sharing another window sets IsSharingThisPresScreen false.
            _isSharingScreen = isSharingScreen;
            IsSharingThisPresScreen = _isSharingScreen && windowId == getClmPlayerWindowId();
            VMBottomNavBar.IsSharingThisPresScreen = IsSharingThisPresScreen;
            if (IsSharingThisPresScreen)
            {
                // The current slide is redrawn when this player becomes the shared screen.
                _vMClmContentViewer?.RefreshCurrentSlide();
            }
            UpdateEngageSharingStatus();
        }

        private void OnNewPresentation()
        {
            // Checked so the event is not published while the new-presentation button is hidden.
            if (IsNewPresentationButtonVisible)
            {
                _eventAggregator.GetEvent<NewPresentationEvent>().Publish();
            }
        }
    
        private void RefreshPresentation()
        {
            // The reload request carries both the presentation id and its document id.
            _eventAggregator.GetEvent<ReloadPresentationEvent>().Publish(
                new ReloadPresentationRequest(Pres.Id, Pres.DocumentId));
        }

        /// <summary>
        /// Runs its body once, guarded by _isInitialized, after the view has loaded.
        /// </summary>
        public void FinishInitAfterLoaded()
        {
            if (!_isInitialized)
            {
                initContentWindow();
                if (_startingIndex == -1)
                {
                    // A starting index of -1 only re-raises IsSlideSorterMode here; the mode
                    // itself is chosen on the next line.
                    OnPropertyChanged(nameof(IsSlideSorterMode));
                }
                // Slide sorter is chosen when there are no existing slides, any find mode is
                // active, the mode is New or Edit, or InitialSlideSorterMode is set; otherwise
                // Normal. A null slide list gives false for the count test, so it alone does not
                // force the sorter.
                RequestClmSlideViewMode(Pres.ExistingPresentationSlides?.Count == 0 || IsAnyFindPresentationMode || EditMode is ClmPlayerEditMode.New or ClmPlayerEditMode.Edit || InitialSlideSorterMode ? ClmSlideViewMode.SlideSorter : ClmSlideViewMode.Normal);
                // Find mode hides the bottom bar and main menu; present-mode find keeps the bar
                // but hides the menu; only outside both, and not after a reload, may presenting
                // start automatically.
                if (IsFindPresentationMode)
                {
                    ShowBottomNavBar = false;
                    BottomNavBarHeight = 0;
                    IsMainMenuVisible = false;
                }
                else if (IsPresentModeFindPresentationMode)
                {
                    ShowBottomNavBar = true;
                    IsMainMenuVisible = false;
                }
                else if (!_fromReload) 
                {
                    // Presenting starts when a present request is pending, or when auto-launch is
                    // not ignored and the clm_enable_auto_launch__v setting is true (false if
                    // absent).
                    if(IsPresentModePending || (!_ignoreAutoLaunchSetting && SettingsManager.GetBooleanSetting("clm_enable_auto_launch__v", "tortenex_settings__v", false)))
                    {
                        PresentStart();
                    }
                }
                _isInitialized = true;
            }
        }

        /// <summary>
        /// Maps the player's state to the host window state; unknown values fall back to Restored.
        /// The reverse mapping below undoes it for the three named states.
        /// </summary>
        private WindowState ClmPlayerStateToWindowState(ClmPlayerWindowState clmPlayerState) => clmPlayerState switch
        {
            ClmPlayerWindowState.Maximized => WindowState.Maximized,
            ClmPlayerWindowState.Normal => WindowState.Restored,
            ClmPlayerWindowState.FullScreen => WindowState.FullScreen,
            _ => WindowState.Restored
        };

        private ClmPlayerWindowState WindowStateToClmPlayerState(WindowState windowState) => windowState switch
        {
            WindowState.FullScreen => ClmPlayerWindowState.FullScreen,
            WindowState.Maximized => ClmPlayerWindowState.Maximized,
            WindowState.Restored => ClmPlayerWindowState.Normal,
            _ => ClmPlayerWindowState.Normal
        };

        /// <summary>
        /// Without a parent window the player is treated as Normal.
        /// </summary>
        private ClmPlayerWindowState ParentWindowState => ParentWindow == null ? ClmPlayerWindowState.Normal : WindowStateToClmPlayerState(ParentWindow.WindowState);

        // This sets the current view state to match the current host window state.
        private void UpdateCurrentViewState()
        {
            // In find modes the view is always treated as Normal, whatever the host window
            // state is.
            SetCurrentViewState(IsAnyFindPresentationMode ? ClmPlayerWindowState.Normal : ParentWindowState, false);
        }

        // This synchronizes the current view state when the host window is altered.
        public void UpdateWindowState(WindowState windowState)
        {
            // Unlike UpdateCurrentViewState, this applies the mapped host state even in find
            // modes.
            SetCurrentViewState(WindowStateToClmPlayerState(windowState), false);
        }

        /// <summary>
        /// Exceptions are logged and not rethrown, so a failure can leave the pane or nav bar only
        /// partly set up.
        /// </summary>
        private void init()
        {
            try
            {
                EditMode = InitialEditMode;
                PresentMode = ClmPresentState.Normal;
                _screenUtils = ParentWindow == null ? null : new ScreenUtils(_parentWindow);  
                UpdateCurrentViewState();

                if (Pres != null)
                {
                    Title = Pres.Name;

                    VMBottomNavBar.Init(Pres, IsNew);
                    // The nav bar shows a 1-based slide number: a starting index of -1 shows 0,
                    // index 2 shows 3.
                    VMBottomNavBar.CurrentSlideNumber = _startingIndex  < 0 ? 0 : _startingIndex + 1;
                    if (VMThumbnailPane != null)
                    {
                        // Handlers are detached from any earlier pane so a repeated init does not
                        // leave the old pane raising events into this view model.
                        VMThumbnailPane.ThumbnailSelectionChanged -= thumbnailSelectionChanged;
                        VMThumbnailPane.RefreshSlide -= refresh;
                    }

                    VMThumbnailPane = new VMThumbnailPane(_eventAggregator, this, _messageService, _customPresentationService);
                    VMThumbnailPane.Init(Pres, _startingIndex);
                    VMThumbnailPane.ThumbnailSelectionChanged += thumbnailSelectionChanged;
                    VMThumbnailPane.RefreshSlide += refresh;

                    // The menus are rebuilt whenever any of the five slide-action availability
                    // flags changes; the subscription is registered through AddRxDisposable.
                    AddRxDisposable(VMThumbnailPane
                        .WhenAnyValue(x => x.IsCopySlidesAvailable, x => x.IsCutSlidesAvailable,
                                      x => x.IsPasteSlidesAvailable, x => x.IsSelectAllSlidesAvailable,
                                      x => x.IsDeleteSlidesAvailable)
                        .Subscribe(_ => UpdateMenus()));
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
        }

        public void InitSubPres()
        {
            // Without slides there is nothing to derive sub-presentations from, so the existing
            // list is kept.
            if (Pres.PresentationSlides == null) return;

            SubPresentations = PrepSubPresFunction(Pres);

            _vMClmContentViewer?.UpdateSubPresentations(SubPresentations);
        }

        public void UpdateData(List<LogicalKeyMessage> sharedResourceKeyMsgs, 
            IEnumerable<LogicalPresentation> subPresentations, IEnumerable<LogicalPresentation> allPresentations)
        {
            // The three collections are rebuilt first and then handed to the content viewer
            // together, if it exists yet.
            InitSubPres(subPresentations);
            InitPresentations(allPresentations);
            InitSharedResources(sharedResourceKeyMsgs);
            
            _vMClmContentViewer?.UpdataData(SharedResourceKeyMsgs, SubPresentations, AllPresentations);
        }


        /// <summary>
        /// Loads the message and settings caches and stores session details; SettingsManager is
        /// also what FinishInitAfterLoaded queries for auto-launch. Failures are logged, not
        /// rethrown.
        /// </summary>
        public void Init(Dictionary<string, string> msgCache, string sessionId = null, string serverUrl = null, Dictionary<string, Dictionary<string,object>> settingsCache = null)
        {
            try
            {
                MessageManager.LoadMessages(msgCache);
                SettingsManager.LoadSettings(settingsCache);
                SessionId = sessionId;
                ServerUrl = serverUrl;
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
        }
        
        private void initContentWindow()
        {
            try
            {
                // The viewer is built only once; later calls leave the existing instance in place.
                if (VmClmContentViewer is null)
                {
                    var multiProductPresentationHelper = ServiceLocator.Current.GetInstance<IMultiProductPresentationsHelper>();
                    // The testing-features flag is set on the helper before it is passed to the
                    // viewer's constructor.
                    multiProductPresentationHelper.IsClmTestingFeaturesEnabled = this._isClmTestingFeaturesEnabled;
                    VmClmContentViewer = new VMClmContentViewer(Pres, _startingIndex, SubPresentations,
                        SharedResourceKeyMsgs, KeyMessageTracker, AllPresentations,
                        ServiceLocator.Current.GetInstance<IFileSystemService>(), Logger,
                        multiProductPresentationHelper,_presentModeNaviControls, this, _eventAggregator, ServiceLocator.Current.GetInstance<IMinSlideViewingDuration>())
                    {
                        SessionId = SessionId,
                        ServerUrl = ServerUrl,
                        PrepPresFunction = PrepPresFunction,
                        PrepSubPresFunction = PrepSubPresFunction
                    };
                    VmClmContentViewer.InitBrowser();
                    // Removing before adding keeps slideSelectionChanged attached exactly once to
                    // this viewer.
                    VmClmContentViewer.SlideChanged -= slideSelectionChanged;
                    VmClmContentViewer.SlideChanged += slideSelectionChanged;
                    VmClmContentViewer.PresentationChanged = presentationChanged;

                    VmClmContentViewer.NewSlide = NewSlide;
                    // Navigation-lock changes are handled on the UI scheduler so toolbar updates
                    // and focus changes happen on the main thread.
                    AddRxDisposable(VmClmContentViewer
                        .WhenAnyValue(v => v.IsNavigationDisabled)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(_ =>
                        {
                            UpdateToolBarButtons();
                            FocusClmContentWindow();
                        }));

                    SetPresentState(ClmPresentState.Normal);
                    // Notes on the current key message open the notes panel at once; otherwise the
                    // notes state is resolved asynchronously.
                    if (!string.IsNullOrEmpty(VmClmContentViewer?.CurrentKeyMessage?.SlideNotes))
                    {
                        HasSlideNotes = true;
                        VMBottomNavBar.AreSlideNotesOpen = true;
                    }
                    else
                    {
                        UpdateHasSlideNotesAsync(true);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
        }
    }
}
