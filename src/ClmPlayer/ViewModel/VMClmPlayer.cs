/*
 * Serves as the view model behind the CLM presentation player window, holding the state that
 * data-bound views read and the commands they invoke. The loaded presentation, window view state,
 * slide view mode, present mode and edit-mode flags feed computed layout properties such as the
 * thumbnail pane widths, splitter width and preview visibility. Most setters raise change
 * notifications by property name so bindings refresh, and several also raise a wider UI refresh or
 * extra dependent notifications. Child view models such as the bottom navigation bar are created
 * lazily and wired back to callbacks on this object. View-state changes go through one routine
 * that remembers the previous state before running follow-up updates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Tortenex.CrmDesktop.TortenexSharePresentListProvider;
using Tortenex.CrmDesktop.ViewModels;
using SeltaVo.Controls;
using SeltaVo.Service;
using GalaSoft.MvvmLight.Command;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Prism.Events;
using ClmPlayer.Interfaces;
using ClmPlayer.Model.ContentVM;
using ClmPlayer.Model.FindPresentation;
using ClmPlayer.Model.NaviCommands;
using ClmPlayer.Utils;
using ClmPlayer.ViewModel.ContentVM;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.DisplayFunctions.ComponentModel;
using Tortenex.CrmDesktop.ValroNor;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Models.Contexts;
using Tortenex.CrmDesktop.ViewModels.Controls;
using Tortenex.CrmDesktop.ViewModels.Controls.Labels;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CrmDesktop.Views.Features;
using Tortenex.CrmDesktop.Views.Utils;
using Tortenex.CrmDesktop.Views.Windows;
using Tortenex.CrmDesktop.Views.YesNoPromptWindow;
using MelneDor.Common;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.AppState;
using MelneDor.Common.Applications.Models.CallReport;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications.Settings;
using MelneDor.Common.Applications.Utils;
using MelneDor.Common.Models;
using MelneDor.Common.Models.ComponentModel;
using MelneDor.Common.Require;
using MelneDor.Common.Settings;
using MelneDor.Common.Types;
using MelneDor.Common.Wrappers;
using ClmPlayer.Utils.CustomPresentation;
using ClmPlayer.View.Controls;
using ClmPlayer.View.ExportQrCode;
using SeltaVo.Common;
using SeltaVo.Controls.LookupWindow;
using DisplayFunctions.Controls.Assistants;
using DisplayFunctions.Common.DataProviders;
using DisplayFunctionsViewModels;
using Tortenex.CrmDesktop;
using ClmPlayer.View;
using ClmPlayer.View.Windows;
using ClmPlayer.Constants;
using ClmPlayer.Metadata;

namespace ClmPlayer.ViewModel
{
    public partial class VMClmPlayer : VMBase, INavigationActionTarget, ClmPlayer.Interfaces.ISavePresentationCore, ISendPresentationParentContainer,
                                    ClmPlayer.View.Controls.ISlideshowMirrorSource, IVMClmPlayer, IModalHost
    {
        /// <summary>
        /// Event bus handed to the bottom navigation bar view model when that bar is first built.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        private ScreenUtils _screenUtils;

        private bool _isInitialized = false;

        public NewSlideDelegate NewSlide;

        /// <summary>
        /// Slide index to start from; starts at zero, the first slide.
        /// </summary>
        private int _startingIndex = 0;

        private bool _isSubPres = false;

        private bool _isSharingScreen;

        /// <summary>
        /// Backing field for IsSharingThisPresScreen; changes go through SetProperty so bindings
        /// are notified.
        /// </summary>
        private bool _isSharingThisPresScreen;
        public bool IsSharingThisPresScreen
        {
            get => _isSharingThisPresScreen;
            set => SetProperty(ref _isSharingThisPresScreen, value);
        }

        /// <summary>
        /// Marks that the current load comes from a reload rather than a first open.
        /// </summary>
        private bool _fromReload;

        private bool _ignoreAutoLaunchSetting;

        /// <summary>
        /// Only this class can change the pending flag; outside code may just read it.
        /// </summary>
        public bool IsPresentModePending { get; private set; }

        /// <summary>
        /// Brings the right window forward: an open presenter view wins and ends the call early, so
        /// the parent window is not raised over it. Otherwise the parent window is raised, using
        /// the external variant when fromExternal is true. With neither window available the call
        /// does nothing.
        /// </summary>
        public void Activate(bool fromExternal = false)
        {
            // Read once into a local so the null check and the IsOpen check act on the same
            // instance.
            var presenterView = PresenterView;
            if (presenterView != null && presenterView.IsOpen)
            {
                presenterView.BringToFront();
                return;
            }

            if (_parentWindow != null)
            {
                if (fromExternal)
                {
                    _parentWindow.BringToFrontFromExternal();
                }
                else
                {
                    _parentWindow.BringToFront();
                }
            }
        }

        #region PRESENTER VIEW
        /// <summary>
        /// Windowed state captured for the player at start-up, kept next to the presenter view
        /// state.
        /// </summary>
        ClmInitialWindowedState _initialWindowedState;

        /// <summary>
        /// Presenter view state carried over between presenter view sessions.
        /// </summary>
        PresenterViewCarryoverProperties _carryoverPresenterViewState;

        #endregion PRESENTER VIEW

        private WindowBase _parentWindow = null;

        /// <summary>
        /// Window this player was opened from; its setter also drives the back button flag.
        /// </summary>
        private WindowBase _referencingWindow = null;

        public WindowBase ParentWindow
        {
            get => _parentWindow;
            set => _parentWindow = value;
        }

        public WindowBase ReferencingWindow
        {
            get => _referencingWindow;
            // Stores the window and records in the back button flag whether one is set: a non-null
            // window gives true, null gives false.
            set
            {
                _referencingWindow = value;
                IsBackBtnEnabled = _referencingWindow != null;
            }
        }

        /// <summary>
        /// Backing field for CurrentViewState; write it only through SetCurrentViewState so the
        /// previous state is tracked.
        /// </summary>
        private ClmPlayerWindowState _currentViewState;

        private ClmSlideViewMode _clmSlideViewMode;

        /// <summary>
        /// Last view state that was not FullScreen, kept so a full-screen exit has a state to go
        /// back to.
        /// </summary>
        private ClmPlayerWindowState _lastNormalOrWindowedViewState;

        /// <summary>
        /// View state in effect before the latest real change, set by SetCurrentViewState.
        /// </summary>
        private ClmPlayerWindowState _prevViewState;

        private VMBottomNavBar _vMBottomNavBar;
        private VMThumbnailPane _vMThumbnailPane;
        private IKeyMessageTracker _keyMessageTracker;
        private VMClmContentViewer _vMClmContentViewer;
        private bool _isSlideTrayOpen;
        private bool _isShowingNaviNotes;
        private bool _isToolbarOpen;
        private bool _isToolbarDisabled;
        private bool _isMouseOverToolBar;
        private double _shadowBorderThickness;
        private IMessageService _messageService;
        private ICrmWindowProvider _windowProvider;
        private readonly ICustomPresentationService _customPresentationService;
        private IMetadataProvider _metadata;
        private IDataBaseService _dataBaseService;
        private ICallReportService _callReportService;

        private readonly ILabelUtils _labelUtils;

        /// <summary>
        /// Backing field for Pres; assign through the property so labels are refreshed.
        /// </summary>
        private LogicalPresentation _Pres;

        /// <summary>
        /// Copy of the presentation kept for rolling back edits, exposed read-only as
        /// EditRollbackPres.
        /// </summary>
        private LogicalPresentation _editRollbackPres;

        /// <summary>
        /// Nullable tuple holding a blur type and offline flag for edit mode; null means nothing is
        /// pending.
        /// </summary>
        private (ClmBlurType blur, bool isOffline)? _pendingEditModeBlur;

        /// <summary>
        /// Slide view mode saved on entering edit mode so it can be put back afterwards.
        /// </summary>
        private ClmSlideViewMode _preEditModeClmSlideViewMode;

        private IPresenterView _presenterView;

        private ClmBorderStyles _borderStyle;

        private ClmPlayerPage _clmPlayerPage;

        private bool _isClmTestingFeaturesEnabled;

        private ClmPlayer.View.Controls.SharingInEngageStatus _sharingThisPresStatus;
        /// <summary>
        /// Backing field for IsBackBtnEnabled; public, so it can be changed without raising a
        /// notification.
        /// </summary>
        public bool _isBackBtnEnabled = false;

        private bool _isFindPresentationMode;

        private bool _isPresentModeFindPresentationMode;

        private string _title;

        /// <summary>
        /// Two title length limits, 100 and 128 characters; which one applies is chosen outside
        /// this file and stored in TitleMaxLength.
        /// </summary>
        private const int DocumentModelTitleMaxLength = 100;
        private const int LegacyTitleMaxLength = 128;

        private IModalVM _modalVM;
        private bool _isShowingModal;
        private bool _isShowingPrompt;
        private bool _isShowingModalOrPrompt;
        private bool _isShowingGenericGreyOut;
        private bool _isShowingAnyPopup;
        private bool _isShowingAnyPopupInPresentMode;
        private bool _isShowingAnyPopupInPresenterView;
        private bool _isShowingAnyPopupInPresentModeOrPresenterView;

        private bool _isTitleEditingInProgress;
        private bool _finalizeTitleEditingChanges;
        private bool _startTitleEditing;

        private bool _isCustomPresentationNameInvalidPromptOpen;
        private bool _isHeaderVisible;
        #region Generic Modal Methods

        /// <summary>
        /// Completion source for a modal save; its bool result reports the outcome to whoever
        /// awaits it.
        /// </summary>
        private TaskCompletionSource<bool> _modalSaveTCS;

        #endregion

        #region Media Unavailable Methods

        private string _unavailableMediaText;

        private string _unavailableMediaText2;

        private bool _isMediaUnavailable;

        private ClmBlurType _mediaUnavailableType;

        /// <summary>
        /// Label for the refresh presentation button shown in the media-unavailable state.
        /// </summary>
        private string _refreshPresentationButtonLabel;

        #endregion Media Unavailable Methods

        /// <summary>
        /// Pending name for a rename; the Title setter resets it to the title each time.
        /// </summary>
        private string _newName;

        private ClmPresentState _presentMode;

        private bool _showBottomNavBar;

        #region Command Properties

        /// <summary>
        /// Commands exposed to the view; each has a private setter, so only this class assigns
        /// them.
        /// </summary>
        public RelayCommand MaximizeButtonCommand { get; private set; }
        public RelayCommand MinimizeButtonCommand { get; private set; }
        public RelayCommand BackBtnCommand { get; private set; }

        public RelayCommand RefreshPresentationCommand { get; private set; }

        public RelayCommand SavePresentationCommand { get; private set; }
        public RelayCommand DuplicatePresentationCommand { get; private set; }
        public RelayCommand RenamePresentationCommand { get; private set; }
        public RelayCommand DeletePresentationCommand { get; private set; }
        public RelayCommand NewPresentationCommand { get; private set; }
        public RelayCommand ShowPropertiesCmd { get; private set; }
        public RelayCommand StorePropertiesCmd { get; private set; }
        public RelayCommand CancelPropertiesCmd { get; private set; }
        public RelayCommand OpenSlideTrayCmd { get; private set; }
        public RelayCommand NextSlideCmd { get; private set; }
        public RelayCommand PreviousSlideCmd { get; private set; }
        public RelayCommand MoreActionsCmd { get; private set; }
        public RelayCommand ReactionPositiveCmd { get; private set; }
        public RelayCommand ReactionNeutralCmd { get; private set; }
        public RelayCommand ReactionNegativeCmd { get; private set; }
        public RelayCommand DeleteSlidesCommand { get; private set; }
        public RelayCommand CutSlidesCommand { get; private set; }
        public RelayCommand CopySlidesCommand { get; private set; }
        public RelayCommand PasteSlidesCommand { get; private set; }
        public RelayCommand SelectAllSlidesCommand { get; private set; }
        public RelayCommand EditModeButtonCommand { get; private set; }
        public RelayCommand CloseButtonCommand { get; private set; }
        public RelayCommand CancelEditModeDoNotSaveCmd { get; private set; }
        public RelayCommand DoNotCancelEditModeCmd { get; private set; }
        public RelayCommand ShowAddLabelsWindowCommand { get; private set; }
        public RelayCommand ShowMediaLibraryCommand { get; private set; }
        public RelayCommand GobackCommand { get; private set; }
        public RelayCommand FindPresentationCmd { get;private set; }
        
        public RelayCommand CancelEditModeCommand { get; private set; }

        public RelayCommand UndoCommand { get; private set; }
        public RelayCommand RedoCommand { get; private set; }
        /// <summary>
        /// Undo and redo availability come straight from the slide history, so they are only
        /// current as of the last change notification for these names.
        /// </summary>
        public bool CanUndo => _slideHistory.CanUndo;
        public bool CanRedo => _slideHistory.CanRedo;

        /// <summary>
        /// True only if all four hold: new or edit mode, assembling presentations is enabled, and
        /// the presentation is custom and not training. A null Pres fails both null-conditional
        /// tests and yields false.
        /// </summary>
        public bool IsUndoRedoVisible => IsNewOrEditMode &&
                                         _customPresentationService.IsAssemblePresentationsEnabled &&
                                         Pres?.IsCustom == true &&
                                         Pres?.IsTraining == false;
        
        /// <summary>
        /// Both labels come from the CLM message catalog and pass a default English text as the
        /// last argument.
        /// </summary>
        public string UndoLabel => _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_UNDO, MessageCatalogConstants.MSG_CAT_CLM, "Undo");
        public string RedoLabel => _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_REDO, MessageCatalogConstants.MSG_CAT_CLM, "Redo");

        #endregion

        /// <summary>
        /// Hooks set by the caller to prepare a presentation, or to produce its sub-presentations,
        /// before use.
        /// </summary>
        public Func<LogicalPresentation, LogicalPresentation> PrepPresFunction { get; set; }
        public Func<LogicalPresentation, IEnumerable<LogicalPresentation>> PrepSubPresFunction { get; set; }

        /// <summary>
        /// The setter has no equality check, so each assignment, even of the same value, raises a
        /// wide UI refresh.
        /// </summary>
        public ClmPresentState PresentMode
        {
            get => _presentMode;
            set { _presentMode = value; RaiseUIPropertyChanges(); }
        }

        public IPresentModeNavigationControls NaviControls => _presentModeNaviControls;

        public ClmSlideViewMode ClmSlideViewMode
        {
            get => _clmSlideViewMode;
            set => SetProperty(ref _clmSlideViewMode, value);
        }

        public ClmPlayerWindowState CurrentViewState
        {
            get => _currentViewState;
            // Routes through SetCurrentViewState and always asks for the parent to be notified.
            set => SetCurrentViewState(value, notifyParent: true);
        }

        /// <summary>
        /// Does nothing when the state is unchanged, so _prevViewState and follow-up updates only
        /// move on a real change. On a change, the old state is saved first, then the field is set
        /// with notification, then updateAfterViewStateChanged runs with the caller's notifyParent
        /// choice.
        /// </summary>
        void SetCurrentViewState(ClmPlayerWindowState newViewState, bool notifyParent)
        {
            if (newViewState == _currentViewState)
            {
                return;
            }

            _prevViewState = _currentViewState;
            SetProperty(ref _currentViewState, newViewState);

            updateAfterViewStateChanged(notifyParent);
        }

        public ClmPlayerWindowState LastNormalOrWindowedViewState
        {
            get => _lastNormalOrWindowedViewState;
            // FullScreen is ignored, so the field keeps the last non-full-screen state: setting
            // Windowed and then FullScreen leaves Windowed stored.
            set
            {
                if (value != ClmPlayerWindowState.FullScreen)
                    _lastNormalOrWindowedViewState = value;
            }
        }

        /// <summary>
        /// Starting normal or windowed view state; unlike LastNormalOrWindowedViewState it does not
        /// filter FullScreen.
        /// </summary>
        public ClmPlayerWindowState InitialNormalOrWindowedViewState { get; set;}

        public ResizeMode ResizeMode
        {
            get => _resizeMode;
            set
            {
                SetProperty(ref _resizeMode, value);
            }
        }

        public double MaxHeight
        {
            get => _maxHeight;
            set
            {
                _maxHeight = value;
                // Notification uses a string name, so renaming the property needs this string
                // changed too.
                OnPropertyChanged("MaxHeight");
            }
        }

        /// <summary>
        /// Minimum window size in normal mode, 900 by 600.
        /// </summary>
        private const double NormalModeMinWidth = 900;
        private const double NormalModeMinHeight = 600;

        public double MinHeight
        {
            get => _minHeight;
            set => SetProperty(ref _minHeight, value);
        }

        public double MinWidth
        {
            get => _minWidth;
            set => SetProperty(ref _minWidth, value);
        }

        public VMBottomNavBar VMBottomNavBar
        {
            // Built on first read, except during cleanup, so a read while cleaning up before the
            // bar exists returns null. The presenter view passed in is the one held at creation
            // time. Present-start callbacks go to the constructor and navigation clicks are wired
            // as delegates back to this class.
            get
            {
                if (_vMBottomNavBar == null && !_isCleaningUp)
                {
                    _vMBottomNavBar = new VMBottomNavBar(_messageService, _eventAggregator, _presenterView, PresentStart, PresentInEngageStart, PresenterViewStart, StartPresentRemotely)
                    {
                        NextSlideClicked = nextSlideClicked,
                        PrevSlideClicked = prevSlideClicked,
                        FullScreenClicked = fullScreenClicked,
                        PresentModeClicked = presentModeClicked
                    };
                }
                return _vMBottomNavBar;
            }
        }

        public VMThumbnailPane VMThumbnailPane
        {
            get => _vMThumbnailPane;
            set
            {
                _vMThumbnailPane = value;
                OnPropertyChanged("VMThumbnailPane");
            }
        }

        public bool ShowBottomNavBar
        {
            get => _showBottomNavBar;
            set
            {
                _showBottomNavBar = value;
                OnPropertyChanged("ShowBottomNavBar");
            }
        }

        public VMClmContentViewer VmClmContentViewer
        {
            get => _vMClmContentViewer;
            // Raises its own notification and then a wide UI refresh, since layout properties
            // depend on the content viewer.
            set
            {
                _vMClmContentViewer = value;
                OnPropertyChanged("VmClmContentViewer");
                RaiseUIPropertyChanges();
            }
        }

        public IKeyMessageTracker KeyMessageTracker => _keyMessageTracker;

        public double ThumbnailPaneWidth
        {
            // Presenting collapses the pane to 0; slide sorter mode widens it to
            // SlideSorterMaxWidth; otherwise the stored width is used. A width set while
            // presenting is stored and appears once presenting ends.
            get => IsPresenting ? 0 : IsSlideSorterMode ? SlideSorterMaxWidth : _thumbnailPaneWidth;
            set { _thumbnailPaneWidth = value; RaiseUIPropertyChanges(); }
        }

        /// <summary>
        /// Minimum pane width is 236 when not presenting and 0 while presenting, so the pane can
        /// fully collapse.
        /// </summary>
        public double ThumbnailPaneMinWidth => IsPresenting ? 0 : 236;

        /// <summary>
        /// A very large width, 100000, used in slide sorter mode so the pane fills all space
        /// available.
        /// </summary>
        public static int SlideSorterMaxWidth => 100000;

        /// <summary>
        /// Maximum pane width is 375 except in slide sorter mode, where it is lifted to
        /// SlideSorterMaxWidth.
        /// </summary>
        public double ThumbnailPaneMaxWidth => IsSlideSorterMode ? SlideSorterMaxWidth : 375;

        /// <summary>
        /// The preview pane shows while presenting or whenever the slide sorter is not active.
        /// </summary>
        public bool IsPreviewPaneVisible => IsPresenting || !IsSlideSorterMode;

        /// <summary>
        /// Presenting overrides the slide view mode: with IsPresenting true this is false even if
        /// ClmSlideViewMode is SlideSorter.
        /// </summary>
        public bool IsSlideSorterMode => !IsPresenting && ClmSlideViewMode == ClmSlideViewMode.SlideSorter;

        public bool IsSlideTrayOpen
        {
            get => _isSlideTrayOpen;
            set => SetProperty(ref _isSlideTrayOpen, value);
        }
       
        public bool IsShowingNaviNotes
        {
            get => _isShowingNaviNotes;
            set => SetProperty(ref _isShowingNaviNotes, value);
        }

        public bool IsToolbarOpen
        {
            get => _isToolbarOpen;
            set => SetProperty(ref _isToolbarOpen, value);
        }

        public bool IsToolbarDisabled
        {
            get => _isToolbarDisabled;
            set => SetProperty(ref _isToolbarDisabled, value);
        }

        public bool IsMouseOverToolBar
        {
            get => _isMouseOverToolBar;
            set => SetProperty(ref _isMouseOverToolBar, value);
        }

        /// <summary>
        /// The splitter is shown only when neither presenting nor sorting, and its width drops to 0
        /// otherwise so no gap remains.
        /// </summary>
        public bool ThumbnailPaneGridSplitterShown => !IsPresenting && !IsSlideSorterMode;

        public double ThumbnailPaneGridSplitterWidth => ThumbnailPaneGridSplitterShown ? ConstantsClm.THUMBNAIL_PANE_GRIDSPLITTER_WIDTH : 0;

        public double BottomNavBarHeight
        {
            get => _bottomNavBarHeight;
            set
            {
                _bottomNavBarHeight = value;
                OnPropertyChanged("BottomNavBarHeight");
            }
        }


        public double ShadowBorderThickness
        {
            get => _shadowBorderThickness;
            set
            {
                _shadowBorderThickness = value;
                OnPropertyChanged("ShadowBorderThickness");
            }
        }

        /// <summary>
        /// Any positive value is replaced by the fixed title bar height constant; zero or negative
        /// gives 0. Setting 12, for example, stores WINDOW_TITLEBAR_HEIGHT, not 12.
        /// </summary>
        public double WindowTitleBarHeight
        {
            get => _windowTitleBarHeight;
            set
            {
                _windowTitleBarHeight = value > 0 ? ConstantsClm.WINDOW_TITLEBAR_HEIGHT : 0;
                OnPropertyChanged("WindowTitleBarHeight");
            }
        }

        public bool IsHeaderVisible
        {
            get => _isHeaderVisible;
            set => SetProperty(ref _isHeaderVisible, value);
        }
        
        public LogicalPresentation Pres
        {
            get => _Pres;
            // No equality check: each assignment refreshes labels before notifying, so bound label
            // views see labels for the new presentation.
            set
            {
                _Pres = value;
                RefreshLabels();
                OnPropertyChanged("Pres");
            }
        }

        public LogicalPresentation EditRollbackPres => _editRollbackPres;

        public IEnumerable<LogicalPresentation> SubPresentations { get; set; }

        /// <summary>
        /// All presentations known to the player, alongside the sub-presentations of the current
        /// one.
        /// </summary>
        public IEnumerable<LogicalPresentation> AllPresentations { get; set; }

        /// <summary>
        /// Key messages for shared resources used by the presentation.
        /// </summary>
        public List<LogicalKeyMessage> SharedResourceKeyMsgs { get; set; }


        public bool IsBackBtnEnabled
        {
            get
            {
                return false;
            }
            set
            {
                _isBackBtnEnabled = value;
                OnPropertyChanged("IsBackBtnEnabled");
            }
        }

        public string Title
        {
            get => _title;
            // Setting the title also resets the pending rename name to it, so a rename starts from
            // the current title.
            set
            {
                _title = value;
                _newName = value;
                OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// Upper bound for title length, set by SetProperty; the limit in use is chosen outside
        /// this file.
        /// </summary>
        public int TitleMaxLength
        {
            get => _titleMaxLength;
            set => SetProperty(ref _titleMaxLength, value);
        }

        public string SessionId { get; set; }

        public string ServerUrl { get; set; }
        public TransparentWindow MoreActionTransparentWindow { get; set; }

        #region Edit Mode

        #region Refresh Presentation/Media Unavailable

        public string UnavailableMediaText
        {
            get => _unavailableMediaText;
            set
            {
                _unavailableMediaText = value;
                OnPropertyChanged("UnavailableMediaText");
            }
        }

        public string UnavailableMediaText2
        {
            get => _unavailableMediaText2;
            set
            {
                _unavailableMediaText2 = value;
                OnPropertyChanged("UnavailableMediaText2");
            }
        }

        public bool IsMediaUnavailable
        {
            get => _isMediaUnavailable;
            set
            {
                _isMediaUnavailable = value;
                OnPropertyChanged("IsMediaUnavailable");
            }
        }

        /// <summary>
        /// Also raises IsRefreshPresentationVisible, which is derived from this value and would
        /// otherwise go stale in bindings.
        /// </summary>
        public ClmBlurType MediaUnavailableType
        {
            get => _mediaUnavailableType;
            set
            {
                _mediaUnavailableType = value;
                OnPropertyChanged("MediaUnavailableType");
                OnPropertyChanged("IsRefreshPresentationVisible");
            }
        }

        public string RefreshPresentationButtonLabel
        {
            get => _refreshPresentationButtonLabel;
            set
            {
                _refreshPresentationButtonLabel = value;
                OnPropertyChanged("RefreshPresentationButtonLabel");
            }
        }

        /// <summary>
        /// The refresh button appears only for the OFFLINE blur type.
        /// </summary>
        public bool IsRefreshPresentationVisible => MediaUnavailableType == ClmBlurType.OFFLINE;

        #endregion Refresh Presentation/Media Unavailable

        #region Border Line Interactions 

        /// <summary>
        /// Availability flags for each border and menu action; each setter raises its own
        /// notification by string name with no equality check.
        /// </summary>
        private bool _isSavePresentationAvailable;
        public bool IsSavePresentationAvailable
        {
            get => _isSavePresentationAvailable;
            set
            {
                _isSavePresentationAvailable = value;
                OnPropertyChanged("IsSavePresentationAvailable");
            }
        }
        private bool _isDuplicatePresentationAvailable;

        public bool IsDuplicatePresentationAvailable
        {
            get => _isDuplicatePresentationAvailable;
            set
            {
                _isDuplicatePresentationAvailable = value;
                OnPropertyChanged("IsDuplicatePresentationAvailable");
            }
        }

        private bool _isRenamePresentationAvailable;

        public bool IsRenamePresentationAvailable
        {
            get => _isRenamePresentationAvailable;
            set
            {
                _isRenamePresentationAvailable = value;
                OnPropertyChanged("IsRenamePresentationAvailable");
            }
        }

        private bool _isDeletePresentationAvailable;

        public bool IsDeletePresentationAvailable
        {
            get => _isDeletePresentationAvailable;
            set
            {
                _isDeletePresentationAvailable = value;
                OnPropertyChanged("IsDeletePresentationAvailable");
            }
        }

        private bool _IsPropertiesAvailable;

        public bool IsPropertiesAvailable
        {
            get => _IsPropertiesAvailable;
            set
            {
                _IsPropertiesAvailable = value;
                OnPropertyChanged("IsPropertiesAvailable");
            }
        }

        /// <summary>
        /// When true, the properties panel is shown but not editable.
        /// </summary>
        private bool _IsPropertiesReadOnly;
        public bool IsPropertiesReadOnly
        {
            get => _IsPropertiesReadOnly;
            set
            {
                _IsPropertiesReadOnly = value;
                OnPropertyChanged("IsPropertiesReadOnly");
            }
        }

        private bool _isDeleteSlidesAvailable;

        public bool IsDeleteSlidesAvailable
        {
            get => _isDeleteSlidesAvailable;
            set
            {
                _isDeleteSlidesAvailable = value;
                OnPropertyChanged("IsDeleteSlidesAvailable");
            }
        }

        private bool _isCutSlidesAvailable;

        public bool IsCutSlidesAvailable
        {
            get => _isCutSlidesAvailable;
            set
            {
                _isCutSlidesAvailable = value;
                OnPropertyChanged("IsCutSlidesAvailable");
            }
        }

        private bool _isCopySlidesAvailable;

        public bool IsCopySlidesAvailable
        {
            get => _isCopySlidesAvailable;
            set
            {
                _isCopySlidesAvailable = value;
                OnPropertyChanged("IsCopySlidesAvailable");
            }
        }

        private bool _isPasteSlidesAvailable;

        public bool IsPasteSlidesAvailable
        {
            get => _isPasteSlidesAvailable;
            set
            {
                _isPasteSlidesAvailable = value;
                OnPropertyChanged("IsPasteSlidesAvailable");
            }
        }

        /// <summary>
        /// Visibility of the paste action, kept apart from its availability flag so paste can be
        /// shown yet disabled.
        /// </summary>
        private bool _isPasteSlidesVisible;

        public bool IsPasteSlidesVisible
        {
            get => _isPasteSlidesVisible;
            set
            {
                _isPasteSlidesVisible = value;
                OnPropertyChanged("IsPasteSlidesVisible");
            }
        }

        private bool _isSelectAllSlidesAvailable;

        public bool IsSelectAllSlidesAvailable
        {
            get => _isSelectAllSlidesAvailable;
            set
            {
                _isSelectAllSlidesAvailable = value;
                OnPropertyChanged("IsSelectAllSlidesAvailable");
            }
        }

        private ClmPlayerEditMode _editMode;
        public ClmPlayerEditMode EditMode
        {
            get => _editMode;
            // Only this class changes the edit mode; views observe it through SetProperty
            // notifications.
            private set => SetProperty(ref _editMode, value);
        }

        private ClmPlayerEditMode _initialEditMode;
        public ClmPlayerEditMode InitialEditMode
        {
            get => _initialEditMode;
            // Edit mode the player started in, kept apart from the current EditMode.
            private set => SetProperty(ref _initialEditMode, value);
        }

        private bool _isNewOrEditMode;
        /// <summary>
        /// Combined new-or-edit flag that IsUndoRedoVisible reads first.
        /// </summary>
        public bool IsNewOrEditMode
        {
            get => _isNewOrEditMode;
            set => SetProperty(ref _isNewOrEditMode, value);
        }

        private bool _isGoBackButtonVisible;
        public bool IsGoBackButtonVisible
        {
            get => _isGoBackButtonVisible;
            set => SetProperty(ref _isGoBackButtonVisible, value);
        }

        private bool _isTitleTextBoxVisible;
        public bool IsTitleTextBoxVisible
        {
            get => _isTitleTextBoxVisible;
            set => SetProperty(ref _isTitleTextBoxVisible, value);
        }

        private bool _isEditModeButtonVisible;
        public bool IsEditModeButtonVisible
        {
            get => _isEditModeButtonVisible;
            set => SetProperty(ref _isEditModeButtonVisible, value);
        }

        private bool _isWatermarkVisible;
        public bool IsWatermarkVisible
        {
            get => _isWatermarkVisible;
            set => SetProperty(ref _isWatermarkVisible, value);
        }

        #region Edit Menu
        private bool _isNewPresentationButtonVisible;
        public bool IsNewPresentationButtonVisible
        {
            get => _isNewPresentationButtonVisible;
            set => SetProperty(ref _isNewPresentationButtonVisible, value);
        }

        private bool _isPropertiesButtonVisible;
        public bool IsPropertiesButtonVisible
        {
            get => _isPropertiesButtonVisible;
            set => SetProperty(ref _isPropertiesButtonVisible, value);
        }

        private bool _isEditMenuVisible;

        private bool isMainMenuVisible;

        /// <summary>
        /// Handler for mouse moves over the embedded WebView2 content, held as a public field.
        /// </summary>
        public Microsoft.UI.Xaml.RoutedEventHandler WebView2MouseMove;

        /// <summary>
        /// Watermark message limit of 60 characters.
        /// </summary>
        private const int WATERMARK_MESSAGE_MAX_LENGTH = 60;

        #endregion Edit Menu

        #endregion Border Line Interactions 

        #region Save Presentation Properties
        private bool isSavePresentationVisible;

        private bool isDuplicatePresentationVisible;

        private bool isRenamePresentationVisible;
              
        /// <summary>
        /// Whether the full-screen popup is open.
        /// </summary>
        private bool _isFullScreenPopupOpen;

        /// <summary>
        /// True when the player is not yet ready to present.
        /// </summary>
        private bool _notReadyToPresent;

        private bool _isSavePresentationOpen;

        /// <summary>
        /// View model of the save presentation control.
        /// </summary>
        private VMSavePresentationControl _SavePresentationVM; 
        #endregion

        #region Close Pop-Up Properties
        /// <summary>
        /// State and localized texts for the close confirmation popup.
        /// </summary>
        private bool _IsCloseConfirmationOpen;

        private bool _IsClosePending;

        private bool _IsShowingProperties;

        private bool _IsCloseConfirmed;

        private string _CloseConfirmationTitle;

        private string _CloseConfirmationMessage;

        private string _SaveLabel;

        private string _DoneLabel;

        private string _CancelLabel;

        private string _DontSaveLabel;

        #endregion

        #region Settings Properties
        /// <summary>
        /// Editable presentation metadata: description, keywords and labels.
        /// </summary>
        private string _MetaDescription;

        private string _MetaKeywords;

        private string _MetaLabels;

        private string _findPresentationLabel;

        private string _presProductName;

        /// <summary>
        /// Up to 50 items may be chosen in multi-select lists.
        /// </summary>
        private const int MaxMultiSelectItems = 50;

        /// <summary>
        /// Separate editability flags for document-model and legacy presentations, for products and
        /// for keywords.
        /// </summary>
        private bool _isDocumentModelProductEditable;

        private bool _isLegacyProductEditable;

        private bool _isDocumentModelKeywordEditable;

        private bool _isLegacyKeywordEditable;

        private VmSlideNotes _vmSlideNotes;

        private bool _hasSlideNotes;

        private SeltaVo.Model.MProduct _SelectedProduct;

        /// <summary>
        /// Current product and keyword selections as untyped lists; null until a selection is made.
        /// </summary>
        private IList _selectedProducts = null;

        private IList _selectedKeywords = null;

        private SeltaVo.Service.MPicklistEntry _SelectedLanguage;

        private CreateLabelVM _createLabelVm;
        private AddLabelVM _addLabelVm;

        #endregion

        #region Send Presentation

        /// <summary>
        /// State of the send presentation panel: open flag, its view model, share properties and
        /// button visibility and enablement.
        /// </summary>
        private bool _isSendPresentationOpen;

        private ISendPresentationVM _sendPresentationVM;

        private IShareProperties _sendPresentationProps;

        private bool _isSendPresentationButtonVisible;

        private bool _isSendPresentationButtonEnabled;

        #endregion Send Presentation

        #region Post Meeting Survey

        /// <summary>
        /// Last show value recorded for the post-meeting survey.
        /// </summary>
        private bool _lastIsShow;

        #endregion Post Meeting Survey

        /// <summary>
        /// Path of the presentation thumbnail image.
        /// </summary>
        private string _presThumnailPath;

        /// <summary>
        /// Enablement of navigation and action controls in the player.
        /// </summary>
        private bool _isPreviousSlideEnabled;

        private bool _isNextSlideEnabled;

        private bool _isMoreActionsEnabled;

        private bool _isSlideTrayEnabled;

        /// <summary>
        /// Popup used to show a thumbnail.
        /// </summary>
        private Popup _thumbPopup;
    

        /// <summary>
        /// Set during cleanup; the VMBottomNavBar getter reads it to avoid building a new bar
        /// during teardown.
        /// </summary>
        private bool _isCleaningUp;


        /// <summary>
        /// Present-mode navigation controls, exposed read-only through NaviControls.
        /// </summary>
        private IPresentModeNavigationControls _presentModeNaviControls;

        /// <summary>
        /// Whether reactions are available, in the player and on the toolbar.
        /// </summary>
        private bool _areReactionsAvailable;

        private bool _areToolbarReactionsAvailable;

        /// <summary>
        /// Whether the slideshow runs in a window rather than full screen.
        /// </summary>
        private bool _isSlideshowWindowed;


        /// <summary>
        /// Background window used during present mode.
        /// </summary>
        private PresentBackgroundWindow _backgroundWindow;
        #endregion

    }
}
