/*
 * Plays a presentation that is shared in a remote session, inside its own window. It creates a
 * thumbnail-pane view model and a content-viewer view model for the same deck, and keeps their
 * selected slide in step through their change events. It also exposes bindable state and commands
 * for the toolbar, the navigation popup, and the properties, save and close dialogs. The
 * constructor loads product and language choices, subscribes to aggregator events, reactive
 * property changes, session callbacks and network status, and starts the inactivity timer.
 * FinishInitAfterLoaded must run once the window exists, because it creates the content viewer
 * that many later methods dereference. Slide actions are enabled only while the session status is
 * Connected and the presenter is connected, and an inactivity prompt counts down once per second
 * before the session is closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Networking.Connectivity;
using ClmPlayer.Controllers;
using ClmPlayer.Ext;
using ClmPlayer.Interfaces;
using ClmPlayer.Model;
using ClmPlayer.Utils;
using ClmPlayer.View;
using ClmPlayer.View.Controls;
using ClmPlayer.View.Windows;
using CommunityToolkit.WinUI;
using DisplayFunctions;
using DynamicData.Binding;
using GalaSoft.MvvmLight.Command;
using Prism.Events;
using ReactiveUI;
using MelneDor.Common;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Interfaces.Events;
using MelneDor.Common.Applications.Metadata;
using ConstantsClm = ClmPlayer.Metadata.ConstantsClm;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Models.Settings;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications.Utils;
using MelneDor.Common.Parameters.DebugOptionsFromFile;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.LogManager;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models.Core;
using Tortenex.CrmDesktop.Common.Services;
using Tortenex.CrmDesktop.Common.Settings;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Common.Utilities.CommonData;
using static Tortenex.CrmDesktop.Common.Utilities.DispatcherHelper;
using Tortenex.CrmDesktop.Common.Utilities.Extensions;
using Tortenex.CrmDesktop.ViewModels;
using Tortenex.CrmDesktop.ViewModels.Controls;
using Tortenex.CrmDesktop.ViewModels.Controls.Labels;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;
using Tortenex.CrmDesktop.Universal.Interfaces;
using Tortenex.CrmDesktop.ValroNor.Services;
using Tortenex.CrmDesktop.Views;
using Tortenex.CrmDesktop.Views.Features;
using Tortenex.CrmDesktop.Views.Utils;
using Tortenex.CrmDesktop.Views.Windows;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using WinRT.Interop;
using WinUIEx;
using Color = Windows.UI.Color;
using FoundationRect = Windows.Foundation.Rect;
using Rect = MelneDor.Common.Wrappers.Rect;
using SharingStatus = ZOOM_SDK_WRAP.SharingStatus;

namespace ClmPlayer.ViewModel
{
	/// <summary>
	/// Several callers reach this instance through its interfaces. Navigation actions arrive
	/// through ProcessNaviAction. The save-presentation control is constructed with this instance
	/// and reports back through SaveAndTakeActionIfPending and Cancel. The send-presentation view
	/// model is given this instance, so it can use ShowError, ShowPrompt and OnShareFinished.
	/// </summary>
	public class VMRemoteClmPlayer : VMBase, INavigationActionTarget, ISavePresentationCore, ISendPresentationParentContainer, IShareCaller
	{
		/// <summary>
		/// CurrentViewState holds one of these values. UpdateWindowStateEx maps Normal, Maximized
		/// and FullScreen to the restore, maximize and full-screen calls on the screen helper.
		/// </summary>
		public enum ViewState
		{
			Normal,
			Maximized,
			FullScreen
		}

		/// <summary>
		/// Only Resizing is assigned in this class, and updateAfterViewStateChanged assigns it on
		/// every view-state change.
		/// </summary>
		public enum BorderStyles
		{
			None,
			Static,
			Resizing
		}

		/// <summary>
		/// DisableCLMPlayerForBlur records exactly one of these values in MediaUnavailableType, and
		/// ClearCLMPlayerBlur removes the blur only when it is given the same value.
		/// MEDIA_HAS_BEEN_UPDATED is the only value that makes the refresh button visible.
		/// </summary>
		public enum BlurType
		{
			NONE,
			PRESENTATION_UNAVAILABLE,
			MEDIA_UNAVAILABLE_INTERACTION,
			MEDIA_HAS_BEEN_UPDATED,
			CLM_NAV_BAR_HIDE_CONTENT,
			CALL_NOT_STARTED,
		}

		/// <summary>
		/// Default lets SetWindowedMode use the app setting for starting windowed. Windowed or
		/// Fullscreen overrides that setting, and the field holding the pending value is reset to
		/// Default after one use.
		/// </summary>
		public enum InitialWindowedState
		{
			Default,
			Windowed,
			Fullscreen,
		}

		public enum InitialPresenterViewState
		{
			Default,
			Open,
			DoNotOpen
		}

		/// <summary>
		/// Invoked with the current deck id by SetPresentState when presentInEngage is true, and by
		/// OnPresentInEngage. CleanUp sets it to null, so any later call through it does nothing.
		/// </summary>
		public delegate void SharePresInZoomDelegate(string presId);

		private IEventAggregator _eventAggregator;
		/// <summary>
		/// Reset to CanResize by updateAfterViewStateChanged whenever CurrentViewState is assigned.
		/// </summary>
		private ResizeMode _resizeMode = ResizeMode.CanResize;

		/// <summary>
		/// Starts unbounded, and updateMaxWindowHeight sets it back to positive infinity on each
		/// view-state change, so the window height is never capped here.
		/// </summary>
		private double _maxHeight = Double.PositiveInfinity;
		/// <summary>
		/// Both minimums start at the normal-mode constants (470 high, 500 wide), and
		/// updateWindowState resets them to the same values before each state change.
		/// </summary>
		private double _minHeight = NormalModeMinHeight;
		private double _minWidth = NormalModeMinWidth;
		/// <summary>
		/// The constructor immediately sets ThumbnailPaneWidth to 0, so the pane starts collapsed
		/// even though this field starts at the default width.
		/// </summary>
		private double _thumbnailPaneWidth = ConstantsClm.THUMBNAIL_PANE_DEFAULT_WIDTH;
		private bool _isPreviewPaneVisible = true;
		private double _thumbnailPaneGridSplitterWidth = ConstantsClm.THUMBNAIL_PANE_GRIDSPLITTER_WIDTH;
		private double _bottomNavBarHeight = ConstantsClm.BOTTOM_NAV_BAR_HEIGHT;
		private double _windowTitleBarHeight = ConstantsClm.WINDOW_TITLEBAR_HEIGHT;
		/// <summary>
		/// Passed to the content viewer when it is created and again by UpdateData. CleanUp clears
		/// the list and then nulls the reference.
		/// </summary>
		public List<LogicalKeyMessage> SharedResourceKeyMsgs = new List<LogicalKeyMessage>();
		/// <summary>
		/// Created in init from the parent window as it is at that moment. It is used for restore,
		/// maximize, full-screen and screen-bound queries, and it is disposed and nulled in
		/// CleanUp, after which WindowPositionChanged would fail.
		/// </summary>
		private ScreenUtils _screenUtils;
		/// <summary>
		/// Makes FinishInitAfterLoaded run its body once, even if the page raises Loaded again.
		/// </summary>
		private bool _isInitialized;

		/// <summary>
		/// Copied into the content viewer once, when initContentWindow creates it. Assigning a new
		/// delegate afterwards does not reach the viewer. CleanUp nulls it.
		/// </summary>
		public ClmPlayer.Controllers.RemoteClmPlayerController.NewSlideDelegate NewSlide;

		/// <summary>
		/// The slide index both child view models start on. It is also used when the thumbnail pane
		/// is first initialised.
		/// </summary>
		private int _startingIndex;

		/// <summary>
		/// Set by presentationChanged. While it is true, Next stays enabled even when the viewer
		/// reports no next slide.
		/// </summary>
		private bool _isSubPres;

		private bool _isSharingScreen;

		private bool _isSharingThisPresScreen;

		/// <summary>
		/// Holds the last positive pane width. A width of 0 (collapsed) does not overwrite it.
		/// </summary>
		private double _lastThumbnailPaneWidth = ConstantsClm.THUMBNAIL_PANE_DEFAULT_WIDTH;

		/// <summary>
		/// Starts as Windowed, so the first SetWindowedMode call opens windowed whatever the app
		/// setting says. After that call it is reset to Default.
		/// </summary>
		private InitialWindowedState _initialWindowedState = InitialWindowedState.Windowed;
		private InitialPresenterViewState _initialPresenterViewState;

		/// <summary>
		/// The window hosting this player. Sharing checks, popups, prompts, UI-thread dispatch and
		/// window-state changes all go through it. CleanUp nulls it.
		/// </summary>
		private WindowBase _parentWindow;
		/// <summary>
		/// The window this player was opened from. Setting it updates IsBackBtnEnabled,
		/// UpdateWindowStateEx moves the window only when both windows are set, and CleanUp shows
		/// this window again.
		/// </summary>
		private WindowBase _referencingWindow;

		private ViewState _currentViewState;
		/// <summary>
		/// Receives the old value on every CurrentViewState assignment. fullScreenClicked uses it
		/// to return to the state in use before full screen.
		/// </summary>
		private ViewState _prevViewState;

		private VMRemoteClmThumbnailPane _vMThumbnailPane;

		private IKeyMessageTracker _keyMessageTracker;

		private VMRemoteClmContentViewer _vMClmContentViewer;

		/// <summary>
		/// Backing field of IsSlideTrayOpen. A reactive subscription in the constructor runs the
		/// tray opened or closed handlers on each change.
		/// </summary>
		private bool _isSlideTrayOpen;
		private bool _isToolbarOpen;
		private bool _isMouseOverToolBar;
		private double _shadowBorderThickness;

		private IMessageService _messageService;
		private ICrmWindowProvider _windowProvider;
		private readonly ICustomPresentationService _customPresentationService;
		private IMetadataProvider _metadata;

		private LogicalPresentation _Pres;
		public IEnumerable<LogicalPresentation> SubPresentations;

		public IEnumerable<LogicalPresentation> AllPresentations;

		private bool _isClmTestingFeaturesEnabled;

		public bool _isBackBtnEnabled;
		private string _title;

		private bool _showBottomNavBar;

		/// <summary>
		/// The navigation popup currently shown, or null. OpenNaviPopup closes any previous one
		/// first, so at most one popup is referenced at a time.
		/// </summary>
		private Popup _thumbPopup;

		/// <summary>
		/// Created in the constructor with this instance as its owner. It is exposed as
		/// NaviControls and passed to the content viewer, and CleanUp cleans it up and nulls it.
		/// </summary>
		private IPresentModeNavigationControls _presentModeNaviControls;

		private bool _thumbnailPaneGridSplitterShown;

		private bool _lastIsShow;

		/// <summary>
		/// Non-null only while OpenSaveDialogModal is awaiting. SaveAndTakeActionIfPending and
		/// Cancel complete it through null-conditional calls, so they do nothing to it outside a
		/// modal save.
		/// </summary>
		private TaskCompletionSource<bool> _modalSaveTCS;

		private string _unavailableMediaText;
		private string _unavailableMediaText2;

		private bool _isMediaUnavailable;
		/// <summary>
		/// The single blur reason in force. NONE means no blur is recorded.
		/// </summary>
		private BlurType _mediaUnavailableType = BlurType.NONE;

		private string _refreshPresentationButtonLabel;

		private bool _isSavePresentationAvailable = false;

		private bool _isDuplicatePresentationAvailable = false;

		private bool _isRenamePresentationAvailable = false;

		private bool _isDeletePresentationAvailable = false;

		private bool _IsPropertiesAvailable = false;

		private bool _IsPropertiesReadOnly = false;

		private bool _isNewPresentationButtonVisible;

		private bool _isEditMenuVisible;

		private bool isSavePresentationVisible;

		private bool isDuplicatePresentationVisible;

		private bool isRenamePresentationVisible;

		private bool _isFullScreenPopupOpen = false;

		private bool _isSavePresentationOpen = false;
		private VMSavePresentationControl _SavePresentationVM;

		private bool _IsCloseConfirmationOpen = false;
		/// <summary>
		/// True when a close is waiting for a new deck to be saved through the dialog.
		/// SaveAndTakeActionIfPending finishes the close after a successful save, and Cancel clears
		/// the flag.
		/// </summary>
		private bool _IsClosePending = false;
		private bool _IsShowingProperties = false;
		private bool _IsCloseConfirmed = false;

		private string _CloseConfirmationTitle;
		private string _CloseConfirmationMessage;
		private string _SaveLabel;
		private string _DoneLabel;
		private string _CancelLabel;
		private string _inviteLabel;
		private string _DontSaveLabel;
		private string _MetaDescription;
		private string _MetaKeywords;
		private string _MetaLabels;
		private string _ConnectionLostLabel;
		private string _SharingContentLabel;

		public ObservableCollectionExtended<MProduct> Products { get; } = new ObservableCollectionExtended<MProduct>();
		public ObservableCollectionExtended<MPicklistEntry> Languages { get; } = new ObservableCollectionExtended<MPicklistEntry>();

		private bool _isNew = false;
		/// <summary>
		/// Only products whose type matches one of these two values are offered in the product
		/// list, after the leading None entry.
		/// </summary>
		private readonly List<string> _allowedProductTypes = new List<string>() { "detail__v", "detail_topic__v" };
		private MProduct _SelectedProduct = null;

		private MPicklistEntry _SelectedLanguage = null;

		private VmSlideNotes _vmSlideNotes;

		private bool _hasSlideNotes;
		private CreateLabelVM _createLabelVm;
		private AddLabelVM _addLabelVm;
		private ISendPresentationVM _sendPresentationVM;

		private bool _isPreviousSlideEnabled;
		private bool _isNextSlideEnabled;
		private bool _isMoreActionsEnabled;
		private bool _isSlideTrayEnabled;

		/// <summary>
		/// Raised by CheckActionToolbarState with this instance and null event arguments when the
		/// navigation action is MouseMove.
		/// </summary>
		public RoutedEventHandler WebView2MouseMove = null;
		private bool _isCleaningUp = false;
		/// <summary>
		/// Used as the left margin of item labels and the right margin of trailing shortcut text or
		/// icons, so both edges get the same 10-unit inset.
		/// </summary>
		private double _popupItemLeftRightMargin = 10;
		private bool isMainMenuVisible;
		private bool _isSlideshowWindowed = false;

		private PresentBackgroundWindow _backgroundWindow = null;

		/// <summary>
		/// Minimum window size in normal mode. updateWindowState applies these values before each
		/// window-state change.
		/// </summary>
		private const double NormalModeMinWidth = 500d;
		private const double NormalModeMinHeight = 470d;
		private BorderStyles _borderStyle;
		private bool _isLocationChanged;
		private RemoteClmPlayerPage _remoteClmPlayerPage;
		private bool isMaximizeButtonEnabled = true;
		private SharingInEngageStatus _sharingThisPresStatus;
		private bool _isHeaderVisible;

		/// <summary>
		/// isSharingScreen indicated whether the user is sharing any screen through Zoom.
		/// Needed to set this separately from the other sharing properties to keep the sequence correct.
		/// </summary>
		/// <param name="isSharingScreen"></param>
		public void OnScreenSharingChanged(bool isSharingScreen, IntPtr windowId)
		{
			// The raw sharing flag is stored before IsSharingThisPresScreen is computed. That
			// property is computed next, and UpdateEngageSharingStatus reads it, so the steps must
			// stay in this order.
			_isSharingScreen = isSharingScreen;
			IsSharingThisPresScreen = _isSharingScreen && windowId == getClmPlayerWindowId();
			UpdateEngageSharingStatus();
		}

		/// <summary>
		/// Does nothing without a parent window. The external variant goes through a separate
		/// helper for activation requested from outside the current flow; otherwise the window is
		/// brought to front directly.
		/// </summary>
		internal void Activate(bool fromExternal = false)
		{
			if (_parentWindow != null)
			{
				if (fromExternal)
				{
					WindowsExtensions.BringToFrontFromExternal(_parentWindow);
				}
				else
				{
					_parentWindow.BringToFront();
				}
			}
		}


		/// <summary>
		/// The event is published only when UpdateMenus has made the new-presentation button
		/// visible, which follows whether presentation assembly is enabled.
		/// </summary>
		private void OnNewPresentation()
		{
			if (IsNewPresentationButtonVisible)
				_eventAggregator.GetEvent<NewPresentationEvent>().Publish();
		}

		/// <summary>
		/// Asks subscribers to reload the current deck by id. The reload itself is not done here.
		/// </summary>
		private void RefreshPresentation()
		{
			_eventAggregator.GetEvent<ReloadPresentationEvent>().Publish(new ReloadPresentationRequest(Pres.Id));
		}

		/// <summary>
		/// The order matters. The content viewer must exist before SetPresentState reads its
		/// ContentIndex, and its Init is awaited before SaveForLater may start call mode. Because
		/// the flag is set first, a second call made while the first is still awaiting does
		/// nothing.
		/// </summary>
		public async Task FinishInitAfterLoaded()
		{
			if (!_isInitialized)
			{
				_isInitialized = true;
				initContentWindow();
				SetPresentState(false, InitialWindowedState.Default, InitialPresenterViewState.Default);
				await _vMClmContentViewer.Init();
				await SaveForLater(false, InitialPresenterViewState.DoNotOpen);
			}
		}

		public bool IsSharingThisPresScreen
		{
			get => _isSharingThisPresScreen;
			set => SetProperty(ref _isSharingThisPresScreen, value);
		}

		public WindowBase ParentWindow
		{
			get => _parentWindow;
			set => _parentWindow = value;
		}

		/// <summary>
		/// A non-null referencing window turns IsBackBtnEnabled on, and null turns it off.
		/// </summary>
		public WindowBase ReferencingWindow
		{
			get => _referencingWindow;
			set
			{
				_referencingWindow = value;
				IsBackBtnEnabled = _referencingWindow != null;
			}
		}

		public ResizeMode ResizeMode
		{
			get => _resizeMode;
			set => SetProperty(ref _resizeMode, value);
		}

		/// <summary>
		/// The setter always raises the change and reapplies the resize settings, even when the
		/// value is unchanged. It also always moves the old value into _prevViewState. For example,
		/// going from Maximized to FullScreen leaves Maximized as the previous state, which is
		/// where fullScreenClicked returns.
		/// </summary>
		public ViewState CurrentViewState
		{
			get => _currentViewState;
			set
			{
				_prevViewState = _currentViewState;
				_currentViewState = value;
				OnPropertyChanged(nameof(CurrentViewState));
				updateAfterViewStateChanged();
			}
		}

		public double MaxHeight
		{
			get => _maxHeight;
			set
			{
				_maxHeight = value;
				OnPropertyChanged(nameof(MaxHeight));
			}
		}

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

		public VMRemoteClmThumbnailPane VMThumbnailPane
		{
			get => _vMThumbnailPane;
			set
			{
				_vMThumbnailPane = value;
				OnPropertyChanged(nameof(VMThumbnailPane));
			}
		}

		public bool ShowBottomNavBar
		{
			get => _showBottomNavBar;
			set
			{
				_showBottomNavBar = value;
				OnPropertyChanged(nameof(ShowBottomNavBar));
			}
		}

		/// <summary>
		/// HasSlideNotes is raised as well, because notes depend on which viewer is current.
		/// </summary>
		public VMRemoteClmContentViewer VmClmContentViewer
		{
			get => _vMClmContentViewer;
			set
			{
				_vMClmContentViewer = value;
				OnPropertyChanged(nameof(VmClmContentViewer));
				OnPropertyChanged(nameof(HasSlideNotes));
			}
		}

		public IKeyMessageTracker KeyMessageTracker => _keyMessageTracker;

		/// <summary>
		/// Builds the screen helper and the thumbnail pane for Pres. Any exception is logged, and
		/// the constructor then continues with whatever was created.
		/// </summary>
		private void init()
		{
			try
			{
				// IsNew reflects whether this deck is already stored as a custom presentation.
				IsNew = !CommonServiceLocator.ServiceLocator.Current.GetInstance<ICustomPresentationService>().DoesPresentationExist(Pres.Id);
				// The helper is created from the parent window as it is now, so ParentWindow must
				// be assigned before init runs. The constructor does that.
				_screenUtils = new ScreenUtils(_parentWindow);

				if (Pres != null)
				{
					SetTitle(Pres);

					if (VMThumbnailPane != null)
					{
						// Handlers are detached from the previous pane before it is replaced, so
						// old panes do not keep driving this player.
						VMThumbnailPane.ThumbnailSelectionChanged -= thumbnailSelectionChanged;
						VMThumbnailPane.RefreshSlide -= refresh;
					}
					VMThumbnailPane = new VMRemoteClmThumbnailPane(_eventAggregator, this, _messageService, _customPresentationService);
					// The pane starts with its selection on the starting index, matching the slide
					// the content viewer opens on.
					VMThumbnailPane.Init(Pres, _startingIndex);
					VMThumbnailPane.ThumbnailSelectionChanged += thumbnailSelectionChanged;
					VMThumbnailPane.RefreshSlide += refresh;
					// IsNew affects rename, duplicate and delete availability, so each change to
					// it recomputes the menu flags.
					AddRxDisposable(this.WhenAnyValue(x => x.IsNew).Subscribe(_ => UpdateMenus()));
				}
			}
			catch (Exception e)
			{
				Logger.WriteException(e);
			}
		}

		/// <summary>
		/// Recomputes sub-presentations through PrepSubPresFunction, so that function must be set.
		/// A deck with no slide list is left as is, and the viewer is updated only if it already
		/// exists.
		/// </summary>
		public void InitSubPres()
		{
			if (Pres.PresentationSlides == null) return;

			SubPresentations = PrepSubPresFunction(Pres);
			_vMClmContentViewer?.UpdateSubPresentations(SubPresentations);
		}

		/// <summary>
		/// Replaces the three shared collections and pushes them to the viewer. The viewer is not
		/// null-checked here, so this must run after FinishInitAfterLoaded has created it.
		/// </summary>
		public void UpdateData(List<LogicalKeyMessage> sharedResourceKeyMsgs, IEnumerable<LogicalPresentation> subPresentations, IEnumerable<LogicalPresentation> allPresentations)
		{
			SubPresentations = subPresentations;
			AllPresentations = allPresentations;
			SharedResourceKeyMsgs = sharedResourceKeyMsgs;
			_vMClmContentViewer.UpdataData(SharedResourceKeyMsgs, SubPresentations, AllPresentations);
		}

		/// <summary>
		/// Creates the content viewer once, and only when a parent window exists. SessionId,
		/// ServerUrl and both prep functions are copied in at creation, so they must be set before
		/// FinishInitAfterLoaded runs.
		/// </summary>
		private void initContentWindow()
		{
			try
			{
				if (_parentWindow != null && VmClmContentViewer == null)
				{
					var multiProductPresentationsHelper = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMultiProductPresentationsHelper>();
					// The testing flag is set on the shared helper before it is handed to the
					// viewer, so the viewer sees it from the start.
					multiProductPresentationsHelper.IsClmTestingFeaturesEnabled = _isClmTestingFeaturesEnabled;
					VmClmContentViewer = new VMRemoteClmContentViewer(Pres, _startingIndex, SubPresentations, SharedResourceKeyMsgs, KeyMessageTracker, AllPresentations,
						CommonServiceLocator.ServiceLocator.Current.GetInstance<IFileSystemService>(), Logger, multiProductPresentationsHelper, _presentModeNaviControls,
						this, _eventAggregator, CommonServiceLocator.ServiceLocator.Current.GetInstance<IMinSlideViewingDuration>(), _messageService)
					{ SessionId = SessionId, ServerUrl = ServerUrl, PrepPresFunction = PrepPresFunction, PrepSubPresFunction = PrepSubPresFunction };
					// The browser is initialised before the handlers are attached.
					_vMClmContentViewer.InitBrowser();
					// Removing before adding keeps a single subscription if this runs again.
					_vMClmContentViewer.SlideChanged -= slideSelectionChanged;
					_vMClmContentViewer.SlideChanged += slideSelectionChanged;
					// A plain delegate assignment, so it replaces any handler the viewer already
					// had instead of adding to it.
					_vMClmContentViewer.PresentationChanged = presentationChanged;
					_vMClmContentViewer.NewSlide = NewSlide;
				}
			}
			catch (Exception e)
			{
				Logger.WriteException(e);
			}
		}




		/// <summary>
		/// Field setup runs first, then lists and selections, then init and commands, then
		/// subscriptions, and the timers start last. init needs Pres and ParentWindow set, and
		/// CreateCommands needs the thumbnail pane created by init.
		/// </summary>
		public VMRemoteClmPlayer(IEventAggregator eventAggregator, LogicalPresentation pres, IRemoteClmSession remoteClmSession, IShareProperties shareProperties, bool isPresenting, WindowBase window, int startingIndex, ViewState windowState,
			IMessageService messageService, ICrmWindowProvider windowProvider, ICustomPresentationService customPresentationService, IEnumerable<LogicalPresentation> subPresentations = null, List<LogicalKeyMessage> sharedResourceKeyMsgs = null,
			IEnumerable<LogicalPresentation> allPresentations = null, bool isClmTestingFeaturesEnabled = false, Func<LogicalPresentation, LogicalPresentation> prepPresFunc = null, Func<LogicalPresentation, IEnumerable<LogicalPresentation>> prepSubPresFunc = null)
		{
			_eventAggregator = eventAggregator;
			_messageService = messageService;
			_windowProvider = windowProvider;
			_customPresentationService = customPresentationService;
			// The navigation controls get this instance as their owner. They are created before
			// Pres is assigned.
			_presentModeNaviControls = new PresentModeNavigationControls(this, CommonServiceLocator.ServiceLocator.Current.GetInstance<ILogWrapper>());
			this.VmSlideNotes = new VmSlideNotes(_messageService, true);

			Pres = pres;
			RemoteClmSession = remoteClmSession;
			ShareProperties = shareProperties;
			SubPresentations = subPresentations;
			AllPresentations = allPresentations;
			SharedResourceKeyMsgs = sharedResourceKeyMsgs;
			ParentWindow = window;
			PrepPresFunction = prepPresFunc;
			PrepSubPresFunction = prepSubPresFunc;
			// Collapses the pane at start. The remembered width keeps its default, because only
			// positive widths overwrite it.
			ThumbnailPaneWidth = 0;
			// In the single-window layout the send-presentation view model is the shared instance
			// from the service locator. Otherwise a new one is built with this instance as its
			// parent container.
			if (IClmWindowingLayout.IsSingleWindow)
			{
				SendPresentationVM = CommonServiceLocator.ServiceLocator.Current.GetInstance<ISendPresentationVM>();
			}
			else
			{
				SendPresentationVM = new SendPresentationVM(messageService, CommonServiceLocator.ServiceLocator.Current.GetInstance<ISettingsService>(), CommonServiceLocator.ServiceLocator.Current.GetInstance<ILogWrapper>(), CommonServiceLocator.ServiceLocator.Current.GetInstance<IFileSystemService>(), this);
			}

			_startingIndex = startingIndex;

			_metadata = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

			var databaseService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IDataBaseService>();
			var callReportService = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICallReportService>();
			_isClmTestingFeaturesEnabled = isClmTestingFeaturesEnabled;

			// The product service is opened on the main database connection for the current call
			// id.
			IProductService productService = ProductServiceFactory.GetProductService(databaseService.MainDbConn, callReportService.CallId, true);
			// The list always starts with the None entry, followed by the allowed setup products
			// sorted by name.
			Products.Add(MProduct.ProductNone);
			Products.AddRange(productService.GetAllMySetupProducts().Where(x => _allowedProductTypes.Contains(x.product_type__v)).OrderBy(x => x.name__v));
			// Falls back to None when the deck's primary product is not in the offered list, for
			// example when its type is not one of the allowed types.
			var pickedProduct = Products.FirstOrDefault(x => x.id == pres.GetPrimaryProductId()) ?? MProduct.ProductNone;
			SelectedProduct = pickedProduct;
			Languages.AddRange(CommonServiceLocator.ServiceLocator.Current.GetInstance<IClmConfigService>().GetClmLanguagePicklistEntries());
			// FindLanguageEntry never returns null, so a language that is missing or unmatched
			// selects the None entry.
			SelectedLanguage = FindLanguageEntry(pres.Language_vod__c);

			_keyMessageTracker = CommonServiceLocator.ServiceLocator.Current.GetInstance<IKeyMessageTracker>();
			// The tracker is a shared instance, and its type is set so that key-message tracking
			// is recorded as coming from the remote player.
			_keyMessageTracker.PresentationType = PlayerType.RemoteClm;
			_initialWindowedState = InitialWindowedState.Windowed;
			// Assigning the view state here also runs updateAfterViewStateChanged, setting the
			// border style, resize mode and maximize button before any window move is possible.
			CurrentViewState = windowState;

			init();
			// Must follow init, because the slide shortcut commands are taken from the thumbnail
			// pane that init creates.
			CreateCommands(true);
			// Each Prism subscription is unsubscribed before subscribing, so the same handler is
			// not registered twice.
			_eventAggregator?.GetEvent<CustomPresentationCacheClearedEvent>()?.Unsubscribe(UpdateMenus);
			_eventAggregator.GetEvent<CustomPresentationCacheClearedEvent>().Subscribe(UpdateMenus);

			_eventAggregator.GetEvent<ZoomSharingStatusChangedEvent>().Subscribe(OnZoomSharingStatusChanged);
			_eventAggregator.GetEvent<AddLabelsCompletedEvent>().Unsubscribe(OnAddLabelsComplete);
			_eventAggregator.GetEvent<AddLabelsCompletedEvent>().Subscribe(OnAddLabelsComplete);
			_eventAggregator.GetEvent<CallModeEndedEvent>().Unsubscribe(OnCallModeEnded);
			_eventAggregator.GetEvent<CallModeEndedEvent>().Subscribe(OnCallModeEnded);

			// Computes the menu flags once, now that Pres, IsNew and the thumbnail pane are set.
			UpdateMenus();

			// Labels are recomputed on the UI scheduler whenever the message service reports a new
			// update count, so localized text follows catalog changes.
			AddRxDisposable(_messageService.WhenAnyValue(x => x.MessageUpdateCount)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(_ => RefreshLabels()));

			// The first notifications from this combined observable come from values set in the
			// constructor, not from user edits, so they are skipped; only later changes mark the
			// properties as edited. If the constructor starts setting these properties in a
			// different number or order, the skip count must change with it, or
			// HavePropertiesChanged will be set without any edit.
			AddRxDisposable(this.WhenAnyValue(
				vm => vm.SelectedProduct,
				vm => vm.MetaDescription,
				vm => vm.MetaKeywords,
				vm => vm.SelectedLanguage)
				.Skip(3)// skip the first 3 notifications
				.Subscribe(_ => HavePropertiesChanged = true));

			// WhenAnyValue emits the current value on subscription, so OnSlideTrayClosed also runs
			// once here, while the tray is still closed.
			AddRxDisposable(this.WhenAnyValue(x => x.IsSlideTrayOpen)
				.Subscribe(isSlideTrayOpen =>
				{
					if (isSlideTrayOpen)
						OnSlideTrayOpened();
					else
						OnSlideTrayClosed();
				}));

			// Button states are recomputed only when the toolbar opens. Closing it leaves them as
			// they are.
			AddRxDisposable(this.WhenAnyValue(x => x.IsToolbarOpen)
				.Where(IsToolbarOpen => IsToolbarOpen)
				.Subscribe(_ => UpdateToolBarButtons()));

			// _vMThumbnailPane is dereferenced here, so init must have created it, and init does
			// so only when Pres is not null.
			AddRxDisposable(_vMThumbnailPane.WhenAnyValue(vm => vm.SelectedThumbnail)
				.Subscribe(_ => UpdateToolBarButtons()));



			// Opening the session sets the status to Connected on the UI thread. A closed value
			// goes to UpdateRemoteClmStatus(bool), which ignores it.
			AddRxDisposable(this.WhenAnyValue(x => x.RemoteClmSession.IsOpen)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(UpdateRemoteClmStatus));

			// Presenter connection changes update IsPresenterConnected and the toolbar buttons.
			AddRxDisposable(RemoteClmSession.IsPresenterConnectedObservable.Subscribe(OnPresenterConnected));

			// The session keeps single handler references to this instance. CleanUp sets them back
			// to null.
			RemoteClmSession.ParticipantJoinedHandler = OnRemoteClmParticipantJoined;
			RemoteClmSession.ParticipantLeftHandler = OnRemoteClmParticipantLeft;
			// This is a static event, so the handler keeps this instance reachable until CleanUp
			// removes it.
			NetworkInformation.NetworkStatusChanged += NetworkInformation_NetworkStatusChanged;

			InitializeRemoteClmInactivityTimers();

		}

		public IShareProperties ShareProperties { get; set; }


		/// <summary>
		/// With isCreate false, every command property is set to null, which CleanUp uses to drop
		/// the delegates that point back to this instance. The slide shortcut commands are the
		/// pane's own instances, and they are null when no pane exists.
		/// </summary>
		private void CreateCommands(bool isCreate)
		{
			CloseButtonCommand = isCreate ? new RelayCommand(() => CloseClmPlayer(), false) : null;
			SaveAndCloseWindowCmd = isCreate ? new RelayCommand(SaveAndCloseClmPlayer, false) : null;
			CloseWindowCmd = isCreate ? new RelayCommand(CloseWindowAction, false) : null;
			CancelCloseCmd = isCreate ? new RelayCommand(CancelCloseAction, false) : null;

			ShowPropertiesCmd = isCreate ? new RelayCommand(ShowPropertiesDialog, false) : null;
			StorePropertiesCmd = isCreate ? new RelayCommand(StorePropertiesAction, false) : null;
			CancelPropertiesCmd = isCreate ? new RelayCommand(CancelProperties, false) : null;

			NewPresentationCommand = isCreate ? new RelayCommand(OnNewPresentation, false) : null;

			OpenSlideTrayCmd = isCreate ? new RelayCommand(OpenSlideTray, false) : null;
			MoreActionsCmd = isCreate ? new RelayCommand(MoreActionsCmdAction, false) : null;
			NextSlideCmd = isCreate ? new RelayCommand(OnNextSlide, false) : null;
			PreviousSlideCmd = isCreate ? new RelayCommand(OnPreviousSlide, false) : null;

			MaximizeButtonCommand = isCreate ? new RelayCommand(maximizeButtonAction, false) : null;
			MinimizeButtonCommand = isCreate ? new RelayCommand(minimizeButtonAction, false) : null;
			BackBtnCommand = isCreate ? new RelayCommand(backButtonAction, false) : null;

			RefreshPresentationCommand = isCreate ? new RelayCommand(RefreshPresentation, false) : null;

			SavePresentationCommand = isCreate ? new RelayCommand(OnSavePresentationCommand, false) : null;
			DuplicatePresentationCommand = isCreate ? new RelayCommand(OnDuplicatePresentationCommand, false) : null;
			RenamePresentationCommand = isCreate ? new RelayCommand(OnRenamePresentationCommand, false) : null;
			DeletePresentationCommand = isCreate ? new RelayCommand(OnDeletePresentationCommand, false) : null;

			ShowAddLabelsWindowCommand = isCreate ? new RelayCommand(ShowAddLabelsWindow, false) : null;
			ShowMediaLibraryCommand = isCreate ? new RelayCommand(ShowMediaLibrary, false) : null;
			InviteAttendeeCommand = isCreate ? new RelayCommand(InviteAttendee, false) : null;
			EndRemoteClmCommand = isCreate ? new RelayCommand(EndRemoteClm, false) : null;

			// Commands for keyboard shortcuts
			DeleteSlidesCommand = isCreate ? VMThumbnailPane?.DeleteSlidesCommand : null;
			CutSlidesCommand = isCreate ? VMThumbnailPane?.CutSlidesCommand : null;
			CopySlidesCommand = isCreate ? VMThumbnailPane?.CopySlidesCommand : null;
			PasteSlidesCommand = isCreate ? VMThumbnailPane?.PasteSlidesCommand : null;
			SelectAllSlidesCommand = isCreate ? VMThumbnailPane?.SelectAllSlidesCommand : null;
		}

		public bool IsPreviousSlideEnabled
		{
			get => _isPreviousSlideEnabled;
			set
			{
				_isPreviousSlideEnabled = value;
				OnPropertyChanged(nameof(IsPreviousSlideEnabled));
			}
		}

		public bool IsNextSlideEnabled
		{
			get => _isNextSlideEnabled;
			set
			{
				_isNextSlideEnabled = value;
				OnPropertyChanged(nameof(IsNextSlideEnabled));
			}
		}

		public bool IsMoreActionsEnabled
		{
			get => _isMoreActionsEnabled;
			set
			{
				_isMoreActionsEnabled = value;
				OnPropertyChanged(nameof(IsMoreActionsEnabled));
			}
		}

		public bool IsSlideTrayEnabled
		{
			get => _isSlideTrayEnabled;
			set
			{
				_isSlideTrayEnabled = value;
				OnPropertyChanged(nameof(IsSlideTrayEnabled));
			}
		}

		/// <summary>
		/// Slide navigation, the tray and the more-actions popup are allowed only while the session
		/// reports Connected and the presenter side is connected. With a null indicator, this is
		/// false.
		/// </summary>
		private bool AreSlideActionsAllowed => RemoteClmStatusIndicator?.Status == RemoteClmStatus.Connected && IsPresenterConnected;

		/// <summary>
		/// Recomputes the four bindable button flags from the current tray, viewer and connection
		/// state.
		/// </summary>
		private void UpdateToolBarButtons()
		{
			IsPreviousSlideEnabled = isPrevSlideEnabled();
			IsNextSlideEnabled = isNextSlideEnabled();
			IsSlideTrayEnabled = isSlideTrayEnabled();
			IsMoreActionsEnabled = CanOpenNaviPopup();
			// If slide actions become disallowed, an open tray is closed so it cannot be used
			// while disconnected.
			if (!AreSlideActionsAllowed)
			{
				IsSlideTrayOpen = false;
			}
		}

		/// <summary>
		/// Returns true when the action was handled and false only for actions not listed. Each
		/// case checks its own enable condition first, so a disallowed action is swallowed but
		/// still reported as handled.
		/// </summary>
		public bool ProcessNaviAction(Actions eAction)
		{
			switch (eAction)
			{
				// The nav bar is hidden first, then the popup opens unless the slide tray is open.
				case Actions.ContextMenu:
					ShowPresentModeNavigation();
					if (CanOpenNaviPopup())
						OpenNaviPopup();
					break;
				// Exit with the popup open only dismisses the tray and popup. Otherwise it starts
				// the close flow, which asks the user before ending the session.
				case Actions.Exit:
					if (_thumbPopup != null && _thumbPopup.IsOpen)
					{
						CloseSlideTray();
						CloseNaviPopup();
						return true;
					}
					CloseClmPlayer();
					break;
				// With the tray open, the arrow keys move keyboard focus between thumbnails
				// instead of changing the shown slide.
				case Actions.PreviousSlide:
					if (IsSlideTrayOpen)
						OnFocusPreviousSlide();
					else if (isPrevSlideEnabled())
						OnPreviousSlide();
					break;
				case Actions.NextSlide:
					if (IsSlideTrayOpen)
						OnFocusNextSlide();
					else if (isNextSlideEnabled())
						OnNextSlide();
					break;
				case Actions.SlideTray:
					if (isSlideTrayEnabled())
						OnSlideTray();
					break;
				case Actions.FocusedSlide:
					if (isFocusedSlideEnabled())
						OnFocusedSlide();
					break;
				case Actions.MouseMove:
					CheckActionToolbarState();
					break;
				default:
					return false;
			}
			return true;
		}

		public void CheckActionToolbarState()
		{
			WebView2MouseMove?.Invoke(this, null);
		}

		/// <summary>
		/// Returns IntPtr.Zero when there is no parent window. OnScreenSharingChanged compares the
		/// shared window against this value.
		/// </summary>
		private IntPtr getClmPlayerWindowId()
		{
			IntPtr windowId = IntPtr.Zero;
			if (_parentWindow != null)
			{
				windowId = _parentWindow.WindowHandle;
			}
			return windowId;
		}

		/// <summary>
		/// Refreshes which screen the helper treats as current. It requires the screen helper,
		/// which is null after CleanUp.
		/// </summary>
		public void WindowPositionChanged()
		{
			_screenUtils.UpdateScreen();
		}

		/// <summary>
		/// Each view-state change resets the height cap, border style, resize mode and maximize
		/// button to the same resizable settings.
		/// </summary>
		private void updateAfterViewStateChanged()
		{
			updateMaxWindowHeight();
			BorderStyle = BorderStyles.Resizing;
			ResizeMode = ResizeMode.CanResize;
			IsMaximizeButtonEnabled = true;
		}

		private void updateMaxWindowHeight()
		{
			MaxHeight = Double.PositiveInfinity;
		}

		/// <summary>
		/// Focus is queued on the viewer's dispatcher and wrapped by TryActionAsync. Without the
		/// page, nothing is queued.
		/// </summary>
		private void FocusClmContentWindow()
		{
			if (RemoteClmPlayerPage != null)
			{
				RemoteClmPlayerPage.ClmContentViewer.DispatcherQueue.EnqueueAsync(() =>
					DispatcherUtils.TryActionAsync(async () =>
					{
						RemoteClmPlayerPage.ClmContentViewer.Focus(FocusState.Pointer);
					}), DispatcherQueuePriority.Normal);
			}
		}

		/// <summary>
		/// Normal-mode minimum sizes are applied before the state change in both the windowed and
		/// non-windowed paths.
		/// </summary>
		private void updateWindowState(ViewState viewState)
		{
			if (IsSlideshowWindowed)
			{
				MinHeight = NormalModeMinHeight;
				MinWidth = NormalModeMinWidth;
				UpdateWindowStateEx(viewState);
				return;
			}
			MinHeight = NormalModeMinHeight;
			MinWidth = NormalModeMinWidth;
			UpdateWindowStateEx(viewState);
		}

		/// <summary>
		/// For example, a fixed-size deck in windowed mode that is asked to maximize returns at
		/// once, leaving CurrentViewState unchanged. A non-fixed deck records the requested state
		/// as the last windowed state before applying it.
		/// </summary>
		public void UpdateWindowStateEx(ViewState viewState)
		{
			// A fixed-size deck shown windowed stays in the Normal state.
			if (Pres.IsFixedSize && IsSlideshowWindowed && viewState != ViewState.Normal)
				return;

			if (IsSlideshowWindowed)
				LastNormalOrWindowedViewState = viewState;

			CurrentViewState = viewState;
			// The state values are updated even without both windows; only the actual window move
			// needs them.
			if (_referencingWindow == null || _parentWindow == null)
				return;

			switch (viewState)
			{
				case ViewState.Normal:
					ShadowBorderThickness = 0;
					_screenUtils.RestoreWindow();
					break;
				case ViewState.Maximized:
					ShadowBorderThickness = 0;
					_screenUtils.MaximizeWindow();
					break;
				case ViewState.FullScreen:
					ShadowBorderThickness = 0;
					_screenUtils.FullScreen();
					break;
			}
		}

		/// <summary>
		/// The event carries the handle of the window being closed. A null window publishes
		/// nothing, and publish errors are logged.
		/// </summary>
		private void PublishClmPlayerClosedEvent(WindowBase window)
		{
			try
			{
				if (window != null)
				{
					IntPtr windowHandle = window.WindowHandle;
					_eventAggregator.GetEvent<ClmPlayerClosedEvent>().Publish(new ClmPlayerWindowInfo(windowHandle, CLM_PLAYER_WINDOW_STATE.CLOSED));
				}
			}
			catch (Exception e)
			{
				Logger.WriteException(e);
			}
		}

		/// <summary>
		/// Reports windowed or full present mode with the deck id. Nothing is published without a
		/// parent window.
		/// </summary>
		private void PublishClmPlayerPresentStateChangedEvent()
		{
			try
			{
				if (_parentWindow != null)
				{
					IntPtr windowHandle = _parentWindow.WindowHandle;
					var windowState = IsSlideshowWindowed ? CLM_PLAYER_WINDOW_STATE.PRESENT_MODE_WINDOWED : CLM_PLAYER_WINDOW_STATE.PRESENT_MODE;
					_eventAggregator.GetEvent<ClmPlayerPresentStateChangedEvent>().Publish(new ClmPlayerWindowInfo(windowHandle, windowState) { PresentationId = Pres.Id });
				}
			}
			catch (Exception e)
			{
				Logger.WriteException(e);
			}
		}

		/// <summary>
		/// Marks the close as confirmed and then goes through CloseClmPlayer, which still prompts
		/// before ending the session.
		/// </summary>
		public void CloseWindowAction()
		{
			IsCloseConfirmed = true;
			CloseClmPlayer();
		}

		/// <summary>
		/// Only hides the confirmation. IsCloseConfirmed and IsClosePending keep their values.
		/// </summary>
		public void CancelCloseAction()
		{
			IsCloseConfirmationOpen = false;
		}

		/// <summary>
		/// Both property commands close the dialog. Only this one writes the edited values back to
		/// the deck.
		/// </summary>
		public void StorePropertiesAction()
		{
			ClosePropertiesDialog(true);
		}

		public void CancelProperties()
		{
			ClosePropertiesDialog(false);
		}

		public void MoreActionsCmdAction()
		{
			OpenNaviPopup();
		}

		/// <summary>
		/// Ends the session. By default it asks the user first and returns if they go back. The
		/// timers are cleared before the remote session is closed, so a countdown cannot fire
		/// during the close. Exceptions are logged and not rethrown, because this is async void.
		/// </summary>
		public async void CloseClmPlayer(bool promptUser = true, bool closeRemoteClmSession = true)
		{
			try
			{
				if (promptUser && !await PromptEndRemoteClm())
					return;

				ClearInactivityTimers();
				if (closeRemoteClmSession)
				{
					await CommonServiceLocator.ServiceLocator.Current.GetInstance<IRemoteClmService>().CloseSession();
				}
				// Closing the window and saving are left to subscribers of this event. The true
				// argument is passed with the deck id.
				_eventAggregator.GetEvent<ClmPlayerCloseAndSaveEvent>().Publish(new ClmPlayerCloseAndSaveParams(Pres.Id, true));
			}
			catch (Exception e)
			{
				Logger.WriteException(e);
			}
		}

		/// <summary>
		/// For example, if the deck is new and saveable, the close becomes pending, the save dialog
		/// opens, and CloseIfConfirmed waits until SaveAndTakeActionIfPending completes the save.
		/// If the deck is already stored, it is saved directly and CloseIfConfirmed closes at once,
		/// since nothing is pending.
		/// </summary>
		private void SaveAndCloseClmPlayer()
		{
			IsCloseConfirmationOpen = false;
			IsClosePending = IsNew && IsSavePresentationAvailable;
			IsCloseConfirmed = true;
			OnSavePresentationCommand();
			CloseIfConfirmed();
		}

		/// <summary>
		/// Releases children and subscriptions in a fixed order. Popups are closed before the panes
		/// they belong to are cleaned up, and the closed event is published while the parent window
		/// is still set. Exceptions are logged, so a failure stops the remaining steps without
		/// being rethrown.
		/// </summary>
		public void CleanUp()
		{
			try
			{
				_isCleaningUp = true;
				Logger.Info("Closing Clm Player");
				_presentModeNaviControls?.CleanUp();
				_presentModeNaviControls = null;
				CleanupRxDisposables();
				_eventAggregator.GetEvent<ZoomSharingStatusChangedEvent>().Unsubscribe(OnZoomSharingStatusChanged);
				_eventAggregator.GetEvent<AddLabelsCompletedEvent>().Unsubscribe(OnAddLabelsComplete);
				_eventAggregator.GetEvent<CustomPresentationCacheClearedEvent>()?.Unsubscribe(UpdateMenus);
				AddLabelVM.CleanUp();
				NewSlide = null;
				CloseSlideTray();
				CloseNaviPopup();
				if (VMThumbnailPane != null)
				{
					VMThumbnailPane.ThumbnailSelectionChanged -= thumbnailSelectionChanged;
					VMThumbnailPane.RefreshSlide -= refresh;
					VMThumbnailPane.CleanUp();
					VMThumbnailPane = null;
				}
				if (_vMClmContentViewer != null)
				{
					_vMClmContentViewer.SlideChanged -= slideSelectionChanged;
					_vMClmContentViewer.CleanUp();
					_vMClmContentViewer = null;
				}
				if (VmSlideNotes != null)
				{
					VmSlideNotes.CleanUp();
					VmSlideNotes = null;
				}
				// This must come before _parentWindow is nulled, because the event carries that
				// window's handle.
				PublishClmPlayerClosedEvent(_parentWindow);
				CreateCommands(false);
				PrepPresFunction = null;
				PrepSubPresFunction = null;
				SharePresInZoom = null;
				SharedResourceKeyMsgs?.Clear();
				SharedResourceKeyMsgs = null;
				Languages?.Clear();
				Products?.Clear();
				// The window this player was opened from is shown again before both window
				// references are dropped.
				ReferencingWindow?.Show();
				_referencingWindow = null;
				_parentWindow = null;
				_screenUtils?.Dispose();
				_screenUtils = null;
				RemoteClmSession.ParticipantJoinedHandler = null;
				RemoteClmSession.ParticipantLeftHandler = null;
				NetworkInformation.NetworkStatusChanged -= NetworkInformation_NetworkStatusChanged;
			}
			catch (Exception e)
			{
				Logger.WriteException(e);
			}
		}

		private void backButtonAction()
		{
			Logger.Info("Back button pressed. Closing Clm Player");
			CloseClmPlayer();
		}

		/// <summary>
		/// The maximize button toggles between Maximized and Normal. Any other current state,
		/// including FullScreen, leads to Maximized.
		/// </summary>
		private void maximizeButtonAction()
		{
			if (CurrentViewState == ViewState.Maximized)
				updateWindowState(ViewState.Normal);
			else
				updateWindowState(ViewState.Maximized);
		}

		private void minimizeButtonAction()
		{
			if (_parentWindow != null)
			{
				// The state is set to Normal before Minimized so the change registers even if the
				// window is in another state.
				_parentWindow.WindowState = WindowState.Restored;
				_parentWindow.WindowState = WindowState.Minimized;
			}
		}

		/// <summary>
		/// Reached from the popup and the Next command. The same enable check as the toolbar guards
		/// the move.
		/// </summary>
		private void nextSlideClicked(object s, RoutedEventArgs e)
		{
			if (isNextSlideEnabled())
				_vMClmContentViewer.GoToNextSlide();
		}

		/// <summary>
		/// Next needs a closed tray, an existing viewer, allowed slide actions, and either a next
		/// slide or sub-presentation mode. For example, on the last slide of a sub-presentation
		/// Next stays enabled because _isSubPres is true.
		/// </summary>
		private bool isNextSlideEnabled()
		{
			return !IsSlideTrayOpen && _vMClmContentViewer != null && (_vMClmContentViewer.IsNextEnabled || _isSubPres) && AreSlideActionsAllowed;
		}

		private void prevSlideClicked(object s, RoutedEventArgs e)
		{
			if (isPrevSlideEnabled())
				_vMClmContentViewer.GoToPrevSlide();
		}

		private bool isPrevSlideEnabled()
		{
			return !IsSlideTrayOpen && _vMClmContentViewer != null && _vMClmContentViewer.IsPrevEnabled && AreSlideActionsAllowed;
		}

		/// <summary>
		/// Unlike the Next and Previous checks, the viewer is not null-checked here, so this must
		/// not be called before the viewer exists.
		/// </summary>
		private bool isLastSlideEnabled()
		{
			return !IsSlideTrayOpen && _vMClmContentViewer.IsLastEnabled && AreSlideActionsAllowed;
		}

		/// <summary>
		/// Requires that this window is not already being shared, that the app was started from a
		/// call report, and that call mode is on with a non-empty call id.
		/// </summary>
		private bool isPresentInEngageEnabled()
		{
			if (IsSharingThisPresScreen)
				return false;
			if (!IsValidPresentInEngageEntryPoint())
				return false;

			var callReportService = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICallReportService>();
			return callReportService != null && callReportService.IsCallModeEnabled && !string.IsNullOrEmpty(callReportService.CallId);
		}

		public static bool IsValidPresentInEngageEntryPoint()
		{
			return RunTimeInfo.EngageLogEntryPointStart == EngageLogEntryPoint.StartCallReport;
		}

		/// <summary>
		/// Leaving full screen returns to _prevViewState. Because every CurrentViewState assignment
		/// updates that field, it holds the state active just before full screen was entered.
		/// </summary>
		private void fullScreenClicked(object s, RoutedEventArgs e)
		{
			if (CurrentViewState == ViewState.FullScreen)
				updateWindowState(_prevViewState);
			else
				updateWindowState(ViewState.FullScreen);
		}

		private void thumbnailSelectionChanged(object s, RoutedEventArgs e)
		{
			// A skip scope that is already active, whether set by this handler or by other code,
			// makes this notification return immediately.
			if (SkipThumbnailSelectionChangedNotification.isSet())
				return;

			// While this scope is active, nested selection-change notifications are ignored. This
			// stops the content viewer and the thumbnail update from re-entering each other.
			using (new SkipThumbnailSelectionChangedNotification())
			{
				if (_vMClmContentViewer == null)
					return;

				if (VMThumbnailPane != null && VMThumbnailPane.SelectedThumbnail != null)
				{
					// The first and third values passed with the slide index are true when call
					// mode is off, and the second is always false.
					var callReportService = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICallReportService>();
					bool isOutsideCall = !callReportService.IsCallModeEnabled;
					_vMClmContentViewer.GoToSlide(VMThumbnailPane.SelectedThumbnail.SlideIndex, new SubPresentationParams(isOutsideCall, false, isOutsideCall));
					CloseSlideTray();
					return;
				}

				// An empty thumbnail list clears the displayed content.
				if (_vMThumbnailPane.Thumbnails.Count == 0)
					_vMClmContentViewer.ResetContent();

				// With thumbnails present but none selected, the pane selection is re-synced to
				// the viewer's current slide.
				updateSelectedSlide();
			}
		}

		/// <summary>
		/// The current slide is always refreshed and the tray closed. The extra thumbnail
		/// navigation happens only outside the RemoteClm app state.
		/// </summary>
		private void refresh(object s, RoutedEventArgs e)
		{
			// A slide with a sub-presentation is re-navigated through thumbnail selection, except
			// in the RemoteClm app state. In the other branch the current slide is only refreshed.
			if (CommonServiceLocator.ServiceLocator.Current.GetInstance<IAppStateProvider>().AppState != AppState.RemoteClm
				&& _vMClmContentViewer.CLMContent != null && _vMClmContentViewer.CLMContent.HasSubPresentation)
			{
				thumbnailSelectionChanged(s, e);
			}
			_vMClmContentViewer.RefreshCurrentSlide();
			CloseSlideTray();
		}

		/// <summary>
		/// Raised by the content viewer when its slide changes. It moves the thumbnail selection,
		/// notes and focus to match.
		/// </summary>
		private void slideSelectionChanged(object s, RoutedEventArgs e)
		{
			updateSelectedSlide();
		}

		/// <summary>
		/// Re-initialises the thumbnail pane with the new deck at the viewer's current index and
		/// updates the title. The sub-presentation flag then decides whether Next stays enabled.
		/// </summary>
		private void presentationChanged(LogicalPresentation pres, bool isSubPres)
		{
			VMThumbnailPane.Init(pres, _vMClmContentViewer.ContentIndex);
			_vMThumbnailPane.UpdateSelected(_vMClmContentViewer.ContentIndex);
			_isSubPres = isSubPres;
			SetTitle(pres);
		}

		/// <summary>
		/// The localized format gets the deck name, and a null deck gives an empty name in the
		/// title.
		/// </summary>
		private void SetTitle(LogicalPresentation pres)
		{
			string titleFormat = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_REMOTE_CLM_WINDOW_NAME, MessageCatalogConstants.MSG_CAT_CLM, "Shared Presentation: {0}");
			Title = string.Format(titleFormat, pres?.Name);
		}

		/// <summary>
		/// Updates send availability, the thumbnail selection and the slide notes, then refocuses
		/// the content. VmSlideNotes is not null-checked, so this must not run after CleanUp.
		/// </summary>
		private void updateSelectedSlide()
		{
			OnPropertyChanged(nameof(IsSendPresentationButtonEnabled));
			_vMThumbnailPane.UpdateSelected(_vMClmContentViewer.ContentIndex);
			VmSlideNotes.ShowSlideNotes(_vMClmContentViewer?.CurrentKeyMessage?.SlideNotes);
			FocusClmContentWindow();
		}

		/// <summary>
		/// Opening the focused thumbnail only makes sense while the tray shows thumbnails.
		/// </summary>
		private bool isFocusedSlideEnabled()
		{
			return IsSlideTrayOpen;
		}

		/// <summary>
		/// The tray is blocked while any blur marks media as unavailable, as well as while
		/// disconnected.
		/// </summary>
		private bool isSlideTrayEnabled()
		{
			return !IsMediaUnavailable && AreSlideActionsAllowed;
		}

		/// <summary>
		/// Call mode starts only when media is available, save-for-later is allowed, call mode is
		/// not already on, and the app is not in a meeting, remote or co-browse state.
		/// </summary>
		private async Task SaveForLater(bool presentInEngage = false, InitialPresenterViewState presenterViewStateOverride = InitialPresenterViewState.Default)
		{
			var callReportService = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICallReportService>();
			if (!IsMediaUnavailable)
			{
				var appStateProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IAppStateProvider>();
				if (callReportService.IsSave4LaterAllowed && !callReportService.IsCallModeEnabled
					&& appStateProvider.AppState != AppState.EngageMeeting
					&& appStateProvider.AppState != AppState.RemoteClm
					&& appStateProvider.AppState != AppState.CoBrowse)
				{
					callReportService.StartCallMode(null, true);
				}
			}
		}

		/// <summary>
		/// Preview is offered only outside call mode. The call service is looked up on every read.
		/// </summary>
		public bool CanPreview => !CommonServiceLocator.ServiceLocator.Current.GetInstance<ICallReportService>().IsCallModeEnabled;

		/// <summary>
		/// Send availability and visibility depend on the windowed flag, so both are raised with
		/// it.
		/// </summary>
		public bool IsSlideshowWindowed
		{
			get => _isSlideshowWindowed;
			set
			{
				SetProperty(ref _isSlideshowWindowed, value);
				OnPropertyChanged(nameof(IsSlideshowWindowed));
				OnPropertyChanged(nameof(IsSendPresentationButtonEnabled));
				OnPropertyChanged(nameof(IsSendPresentationButtonVisible));
			}
		}

		public bool IsMainMenuVisible
		{
			get => isMainMenuVisible;
			set => SetProperty(ref isMainMenuVisible, value);
		}

		/// <summary>
		/// Applies the windowed mode, re-syncs the thumbnail selection if it differs from the
		/// viewer, and updates present-mode chrome. Only then is sharing requested when
		/// presentInEngage is true.
		/// </summary>
		public void SetPresentState(bool presentInEngage = false, InitialWindowedState newWindowedState = InitialWindowedState.Default, InitialPresenterViewState presenterViewStateOverride = InitialPresenterViewState.Default)
		{
			try
			{
				SetWindowedMode(newWindowedState);
				if (VMThumbnailPane.ThumbListView != null && VMThumbnailPane.ThumbListView.SelectedIndex != _vMClmContentViewer.ContentIndex)
				{
					_vMThumbnailPane.UpdateSelected(_vMClmContentViewer.ContentIndex);
				}
				UpdatePresentState(true);
				if (presentInEngage)
				{
					SharePresInZoom?.Invoke(Pres.Id);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// For example, the first call from FinishInitAfterLoaded passes Default while the pending
		/// state is Windowed, so the player opens windowed and the pending state becomes Default. A
		/// later call with Fullscreen sets windowed to false.
		/// </summary>
		private void SetWindowedMode(InitialWindowedState newWindowedState)
		{
			IsSlideshowWindowed = CommonServiceLocator.ServiceLocator.Current.GetInstance<IAppSettingsService>().AppSettingsProvider.IsStartSlideshowWindowed;
			// An explicit windowed state from the caller wins over the pending initial state.
			// Either one is used only once: the initial state is reset to Default after it is
			// applied, so later calls fall back to the app setting.
			if (_initialWindowedState != InitialWindowedState.Default || newWindowedState != InitialWindowedState.Default)
			{
				if (newWindowedState != InitialWindowedState.Default)
				{
					IsSlideshowWindowed = newWindowedState == InitialWindowedState.Windowed;
				}
				else if (_initialWindowedState != InitialWindowedState.Default)
				{
					IsSlideshowWindowed = _initialWindowedState == InitialWindowedState.Windowed;
				}
				_initialWindowedState = InitialWindowedState.Default;
			}
		}

		/// <summary>
		/// Hides the bottom nav bar, shows the header and preview pane, shows the main menu only in
		/// full-screen mode, and announces the present state.
		/// </summary>
		private void UpdatePresentState(bool updateContentViewer = true)
		{
			ShowPresentModeNavigation();
			IsHeaderVisible = true;
			IsMainMenuVisible = !IsSlideshowWindowed;
			// The setter writes through to VMThumbnailPane without a null check, so the pane must
			// exist when this runs.
			IsPreviewPaneVisible = true;
			PublishClmPlayerPresentStateChangedEvent();
		}

		/// <summary>
		/// For example, a 1000-unit-high window around a 900-unit presenter gives hDelta 100. Both
		/// deltas are 0 when there is no presenter.
		/// </summary>
		private void GetNonClientWindowArea(out double hDelta, out double wDelta)
		{
			// Layout is forced first so the presenter's actual size is current. The difference
			// from the window size is the chrome around the content.
			_parentWindow.Content.UpdateLayout();
			if (VmClmContentViewer != null && VmClmContentViewer.ContentViewerPresenter != null)
			{
				hDelta = _parentWindow.Height - VmClmContentViewer.ContentViewerPresenter.ActualHeight;
				wDelta = _parentWindow.Width - VmClmContentViewer.ContentViewerPresenter.ActualWidth;
				return;
			}
			hDelta = wDelta = 0;
		}

		/// <summary>
		/// With excludeTaskbar the screen's working area is used instead of its full bounds.
		/// Without DPI adjustment the raw screen rectangle is returned.
		/// </summary>
		private Rect GetCurrentScreenBounds(bool adjustForDpiScaling, bool excludeTaskbar)
		{
			FoundationRect screenArea = excludeTaskbar ? _screenUtils.GetScreen().WorkingArea : _screenUtils.GetScreen().Bounds;
			if (adjustForDpiScaling)
			{
				DpiScale dpiScale = Display.GetWindowDPIScale(_parentWindow.WindowHandle);
				// Screen pixels are divided by the DPI scale to give DIPs. For example, 1920 at
				// 1.5 gives 1280.
				return new Rect((int)(screenArea.Left / dpiScale.DpiScaleX), (int)(screenArea.Top / dpiScale.DpiScaleY),
					(int)(screenArea.Width / dpiScale.DpiScaleX), (int)(screenArea.Height / dpiScale.DpiScaleY));
			}
			return new Rect(screenArea);
		}

		/// <summary>
		/// Nothing happens until the list view exists. The scroll is dispatched through the parent
		/// window, and a missing parent window skips it.
		/// </summary>
		public void ScrollToSelection()
		{
			if (VMThumbnailPane.ThumbListView != null)
			{
				_parentWindow?.ForceOnUILow(() =>
				{
					VMThumbnailPane?.ScrollThumbIntoView(VMThumbnailPane.SelectedThumbnail);
				});
			}
		}

		/// <summary>
		/// Shows the bar at its standard height.
		/// </summary>
		private void ShowNormalModeNavigation()
		{
			ShowBottomNavBar = true;
			BottomNavBarHeight = ConstantsClm.BOTTOM_NAV_BAR_HEIGHT;
		}

		/// <summary>
		/// The bar is always hidden here, so the height resolves to 0 and the windowed and standard
		/// heights are not used.
		/// </summary>
		private void ShowPresentModeNavigation()
		{
			bool showNavBar = false;
			ShowBottomNavBar = showNavBar;
			BottomNavBarHeight = showNavBar ? (IsSlideshowWindowed ? ConstantsClm.BOTTOM_NAV_BAR_HEIGHT_WINDOWED_SLIDESHOW : ConstantsClm.BOTTOM_NAV_BAR_HEIGHT) : 0;
		}

		/// <summary>
		/// Each item's enabled state is read once while the menu is built, so the menu does not
		/// update while it is open. MoreActionTransparentWindow must be set, because its XamlRoot
		/// hosts the popup.
		/// </summary>
		private void OpenNaviPopup()
		{
			// Any previous popup is detached and closed first, so only one navigation popup exists
			// and old handlers cannot close the new one.
			CloseNaviPopup();
			// Light dismiss closes the popup on an outside click, and the popup may extend beyond
			// the root bounds.
			_thumbPopup = new Popup { IsLightDismissEnabled = true, ShouldConstrainToRootBounds = false };
			_thumbPopup.Closed += OnNaviPopupClosed;

			var grid = new Grid { MinWidth = 266, MinHeight = 44, Background = new SolidColorBrush(Colors.Transparent) };
			int menuPadding = 6;
			var border = new Border
			{
				BorderBrush = new SolidColorBrush((Color)XamlBindingHelper.ConvertValue(typeof(Color), "#CCCCCC")),
				BorderThickness = new Thickness(1),
				CornerRadius = new CornerRadius(menuPadding),
				Background = new SolidColorBrush(Colors.White),
				Padding = new Thickness(menuPadding),
				Child = grid
			};

			// Seven rows are added in order: Next, Previous, Last Viewed, a separator, Show
			// Slides, a separator, and End Slideshow. End is always enabled.
			AddPopupBitmapItem(grid, OnNextSlide, isNextSlideEnabled(), _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_NEXT_SLIDE, MessageCatalogConstants.MSG_CAT_CLM, "Next Slide"), "win_glyph_arrow_forward.png");
			AddPopupBitmapItem(grid, OnPreviousSlide, isPrevSlideEnabled(), _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_PREVIOUS_SLIDE, MessageCatalogConstants.MSG_CAT_CLM, "Previous Slide"), "win_glyph_arrow_back.png");
			AddPopupItem(grid, OnLastSlide, isLastSlideEnabled(), _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_LAST_VIEWED_SLIDE, MessageCatalogConstants.MSG_CAT_CLM, "Last Viewed"), null);
			AddSeparatorItem(grid, menuPadding);
			AddPopupTextItem(grid, OnSlideTray, isSlideTrayEnabled(), _messageService.GetMessageText(MessageCatalogConstants.MSG_SHOW_SLIDES, MessageCatalogConstants.MSG_CAT_CLM, "Show Slides"), "Ctrl+S");
			AddSeparatorItem(grid, menuPadding);
			AddPopupTextItem(grid, () => CloseClmPlayer(), true, _messageService.GetMessageText("END_SHOW", MessageCatalogConstants.MSG_CAT_CLM, "End Slideshow"), "Esc");

			_thumbPopup.Child = border;
			// The popup is shown in the transparent window's XAML tree instead of the player's,
			// and PositionPopup is given that same window.
			_thumbPopup.XamlRoot = MoreActionTransparentWindow.XamlRoot;
			// Positioning waits for Loaded, because the child's ActualSize is needed and is
			// available only after layout.
			_thumbPopup.Loaded += OnNaviPopupLoaded;
			_thumbPopup.IsOpen = true;
		}

		private void OnNaviPopupLoaded(object sender, RoutedEventArgs e)
		{
			if (sender is Popup popup)
			{
				PositionPopup(popup, MoreActionTransparentWindow);
			}
		}

		/// <summary>
		/// The popup is placed at the cursor, or at ptVirtualCursor if given, in client
		/// coordinates. If its bottom-right corner would pass the right or bottom edge of the
		/// monitor under the cursor, it is shifted back inside with a 10 px gap. Sizes are scaled
		/// to device pixels for the check, then converted back to the DIPs that the popup offsets
		/// expect. For example, at 150% DPI a 266-DIP-wide popup is checked as 399 px.
		/// </summary>
		public static void PositionPopup(Popup popup, Window parentWindow, Win32Wrapper.Win32Point? ptVirtualCursor = null)
		{
			var cursorPoint = new Win32Wrapper.Win32Point();
			Win32Wrapper.GetCursorPos(ref cursorPoint);
			if (ptVirtualCursor.HasValue)
				cursorPoint = ptVirtualCursor.Value;

			IntPtr parentHandle = parentWindow.GetWindowHandle();
			// The monitor used for the edge check is the one holding the window under the cursor,
			// which may not be the monitor of the parent window.
			IntPtr windowUnderCursor = Win32Wrapper.WindowFromPoint(cursorPoint);
			DpiScale dpiScale = Display.GetWindowDPIScale(parentHandle);

			Vector2 popupSize = popup.Child.ActualSize;
			popupSize.X *= (float)dpiScale.DpiScaleX;
			popupSize.Y *= (float)dpiScale.DpiScaleY;

			// From here on, left and top are client coordinates of the parent window in device
			// pixels.
			Win32Wrapper.ScreenToClient(parentHandle, ref cursorPoint);
			double left = cursorPoint.X;
			double top = cursorPoint.Y;

			var bottomRight = new Win32Wrapper.Win32Point { X = (int)(left + popupSize.X), Y = (int)(top + popupSize.Y) };
			DisplayInfo displayInfo = Display.FindFromWindowHandle(windowUnderCursor);
			if (displayInfo != null)
			{
				// The bottom-right corner is converted back to screen coordinates so it can be
				// compared with the monitor bounds. For example, with a right bound of 1920 and a
				// corner at 2000, left moves back by 90.
				Win32Wrapper.ClientToScreen(parentHandle, ref bottomRight);
				if (bottomRight.X > displayInfo.Bounds.Right)
					left -= bottomRight.X - displayInfo.Bounds.Right + 10;
				if (bottomRight.Y > displayInfo.Bounds.Bottom)
					top -= bottomRight.Y - displayInfo.Bounds.Bottom + 10;
			}

			// Offsets are converted from device pixels back to DIPs. For example, a left of 300 at
			// a scale of 1.5 gives 200.
			popup.HorizontalOffset = left / dpiScale.DpiScaleX;
			popup.VerticalOffset = top / dpiScale.DpiScaleY;
		}

		private void OnNaviPopupClosed(object sender, object o)
		{
			// Light dismiss raises Closed; the sender check ignores events from a popup that has
			// already been replaced.
			if (sender == _thumbPopup)
				CloseNaviPopup();
		}

		/// <summary>
		/// The popup cannot open while the slide tray is open.
		/// </summary>
		private bool CanOpenNaviPopup()
		{
			return !IsSlideTrayOpen;
		}

		/// <summary>
		/// Navigation to the last viewed slide happens only while the same enable checks pass.
		/// </summary>
		private void OnLastSlide()
		{
			if (isLastSlideEnabled())
				_vMClmContentViewer.GoToLastSlide();
		}

		private void OnPresentInEngage()
		{
			SharePresInZoom?.Invoke(Pres.Id);
		}

		/// <summary>
		/// Handlers are removed before IsOpen is cleared, so closing cannot call back into
		/// OnNaviPopupClosed. Calling this with no popup does nothing.
		/// </summary>
		private void CloseNaviPopup()
		{
			if (_thumbPopup != null)
			{
				_thumbPopup.Closed -= OnNaviPopupClosed;
				_thumbPopup.Loaded -= OnNaviPopupLoaded;
				_thumbPopup.IsOpen = false;
				_thumbPopup = null;
			}
		}

		/// <summary>
		/// An open overlay on the web content is deactivated before moving on, so it does not stay
		/// over the next slide.
		/// </summary>
		private void OnNextSlide()
		{
			CloseOverlay();
			nextSlideClicked(null, null);
		}

		private void OnSlideTray()
		{
			OpenSlideTray();
		}

		/// <summary>
		/// The nav-bar blur is cleared only when the setting is on. Focus then goes back to the
		/// window and the slide content.
		/// </summary>
		private void OnSlideTrayClosed()
		{
			if (isClmNavBarHideContent)
				ClearCLMPlayerBlur(BlurType.CLM_NAV_BAR_HIDE_CONTENT);

			ParentWindow?.Activate();
			FocusClmContentWindow();
		}

		/// <summary>
		/// The popup is closed when the tray opens. If the setting asks for it, the content is
		/// blurred while the tray is shown.
		/// </summary>
		private void OnSlideTrayOpened()
		{
			CloseNaviPopup();
			if (isClmNavBarHideContent)
				DisableCLMPlayerForBlur(BlurType.CLM_NAV_BAR_HIDE_CONTENT);
		}

		private void OnFocusNextSlide()
		{
			_vMThumbnailPane.FocusNextSlide();
		}

		private void OnFocusPreviousSlide()
		{
			_vMThumbnailPane.FocusPreviousSlide();
		}

		/// <summary>
		/// If the keyboard-focused thumbnail is already the selected slide, the slide is refreshed
		/// instead of re-navigated. In both cases the tray closes afterwards.
		/// </summary>
		private void OnFocusedSlide()
		{
			if (_vMClmContentViewer != null && VMThumbnailPane != null && VMThumbnailPane.KeyboardSelectedThumbnail != null)
			{
				if (VMThumbnailPane.KeyboardSelectedThumbnail.IsSelected)
					VMThumbnailPane.RefreshSlide?.Invoke(null, null);
				else
					_vMClmContentViewer.GoToSlide(VMThumbnailPane.KeyboardSelectedThumbnail.SlideIndex);

				CloseSlideTray();
			}
		}

		private void OpenSlideTray()
		{
			IsSlideTrayOpen = true;
		}

		/// <summary>
		/// Clearing the blur only removes a nav-bar blur. ClearCLMPlayerBlur ignores it when
		/// another blur type is in force.
		/// </summary>
		private void CloseSlideTray()
		{
			if (isClmNavBarHideContent)
				ClearCLMPlayerBlur(BlurType.CLM_NAV_BAR_HIDE_CONTENT);

			IsSlideTrayOpen = false;
		}

		/// <summary>
		/// True only when the current content is a web item whose overlay reports itself open. Any
		/// other content gives false.
		/// </summary>
		public bool IsOverlayOpen
		{
			get
			{
				if (_vMClmContentViewer?.CLMContent is IVmWebContentItem webContentItem)
					return webContentItem.OverlayVm?.IsOverlayOpen == true;

				return false;
			}
		}

		private void CloseOverlay()
		{
			(_vMClmContentViewer.CLMContent as IVmWebContentItem)?.OverlayVm?.DeActivate();
		}

		private void OnPreviousSlide()
		{
			CloseOverlay();
			prevSlideClicked(null, null);
		}

		/// <summary>
		/// Adds a row 9 units high. The separator is placed in the row matching the current child
		/// count, so it lands directly after the previous item.
		/// </summary>
		private void AddSeparatorItem(Grid grid, int menuPadding)
		{
			int separatorThickness = 1;
			int separatorMargin = 4;
			// Row height = 1 + 2 * 4 = 9. Negative side margins stretch the separator across the
			// menu padding.
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(separatorThickness + 2 * separatorMargin) });
			var separator = new Border
			{
				BorderBrush = new SolidColorBrush((Color)XamlBindingHelper.ConvertValue(typeof(Color), "#CCCCCC")),
				BorderThickness = new Thickness(separatorThickness),
				Background = new SolidColorBrush(Colors.White),
				Margin = new Thickness(-menuPadding, separatorMargin, -menuPadding, separatorMargin)
			};
			Grid.SetRow(separator, grid.Children.Count);
			grid.Children.Add(separator);
		}

		/// <summary>
		/// Shortcut text is dimmed more when the item is disabled (0.5 against 0.62) and is aligned
		/// right in the trailing column.
		/// </summary>
		private void AddPopupTextItem(Grid grid, Action command, bool isEnabled, string text, string shortcut)
		{
			var shortcutText = new TextBlock
			{
				Text = shortcut,
				FontFamily = new FontFamily("Helvetica"),
				FontSize = 12,
				HorizontalAlignment = HorizontalAlignment.Right,
				VerticalAlignment = VerticalAlignment.Center,
				Margin = new Thickness(0, 0, _popupItemLeftRightMargin, 0),
				Opacity = isEnabled ? 0.62 : 0.5
			};
			AddPopupItem(grid, command, isEnabled, text, shortcutText);
		}

		/// <summary>
		/// The icon is shown at its natural size and drops to half opacity when the item is
		/// disabled.
		/// </summary>
		private void AddPopupBitmapItem(Grid grid, Action command, bool isEnabled, string text, string imageName)
		{
			var image = new Image
			{
				HorizontalAlignment = HorizontalAlignment.Right,
				VerticalAlignment = VerticalAlignment.Center,
				Stretch = Stretch.None,
				Margin = new Thickness(0, 0, _popupItemLeftRightMargin, 0),
				Opacity = isEnabled ? 1 : 0.5
			};
			GetPopupBitmap(image, imageName, isEnabled);
			AddPopupItem(grid, command, isEnabled, text, image);
		}

		/// <summary>
		/// Each item takes a 36-unit row with a star column for the label and an auto column for
		/// the trailing element. Without a trailing element the label spans both columns.
		/// </summary>
		private void AddPopupItem(Grid grid, Action command, bool isEnabled, string text, FrameworkElement uiElement)
		{
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(36) });

			var itemGrid = new Grid
			{
				Style = Application.Current.Resources["ButtonGridBaseStyle"] as Style,
				HorizontalAlignment = HorizontalAlignment.Stretch
			};
			itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

			var textBlock = new TextBlock
			{
				Text = text,
				Style = Application.Current.Resources[isEnabled ? "LinkTextBlockStyle" : "DisabledLinkTextBlockStyle"] as Style,
				Foreground = isEnabled ? new SolidColorBrush(Colors.Black) : new SolidColorBrush(Colors.DarkGray),
				Margin = new Thickness(_popupItemLeftRightMargin, 0, 0, 0),
				HorizontalAlignment = HorizontalAlignment.Left,
				FontSize = 14,
				FontFamily = new FontFamily("Helvetica"),
				FontWeight = FontWeights.Normal
			};
			Grid.SetColumn(textBlock, 0);
			itemGrid.Children.Add(textBlock);

			if (uiElement != null)
			{
				Grid.SetColumn(uiElement, 1);
				itemGrid.Children.Add(uiElement);
			}
			else
			{
				textBlock.SetValue(Grid.ColumnSpanProperty, 2);
			}

			var button = new Button
			{
				Style = Application.Current.Resources["ButtonBaseStyle"] as Style,
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalAlignment = VerticalAlignment.Stretch,
				Content = itemGrid,
				Command = new CommunityToolkit.Mvvm.Input.RelayCommand<Action>(ContextMenuItemAction),
				CommandParameter = command,
				IsEnabled = isEnabled
			};
			// Each item goes in the next row, counted by the children already added. This relies
			// on exactly one child being added per row definition.
			Grid.SetRow(button, grid.Children.Count);
			grid.Children.Add(button);
		}

		/// <summary>
		/// The popup is closed before the action runs. The window is reactivated afterwards unless
		/// the action opened the slide tray, which needs focus itself.
		/// </summary>
		private void ContextMenuItemAction(Action command)
		{
			CloseNaviPopup();
			command();
			if (!IsSlideTrayOpen)
				ParentWindow?.Activate();
		}

		/// <summary>
		/// A null or blank name leaves the image without a source. Other names are loaded from the
		/// player's Assets folder in the app package.
		/// </summary>
		private static void GetPopupBitmap(Image image, string imageName, bool isEnabled)
		{
			if (string.IsNullOrWhiteSpace(imageName))
				return;

			var bitmap = new BitmapImage();
			bitmap.UriSource = new Uri("ms-appx:///ClmPlayer/Assets/" + imageName, UriKind.RelativeOrAbsolute);
			image.Source = bitmap;
		}

		/// <summary>
		/// Any blur other than NONE or the nav-bar hide disables the thumbnails and sending. Every
		/// blur marks media as unavailable and disables content. Only one blur type is tracked, so
		/// a later call replaces the earlier type.
		/// </summary>
		public void DisableCLMPlayerForBlur(BlurType blurType)
		{
			switch (blurType)
			{
				case BlurType.NONE:
				case BlurType.CLM_NAV_BAR_HIDE_CONTENT:
					break;
				default:
					if (VMThumbnailPane != null)
						VMThumbnailPane.ThumbnailPanelEnabled = false;
					if (_Pres != null)
					{
						_Pres.IsSendPresentationEnabled = false;
						OnPropertyChanged(nameof(IsSendPresentationButtonEnabled));
						OnPropertyChanged(nameof(IsSendPresentationButtonVisible));
					}
					break;
			}

			IsMediaUnavailable = true;
			MediaUnavailableType = blurType;
			VmClmContentViewer?.DisableContent();

			switch (blurType)
			{
				case BlurType.PRESENTATION_UNAVAILABLE:
					UnavailableMediaText = _messageService.GetMessageText(MessageCatalogConstants.MSG_PRESENTATION_UNAVAILABLE, MessageCatalogConstants.MSG_CAT_CLM, "This presentation is not available for this call");
					UnavailableMediaText2 = string.Empty;
					break;
				case BlurType.MEDIA_UNAVAILABLE_INTERACTION:
					UnavailableMediaText = _messageService.GetMessageText(MessageCatalogConstants.MSG_MEDIA_UNAVAILABLE_INTERACTION, MessageCatalogConstants.MSG_CAT_CLM, "This media no longer available.");
					UnavailableMediaText2 = string.Empty;
					break;
				case BlurType.MEDIA_HAS_BEEN_UPDATED:
					UnavailableMediaText = _messageService.GetMessageText(MessageCatalogConstants.MSG_MEDIA_HAS_BEEN_UPDATED, MessageCatalogConstants.MSG_CAT_CLM, "Media has been updated");
					UnavailableMediaText2 = _messageService.GetMessageText(MessageCatalogConstants.MSG_REFRESH_TO_SEE_CHANGES, MessageCatalogConstants.MSG_CAT_CLM, "Refresh to see changes.");
					break;
				case BlurType.CLM_NAV_BAR_HIDE_CONTENT:
					UnavailableMediaText = string.Empty;
					UnavailableMediaText2 = string.Empty;
					break;
			}
			// The edit menu depends on IsMediaUnavailable, so the menus are recomputed after each
			// blur.
			UpdateMenus();
		}

		/// <summary>
		/// The thumbnail panel is re-enabled, but send enablement on the deck is not changed here.
		/// </summary>
		public void ClearCLMPlayerBlur(BlurType blurType)
		{
			// A blur is cleared only by the same type that set it. Clearing a different type is
			// ignored, so closing the tray cannot remove a media-unavailable blur.
			if (blurType != MediaUnavailableType)
				return;

			if (VMThumbnailPane != null)
				VMThumbnailPane.ThumbnailPanelEnabled = true;

			IsMediaUnavailable = false;
			MediaUnavailableType = BlurType.NONE;
			UpdateMenus();
		}

		/// <summary>
		/// Both pause and resume forward to the viewer and do nothing before it exists.
		/// </summary>
		public void PauseViewingSlide()
		{
			if (_vMClmContentViewer == null)
				return;

			_vMClmContentViewer.PauseViewingSlide();
		}

		public async Task ResumeViewingSlide()
		{
			if (_vMClmContentViewer == null)
				return;

			await _vMClmContentViewer.ResumeViewingSlide();
		}

		/// <summary>
		/// For example, a custom deck with slides that has not been stored yet can be saved, but
		/// rename, duplicate and delete stay unavailable until a save clears IsNew. Properties
		/// become available once the pane has at least one thumbnail.
		/// </summary>
		private void UpdateMenus()
		{
			IsNewPresentationButtonVisible = _customPresentationService.IsAssemblePresentationsEnabled;
			IsSavePresentationVisible = _customPresentationService.IsAssemblePresentationsEnabled;
			// Save needs assembly enabled and a custom deck with at least one existing slide.
			// Rename and duplicate also require that the deck has already been saved.
			IsSavePresentationAvailable = _customPresentationService.IsAssemblePresentationsEnabled && Pres != null && Pres.ExistingPresentationSlides.Count > 0 && Pres.IsCustom;
			IsRenamePresentationVisible = _customPresentationService.IsAssemblePresentationsEnabled;
			IsRenamePresentationAvailable = _customPresentationService.IsAssemblePresentationsEnabled && !IsNew && Pres != null && Pres.ExistingPresentationSlides.Count > 0 && Pres.IsCustom;
			IsDuplicatePresentationVisible = _customPresentationService.IsAssemblePresentationsEnabled;
			IsDuplicatePresentationAvailable = _customPresentationService.IsAssemblePresentationsEnabled && !IsNew && Pres != null && Pres.ExistingPresentationSlides.Count > 0;
			IsDeletePresentationAvailable = !IsNew && Pres != null && Pres.IsCustom && _customPresentationService.GetIsPresentationDeletable(Pres);
			IsPropertiesReadOnly = Pres?.IsCustom == false || !_customPresentationService.IsAssemblePresentationsEnabled;
			IsPropertiesAvailable = VMThumbnailPane?.Thumbnails?.Count > 0;
			IsEditMenuVisible = _customPresentationService.IsAssemblePresentationsEnabled && !IsMediaUnavailable;
		}

		/// <summary>
		/// The confirmation message embeds the current deck name, so this is rerun after a rename,
		/// as SaveAndTakeActionIfPending does.
		/// </summary>
		private void RefreshLabels()
		{
			RefreshPresentationButtonLabel = _messageService.GetMessageText("REFRESH_MEDIA", MessageCatalogConstants.MSG_CAT_CLM, "Refresh");
			CloseConfirmationTitle = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_SAVE_CHANGES, MessageCatalogConstants.MSG_CAT_CLM, "Save Changes?");
			CloseConfirmationMessage = string.Format(_messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_CONFIRM_SAVE_CHANGES, MessageCatalogConstants.MSG_CAT_CLM, "Do you want to save changes to \"{0}\"?"), PresName);
			SaveLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_SAVE, MessageCatalogConstants.MSG_CAT_COMMON, "Save");
			DoneLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_DONE, MessageCatalogConstants.MSG_CAT_COMMON, "Done");
			DontSaveLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_DONT_SAVE, MessageCatalogConstants.MSG_CAT_CLM, "Don't Save");
			CancelLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
			InviteLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_INVITE, MessageCatalogConstants.MSG_CAT_CLM, "Invite");
			ConnectionLostLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CONNECTION_LOST_ENGAGE, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "No Internet Connection");
			SharingContentLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_SHARING_CONTENT_ENGAGE, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Sharing Content");
		}

		/// <summary>
		/// Runs the pane's delete command directly, with no enable check here.
		/// </summary>
		public void DeleteSlides()
		{
			VMThumbnailPane.DeleteSlidesCommand.Execute(null);
		}

		/// <summary>
		/// Deletion is requested only for a custom deck that has already been stored.
		/// </summary>
		private void OnDeletePresentationCommand()
		{
			if (Pres != null && Pres.IsCustom && !IsNew)
				_eventAggregator.GetEvent<DeletePresentationEvent>().Publish(Pres.Id);
		}

		private void OnDuplicatePresentationCommand()
		{
			_eventAggregator.GetEvent<DuplicatePresentationEvent>().Publish(Pres.Id);
		}

		private void OnRenamePresentationCommand()
		{
			if (!IsRenamePresentationAvailable)
				return;

			OpenSaveDialog(false, false, false);
		}

		/// <summary>
		/// A new deck opens the dialog with the properties shown. A stored deck is written straight
		/// away. Labels refresh either way so the confirmation text stays current.
		/// </summary>
		private void OnSavePresentationCommand()
		{
			if (!IsSavePresentationAvailable)
				return;

			if (IsNew)
				OpenSaveDialog(true, false, false);
			else
				SaveToDB();

			RefreshLabels();
		}

		/// <summary>
		/// A new save-control instance is created for each opening, so no state carries over from a
		/// previous dialog.
		/// </summary>
		private void OpenSaveDialog(bool showProperties, bool showDontSaveOption = false, bool showCancel = false)
		{
			SavePresentationVM = new VMSavePresentationControl(this, _messageService, _metadata, showProperties, showDontSaveOption, true);
			IsSavePresentationOpen = true;
		}

		/// <summary>
		/// The task completes when the save dialog calls back through SaveAndTakeActionIfPending or
		/// Cancel.
		/// </summary>
		private async Task<bool> OpenSaveDialogModal(bool showProperties, bool showDontSaveOption = false, bool showCancel = true)
		{
			_modalSaveTCS = new TaskCompletionSource<bool>();
			OpenSaveDialog(showProperties, showDontSaveOption, showCancel);
			bool result = await _modalSaveTCS.Task;
			// The field is cleared once the result arrives, so later dialog callbacks do not
			// complete an old task.
			_modalSaveTCS = null;
			return result;
		}

		/// <summary>
		/// Called from the save dialog. An empty name or a non-custom deck fails, and so does a
		/// duplicate name, which also shows an error. Each outcome completes a pending modal save
		/// once. A product without an id leaves the current product unchanged. A pending close
		/// finishes after a successful save.
		/// </summary>
		public bool SaveAndTakeActionIfPending(string presName, MProduct product, string language)
		{
			if (string.IsNullOrWhiteSpace(presName) || !Pres.IsCustom)
			{
				_modalSaveTCS?.SetResult(false);
				return false;
			}

			if (!CommonServiceLocator.ServiceLocator.Current.GetInstance<ICustomPresentationService>().IsCustomPresentationNameUnique(presName))
			{
				_windowProvider.ShowErrorMessage(_messageService.GetMessageText("PRESENTATION_NAME_UNIQUE", MessageCatalogConstants.MSG_CAT_CLM, "Custom Presentation name must be unique."), _parentWindow);
				_modalSaveTCS?.SetResult(false);
				return false;
			}

			IsSavePresentationOpen = false;
			Pres.Name = presName;
			if (!string.IsNullOrEmpty(product?.id))
			{
				// An empty product id leaves the deck's current product as it is.
				Pres.SetProduct(product);
			}
			Pres.Language_vod__c = language;
			SaveToDB();
			SetTitle(Pres);
			RefreshLabels();

			// A close waiting on this save is completed now that the save has succeeded.
			if (IsClosePending)
			{
				IsCloseConfirmed = true;
				IsClosePending = false;
				CloseIfConfirmed();
			}
			_modalSaveTCS?.SetResult(true);
			return true;
		}

		private void SaveToDB()
		{
			// The new and changed flags are cleared and the saved event published only when the
			// store reports success.
			if (CommonServiceLocator.ServiceLocator.Current.GetInstance<ICustomPresentationService>().SaveCustomPresentation(Pres, false, false))
			{
				IsNew = false;
				Pres.IsChanged = false;
				_eventAggregator.GetEvent<PresentationSavedEvent>().Publish(Pres.Id);
			}
		}

		/// <summary>
		/// The caller decides whether the close still goes ahead. The pending flag is cleared
		/// first, so CloseIfConfirmed can act right away.
		/// </summary>
		public void Cancel(bool isCloseConfirmed)
		{
			IsCloseConfirmed = isCloseConfirmed;
			IsSavePresentationOpen = false;
			IsClosePending = false;
			_modalSaveTCS?.SetResult(false);
			CloseIfConfirmed();
		}

		/// <summary>
		/// Closes only when a close was confirmed and no save is still pending.
		/// </summary>
		private void CloseIfConfirmed()
		{
			if (!IsClosePending && IsCloseConfirmed)
				CloseClmPlayer();
		}

		/// <summary>
		/// Labels are opened for the current deck's id, and the web view visibility is re-evaluated
		/// because the label dialog counts toward HideWebViewControl.
		/// </summary>
		public void ShowAddLabelsWindow()
		{
			AddLabelVM.OpenAddLabels(new List<string>() { Pres.Id });
			OnPropertyChanged(nameof(HideWebViewControl));
		}

		public void ShowMediaLibrary()
		{
			_windowProvider.BringToFront(AppWindowType.MediaLibrary, false);
		}

		/// <summary>
		/// Called by the send-presentation flow. It re-evaluates web view hiding and mirrors the
		/// open state into IsFullScreenPopupOpen.
		/// </summary>
		public void OnSendPresentationOpen(bool isOpen)
		{
			OnPropertyChanged(nameof(HideWebViewControl));
			IsFullScreenPopupOpen = isOpen;
		}

		/// <summary>
		/// After labels are added, the web view visibility is re-evaluated and the shown label text
		/// is rebuilt.
		/// </summary>
		public void OnAddLabelsComplete(AddLabelsCompletedEventParams eventParams)
		{
			OnPropertyChanged(nameof(HideWebViewControl));
			RefreshLabelsValues();
		}

		/// <summary>
		/// The label text goes to both the open save dialog, if any, and the properties field.
		/// </summary>
		private void RefreshLabelsValues()
		{
			string labels = GetAllSelectedLabels(Pres);
			if (SavePresentationVM != null)
				SavePresentationVM.LabelsValue = labels;

			MetaLabels = labels;
		}

		/// <summary>
		/// Duplicate names are collapsed before joining. For example, labels A, B and A give the
		/// two names A and B, separated by a comma and a space.
		/// </summary>
		private string GetAllSelectedLabels(LogicalPresentation presentation)
		{
			var labelUtils = CommonServiceLocator.ServiceLocator.Current.GetInstance<ILabelUtils>();
			var labelNames = new HashSet<string>();
			foreach (var label in labelUtils.GetPresentationLabels(presentation.Id, presentation.MobileId))
			{
				labelNames.Add(label.Name);
			}
			return string.Join(", ", labelNames);
		}

		/// <summary>
		/// Every field is reset and then loaded from the deck. HavePropertiesChanged is set back to
		/// false at the end, because loading the fields raises the change subscription.
		/// </summary>
		private void ShowPropertiesDialog()
		{
			IsShowingProperties = true;
			ResetPropertyMetadata();
			if (Pres != null)
			{
				if (!string.IsNullOrWhiteSpace(Pres.GetPrimaryProductId()))
					SelectedProduct = Products.FirstOrDefault(x => x.id == Pres.GetPrimaryProductId());
				else
					SelectedProduct = MProduct.ProductNone;

				SelectedLanguage = FindLanguageEntry(Pres.Language_vod__c);
				MetaDescription = Pres.Description;
				MetaKeywords = Pres.Keywords;
				MetaLabels = GetAllSelectedLabels(Pres);
				HavePropertiesChanged = false;
			}
		}

		/// <summary>
		/// Choosing None stores a null product. A null selection leaves the product untouched. The
		/// form is cleared whether or not values were stored.
		/// </summary>
		private void ClosePropertiesDialog(bool storeMetadata = false)
		{
			if (storeMetadata && Pres != null)
			{
				if (SelectedProduct != null)
				{
					Pres.SetProduct(SelectedProduct != MProduct.ProductNone ? SelectedProduct : null);
				}
				Pres.Language_vod__c = SelectedLanguage?.Value;
				Pres.Description = MetaDescription;
				Pres.Keywords = MetaKeywords;
				// An existing unsaved change is kept even when the dialog itself changed nothing.
				Pres.IsChanged = Pres.IsChanged || HavePropertiesChanged;
			}
			ResetPropertyMetadata();
			IsShowingProperties = false;
		}

		/// <summary>
		/// A blank value gives the None entry. Otherwise the first entry with a value that matches
		/// exactly or through the language helper is returned.
		/// </summary>
		private MPicklistEntry FindLanguageEntry(string languageValue)
		{
			if (string.IsNullOrWhiteSpace(languageValue))
				return MPicklistEntry.PicklistEntryNone;

			// Entries without a value are skipped. An exact match is tried alongside the helper
			// match. When nothing matches, the result is the None entry instead of null.
			return Languages.FirstOrDefault(x => !string.IsNullOrEmpty(x.Value)
				&& (x.Value == languageValue || LanguageCodeHelpers.DoesLanguagePicklistValueMatchUserLanguage(x.Value, languageValue)))
				?? MPicklistEntry.PicklistEntryNone;
		}

		/// <summary>
		/// Clears the form fields and the edit flag, so the next opening starts empty.
		/// </summary>
		private void ResetPropertyMetadata()
		{
			SelectedLanguage = null;
			SelectedProduct = null;
			MetaDescription = null;
			MetaKeywords = null;
			MetaLabels = null;
			HavePropertiesChanged = false;
		}

		/// <summary>
		/// The caption names the mode the toggle switches to, not the current one.
		/// </summary>
		private string GetWindowedToggleCaption()
		{
			if (IsSlideshowWindowed)
				return _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_USE_SLIDE_SHOW_VIEW, MessageCatalogConstants.MSG_CAT_CLM, "Use Slide Show View");

			return _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_USE_WINDOW_VIEW, MessageCatalogConstants.MSG_CAT_CLM, "Use Window View");
		}

		/// <summary>
		/// Flips windowed mode and reapplies present-mode chrome, which also publishes the new
		/// present state.
		/// </summary>
		private void OnWindowedToggle()
		{
			IsSlideshowWindowed = !IsSlideshowWindowed;
			UpdatePresentState(false);
		}

		/// <summary>
		/// Full screen reapplies present-mode chrome. Windowed mode instead restores the window to
		/// Normal.
		/// </summary>
		public void EnsureFullscreen(bool fullscreen)
		{
			IsSlideshowWindowed = !fullscreen;
			if (fullscreen)
			{
				UpdatePresentState(false);
				return;
			}
			updateWindowState(ViewState.Normal);
		}

		public double ThumbnailPaneWidth
		{
			get => _thumbnailPaneWidth;

			set
			{
				_thumbnailPaneWidth = value;
				// This ensures that the lastThumbailPaneWidth height won't be valid after closing the thumbnail
				if (_thumbnailPaneWidth > 0)
				{
					_lastThumbnailPaneWidth = _thumbnailPaneWidth;
				}

				OnPropertyChanged(nameof(ThumbnailPaneWidth));
				OnPropertyChanged(nameof(ThumbnailPaneMinWidth));
				OnPropertyChanged(nameof(ThumbnailPaneMaxWidth));
			}
		}

		/// <summary>
		/// A collapsed pane reports 0 so its width is not pushed back up. Otherwise the pane is
		/// held to at least 236, with ThumbnailPaneMaxWidth capping it at 375.
		/// </summary>
		public double ThumbnailPaneMinWidth
		{
			get
			{
				if (ThumbnailPaneWidth == 0) return 0;

				return 236;
			}
		}

		public static int SlideSorterMaxWidth
		{
			get
			{
				return 100000;
			}
		}

		public double ThumbnailPaneMaxWidth => 375;

		public bool IsPreviewPaneVisible
		{
			get => _isPreviewPaneVisible;

			set
			{
				_isPreviewPaneVisible = value;
				this.VMThumbnailPane.IsPreviewPaneVisible = _isPreviewPaneVisible;
				OnPropertyChanged(nameof(IsPreviewPaneVisible));
			}
		}

		public bool IsSlideTrayOpen
		{
			get => _isSlideTrayOpen;
			set => SetProperty(ref _isSlideTrayOpen, value);
		}

		public bool IsToolbarOpen
		{
			get => _isToolbarOpen;
			set => SetProperty(ref _isToolbarOpen, value);
		}

		public bool IsMouseOverToolBar
		{
			get => _isMouseOverToolBar;
			set => SetProperty(ref _isMouseOverToolBar, value);
		}

		public double ThumbnailPaneGridSplitterWidth
		{
			get => _thumbnailPaneGridSplitterWidth;

			set
			{
				// Any positive value snaps to 4 and anything else to 0.
				_thumbnailPaneGridSplitterWidth = value > 0 ? ConstantsClm.THUMBNAIL_PANE_GRIDSPLITTER_WIDTH : 0;
				OnPropertyChanged(nameof(ThumbnailPaneGridSplitterWidth));
			}
		}

		public double BottomNavBarHeight
		{
			get => _bottomNavBarHeight;

			set
			{
				_bottomNavBarHeight = value;
				OnPropertyChanged(nameof(BottomNavBarHeight));
			}
		}

		public double ShadowBorderThickness
		{
			get => _shadowBorderThickness;
			set
			{
				_shadowBorderThickness = value;
				OnPropertyChanged(nameof(ShadowBorderThickness));
			}
		}

		public double WindowTitleBarHeight
		{
			get => _windowTitleBarHeight;

			set
			{
				// Any positive value snaps to 32 and anything else to 0.
				_windowTitleBarHeight = value > 0 ? ConstantsClm.WINDOW_TITLEBAR_HEIGHT : 0;
				OnPropertyChanged(nameof(WindowTitleBarHeight));
			}
		}

		public bool IsHeaderVisible
		{
			get => _isHeaderVisible;
			set => SetProperty(ref _isHeaderVisible, value);
		}


		/// <summary>
		/// Each new deck rebuilds the localized labels, because the close confirmation text
		/// includes the deck name.
		/// </summary>
		public LogicalPresentation Pres
		{
			get => _Pres;
			set
			{
				_Pres = value;
				RefreshLabels();
				OnPropertyChanged(nameof(Pres));
			}
		}

		public bool IsBackBtnEnabled
		{
			get => false;
			set
			{
				_isBackBtnEnabled = value;
				OnPropertyChanged(nameof(IsBackBtnEnabled));
			}
		}

		public string Title
		{
			get => _title;

			set
			{
				_title = value;
				OnPropertyChanged(nameof(Title));
			}
		}

		public string SessionId { get; set; }
		public string ServerUrl { get; set; }

		/// <summary>
		/// Recorded by UpdateWindowStateEx only while the slideshow is windowed.
		/// </summary>
		private ViewState LastNormalOrWindowedViewState { get; set; }

		/// <summary>
		/// Must be set before the navigation popup opens, because the popup is attached to and
		/// positioned within this window.
		/// </summary>
		public TransparentWindow MoreActionTransparentWindow { get; set; } = null;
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


		public RelayCommand DeleteSlidesCommand { get; private set; }
		public RelayCommand CutSlidesCommand { get; private set; }
		public RelayCommand CopySlidesCommand { get; private set; }
		public RelayCommand PasteSlidesCommand { get; private set; }
		public RelayCommand SelectAllSlidesCommand { get; private set; }
		public RelayCommand CloseButtonCommand { get; private set; }
		public RelayCommand SaveAndCloseWindowCmd { get; private set; }
		public RelayCommand CloseWindowCmd { get; private set; }
		public RelayCommand CancelCloseCmd { get; private set; }

		public RelayCommand ShowAddLabelsWindowCommand { get; private set; }
		public RelayCommand ShowMediaLibraryCommand { get; private set; }
		public RelayCommand InviteAttendeeCommand { get; private set; }
		public RelayCommand EndRemoteClmCommand { get; private set; }

		/// <summary>
		/// Used to prepare decks and their sub-presentations. Both are copied into the content
		/// viewer when it is created and nulled in CleanUp.
		/// </summary>
		public Func<LogicalPresentation, LogicalPresentation> PrepPresFunction { get; set; }
		public Func<LogicalPresentation, IEnumerable<LogicalPresentation>> PrepSubPresFunction { get; set; }

		public IRemoteClmSession RemoteClmSession { get; private set; }

		/// <summary>
		/// Rebuilt by RefreshAttendeeList, with the host entry first and participants after it.
		/// </summary>
		public ObservableCollectionExtended<ParticipantInfo> AttendeeList { get; } = new ObservableCollectionExtended<ParticipantInfo>();

		public IPresentModeNavigationControls NaviControls => _presentModeNaviControls;

		public string UnavailableMediaText
		{
			get => _unavailableMediaText;

			set
			{
				_unavailableMediaText = value;
				OnPropertyChanged(nameof(UnavailableMediaText));
			}
		}

		public string UnavailableMediaText2
		{
			get => _unavailableMediaText2;

			set
			{
				_unavailableMediaText2 = value;
				OnPropertyChanged(nameof(UnavailableMediaText2));
			}
		}

		public bool IsMediaUnavailable
		{
			get => _isMediaUnavailable;

			set
			{
				_isMediaUnavailable = value;
				OnPropertyChanged(nameof(IsMediaUnavailable));
			}
		}

		/// <summary>
		/// Refresh visibility depends on the blur type, so it is raised together with the type.
		/// </summary>
		public BlurType MediaUnavailableType
		{
			get => _mediaUnavailableType;

			set
			{
				_mediaUnavailableType = value;
				OnPropertyChanged(nameof(MediaUnavailableType));
				OnPropertyChanged(nameof(IsRefreshPresentationVisible));
			}
		}

		public string RefreshPresentationButtonLabel
		{
			get => _refreshPresentationButtonLabel;
			set
			{
				_refreshPresentationButtonLabel = value;
				OnPropertyChanged(nameof(RefreshPresentationButtonLabel));
			}
		}

		/// <summary>
		/// Only the media-updated blur offers a refresh.
		/// </summary>
		public bool IsRefreshPresentationVisible => MediaUnavailableType == BlurType.MEDIA_HAS_BEEN_UPDATED;

		public bool IsSavePresentationAvailable
		{
			get => _isSavePresentationAvailable;
			set
			{
				_isSavePresentationAvailable = value;
				OnPropertyChanged(nameof(IsSavePresentationAvailable));
			}
		}

		public bool IsDuplicatePresentationAvailable
		{
			get => _isDuplicatePresentationAvailable;
			set
			{
				_isDuplicatePresentationAvailable = value;
				OnPropertyChanged(nameof(IsDuplicatePresentationAvailable));
			}
		}

		public bool IsRenamePresentationAvailable
		{
			get => _isRenamePresentationAvailable;
			set
			{
				_isRenamePresentationAvailable = value;
				OnPropertyChanged(nameof(IsRenamePresentationAvailable));
			}
		}

		public bool IsDeletePresentationAvailable
		{
			get => _isDeletePresentationAvailable;
			set
			{
				_isDeletePresentationAvailable = value;
				OnPropertyChanged(nameof(IsDeletePresentationAvailable));
			}
		}

		public bool IsPropertiesAvailable
		{
			get => _IsPropertiesAvailable;
			set
			{
				_IsPropertiesAvailable = value;
				OnPropertyChanged(nameof(IsPropertiesAvailable));
			}
		}
		public bool IsPropertiesReadOnly
		{
			get => _IsPropertiesReadOnly;
			set
			{
				_IsPropertiesReadOnly = value;
				OnPropertyChanged(nameof(IsPropertiesReadOnly));
			}
		}

		public bool IsNewPresentationButtonVisible
		{
			get => _isNewPresentationButtonVisible;
			set => SetProperty(ref _isNewPresentationButtonVisible, value);
		}

		public bool IsEditMenuVisible
		{
			get => _isEditMenuVisible;
			set => SetProperty(ref _isEditMenuVisible, value);
		}

		public bool IsSavePresentationVisible
		{
			get => isSavePresentationVisible;
			set => SetProperty(ref isSavePresentationVisible, value);
		}

		public bool IsDuplicatePresentationVisible
		{
			get => isDuplicatePresentationVisible;
			set => SetProperty(ref isDuplicatePresentationVisible, value);
		}

		public bool IsRenamePresentationVisible
		{
			get => isRenamePresentationVisible;
			set => SetProperty(ref isRenamePresentationVisible, value);
		}

		public bool IsLabelsEnabled
		{
			get
			{
				var labelUtils = CommonServiceLocator.ServiceLocator.Current.GetInstance<ILabelUtils>();
				return labelUtils.IsLabelsEnabled;
			}
		}

		public string FileMenuHeaderLabel
		{
			get
			{
				return _messageService.GetMessageText(MessageCatalogConstants.MSG_FILE_CLM, MessageCatalogConstants.MSG_CAT_CLM, "File");
			}
		}
		public Object EditMenuHeaderLabel
		{
			get
			{
				return _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_EDIT, MessageCatalogConstants.MSG_CAT_COMMON, "Edit");
			}
		}

		public string NewPresentationLabel
		{
			get
			{
				return _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_NEW_PRESENTATION, MessageCatalogConstants.MSG_CAT_CLM, "New Presentation");
			}
		}

		public string SavePresentationLabel
		{
			get
			{
				return _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_SAVE, MessageCatalogConstants.MSG_CAT_COMMON, "Save");
			}
		}

		public string DuplicatePresentationLabel
		{
			get
			{
				return _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_DUPLICATE_PRESENTATION, MessageCatalogConstants.MSG_CAT_CLM, "Duplicate");
			}
		}

		public string RenamePresentationLabel
		{
			get
			{
				return _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_RENAME_PRESENTATION, MessageCatalogConstants.MSG_CAT_CLM, "Rename");
			}
		}

		public string DeletePresentationLabel
		{
			get
			{
				return _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_DELETE, MessageCatalogConstants.MSG_CAT_CLM, "Delete Presentation");
			}
		}


		public string PropertiesLabel
		{
			get
			{
				return _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_PROPERTIES, MessageCatalogConstants.MSG_CAT_CLM, "Properties");
			}
		}

		public string ProductLabel
		{
			get
			{
				var clmConfigService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IClmConfigService>();
				return clmConfigService.ProductLabel;
			}
		}

		public string LanguageLabel
		{
			get
			{
				var clmConfigService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IClmConfigService>();
				return clmConfigService.LanguageLabel;
			}
		}

		public string DescriptionLabel
		{
			get
			{
				var clmConfigService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IClmConfigService>();
				return clmConfigService.DescriptionLabel;
			}
		}

		public string KeywordsLabel
		{
			get
			{
				var clmConfigService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IClmConfigService>();
				return clmConfigService.KeywordsLabel;
			}
		}

		public string LabelsLabel
		{
			get
			{
				return _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_LABELS, MessageCatalogConstants.MSG_CAT_CLM, "Labels");
			}
		}

		public string CloseLabel
		{
			get
			{
				return _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_CLOSE, MessageCatalogConstants.MSG_CAT_COMMON, "Close");
			}
		}

		public string ShareLabel
		{
			get
			{
				return _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_SHARE, MessageCatalogConstants.MSG_CAT_COMMON, "Share");
			}
		}

		public string EndLabel
		{
			get
			{
				return _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_END_BUTTON, MessageCatalogConstants.MSG_CAT_CLM, "End");
			}
		}

		public bool IsFullScreenPopupOpen
		{
			get => _isFullScreenPopupOpen;
			set
			{
				_isFullScreenPopupOpen = value;
				OnPropertyChanged(nameof(IsFullScreenPopupOpen));
			}
		}

		/// <summary>
		/// True while any dialog that covers the content is open. SendPresentationVM and AddLabelVM
		/// are read directly, so SendPresentationVM must be set.
		/// </summary>
		public bool HideWebViewControl => IsSavePresentationOpen || IsCloseConfirmationOpen || IsShowingProperties || SendPresentationVM.IsAccountSelectorOpen || SendPresentationVM.IsSharePresentationOpen || SendPresentationVM.IsQRCodeOpen || AddLabelVM.IsAddLabelsOpen;

		/// <summary>
		/// Each dialog setter copies its value into IsFullScreenPopupOpen, so that flag follows
		/// whichever dialog changed last.
		/// </summary>
		public bool IsSavePresentationOpen
		{
			get => _isSavePresentationOpen;
			set
			{
				_isSavePresentationOpen = value;
				OnPropertyChanged(nameof(IsSavePresentationOpen));
				OnPropertyChanged(nameof(HideWebViewControl));
				IsFullScreenPopupOpen = value;
			}
		}

		public VMSavePresentationControl SavePresentationVM
		{
			get => _SavePresentationVM;
			private set
			{
				_SavePresentationVM = value;
				OnPropertyChanged(nameof(SavePresentationVM));
			}
		}

		public bool IsCloseConfirmationOpen
		{
			get => _IsCloseConfirmationOpen;
			set
			{
				_IsCloseConfirmationOpen = value;
				OnPropertyChanged(nameof(IsCloseConfirmationOpen));
				OnPropertyChanged(nameof(HideWebViewControl));
				IsFullScreenPopupOpen = value;
			}
		}

		public bool IsClosePending
		{
			get => _IsClosePending;
			set
			{
				_IsClosePending = value;
				OnPropertyChanged(nameof(IsClosePending));
			}
		}

		public bool IsShowingProperties
		{
			get => _IsShowingProperties;
			set
			{
				_IsShowingProperties = value;
				OnPropertyChanged(nameof(IsShowingProperties));
				OnPropertyChanged(nameof(HideWebViewControl));
				IsFullScreenPopupOpen = value;

			}
		}

		public bool IsCloseConfirmed
		{
			get => _IsCloseConfirmed;
			set
			{
				_IsCloseConfirmed = value;
				OnPropertyChanged(nameof(IsCloseConfirmed));
			}
		}

		public string CloseConfirmationTitle
		{
			get => _CloseConfirmationTitle;
			set
			{
				_CloseConfirmationTitle = value;
				OnPropertyChanged(nameof(CloseConfirmationTitle));
			}
		}
		public string CloseConfirmationMessage
		{
			get => _CloseConfirmationMessage;
			set
			{
				_CloseConfirmationMessage = value;
				OnPropertyChanged(nameof(CloseConfirmationMessage));
			}
		}
		public string SaveLabel
		{
			get => _SaveLabel;
			set
			{
				_SaveLabel = value;
				OnPropertyChanged(nameof(SaveLabel));
			}
		}
		public string DoneLabel
		{
			get => _DoneLabel;
			set
			{
				_DoneLabel = value;
				OnPropertyChanged(nameof(DoneLabel));
			}
		}
		public string CancelLabel
		{
			get => _CancelLabel;
			set
			{
				_CancelLabel = value;
				OnPropertyChanged(nameof(CancelLabel));
			}
		}

		public string InviteLabel
		{
			get => _inviteLabel;
			set
			{
				_inviteLabel = value;
				OnPropertyChanged(nameof(InviteLabel));
			}
		}

		public string DontSaveLabel
		{
			get => _DontSaveLabel;
			set
			{
				_DontSaveLabel = value;
				OnPropertyChanged(nameof(DontSaveLabel));
			}
		}

		public string MetaDescription
		{
			get => _MetaDescription;
			set
			{
				_MetaDescription = value;
				OnPropertyChanged(nameof(MetaDescription));
			}
		}
		public string MetaKeywords
		{
			get => _MetaKeywords;
			set
			{
				_MetaKeywords = value;
				OnPropertyChanged(nameof(MetaKeywords));
			}
		}
		public string MetaLabels
		{
			get => _MetaLabels;
			set
			{
				_MetaLabels = value;
				OnPropertyChanged(nameof(MetaLabels));
			}
		}

		public string ConnectionLostLabel
		{
			get => _ConnectionLostLabel;
			set
			{
				_ConnectionLostLabel = value;
				OnPropertyChanged(nameof(ConnectionLostLabel));
			}
		}

		public string SharingContentLabel
		{
			get => _SharingContentLabel;
			set
			{
				_SharingContentLabel = value;
				OnPropertyChanged(nameof(SharingContentLabel));
			}
		}

		public string PresName => Pres?.Name;
		public string ProductId => Pres?.GetPrimaryProductId();
		public string Language => Pres?.Language_vod__c;
		public string AllSelectedLabels => GetAllSelectedLabels(Pres);
		/// <summary>
		/// Set by init from the store and cleared by SaveToDB on success. The IsNew subscription in
		/// init recomputes the menus when it changes.
		/// </summary>
		public bool IsNew
		{
			get => _isNew;
			private set
			{
				_isNew = value;

				OnPropertyChanged(nameof(IsNew));
			}
		}

		public MProduct SelectedProduct
		{
			get => _SelectedProduct;
			set
			{
				// The IsSelected flags are kept in step so that only the current entry shows as
				// selected.
				if (_SelectedProduct != null)
				{
					_SelectedProduct.IsSelected = false;
				}
				_SelectedProduct = value;
				if (_SelectedProduct != null)
				{
					_SelectedProduct.IsSelected = true;
				}
				OnPropertyChanged(nameof(SelectedProduct));
			}
		}
		public MPicklistEntry SelectedLanguage
		{
			get => _SelectedLanguage;
			set
			{
				if (_SelectedLanguage != null)
				{
					_SelectedLanguage.IsSelected = false;
				}
				_SelectedLanguage = value;
				if (_SelectedLanguage != null)
				{
					_SelectedLanguage.IsSelected = true;
				}
				OnPropertyChanged(nameof(SelectedLanguage));
				OnPropertyChanged(nameof(SelectedLanguageLabel));
			}
		}
		/// <summary>
		/// The None entry and a null selection both give an empty label.
		/// </summary>
		public string SelectedLanguageLabel
		{
			get
			{
				if (SelectedLanguage == null || SelectedLanguage == MPicklistEntry.PicklistEntryNone)
				{
					return string.Empty;
				}
				return SelectedLanguage.Label;
			}
		}

		/// <summary>
		/// Set by the reactive subscription when the property fields change, and reset when the
		/// dialog opens or is cleared.
		/// </summary>
		private bool HavePropertiesChanged { get; set; }
		/// <summary>
		/// True only for a custom deck with unsaved changes that can currently be saved.
		/// </summary>
		public bool HasChanges => Pres != null && Pres.IsCustom && Pres.IsChanged && IsSavePresentationAvailable;


		public VmSlideNotes VmSlideNotes
		{
			get => _vmSlideNotes;
			set => SetProperty(ref _vmSlideNotes, value);
		}

		public bool HasSlideNotes
		{
			get => _hasSlideNotes;
			set
			{
				_hasSlideNotes = value;
				OnPropertyChanged(nameof(HasSlideNotes));
				OnPropertyChanged(nameof(CanShowSlideNotes));
			}
		}

		public bool CanShowSlideNotes => false;


		public SharePresInZoomDelegate SharePresInZoom { get; set; }

		/// <summary>
		/// Created on first access and reused. AddLabelVM is built on top of it.
		/// </summary>
		public CreateLabelVM CreateLabelVM
		{
			get
			{
				if (_createLabelVm == null)
				{
					_createLabelVm = new CreateLabelVM(_messageService, CommonServiceLocator.ServiceLocator.Current.GetInstance<ILabelUtils>(), _eventAggregator);
				}

				return _createLabelVm;
			}
		}

		public AddLabelVM AddLabelVM
		{
			get
			{
				if (_addLabelVm == null)
				{
					_addLabelVm = new AddLabelVM(_messageService, CreateLabelVM, _eventAggregator);
				}

				return _addLabelVm;
			}
		}

		/// <summary>
		/// Both send properties dereference _Pres, so they must not be read while no deck is set.
		/// </summary>
		public bool IsSendPresentationButtonVisible => _Pres.IsSendPresentationEnabled && !IsSlideshowWindowed;

		public bool IsSendPresentationButtonEnabled => _Pres.IsSendPresentationEnabled && _Pres.ExistingPresentationSlides.Any();


		public ISendPresentationVM SendPresentationVM
		{
			get => _sendPresentationVM;
			set => SetProperty(ref _sendPresentationVM, value);
		}

		/// <summary>
		/// The setting is read again on every access, so a change takes effect the next time the
		/// tray opens or closes.
		/// </summary>
		private bool isClmNavBarHideContent => Utils.SettingsManager.GetBooleanSetting("clm_nav_bar_hide_content__v", "tortenex_settings__v", false);

		public bool IsMaximizeButtonEnabled
		{
			get => isMaximizeButtonEnabled;
			set => SetProperty(ref isMaximizeButtonEnabled, value);
		}

		public bool IsChangingSize { get; private set; }

		public BorderStyles BorderStyle
		{
			get => _borderStyle;
			set => SetProperty(ref _borderStyle, value);
		}

		public bool IsLocationChanged
		{
			get => _isLocationChanged;
			set => SetProperty(ref _isLocationChanged, value);
		}

		public RemoteClmPlayerPage RemoteClmPlayerPage
		{
			get => _remoteClmPlayerPage;
			set => SetProperty(ref _remoteClmPlayerPage, value);
		}

		public INavigationActionTarget NavigationActionTarget => this;

		public bool IsPresenting => true;

		public SharingInEngageStatus SharingThisPresStatus
		{
			get => _sharingThisPresStatus;
			set => SetProperty(ref _sharingThisPresStatus, value);
		}

		/// <summary>
		/// Passes the status so UpdateEngageSharingStatus can pick Sharing, NotSharing or
		/// SharingPaused.
		/// </summary>
		private void OnZoomSharingStatusChanged(ZoomSharingStatusChangedArguments zoomSharingStatus)
		{
			UpdateEngageSharingStatus(zoomSharingStatus);
		}

		/// <summary>
		/// Sharing status applies only when the shared window is this player's window. Without a
		/// Zoom status argument, sharing is assumed. Zoom statuses other than those listed leave
		/// the status as NotSharing.
		/// </summary>
		private void UpdateEngageSharingStatus(ZoomSharingStatusChangedArguments zoomSharingStatus = null)
		{
			var sharingStatus = SharingInEngageStatus.NotSharing;
			if (IsSharingThisPresScreen)
			{
				if (zoomSharingStatus != null)
				{
					switch (zoomSharingStatus.Status)
					{
						case ZOOM_SDK_WRAP.SharingStatus.Sharing_Self_Send_Begin:
						case ZOOM_SDK_WRAP.SharingStatus.Sharing_Resume:
							sharingStatus = SharingInEngageStatus.Sharing;
							break;
						case ZOOM_SDK_WRAP.SharingStatus.Sharing_Self_Send_End:
							sharingStatus = SharingInEngageStatus.NotSharing;
							break;
						case ZOOM_SDK_WRAP.SharingStatus.Sharing_Pause:
							sharingStatus = SharingInEngageStatus.SharingPaused;
							break;
					}
				}
				else
				{
					// Don't know the current status yet, so assume sharing
					sharingStatus = SharingInEngageStatus.Sharing;
				}
			}
			SharingThisPresStatus = sharingStatus;
		}

		/// <summary>
		/// Keyboard focus goes to the window content, and nothing happens when there is no window
		/// or content.
		/// </summary>
		public void EnsureFocus() => ParentWindow?.Content?.Focus(FocusState.Keyboard);

		public void ShowError(string title, string message, string okButton, DialogSize dialogSize = DialogSize.Standard)
		{
			_windowProvider.ShowUserPromptWindowDeprecated(new UserPromptInfo(title, message, okButton), ParentWindow, dialogSize);
		}

		/// <summary>
		/// The cancel label is passed before the OK label, and the OK button produces Primary, so
		/// true means the user accepted.
		/// </summary>
		public async Task<bool> ShowPrompt(string title, string message, string okButton, string cancelButton, DialogSize dialogSize = DialogSize.Standard)
		{
			var result = await _windowProvider.ShowUserPromptWindowDeprecated(new UserPromptInfo(title, message, cancelButton, okButton), ParentWindow, dialogSize);
			return result == ContentDialogResult.Primary;
		}

		public event EventHandler SendPresentationParentContainer_UserTriggeredClosingEvent;

		public INotificationService NotificationService { get; private set; }

		/// <summary>
		/// Existing participants are announced once, when the service is first supplied.
		/// </summary>
		public void InitNotificationService(INotificationService notificationService)
		{
			NotificationService = notificationService;
			InitParticipantNotification();
		}

		/// <summary>
		/// Guards RefreshAttendeeList, which can be reached both from UI-thread notifications and
		/// from direct calls.
		/// </summary>
		private readonly object _lock = new object();
		/// <summary>
		/// Both flags start true. _hasInternet tracks the last seen connectivity, and
		/// _sessionActive blocks ResetInactivityTimer while offline or while the prompt is counting
		/// down.
		/// </summary>
		private bool _hasInternet = true;
		private bool _sessionActive = true;
		/// <summary>
		/// 5 * 60 * 1000 = 300000 ms.
		/// </summary>
		private const int DefaultInactivityTimeout = 5 * 60 * 1000; // default inactivity timeout is 5 minutes
		private const int PromptInterval = 1000; // 1 second
		private const int PromptDurationInSeconds = 1 * 60; // 1 minute
		/// <summary>
		/// Seconds left in the current prompt. It counts down from 60 and is restored only by
		/// UserConfirmedToKeepSession.
		/// </summary>
		private int _countdown = PromptDurationInSeconds;
		/// <summary>
		/// Both timers are created together. The inactivity timer runs for the configured timeout,
		/// and the prompt timer ticks once per second while the prompt is shown.
		/// </summary>
		private System.Timers.Timer _inactivityTimer;
		private System.Timers.Timer _promptTimer;
		private bool _isParticipantNotificationLoaded;
		private bool _isPresenterConnected;
		private RemoteClmStatusIndicator _remoteClmStatusIndicator;
		private bool _isShowingModalOrPrompt;
		/// <summary>
		/// The text element inside the open inactivity prompt, kept so the per-second countdown can
		/// update it.
		/// </summary>
		private TextBlock _textBlock;

		/// <summary>
		/// Runs only once per instance. Participants already in the session when the notification
		/// service arrives get a join notification; the host entry does not get one.
		/// </summary>
		private void InitParticipantNotification()
		{
			if (_isParticipantNotificationLoaded) return;

			RefreshAttendeeList();
			// No need to show a notification for the host who is the one creating this presentation
			foreach (var attendee in AttendeeList.Where(x => x.Role == ParticipantRole.Participant).ToList())
			{
				HandleParticipantNotification(attendee.DisplayName, isJoining: true);
			}

			_isParticipantNotificationLoaded = true;
		}

		public void RefreshAttendeeList()
		{
			// The lock serialises rebuilds that can come from participant notifications and direct
			// calls. The host entry is always first, and participants follow, sorted by first name
			// and then last name.
			lock (_lock)
			{
				var participants = RemoteClmSession?.Participants;
				if (participants == null) return;

				//add host who is the person creating this presentation
				string hostMe = _messageService.GetMessageText(MessageCatalogConstants.MSG_HOST_ME_ENGAGE, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "(Host, me)");
				var userInfoSettings = CommonServiceLocator.ServiceLocator.Current.GetInstance<IUserInfoProvider>()?.Settings;
				// The host entry uses the signed-in user's id and names with the localized "(Host,
				// me)" text, and may have null fields if no user settings are found.
				var host = new ParticipantInfo(userInfoSettings?.Id, userInfoSettings?.FirstName, userInfoSettings?.LastName, ParticipantRole.Host, hostMe);

				var attendees = participants.OrderBy(x => x.firstName).ThenBy(x => x.lastName).Select(p => new ParticipantInfo(p)).ToList();

				AttendeeList.Clear();
				AttendeeList.Add(host);
				AttendeeList.AddRange(attendees);

				// The collection itself also raises its own change events. This extra notification
				// refreshes bindings to the property.
				RaisePropertyChanged(nameof(AttendeeList));
			}
		}

		/// <summary>
		/// Join and leave events from the session go through the same notification path with the
		/// join flag set accordingly.
		/// </summary>
		public void OnRemoteClmParticipantJoined(object sender, IRemoteClmParticipant participant)
		{
			HandleParticipantNotification(participant, isJoining: true);
		}

		public void OnRemoteClmParticipantLeft(object sender, IRemoteClmParticipant participant)
		{
			HandleParticipantNotification(participant, isJoining: false);
		}

		/// <summary>
		/// The display name is the first and last name joined by one space. For example, "First"
		/// and "Last" give "First Last".
		/// </summary>
		private void HandleParticipantNotification(IRemoteClmParticipant participant, bool isJoining)
		{
			var participantName = participant.firstName + " " + participant.lastName;
			HandleParticipantNotification(participantName, isJoining);
		}

		/// <summary>
		/// Notifications are dropped if the service has not been set yet or the window has gone.
		/// The list is rebuilt on the UI thread after each notification.
		/// </summary>
		private void HandleParticipantNotification(string participantName, bool isJoining)
		{
			if (NotificationService == null || ParentWindow == null)
			{
				return;
			}

			// The notification type is chosen by the join flag, and both types take the
			// participant name and the message service.
			INotificationData result = isJoining ? new ParticipantJoinNotification(participantName, _messageService) : new ParticipantLeaveNotification(participantName, _messageService);

			ParentWindow.RunOnUI(() =>
			{
				NotificationService.AddNotification(result);
				RefreshAttendeeList();
			});
		}

		/// <summary>
		/// The share wraps the stored share properties with a true flag and passes this instance as
		/// the caller. ShareProperties must be set.
		/// </summary>
		public async void InviteAttendee()
		{
			await SendPresentationVM.Share(new MelneDor.Common.Applications.Services.RemoteClmShareProperties(ShareProperties, true), this);
		}

		private void EndRemoteClm()
		{
			CloseClmPlayer();
		}

		/// <summary>
		/// The "Go Back" button is passed before "End", and only End returns Primary, so true means
		/// the user chose to end the session.
		/// </summary>
		private async Task<bool> PromptEndRemoteClm()
		{
			var opResult = await _windowProvider.ShowUserPromptWindowDeprecated(new UserPromptInfo(
				_messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_END_SESSION_TITLE, MessageCatalogConstants.MSG_CAT_CLM, "End Session"), _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_END_SESSION_BODY, MessageCatalogConstants.MSG_CAT_CLM, "Do you want to stop sharing your screen with all attendees?"),
				_messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_GO_BACK, MessageCatalogConstants.MSG_CAT_COMMON, "Go Back"), _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_END_BUTTON, MessageCatalogConstants.MSG_CAT_CLM, "End")), _parentWindow);

			return opResult == ContentDialogResult.Primary;
		}

		/// <summary>
		/// Ending call mode closes without asking but still closes the remote session.
		/// </summary>
		private void OnCallModeEnded(CallModeStatus obj)
		{
			CloseClmPlayer(false);
		}

		public void OnShareFinished(bool isCancelled, ShortLinkResult shortLinkResult)
		{
			if (!isCancelled)
			{
				if (shortLinkResult?.Status == ShortLinkStatus.Success && shortLinkResult.IsSentMessageUploaded)
				{
					var remoteClmSession = shortLinkResult.RemoteClmSession;
					if (remoteClmSession != null)
					{
						var openResult = remoteClmSession.IsOpen;
					}
				}
			}
		}

		/// <summary>
		/// Handles changes in network connectivity. It acts only when internet availability
		/// actually flips, since repeated events with the same result are ignored. Losing the
		/// connection pauses both inactivity timers and hides the end-session prompt. Regaining it
		/// restarts only the inactivity timer, and the countdown value is left as it was.
		/// </summary>
		private async void NetworkInformation_NetworkStatusChanged(object sender)
		{
			var internet = CheckInternetConnection();
			if (internet == _hasInternet)
			{
				return;
			}

			_hasInternet = internet;
			if (_hasInternet)
			{
				_sessionActive = true;
				_inactivityTimer.Start();
				_promptTimer.Stop();
			}
			else
			{
				_sessionActive = false;
				_inactivityTimer.Stop();
				_promptTimer.Stop();
				_windowProvider.Hide(AppWindowType.EndSessionPrompt); //hide popup if internet gone
			}

			// The status bar is shown in both cases. It reports NoInternetConnection while offline
			// and Connected again after reconnecting.
			var status = _hasInternet ? RemoteClmStatus.Connected : RemoteClmStatus.NoInternetConnection;
			// The status change is applied on the UI thread because it updates bound properties
			// and toolbar state.
			await _parentWindow.RunOnUIAsync(() =>
			{
				UpdateRemoteClmStatus(true, status);
			});
		}

		/// <summary>
		/// Together with the Connected status, this decides whether slide actions are allowed.
		/// </summary>
		public bool IsPresenterConnected
		{
			get => _isPresenterConnected;
			set => SetProperty(ref _isPresenterConnected, value);
		}

		/// <summary>
		/// Only a profile with full internet access counts. A missing profile, or local-only or
		/// captive access, counts as offline.
		/// </summary>
		private bool CheckInternetConnection()
		{
			var internet = NetworkInformation.GetInternetConnectionProfile();
			return (internet != null) && (internet.GetNetworkConnectivityLevel() == NetworkConnectivityLevel.InternetAccess);
		}

		private void UpdateRemoteClmStatus(bool showNotificationBar, RemoteClmStatus status)
		{
			// An identical status and notification-bar flag are skipped. This avoids replacing the
			// indicator object and refreshing the toolbar when nothing changed.
			if (RemoteClmStatusIndicator?.Status == status && RemoteClmStatusIndicator?.ShouldShowNotificationBar == showNotificationBar)
			{
				return;
			}

			// A new indicator instance is assigned instead of mutating the existing one, so that
			// the reference comparison in the setter raises the change notification.
			RemoteClmStatusIndicator = new RemoteClmStatusIndicator
			{
				ShouldShowNotificationBar = showNotificationBar,
				Status = status
			};
			UpdateToolBarButtons();
		}

		/// <summary>
		/// Stores the new value and immediately recomputes the toolbar buttons that depend on it.
		/// </summary>
		private void OnPresenterConnected(bool isPresenterConnected)
		{
			IsPresenterConnected = isPresenterConnected;
			UpdateToolBarButtons();
		}

		/// <summary>
		/// Only the open transition sets a status. A session reported as closed leaves the
		/// indicator unchanged.
		/// </summary>
		private void UpdateRemoteClmStatus(bool isOpen)
		{
			if (isOpen)
			{
				UpdateRemoteClmStatus(true, RemoteClmStatus.Connected);
			}
		}

		public RemoteClmStatusIndicator RemoteClmStatusIndicator
		{
			get => _remoteClmStatusIndicator;
			set
			{
				if (_remoteClmStatusIndicator != value)
				{
					_remoteClmStatusIndicator = value;
					OnPropertyChanged(nameof(RemoteClmStatusIndicator));
				}
			}
		}

		public bool IsShowingModalOrPrompt
		{
			get => _isShowingModalOrPrompt;
			// Set from inside the assembly only.
			internal set => SetProperty(ref _isShowingModalOrPrompt, value);
		}

		/// <summary>
		/// Only the inactivity timer starts here. The one-second prompt timer waits until
		/// HandleInactivityTimeout starts it.
		/// </summary>
		private void InitializeRemoteClmInactivityTimers()
		{
			var timeout = GetRemoteClmInactivityTimeout();
			_inactivityTimer = new System.Timers.Timer(timeout);
			_inactivityTimer.Elapsed += InactivityTimer_Elapsed;
			_promptTimer = new System.Timers.Timer(PromptInterval);
			_promptTimer.Elapsed += PromptTimer_Elapsed;
			_inactivityTimer.Start();
		}

		/// <summary>
		/// Stopping and starting restarts the full interval. For example, with the default 300000
		/// ms, each call gives another five minutes. The call does nothing while the session is
		/// inactive or after the timers have been cleared.
		/// </summary>
		public void ResetInactivityTimer()
		{
			if (!_sessionActive)
			{
				return;
			}

			_inactivityTimer?.Stop();
			_inactivityTimer?.Start();
		}

		/// <summary>
		/// System.Timers.Timer raises Elapsed on a thread-pool thread, so only field updates happen
		/// here and the prompt is posted to the UI. While offline the timer keeps running but the
		/// tick is ignored.
		/// </summary>
		private void InactivityTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			if (!_hasInternet)
			{
				return; //can't be inactive if there is no connection
			}

			// The timer is stopped and the session marked inactive before the prompt is shown.
			// Because _sessionActive is false, ResetInactivityTimer does nothing while the
			// countdown runs, so user input cannot restart the timer underneath the prompt.
			_inactivityTimer.Stop();
			_sessionActive = false;
			HandleInactivityTimeout();
		}

		/// <summary>
		/// While offline the tick returns before decrementing, so the countdown does not move. The
		/// network handler also stops this timer when the connection drops.
		/// </summary>
		private void PromptTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			if (!_hasInternet)
			{
				return; //can't be inactive if there is no connection
			}

			// This runs once per PromptInterval (1 s) and starts from PromptDurationInSeconds
			// (60). That gives about 60 ticks of updated text before the session ends, unless
			// UserConfirmedToKeepSession resets the count first.
			if (_countdown > 0)
			{
				_countdown--;
				_parentWindow.RunOnUIAsync(() =>
				{
					UpdateInactivityPromptMessage();
				});
			}
			else
			{
				_promptTimer.Stop();
				_windowProvider.Hide(AppWindowType.EndSessionPrompt);
				// The prompt window is hidden first, then the session ends about half a second
				// later on the UI thread. This timer fires on a thread-pool thread, so the UI work
				// has to be posted through the parent window.
				Task.Delay(500).ContinueWith(_ =>
				{
					return _parentWindow.RunOnUIAsync(EndSession);
				});
			}
		}

		/// <summary>
		/// The status changes and the countdown timer starts on the UI thread before the prompt
		/// is awaited, so the countdown runs while the prompt is shown.
		/// </summary>
		public async void HandleInactivityTimeout()
		{
			await _parentWindow.RunOnUIAsync(async () =>
			{
				UpdateRemoteClmStatus(false, RemoteClmStatus.InactivityTimeout);
				_promptTimer?.Start();
				await ShowClmSessionInactivityPrompt();
			});
		}

		/// <summary>
		/// The status goes back to Connected with the notification bar hidden. The prompt timer
		/// stops, and inactivity tracking restarts from the full timeout.
		/// </summary>
		public void UserConfirmedToKeepSession()
		{
			UpdateRemoteClmStatus(false, RemoteClmStatus.Connected);
			// Restores the full 60-second countdown for the next inactivity prompt.
			_countdown = PromptDurationInSeconds;
			_promptTimer.Stop();
			_sessionActive = true;
			_inactivityTimer.Start();
		}

		/// <summary>
		/// Closes without asking the user. The close still closes the remote session and clears the
		/// timers.
		/// </summary>
		private void EndSession()
		{
			CloseClmPlayer(false);
		}

		/// <summary>
		/// The text shows the countdown value at the moment the prompt opens, and later ticks
		/// rewrite it through _textBlock.
		/// </summary>
		private async Task ShowClmSessionInactivityPrompt()
		{
			string title = _messageService.GetMessageText(MessageCatalogConstants.MSG_REMOTE_CLM_SESSION_INACTIVITY_MODAL_HEADER, MessageCatalogConstants.MSG_CAT_CLM, "Session Inactivity");
			var details = _messageService.GetMessageText(MessageCatalogConstants.MSG_REMOTE_CLM_SESSION_INACTIVITY_MODAL_DETAIL, MessageCatalogConstants.MSG_CAT_CLM, "Your session will end in {0} seconds.");
			details = string.Format(details, _countdown);

			string keepSession = _messageService.GetMessageText(MessageCatalogConstants.MSG_KEEP_SHARING, MessageCatalogConstants.MSG_CAT_CLM, "Keep Sharing");
			string endSession = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_END_BUTTON, MessageCatalogConstants.MSG_CAT_CLM, "End");
			var userPromptInfo = new UserPromptInfo(title, null, keepSession, endSession)
			{
				IsPrimaryButtonRed = true
			};
			_textBlock = new TextBlock { Text = details };
			userPromptInfo.CustomContent = _textBlock;

			var result = await _windowProvider.ShowUserPromptWindowDeprecated(userPromptInfo, _parentWindow, DialogSize.Standard);

			// The primary button is labelled "End" and shown red, so Primary ends the session.
			// None is the result of the "Keep Sharing" button and resets the countdown.
			if (result == ContentDialogResult.Primary)
			{
				EndSession();
			}
			else if (result == ContentDialogResult.None)
			{
				UserConfirmedToKeepSession();
			}
		}

		private void UpdateInactivityPromptMessage()
		{
			var details = _messageService.GetMessageText(MessageCatalogConstants.MSG_REMOTE_CLM_SESSION_INACTIVITY_MODAL_DETAIL, MessageCatalogConstants.MSG_CAT_CLM, "Your session will end in {0} seconds.");
			details = string.Format(details, _countdown);
			// The text block shown inside the open prompt is updated directly each second.
			_textBlock.Text = details;
		}

		/// <summary>
		/// Both timers are disposed and nulled, so later null-conditional calls such as
		/// ResetInactivityTimer do nothing.
		/// </summary>
		public void ClearInactivityTimers()
		{
			_promptTimer?.Stop();
			_promptTimer?.Dispose();
			_promptTimer = null;
			_inactivityTimer?.Stop();
			_inactivityTimer?.Dispose();
			_inactivityTimer = null;
		}

		/// <summary>
		/// A positive integer from the debug option overrides the default. Missing, non-numeric,
		/// zero or negative values fall back to DefaultInactivityTimeout (300000 ms).
		/// </summary>
		private int GetRemoteClmInactivityTimeout()
		{
			// For example, "120000" gives two minutes, while "0", "-5" or "abc" give the default
			// five minutes.
			int timeout;
			var options = CommonServiceLocator.ServiceLocator.Current.GetInstance<IDebugOptionsProvider>();
			return options != null && int.TryParse(options.GetDebugOptionValue(OptionName.RemoteClmInactivityTimeout), out timeout) && timeout > 0 ? timeout : DefaultInactivityTimeout;
		}

		/// <summary>
		/// After the user acknowledges, the player returns to the last viewed slide if that move is
		/// allowed.
		/// </summary>
		public async Task ShowSyncNeededPrompt()
		{
			var userPromptInfo = new UserPromptInfo(
				_messageService.GetMessageText(MessageCatalogConstants.MSG_SYNC_ERROR_TITLE, MessageCatalogConstants.MSG_CAT_CLM, "Sync Required"),
				_messageService.GetMessageText(MessageCatalogConstants.MSG_SYNC_ERROR_BODY, MessageCatalogConstants.MSG_CAT_CLM, "This presentation either has a new version or is no longer approved. Sync your device for updated content."),
				_messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_OK, MessageCatalogConstants.MSG_CAT_COMMON, "OK"));
			await _windowProvider.ShowUserPromptWindowDeprecated(userPromptInfo, _parentWindow);
			OnLastSlide();
		}
	}
}
