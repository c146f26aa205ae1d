#if WINDOWS

#nullable enable

using ClmPlayer.Interfaces;
using ClmPlayer.Navigation;
using ClmPlayer.Utils;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ReactiveUI;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.Universal.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.ViewModels.Interfaces.MediaLibrary;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;
using Prism.Events;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using SeltaVo.Settings;

namespace ClmPlayer.ViewModel
{
    public class VMPresenterWindow : ViewModelBase, IVMPresenterWindow, IModalHost
    {
        public VMPresenterWindow(IPresenterView presenterView, IMessageService messageService, IEventAggregator eventAggregator, ILogUtils logger)
        {
            _presenterView = presenterView;
            _messageService = messageService;
            _eventAggregator = eventAggregator; 
            _logger = logger;

            SlideTrayVM = new VMPresenterViewThumbnailPane(_presenterView, _messageService);
            MirrorClmContentControlVM = new VMMirrorClmContentControl(presenterView.SlideshowMirrorSource, presenterView, messageService, eventAggregator);
            SlideActionsVM = new VMSlideActions(VmClmPlayer, this);
            VmSlideNotes = new VmSlideNotes(_messageService, false);
            FindPresentationMediaLibraryRootVM = ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>();

            IsVisible = true;
            IsSwapDisplaysAvailable = !_presenterView.IsSingleScreen;
            SetupTimingInfo();

            UpdateNextSlide();


            // Get an event when the FindPresentation close has been selected from hamburger menu so close FindPresentation window.
            _eventAggregator.GetEvent<PresentModeFindPresentationCloseEvent>().Unsubscribe(OnFindPresentationClose);
            _eventAggregator.GetEvent<PresentModeFindPresentationCloseEvent>().Subscribe(OnFindPresentationClose);
            _eventAggregator.GetEvent<SlideHiddenStateChangedEvent>().Unsubscribe(OnSlideHiddenStateChanged);
            _eventAggregator.GetEvent<SlideHiddenStateChangedEvent>().Subscribe(OnSlideHiddenStateChanged);

            // Get an event before close the clm player.  If its FindPresentation close, close the FindPresentation.
            // We register to the event for presenter window then, unsubscribe it in Cleanup()
            VmClmPlayer.OnBeforeProcessNaviActionEvent -= OnBeforeProcessNaviAction;
            VmClmPlayer.OnBeforeProcessNaviActionEvent += OnBeforeProcessNaviAction;

            AddRxDisposable(_messageService.WhenAnyValue(x => x.MessageUpdateCount).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => UpdateLabelText()));
            AddRxDisposable(_presenterView.WhenAnyValue(x => x.IsActive).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => OnActiveStateChanged()));
            AddRxDisposable(VmClmPlayer.VMThumbnailPane.WhenAnyValue(x => x.SelectedThumbnail).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => slideSelectionChanged(null, null)));
            AddRxDisposable(this.WhenAnyValue(x => x.IsNextSlideVisible).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => UpdateNextSlideLabel()));
            AddRxDisposable(VmClmPlayer.VmClmContentViewer.WhenAnyValue(x => x.IsNavigationDisabled).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => OnSlideNavigationEnabled()));
            AddRxDisposable(VmClmPlayer.WhenAnyValue(vm => vm.HasSlideNotes).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => this.RaisePropertyChangedTS(nameof(HasSlideNotes))));

            AddRxDisposable(this.WhenAnyValue(x => x.IsShowingModal, x => x.IsShowingPrompt).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => IsShowingModalOrPrompt = IsShowingPrompt || IsShowingModal));
            AddRxDisposable(this.WhenAnyValue(x => x.IsFindPresentationOpen, x => x.IsShowingModalOrPrompt).ObserveOn(RxApp.MainThreadScheduler).Subscribe(x => { IsAnyPopupOpen = x.Item1 || x.Item2; 
                                                                                                                                            if(MirrorClmContentControlVM != null) 
                                                                                                                                            {
                                                                                                                                                // While popup window is opening, stop mirroring and set pointer to invisible.
                                                                                                                                                MirrorClmContentControlVM.IsMirroringActive = !IsAnyPopupOpen;
                                                                                                                                                MirrorClmContentControlVM.IsPointerOpen = !IsAnyPopupOpen;
                                                                                                                                            }
                                                                                                                                                } ));

        }

        private void OnActiveStateChanged()
        {
            try
            {
                if (PresenterView.IsActive)
                    IsVisible = true;
                else
                {
                    MirrorClmContentControlVM.IsPointerOpen = false;     // close the pointer
                    IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                _logger.WriteException(ex);
            }
        }

        private void UpdateLabelText()
        {
            WindowTitleLabel = VmClmPlayer.Pres.Name + " - " + _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_PRESENTER_VIEW, MessageCatalogConstants.MSG_CAT_CLM, "Presenter View");
            EndShowLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_END_SHOW, MessageCatalogConstants.MSG_CAT_CLM, "End Show");
            SlideShowViewLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_SLIDESHOW_VIEW, MessageCatalogConstants.MSG_CAT_CLM, "Slide Show View");
            FindPresentationLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_FIND_PRESENTATION, MessageCatalogConstants.MSG_CAT_CLM, "Find Presentation");
            SwapDisplaysLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_SWAP_DISPLAYS, MessageCatalogConstants.MSG_CAT_CLM, "Swap Displays");
            UpdateNextSlideLabel();
            RequiredLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_REQUIRED, MessageCatalogConstants.MSG_CAT_CLM, "Required");
            SlideNotesRegionLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_NOTES, MessageCatalogConstants.MSG_CAT_CLM, "Notes");
        }

        private void UpdateNextSlideLabel()
        {
            NextSlideRegionLabel = IsNextSlideVisible
                ? _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_NEXT_SLIDE, MessageCatalogConstants.MSG_CAT_CLM, "Next Slide")
                : _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_END_OF_SLIDE_SHOW, MessageCatalogConstants.MSG_CAT_CLM, "End of Slide Show");
        }

        private void slideSelectionChanged(object? sender, RoutedEventArgs? e)
        {
            SlideTrayVM.OnSlideshowSelectedThumbnailChanged();
            SlideActionsVM.UpdateSlideSelection();
            UpdateNextSlide();
            VmSlideNotes.ShowSlideNotes(VmClmPlayer?.VmClmContentViewer?.CurrentKeyMessage?.SlideNotes);
        }

        private void OnSlideHiddenStateChanged(string presId)
        {
            SlideActionsVM?.UpdateSlideSelection();
            UpdateNextSlide();
        }

        private void UpdateNextSlide()
        {
            IsNextSlideVisible = false;
            IsNextSlideRequired = false;

            if (VmClmPlayer.VmClmContentViewer.GetPresenterViewNextSlideInfo(out var pres, out var contentIndex, out bool isSlideRequired)
                && pres != null && contentIndex >= 0)
            {

                InitNextSlide(pres);
                IsNextSlideVisible = true;
                IsNextSlideRequired = isSlideRequired;
                if (NextSlideClmContentViewerVM.ContentIndex != contentIndex)
                {
                    NextSlideClmContentViewerVM.GoToSlide(contentIndex, new SubPresentationParams() { SkipSubPresNextRequiredSlideCheck = true });
                }
            }
        }

        private void InitNextSlide(LogicalPresentation pres)
        {
            if (NextSlideClmContentViewerVM == null || NextSlideClmContentViewerVM.Pres == null || NextSlideClmContentViewerVM.Pres.Id != pres.Id)
            {
                NextSlideClmContentViewerVM = new VMClmContentViewer(pres, 0, VmClmPlayer.SubPresentations, VmClmPlayer.SharedResourceKeyMsgs, ServiceLocator.Current.GetInstance<IKeyMessageTracker>(), VmClmPlayer.AllPresentations, ServiceLocator.Current.GetInstance<IFileSystemService>(), _logger, ServiceLocator.Current.GetInstance<IMultiProductPresentationsHelper>(), VmClmPlayer.NaviControls, VmClmPlayer, ServiceLocator.Current.GetInstance<IEventAggregator>(), ServiceLocator.Current.GetInstance<IMinSlideViewingDuration>());
                NextSlideClmContentViewerVM.InitBrowser();
                NextSlideClmContentViewerVM.PresentMode = ClmPresentState.Normal;
            }
        }

        private void OnSlideNavigationEnabled()
        {
            var isNavigationDisabled = VmClmPlayer.VmClmContentViewer.IsNavigationDisabled;
            IsNextSlideGrayedOut = isNavigationDisabled;
        }

        public void OnPresenterWindowClose()
        {
            CleanupRxDisposables();

            MirrorClmContentControlVM?.Cleanup();
            MirrorClmContentControlVM = null;

            SlideTrayVM?.Cleanup();
            SlideTrayVM = null;

            VmSlideNotes?.CleanUp();
            VmSlideNotes = null;

            NextSlideClmContentViewerVM?.CleanUp();
            NextSlideClmContentViewerVM = null;

            if (_clockTimer != null)
            {
                _clockTimer.Stop();
                _clockTimer.Tick -= OnClockTimer;
                _clockTimer = null;
            }

            SlideActionsVM?.Cleanup();
            SlideActionsVM = null;

            _presenterView?.Close();
            _presenterView = null;
        }

        public IVMMirrorClmContentControl MirrorClmContentControlVM
        {
            get
            {
                return _vmMirrorClmContentControl;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _vmMirrorClmContentControl, value);
            }
        }

        public IVMSlideActions SlideActionsVM
        {
            get
            {
                return _slideActionsVM;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _slideActionsVM, value);
            }
        }

        public VMPresenterViewThumbnailPane SlideTrayVM
        {
            get
            {
                return slideTrayVM;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref slideTrayVM, value);
            }
        }

        public ICommand EndShow
        {
            get { return endShow ??= new RelayCommand(PerformEndShow); }
        }

        private void PerformEndShow()
        {
            _presenterView.SlideshowMirrorSource.EndPresentMode();
        }

        public ICommand SwapDisplays
        {
            get { return swapDisplays ??= new RelayCommand(PerformSwapDisplays); }
        }

        private void PerformSwapDisplays()
        {
            _presenterView.SwapScreens();
        }
        public ICommand SlideshowView
        {
            get { return slideshowView ??= new RelayCommand(PerformSlideshowView); }
        }

        public ICommand FindPresentation
        {
            get { return _findPresentation ??= new RelayCommand(PerformFindPresentation); }
        }

        private void PerformFindPresentation()
        {
            OpenFindPresentation(isCurrentPresentation: true);
        }

        private void PerformSlideshowView()
        {
            PresenterView.Close();
        }

        private void SetupTimingInfo()
        {
            _startingTime  = DateTime.Now;

            UpdateTimingInfo();

            _clockTimer = new DispatcherTimer();
            _clockTimer.Interval = TimeSpan.FromSeconds(1);
            _clockTimer.Tick += OnClockTimer;
            _clockTimer.Start();
        }

        private void OnClockTimer(object? sender, EventArgs e)
        {
            UpdateTimingInfo();
        }

        private void UpdateTimingInfo()
        {
            CurrentTimeLabel = DateTime.Now.ToString("hh:mm tt");

            TimeSpan elapsedTime = DateTime.Now - _startingTime;
            if (elapsedTime.Hours > 0)
                ElapsedTimeLabel = $"{elapsedTime.Hours.ToString("D1")}:{elapsedTime.Minutes.ToString("D2")}:{elapsedTime.Seconds.ToString("D2")}";
            else
                ElapsedTimeLabel = elapsedTime.Minutes.ToString("D2") + ":" + elapsedTime.Seconds.ToString("D2");
        }

        public void OnPresenterWindowActivated()
        {
            VmClmPlayer.ResumeViewingSlide();
        }

        public void OnPresenterWindowDeactivated()
        {
            VmClmPlayer.PauseViewingSlide();
        }

        public VmSlideNotes VmSlideNotes
        {
            get
            {
                return _vmSlideNotes;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _vmSlideNotes, value);
            }
        }

        public VMClmContentViewer NextSlideClmContentViewerVM
        {
            get
            {
                return _nextSlideClmContentViewerVM;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _nextSlideClmContentViewerVM, value);
            }
        }

        public bool IsNextSlideVisible
        {
            get
            {
                return _isNextSlideVisible;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _isNextSlideVisible, value);
            }
        }

        public bool IsNextSlideGrayedOut
        {
            get
            {
                return _isNextSlideGrayedOut;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _isNextSlideGrayedOut, value);
            }
        }

        private VMClmPlayer? VmClmPlayer => _presenterView?.SlideshowMirrorSource?.ClmPlayerVM;

        public bool IsSwapDisplaysAvailable
        {
            get
            {
                return _isSwapDisplaysAvailable;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _isSwapDisplaysAvailable, value);
            }
        }

        public string EndShowLabel
        {
            get
            {
                return _endShowLabel;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _endShowLabel, value);
            }
        }

        public string SwapDisplaysLabel
        {
            get
            {
                return _swapDisplaysLabel;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _swapDisplaysLabel, value);
            }
        }

        public string SlideShowViewLabel
        {
            get
            {
                return _slideShowViewLabel;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _slideShowViewLabel, value);
            }
        }

        public string FindPresentationLabel
        {
            get
            {
                return _findPresentationLabel;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _findPresentationLabel, value);
            }
        }

        public string NextSlideRegionLabel
        {
            get
            {
                return _nextSlideRegionLabel;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _nextSlideRegionLabel, value);
            }
        }

        public string SlideNotesRegionLabel
        {
            get
            {
                return _slideNotesRegionLabel;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _slideNotesRegionLabel, value);
            }
        }

        public string WindowTitleLabel
        {
            get
            {
                return _windowTitleLabel;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _windowTitleLabel, value);
            }
        }

        public IPresenterView? PresenterView
        {
            get
            {
                return _presenterView;
            }
        }

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _isVisible, value);
            }
        }

        public string ElapsedTimeLabel
        {
            get
            {
                return _elapsedTimeLabel;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _elapsedTimeLabel, value);
            }
        }

        public string CurrentTimeLabel
        {
            get
            {
                return _currentTimeLabel;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _currentTimeLabel, value);
            }
        }

        public bool IsNextSlideRequired
        {
            get
            {
                return _isNextSlideRequired;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _isNextSlideRequired, value);
            }
        }

        public string RequiredLabel
        {
            get
            {
                return _requiredLabel;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _requiredLabel, value);
            }
        }

        public bool HasSlideNotes
        {
            get
            {
                return VmClmPlayer!.HasSlideNotes;
            }
        }

        #region Find Presentation

        public bool IsFindPresentationOpen
        {
            get
            {
                return _isFindPresentationOpen;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _isFindPresentationOpen, value);
            }
        }

        public IVMClmPlayer? FindPresentationClmPlayerVM
        {
            get
            {
                return _vmFindPresentationClmPlayer;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _vmFindPresentationClmPlayer, value);
            }
        }

        public bool IsFindPresentationClmPlayerVisible
        {
            get
            {
                return _isFindPresentationClmPlayerVisible;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _isFindPresentationClmPlayerVisible, value);
            }
        }

        public bool IsFindPresentationAvailable
        {
            get
            {
                return VmClmPlayer?.PresentMode == ClmPresentState.Present;
            }
        }

        public IMediaLibraryRootVMCommon? FindPresentationMediaLibraryRootVM
        {
            get
            {
                return _vmFindPresentationMediaLibraryRoot;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _vmFindPresentationMediaLibraryRoot, value);
            }
        }

        public void OpenFindPresentation(bool isCurrentPresentation)
        {
            if (IClmWindowingLayout.IsSingleWindow)
            {
                if (!IsFindPresentationAvailable || IsAnyPopupOpen || VmClmPlayer == null)
                    return;                         // Popup presentations disabled, popup already open or no presentation loaded.

                VmClmPlayer.IsSlideTrayOpen = false;
                VmClmPlayer.IsToolbarOpen = false;
                VmClmPlayer.IsToolbarDisabled = true;

                InitMediaLibraryView(true);
                IsFindPresentationOpen = true;

                if (isCurrentPresentation)
                {
                    FindPresentationMediaLibraryRootVM!.OpenPresentationInNormalMode(VmClmPlayer.Pres.Id, VmClmPlayer.VmClmContentViewer.CLMContent.KeyMessage.KeyMessageId);
                }
            }
            else
            {
                var mediaLibraryRootVMCommon = ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>();
                mediaLibraryRootVMCommon.NavigateToMediaLibrary(true);
            }
        }

        private void InitMediaLibraryView(bool isFindPresentation)
        {
            if (IsFindPresentationAvailable && FindPresentationMediaLibraryRootVM != null)
            {
                if (isFindPresentation)
                {
                    _lastFindPresentationMode = FindPresentationMediaLibraryRootVM.IsFindPresentationMode;
                    FindPresentationMediaLibraryRootVM.IsFindPresentationMode = false;
                }
                else
                {
                    FindPresentationMediaLibraryRootVM.IsFindPresentationMode = _lastFindPresentationMode;
                }

                FindPresentationMediaLibraryRootVM.IsPresentModeFindPresentationMode = isFindPresentation;
                FindPresentationMediaLibraryRootVM.AreMainWindowPopupsDisabled = isFindPresentation;

                var vmSelectedDataViewModeProvider = ServiceLocator.Current.GetInstance<IMediaLibraryTopBarViewModel>();
                if (isFindPresentation)
                {
                    if (!_lastFindPresentationMode)
                        _mediaLibraryViewMode = vmSelectedDataViewModeProvider.SelectedDataViewMode;

                    vmSelectedDataViewModeProvider.SelectedDataViewMode = DataViewMode.TileView;
                }
                else
                {
                    vmSelectedDataViewModeProvider.SelectedDataViewMode = _mediaLibraryViewMode;
                }

                if (isFindPresentation)
                {
                    _mediaLibraryIsFiltersVisible = FindPresentationMediaLibraryRootVM.IsFiltersPanelVisible;
                    FindPresentationMediaLibraryRootVM.IsFiltersPanelVisible = false;
                }
                else
                {
                    FindPresentationMediaLibraryRootVM.IsFiltersPanelVisible = _mediaLibraryIsFiltersVisible;
                }
            }
        }

        public void OpenFindPresentationClmPlayer(IVMClmPlayer vmClmPlayer)
        {
            if (!IsFindPresentationOpen)
                return;

            CleanUpFindPresentationClmPlayer();

            FindPresentationClmPlayerVM = vmClmPlayer;
            FindPresentationClmPlayerVM.IsPresentModeFindPresentationMode = true;
            FindPresentationClmPlayerVM.OnBeforeProcessNaviActionEvent += OnBeforeProcessNaviAction;
            IsFindPresentationClmPlayerVisible = true;
        }

        private void OnFindPresentationClose()
        {
            if (!IsFindPresentationOpen)
                return;
            IsFindPresentationOpen = false;
            InitMediaLibraryView(false);
            VmClmPlayer!.IsToolbarDisabled = false;
        }

        public void OnCloseFindPresentationClmPlayer()
        {
            IsFindPresentationClmPlayerVisible = false;
            CleanUpFindPresentationClmPlayer();
        }

        private void CleanUpFindPresentationClmPlayer()
        {
            if (FindPresentationClmPlayerVM != null)
            {
                FindPresentationClmPlayerVM.OnBeforeProcessNaviActionEvent -= OnBeforeProcessNaviAction;
                FindPresentationClmPlayerVM.CleanUp();
                FindPresentationClmPlayerVM = null;
            }
        }

        private void OnBeforeProcessNaviAction(object? sender, BeforeProcessNaviActionEventArgs args)
        {
            if (args != null)
            {
                if (args.eAction == Actions.Exit)
                {
                    if (FindPresentationClmPlayerVM?.IsFullScreenPopupOpen == true)
                    {
                        FindPresentationClmPlayerVM?.EnsureFullScreenPopupClosed();
                        args.isCancelled = true;
                        return;
                    }
                    else if (FindPresentationMediaLibraryRootVM?.CloseFullScreenPopups() == true)
                    {
                        // If there are any fullscreen popups open in Media Lib, close them.
                        args.isCancelled = true;
                        return;
                    }
                    else if (IsFindPresentationOpen)
                    {
                        if (IsFindPresentationClmPlayerVisible)
                            FindPresentationClmPlayerVM?.CloseClmPlayer(false);

                        OnFindPresentationClose();
                        args.isCancelled = true;
                        return;
                    }
                    else if (IsAnyPopupOpen)
                    {
                        args.isCancelled = true;
                        return;
                    }
                }
                else
                {
                    if (IsAnyPopupOpen)
                    {
                        args.isCancelled = true;
                        return;
                    }
                }
            }

        }

        public void Cleanup()
        {
            CleanupRxDisposables();

            _eventAggregator.GetEvent<PresentModeFindPresentationCloseEvent>().Unsubscribe(OnFindPresentationClose);
            _eventAggregator.GetEvent<SlideHiddenStateChangedEvent>().Unsubscribe(OnSlideHiddenStateChanged);
            if (VmClmPlayer != null)
            {
                VmClmPlayer.OnBeforeProcessNaviActionEvent -= OnBeforeProcessNaviAction;
            }
        }

        #endregion Find Presentation

        #region IModalHost

        public async Task<ExecResult> ShowModal(IModalVM modalVM)
        {
            ModalVM = modalVM;
            IsShowingModal = true;

            ExecResult retVal = await modalVM.StartModal();

            await CloseModal(retVal);

            return retVal;
        }

        public async Task CloseModal(ExecResult execResult)
        {
            if (ModalVM != null)
            {
                await ModalVM.FinishModal(execResult);

                IsShowingModal = false;
                ModalVM = null;
            }
        }

        public bool BeforeWindowClosing()
        {
            return false;
        }

        #endregion IModalHost

        #region IModalHost Data Binding Properties

        public IModalVM? ModalVM
        {
            get { return _modalVM; }
            set { this.RaiseAndSetIfChangedTS(ref _modalVM, value); }
        }

        public bool IsShowingModal
        {
            get { return _isShowingModal; }
            set { this.RaiseAndSetIfChangedTS(ref _isShowingModal, value); }
        }

        public bool IsShowingPrompt
        {
            get { return _isShowingPrompt; }
            set { this.RaiseAndSetIfChangedTS(ref _isShowingPrompt, value); }
        }

        public bool IsShowingModalOrPrompt
        {
            get { return _isShowingModalOrPrompt; }
            set { this.RaiseAndSetIfChangedTS(ref _isShowingModalOrPrompt, value); }
        }

        public bool IsAnyPopupOpen
        {
            get { return _isAnyPopupOpen; }
            set { this.RaiseAndSetIfChangedTS(ref _isAnyPopupOpen, value); }
        }

        #endregion IModalHost Data Binding Properties

        #region Backing Fields

        private IPresenterView? _presenterView;
        private IMessageService _messageService;
        private IEventAggregator _eventAggregator;
        private ILogUtils? _logger;
        private IVMMirrorClmContentControl? _vmMirrorClmContentControl;
        private IVMSlideActions? _slideActionsVM;
        private VMPresenterViewThumbnailPane? slideTrayVM;
        private RelayCommand? endShow;
        private RelayCommand? swapDisplays;
        private RelayCommand? slideshowView;
        private RelayCommand? _findPresentation;
        private VmSlideNotes? _vmSlideNotes;
        private VMClmContentViewer? _nextSlideClmContentViewerVM;
        private bool _isNextSlideVisible;
        private bool _isNextSlideGrayedOut = true;
        private bool _isSwapDisplaysAvailable;
        private string _endShowLabel;
        private string _swapDisplaysLabel;
        private string _slideShowViewLabel;
        private string _findPresentationLabel;
        private string _nextSlideRegionLabel;
        private string _slideNotesRegionLabel;
        private string _windowTitleLabel;
        private bool _isVisible;
        private string _elapsedTimeLabel;
        private string _currentTimeLabel;
        private DateTime _startingTime;
        private DispatcherTimer? _clockTimer;
        private bool _isNextSlideRequired;
        private string _requiredLabel;
        private bool _isFindPresentationOpen;
        private bool _isFindPresentationClmPlayerVisible;
        private IVMClmPlayer? _vmFindPresentationClmPlayer;
        private IMediaLibraryRootVMCommon? _vmFindPresentationMediaLibraryRoot;
        private bool _lastFindPresentationMode;
        private Tortenex.CrmDesktop.ViewModels.Features.DataViewMode _mediaLibraryViewMode;
        private bool _mediaLibraryIsFiltersVisible;
        private IModalVM? _modalVM;
        private bool _isShowingModal;
        private bool _isShowingPrompt;
        private bool _isShowingModalOrPrompt;

        private bool _isAnyPopupOpen;

        #endregion Backing Fields
    }
}

#endif
