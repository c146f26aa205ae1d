/*
 * Backs the player's bottom navigation bar. It holds the slide position text, back and forward
 * availability, the Normal or Slide Sorter view mode, slide notes visibility, the flags for which
 * button is the default, and the commands whose presses are passed to delegates supplied by the
 * owner. The owner calls Init with a LogicalPresentation and then calls UpdateNav whenever the
 * shown slide changes. Setting CurrentSlideNumber in turn recomputes the arrows and the "Slide X
 * of Y" text. Subscriptions set up in the constructor keep labels, default buttons, notes
 * visibility and sorter selection in step with the message service, the remote service and this
 * object's own properties. Cleanup disposes the Rx subscriptions and the saved-message timer and
 * clears the commands and delegates.
 */
using ClmPlayer.Utils;
using GalaSoft.MvvmLight.Command;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Prism.Events;
using ReactiveUI;
using System;
using System.Reactive.Linq;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.ValroNor;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Services;
using SeltaVo.Settings;

namespace ClmPlayer.ViewModel
{
	/// <summary>
	/// Class that supports the main UI elements of an ClmPlayer.  
	/// </summary>
	public class VMBottomNavBar : VMBase
	{
		/// <summary>
		/// Public handlers for the navigation buttons 
		/// </summary>
		public RoutedEventHandler NextSlideClicked;

		/// <summary>
		/// Like NextSlideClicked, these handlers are raised with this view model as sender and null
		/// event args, and nothing happens when no handler is attached.
		/// </summary>
		public RoutedEventHandler PrevSlideClicked;

		public RoutedEventHandler FullScreenClicked;

		public RoutedEventHandler PresentModeClicked;

		/// <summary>
		/// Supplied through the constructor. Save4LaterCommand and PresentInEngageCommand capture
		/// the values these two fields hold when CreateCommands runs, so assigning new delegates
		/// later does not change those commands.
		/// </summary>
		public System.Action StartSaveForLater;

		public System.Action StartPresentInEngage;

		public System.Action StartPresenterView;

		public System.Action StartPresentRemotely;

		/// <summary>
		/// Last isSubPres value passed to UpdateNav. While it is true, forward stays enabled even
		/// on the last slide.
		/// </summary>
		private bool _isSubPres;

		private bool _isSlideSorterSelected = false;

		private string _slidePosition;

		/// <summary>
		/// Holds a 1-based slide number, converted from the 0-based index in UpdateNav.
		/// </summary>
		private int _currentSlideNumber;

		private bool _canGoBack;

		private bool _canGoForward;

		private bool _isFullScreen;

		private IMessageService _messageService;
		private IPresenterView _presenterView;
		private readonly IEventAggregator _eventAggregator;

		/// <summary>
		/// Presentation set by Init. While it is null, TotalSlideCount is 0, and the training and
		/// remote checks in UpdateDefaultButtons are skipped.
		/// </summary>
		private LogicalPresentation _pres;

		private string _NormalLabel;

		private string _SlideSorterLabel;

		private ClmSlideViewMode _clmSlideViewMode;

		private bool _isThumbnailSizerVisible;

		private GalaSoft.MvvmLight.Command.RelayCommand _findPresentationCloseButtonCommand;

		private bool _canPresentRemotely;

		private bool _isPresentInEngageDefaultButton;

		private bool _isSelectSlideDefaultButton;

		private bool _isStartSlideshowDefaultButton;

		private bool _isPresentRemotelyDefaultButton;

		private bool _isTrainingPreviewDefaultButton;

		private bool _areSlideNotesOpen = false;

		private bool _hasSlideNotes = false;

		private bool _isSlideNotesVisible = false;

		private string _slideNotesToggleLabel;

		private string _presenterViewLabel;

		private bool _isPresenterViewEnabled;

		private bool _isPlayerEditMode;

		private string _presentRemotelyLabel;

		private System.IDisposable _messageUpdateDisposable;

		private bool _isPresentModeFindPresentationMode;

		private string _findPresentationCloseLabel;

		private bool _isSharingThisPresScreen;
		private string _EditedLabel;
		private string _ReadOnlyLabel;
		private string _SavedLabel;
		/// <summary>
		/// One-shot timer started when the Saved suffix is shown. When it elapses, the position
		/// text is rebuilt without that suffix.
		/// </summary>
		private System.Timers.Timer _SavedMessageTimer;
		/// <summary>
		/// Combined with the slide count in the getter, so setting it to true alone does not enable
		/// the button.
		/// </summary>
		private bool _presentModeButtonEnabled = true;
		private double _thumbnailZoomFactor = 1.0;
		private readonly IRemoteClmService _remoteClmService;

		public VMBottomNavBar(IMessageService messageService, IEventAggregator evt, IPresenterView presenterView, System.Action actionStartSaveForLater, System.Action actionStartPresentInEngage, System.Action actionStartPresenterView, System.Action actionStartPresentRemotely)
		{
			_messageService = messageService;
			_presenterView = presenterView;
			_eventAggregator = evt;
			StartSaveForLater = actionStartSaveForLater;
			StartPresentInEngage = actionStartPresentInEngage;
			StartPresenterView = actionStartPresenterView;
			StartPresentRemotely = actionStartPresentRemotely;

			// Runs after the delegate fields are assigned, because two of the commands capture
			// those delegates at creation.
			CreateCommands(true);

			_SavedMessageTimer = new System.Timers.Timer();
			// AutoReset false makes the timer fire once for each Start, so each save shows Saved
			// for about five seconds.
			_SavedMessageTimer.AutoReset = false;
			_SavedMessageTimer.Interval = 5 * 1000; // 5 seconds
			_SavedMessageTimer.Elapsed += SavedMessageTimerOnElapsed;

			// Labels are loaded once here. Skip(1) drops the value WhenAnyValue emits on
			// subscribe, so later reloads happen only when MessageUpdateCount actually changes,
			// and they are marshalled to the UI thread.
			UpdateLabelText();
			AddRxDisposable(messageService.WhenAnyValue((IMessageService x) => x.MessageUpdateCount).Skip(1).ObserveOn(ReactiveUI.RxApp.MainThreadScheduler).Subscribe((int _) =>
			{
				UpdateLabelText();
			}));

			_remoteClmService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IRemoteClmService>();
			// Either remote observable emitting calls UpdateRemoteClmAvailable. There is no
			// ObserveOn here, so the callback runs on whatever thread the service emits on.
			AddRxDisposable(
				_remoteClmService.IsRemoteClmAvailableObservable
					.Merge(_remoteClmService.IsRemoteClmSessionShareModalOpenObservable)
					.Subscribe(_ => UpdateRemoteClmAvailable()));

			// Call mode starting or ending and a meeting starting all re-raise the change
			// notifications for the preview-related properties that read live service state.
			evt.GetEvent<CallModeStartedEvent>().Subscribe(OnCallModeChanged);
			evt.GetEvent<CallModeEndedEvent>().Subscribe(OnCallModeChanged);
			evt.GetEvent<MeetingStartedEvent>().Subscribe(OnMeetingStarted);

			// WhenAnyValue on the computed IsPresentInEngageEnabled fires whenever its change
			// notification is raised, for example from UpdatePreviewStatus or the
			// IsSharingThisPresScreen setter, so default buttons follow call mode and screen
			// sharing.
			AddRxDisposable(this.WhenAnyValue(x => x.IsPresentInEngageEnabled)
				.Merge(_remoteClmService.IsRemoteClmSessionActiveObservable)
				.ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
				.Subscribe(_ => UpdateDefaultButtons()));

			// Notes are shown only with notes in Normal view. For example, HasSlideNotes true with
			// SlideSorter gives false. This runs synchronously on the thread of the setter that
			// changed either value.
			this.WhenAnyValue(
					vm => vm.HasSlideNotes,
					vm => vm.ClmSlideViewMode
				)
				.Subscribe(x =>
				{
					IsSlideNotesVisible = x.Item1 && x.Item2 == ClmSlideViewMode.Normal;
				})
				.AddRxDisposable(this);

			// The thumbnail sizer depends on edit mode, so it is recomputed whenever
			// IsPlayerEditMode changes.
			AddRxDisposable(
				this.WhenAnyValue(x => x.IsPlayerEditMode)
					.ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
					.Subscribe(_ => OnPlayerEditModeChanged()));

			// Keeps IsSlideSorterSelected equal to ClmSlideViewMode == SlideSorter for any path
			// that sets the mode, including the view commands.
			AddRxDisposable(
				this.WhenAnyValue(x => x.ClmSlideViewMode)
					.ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
					.Subscribe((ClmSlideViewMode slideViewMode) =>
					{
						this.IsSlideSorterSelected = slideViewMode == ClmSlideViewMode.SlideSorter;
					})
			);
		}

		/// <summary>
		/// With true, builds every command. With false, clears them and the save-for-later and
		/// present-in-Engage delegates. ToggleNotes is recreated in both cases, so it is still set
		/// after Cleanup.
		/// </summary>
		private void CreateCommands(bool isCreate)
		{
			if (!isCreate)
			{
				StartSaveForLater = null;
				StartPresentInEngage = null;
			}
			RequestNormalViewCmd = isCreate ? new GalaSoft.MvvmLight.Command.RelayCommand(() => ClmSlideViewMode = ClmSlideViewMode.Normal) : null;
			RequestSlideSorterViewCmd = isCreate ? new GalaSoft.MvvmLight.Command.RelayCommand(() => ClmSlideViewMode = ClmSlideViewMode.SlideSorter) : null;
			PrevBtnCmd = isCreate ? new GalaSoft.MvvmLight.Command.RelayCommand(prevButtonAction) : null;
			NextBtnCmd = isCreate ? new GalaSoft.MvvmLight.Command.RelayCommand(nextButtonAction) : null;
			PresentModeCmd = isCreate ? new GalaSoft.MvvmLight.Command.RelayCommand(presentModeButtonAction) : null;
			Save4LaterCommand = isCreate ? new GalaSoft.MvvmLight.Command.RelayCommand(StartSaveForLater) : null;
			PresentInEngageCommand = isCreate ? new GalaSoft.MvvmLight.Command.RelayCommand(StartPresentInEngage) : null;
			// CanExecute evaluates CanPresenterView each time it is queried, which reflects
			// presenter view availability and screen sharing.
			PresenterViewCmd = isCreate ? new GalaSoft.MvvmLight.Command.RelayCommand(PresenterViewAction, () => CanPresenterView) : null;
			PresentRemotelyCmd = isCreate ? new GalaSoft.MvvmLight.Command.RelayCommand(PresentRemotelyAction) : null;
			ToggleNotes = new GalaSoft.MvvmLight.Command.RelayCommand(() => AreSlideNotesOpen = !AreSlideNotesOpen);
		}

		public bool IsSlideSorterSelected
		{
			get { return _isSlideSorterSelected; }
			set
			{
				this.SetProperty(ref _isSlideSorterSelected, value, nameof(IsSlideSorterSelected));
			}
		}

		public string SlidePosition
		{
			get { return _slidePosition; }
			// Raises the change notification on every assignment, even when the text is the same.
			set { _slidePosition = value; OnPropertyChanged("SlidePosition"); }
		}

		public bool PresentModeButtonEnabled
		{
			// Example: the flag is true but no presentation is set, or it has zero slides, so the
			// getter returns false. UpdateNav re-raises this property because it depends on
			// TotalSlideCount.
			get { return _presentModeButtonEnabled && TotalSlideCount > 0; }
			set { _presentModeButtonEnabled = value; OnPropertyChanged("PresentModeButtonEnabled"); }
		}

		public int CurrentSlideNumber
		{
			get { return _currentSlideNumber; }
			// Every assignment recomputes the arrows and the position text, even if the number is
			// unchanged.
			set
			{
				_currentSlideNumber = value;
				OnPropertyChanged("CurrentSlideNumber");
				UpdateNavigationArrows(_isSubPres);
				UpdateSlideXofY();
			}
		}

		public int TotalSlideCount
		{
			get
			{
				// Read live from the presentation and has no notification of its own. UpdateNav
				// raises TotalSlideCount after each slide change.
				return _pres == null ? 0 : _pres.ExistingPresentationSlides.Count;
			}
		}

		public bool CanGoBack
		{
			get { return _canGoBack; }
			set { _canGoBack = value; OnPropertyChanged("CanGoBack"); }
		}

		public bool CanGoForward
		{
			get { return _canGoForward; }
			set { _canGoForward = value; OnPropertyChanged("CanGoForward"); }
		}

		public bool IsFullScreen
		{
			get { return _isFullScreen; }
			set { _isFullScreen = value; OnPropertyChanged("IsFullScreen"); }
		}

		public string PresentModeToolTip
		{
			get
			{
				return this._messageService.GetMessageText(MessageCatalogConstants.MSC_CLM_START_SLIDESHOW, MessageCatalogConstants.MSG_CAT_CLM, "Start Slideshow");
			}
		}

		public string PreviewLabel
		{
			get { return this._messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_PREVIEW, MessageCatalogConstants.MSG_CAT_CLM, "Preview"); }
		}

		public string PresentInEngageLabel
		{
			get { return this._messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_PRESENT_IN_ENGAGE, MessageCatalogConstants.MSG_CAT_CLM, "Present in Engage"); }
		}

		public string NormalLabel
		{
			get => _NormalLabel;
			set { _NormalLabel = value; OnPropertyChanged(nameof(NormalLabel)); }
		}

		public string SlideSorterLabel
		{
			get => _SlideSorterLabel;
			set { _SlideSorterLabel = value; OnPropertyChanged(nameof(SlideSorterLabel)); }
		}

		public ClmSlideViewMode ClmSlideViewMode
		{
			get => _clmSlideViewMode;
			set => this.SetProperty(ref _clmSlideViewMode, value, nameof(ClmSlideViewMode));
		}

		public double ThumbnailZoomFactor
		{
			get => _thumbnailZoomFactor;
			set => this.SetProperty(ref _thumbnailZoomFactor, value, nameof(ThumbnailZoomFactor));
		}

		public bool IsThumbnailSizerVisible
		{
			get => _isThumbnailSizerVisible;
			set => this.SetProperty(ref _isThumbnailSizerVisible, value, nameof(IsThumbnailSizerVisible));
		}

		public GalaSoft.MvvmLight.Command.RelayCommand PrevBtnCmd { get; private set; }

		public GalaSoft.MvvmLight.Command.RelayCommand NextBtnCmd { get; private set; }

		public GalaSoft.MvvmLight.Command.RelayCommand RequestNormalViewCmd { get; private set; }

		public GalaSoft.MvvmLight.Command.RelayCommand RequestSlideSorterViewCmd { get; private set; }

		public GalaSoft.MvvmLight.Command.RelayCommand PresentModeCmd { get; private set; }

		public GalaSoft.MvvmLight.Command.RelayCommand Save4LaterCommand { get; private set; }

		public GalaSoft.MvvmLight.Command.RelayCommand PresentInEngageCommand { get; private set; }

		/// <summary>
		/// Created lazily on the first get and then reused, so bindings always receive the same
		/// instance.
		/// </summary>
		public System.Windows.Input.ICommand FindPresentationCloseButtonCommand
		{
			get
			{
				if (this._findPresentationCloseButtonCommand == null)
				{
					this._findPresentationCloseButtonCommand = new GalaSoft.MvvmLight.Command.RelayCommand(OnFindPresentationClose);
				}
				return this._findPresentationCloseButtonCommand;
			}
		}

		public bool CanPresentRemotely
		{
			get { return _canPresentRemotely; }
			set { this.SetProperty(ref _canPresentRemotely, value, nameof(CanPresentRemotely)); }
		}

		public bool IsPresentInEngageDefaultButton
		{
			get { return _isPresentInEngageDefaultButton; }
			set { this.SetProperty(ref _isPresentInEngageDefaultButton, value, nameof(IsPresentInEngageDefaultButton)); }
		}

		public bool IsSelectSlideDefaultButton
		{
			get { return _isSelectSlideDefaultButton; }
			set { this.SetProperty(ref _isSelectSlideDefaultButton, value, nameof(IsSelectSlideDefaultButton)); }
		}

		public bool IsStartSlideshowDefaultButton
		{
			get { return _isStartSlideshowDefaultButton; }
			set { this.SetProperty(ref _isStartSlideshowDefaultButton, value, nameof(IsStartSlideshowDefaultButton)); }
		}

		public bool IsPresentRemotelyDefaultButton
		{
			get { return _isPresentRemotelyDefaultButton; }
			set { this.SetProperty(ref _isPresentRemotelyDefaultButton, value, nameof(IsPresentRemotelyDefaultButton)); }
		}

		public bool IsTrainingPreviewDefaultButton
		{
			get { return _isTrainingPreviewDefaultButton; }
			set { this.SetProperty(ref _isTrainingPreviewDefaultButton, value, nameof(IsTrainingPreviewDefaultButton)); }
		}

		public bool AreSlideNotesOpen
		{
			get => _areSlideNotesOpen;
			set => this.SetProperty(ref _areSlideNotesOpen, value, nameof(AreSlideNotesOpen));
		}

		public bool HasSlideNotes
		{
			get => _hasSlideNotes;
			set => this.SetProperty(ref _hasSlideNotes, value, nameof(HasSlideNotes));
		}

		public bool IsSlideNotesVisible
		{
			get => _isSlideNotesVisible;
			set => this.SetProperty(ref _isSlideNotesVisible, value, nameof(IsSlideNotesVisible));
		}

		public string SlideNotesToggleLabel
		{
			get => _slideNotesToggleLabel;
			set => this.SetProperty(ref _slideNotesToggleLabel, value, nameof(SlideNotesToggleLabel));
		}

		public string PresenterViewLabel
		{
			get => _presenterViewLabel;
			set => this.SetProperty(ref _presenterViewLabel, value, nameof(PresenterViewLabel));
		}

		public bool IsPlayerEditMode
		{
			get => _isPlayerEditMode;
			set => this.SetProperty(ref _isPlayerEditMode, value, nameof(IsPlayerEditMode));
		}

		public GalaSoft.MvvmLight.Command.RelayCommand PresenterViewCmd { get; private set; }

		public string PresentRemotelyLabel
		{
			get => _presentRemotelyLabel;
			set => this.SetProperty(ref _presentRemotelyLabel, value, nameof(PresentRemotelyLabel));
		}

		public bool IsPresentModeFindPresentationMode
		{
			get => _isPresentModeFindPresentationMode;
			set => this.SetProperty(ref _isPresentModeFindPresentationMode, value, nameof(IsPresentModeFindPresentationMode));
		}

		public string FindPresentationCloseLabel
		{
			get => _findPresentationCloseLabel;
			set => this.SetProperty(ref _findPresentationCloseLabel, value, nameof(FindPresentationCloseLabel));
		}

		public GalaSoft.MvvmLight.Command.RelayCommand PresentRemotelyCmd { get; private set; }

		public GalaSoft.MvvmLight.Command.RelayCommand ToggleNotes { get; private set; }

		private void OnFindPresentationClose()
		{
			// Closing publishes the event only in find-presentation mode. Otherwise the command
			// does nothing.
			if (IsPresentModeFindPresentationMode)
			{
				this._eventAggregator.GetEvent<PresentModeFindPresentationCloseEvent>().Publish();
			}
		}

		public bool Save4LaterAllowed
		{
			get
			{
				// Resolved from the service locator on each read, so the value reflects the
				// current call report state. UpdatePreviewStatus tells bindings to re-read it.
				return CommonServiceLocator.ServiceLocator.Current.GetInstance<ICallReportService>().IsSave4LaterAllowed;
			}
		}

		public bool CanPreview
		{
			get
			{
				// Can't preview in a call report
				return !CommonServiceLocator.ServiceLocator.Current.GetInstance<ICallReportService>().IsCallModeEnabled;
			}
		}

		public bool IsPresentInEngageEnabled 
		{
			get
			{
				// Example: with a valid entry point, no screen sharing and call mode on, the
				// result is true only when the call id is non-empty. Sharing this screen or call
				// mode off gives false.
				if (!VMClmPlayer.IsValidPresentInEngageEntryPoint())
				{
					return false;
				}
				var callReportService = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICallReportService>();
				if (!IsSharingThisPresScreen && callReportService != null && callReportService.IsCallModeEnabled)
				{
					return !string.IsNullOrEmpty(callReportService?.CallId);
				}
				return false;
			}
		}

		public bool IsSharingThisPresScreen
		{
			get
			{
				return _isSharingThisPresScreen;
			}
			set
			{
				// Raises change notifications for the two properties derived from this flag, so
				// enablement and default buttons follow it.
				_isSharingThisPresScreen = value;
				OnPropertyChanged(nameof(IsPresentInEngageEnabled));
				OnPropertyChanged(nameof(CanPresenterView));
			}
		}

		public void Cleanup()
		{
			// After Cleanup the instance is not meant to be reused. The timer is disposed, so a
			// later PresentationWasSaved would Start a disposed timer, and every command except
			// ToggleNotes is null.
			CleanupRxDisposables();
			_SavedMessageTimer.Stop();
			_SavedMessageTimer.Elapsed -= SavedMessageTimerOnElapsed;
			_SavedMessageTimer.Dispose();

			CreateCommands(false);
			NextSlideClicked = null;
			PrevSlideClicked = null;
			FullScreenClicked = null;
			PresentModeClicked = null;
			StartSaveForLater = null;
			StartPresentInEngage = null;
			StartPresenterView = null;
			StartPresentRemotely = null;
		}

		private void SavedMessageTimerOnElapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// System.Timers.Timer without a SynchronizingObject raises Elapsed on a thread-pool
			// thread. Rebuilding with wasSaved false replaces Saved with Read Only, Edited or no
			// suffix.
			UpdateSlideXofY();
		}

		private void OnMeetingStarted()
		{
			UpdatePreviewStatus();
		}

		private void OnCallModeChanged(CallModeStatus obj)
		{
			UpdatePreviewStatus();
		}

		public void UpdatePreviewStatus()
		{
			// These four properties compute from services on each read. Nothing is cached, so
			// raising the notifications is enough to refresh them.
			OnPropertyChanged(nameof(CanPreview));
			OnPropertyChanged(nameof(Save4LaterAllowed));
			OnPropertyChanged(nameof(IsPresentInEngageEnabled));
			OnPropertyChanged(nameof(CanPresenterView));
		}

		/// <summary>
		/// Update which nav button is the default
		/// </summary>
		private void UpdateDefaultButtons()
		{
			// Start off assuming that every button will not be default
			IsPresentInEngageDefaultButton = false;
			// All five flags are cleared first so that exactly one ends up true. Checks run in
			// priority order: find mode, training, present in Engage, active remote session, then
			// Start Slideshow. For example, a training presentation during a call selects training
			// preview, because that check comes first.
			IsStartSlideshowDefaultButton = false;
			IsSelectSlideDefaultButton = false;
			IsPresentRemotelyDefaultButton = false;
			IsTrainingPreviewDefaultButton = false;

			// Find Mode
			if (IsPresentModeFindPresentationMode)
			{
				IsSelectSlideDefaultButton = true;
				return;
			}
			// Training Preview Mode
			if (_pres?.IsTraining == true)
			{
				IsTrainingPreviewDefaultButton = true;
				return;
			}
			// Present In Engage Button (which starts HUDD)
			if (IsPresentInEngageEnabled)
			{
				IsPresentInEngageDefaultButton = true;
				return;
			}
			// Present Remotely
			if (_pres?.AllowRemoteClm == true &&
				_remoteClmService.IsRemoteClmSessionActive)
			{
				// Needs both a presentation that allows remote CLM and an active session. A null
				// presentation fails the first test.
				IsPresentRemotelyDefaultButton = true;
				return;
			}
			// Otherwise use Start Slideshow
			IsStartSlideshowDefaultButton = true;
		}

		public void prevButtonAction()
		{
			PrevSlide();
		}

		public void nextButtonAction()
		{
			NextSlide();
		}

		public void NextSlide()
		{
			this.NextSlideClicked?.Invoke(this, null);
		}

		public void PrevSlide()
		{
			this.PrevSlideClicked?.Invoke(this, null);
		}

		public void UpdateNav(int currentSideNumber, bool isSubPres)
		{
			// _isSubPres must be stored before CurrentSlideNumber is set, because that setter
			// passes it to UpdateNavigationArrows.
			_isSubPres = isSubPres;
			CurrentSlideNumber = currentSideNumber + 1;	// indexing in the View is 0 based, in mobileAPI is 1 based
			// The count and the present-mode enablement derive from the presentation and get their
			// own notifications here.
			OnPropertyChanged("TotalSlideCount");
			OnPropertyChanged("PresentModeButtonEnabled");
		}

		public void UpdateSlideXofY(bool wasSaved = false)
		{
			// With zero slides the text stays at the No Slides message. Otherwise, for slide 3 of
			// 10, the default format gives "Slide 3 of 10", with an optional suffix added below.
			string msg = _messageService.GetMessageText("NO_SLIDES", MessageCatalogConstants.MSG_CAT_CLM, "No Slides");
			if (TotalSlideCount > 0)
			{
				msg = string.Format(
					_messageService.GetMessageText("SLIDE_COUNT", MessageCatalogConstants.MSG_CAT_CLM, "Slide {0} of {1}"),
					CurrentSlideNumber,
					TotalSlideCount);
				if (_pres != null)
				{
					// Suffix precedence is Saved first, then Read Only for a non-custom
					// presentation, then Edited for a changed custom one. Only the Saved case
					// starts the timer. Example: a changed custom presentation gives "Slide 3 of
					// 10 — Edited".
					string modified = string.Empty;
					if (wasSaved)
					{
						modified = _SavedLabel;
						_SavedMessageTimer.Start();
					}
					else if (!_pres.IsCustom)
					{
						modified = _ReadOnlyLabel;
					}
					else if (_pres.IsChanged)
					{
						modified = _EditedLabel;
					}
					// Also skips the suffix when the catalog returns a blank label.
					if (!string.IsNullOrWhiteSpace(modified))
					{
						msg = string.Format("{0} — {1}", msg, modified);
					}
				}
			}
			SlidePosition = msg;
		}

		public void UpdateNavigationArrows(bool isSubPres)
		{
			// Example: on slide 1 of 5, back is false and forward is true. On 5 of 5, forward is
			// false unless isSubPres. With 0 slides, forward is false.
			CanGoBack = _currentSlideNumber > 1;
			CanGoForward = isSubPres || _currentSlideNumber < TotalSlideCount;
		}

		private void presentModeButtonAction()
		{
			this.PresentModeClicked?.Invoke(this, null);
		}

		internal void Init(LogicalPresentation pres, bool isNew = false)
		{
			// Only stores the presentation. Slide text, counts and arrows refresh on the next
			// UpdateNav.
			this._pres = pres;

			UpdateRemoteClmAvailable();
		}

		private void UpdateLabelText()
		{
			// Runs at construction and again each time the message service's update count changes.
			// Private labels used in the position text take effect on the next UpdateSlideXofY.
			NormalLabel = this._messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_NORMAL, MessageCatalogConstants.MSG_CAT_CLM, "Normal");
			SlideSorterLabel = this._messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_SLIDE_SORTER, MessageCatalogConstants.MSG_CAT_CLM, "Slide Sorter");
			_EditedLabel = this._messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_EDITED, MessageCatalogConstants.MSG_CAT_CLM, "Edited");
			_ReadOnlyLabel = this._messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_READ_ONLY, MessageCatalogConstants.MSG_CAT_CLM, "Read Only");
			_SavedLabel = this._messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_SAVED, MessageCatalogConstants.MSG_CAT_CLM, "Saved");
			PresenterViewLabel = this._messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_PRESENTER_VIEW, MessageCatalogConstants.MSG_CAT_CLM, "Presenter View");
			PresentRemotelyLabel = this._messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_PRESENT_REMOTELY, MessageCatalogConstants.MSG_CAT_CLM, "Present Remotely");
			SlideNotesToggleLabel = this._messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_NOTES, MessageCatalogConstants.MSG_CAT_CLM, "Notes");

			FindPresentationCloseLabel = this._messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_CLOSE, MessageCatalogConstants.MSG_CAT_COMMON, "Close");
		}

		/// <summary>
		/// Called after a successful save
		/// </summary>
		public void PresentationWasSaved()
		{
			// Shows the Saved suffix and starts the five-second timer that later removes it.
			UpdateSlideXofY(true);
		}

		public void PresenterViewAction()
		{
			this.StartPresenterView?.Invoke();
		}

		public bool CanPresenterView
		{
			get
			{
				// Example: presenter view is available but this screen is being shared, so the
				// result is false.
				return this._presenterView.IsAvailable && !IsSharingThisPresScreen;
			}
		}

		public void PresentRemotelyAction()
		{
			this.StartPresentRemotely?.Invoke();
		}

		private void UpdateRemoteClmAvailable()
		{
			// Called from Init and from each emission of the remote availability and share-modal
			// observables.
			CanPresentRemotely = false;
		}

		public void UpdateSlideViewMode(ClmSlideViewMode clmSlideViewMode)
		{
			// Goes through UpdateThumbnailSizerVisibility so the sizer follows the new mode. The
			// mode subscriptions also update the sorter selection and notes visibility.
			ClmSlideViewMode = clmSlideViewMode;
			UpdateThumbnailSizerVisibility();
		}

		private void UpdateThumbnailSizerVisibility()
		{
			// Example: in Slide Sorter with edit mode on, the result is false. In Slide Sorter
			// outside edit mode, it is true.
			IsThumbnailSizerVisible = ClmSlideViewMode == ClmSlideViewMode.SlideSorter && !IsPlayerEditMode;
		}

		private void OnPlayerEditModeChanged()
		{
			UpdateThumbnailSizerVisibility();
		}
	}
}
