/*
 * Opens a presentation's PowerPoint deck in a desktop PowerPoint instance and reports the viewing
 * to the app's tracking and event services. The constructor and Init take the presentation, the
 * slide-change callback and the message and settings caches. Start finds the first .pptx in the
 * first key message's media folder, opens it and sets its window state. StartTrackings then
 * reports the first slide as being presented, starts call or preview mode, and publishes the
 * present-state and close-and-save events.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using ClmPlayer;
using ClmPlayer.Utils;
using ClmPlayer.WebsitePresentation;
using CommonServiceLocator;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Prism.Events;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Views.Windows;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Services;
using Application = Microsoft.Office.Interop.PowerPoint.Application;

namespace ClmPlayerPPT
{
	public class ClmPlayerPPTApp
	{
		private LogicalPresentation _logicalPresentation;
		private bool _isPresenting;
		private LogUtils _logger = new LogUtils();
		/// <summary>
		/// Invoked once, from StartTrackings, with the presentation id, the mobile id, the first
		/// key message id, the label "PowerPoint", the Present state and true.
		/// </summary>
		private Action<string, string, string, string, ClmPresentState, bool> _onSlideChanged;
		private int _startingIndex;
		private string _sessionId;
		private string _serverUrl;
		private IFileSystemService _fileSystemService;
		private WindowBase _referencingWindow;
		private bool _startInSlideShowMode;
		private StartingWindowState _startingWindowState;
		private Application _pptInstance;
		private Presentations _pptPresentations;
		private Presentation _pptPres;
		private Rect _referencingWindowBounds;
		private Rectangle _referencingScreenBounds;
		private IKeyMessageTracker _kmTracker;
		private readonly IEventAggregator _eventAggregator;

		public ClmPlayerPPTApp(IEventAggregator eventAggregator, LogicalPresentation logicalPresentation, bool isPresenting, Action<string, string, string, string, ClmPresentState, bool> onSlideChanged, int startingIndex)
		{
			_fileSystemService = ServiceLocator.Current.GetInstance<IFileSystemService>();
			_eventAggregator = eventAggregator;
			_logicalPresentation = logicalPresentation;
			_isPresenting = isPresenting;
			_onSlideChanged = onSlideChanged;
			_kmTracker = ServiceLocator.Current.GetInstance<IKeyMessageTracker>();
			_kmTracker.PresentationType = PlayerType.PPT;

			// A starting index of 0 is stored as -1; other values are kept, so 3 stays 3.
			if (startingIndex == 0)
			{
				startingIndex = -1;
			}
			_startingIndex = startingIndex;
			DispatcherHelper.Initialize();
		}

		/// <summary>
		/// Messages load first, then settings, then the ids are stored. An exception at any step is
		/// only logged, so a failure in LoadMessages also leaves the session id and server URL
		/// unset.
		/// </summary>
		public void Init(Dictionary<string, string> msgCache, string sessionId = null, string serverUrl = null, Dictionary<string, Dictionary<string, object>> settingsCache = null)
		{
			try
			{
				MessageManager.LoadMessages(msgCache);
				SettingsManager.LoadSettings(settingsCache);
				_sessionId = sessionId;
				_serverUrl = serverUrl;
			}
			catch (Exception e)
			{
				_logger.WriteException(e);
			}
		}

		/// <summary>
		/// Returns true once the deck is opened, and false when no PowerPoint application object is
		/// obtained or no deck path is found.
		/// </summary>
		public bool Start(WindowBase referencingWindow, bool startInSlideShowMode = false, bool hideReferencingWindow = true, StartingWindowState startingWindowState = StartingWindowState.Normal, bool isClmTestingFeaturesEnabled = false)
		{
			_logger.Info("Starting PPT CLM Player");
			_referencingWindow = referencingWindow;
			_startInSlideShowMode = startInSlideShowMode;
			_startingWindowState = startingWindowState;

			if (hideReferencingWindow)
			{
				// The referencing window is hidden before PowerPoint starts, and it is shown again
				// when no deck is found to open.
				referencingWindow?.Hide();
			}

			_pptInstance = new Application();

			if (_pptInstance == null)
			{
				_logger.Info("Starting PPT CLM Player - Can not find PowerPoint Application");
				return false;
			}

			string fileToOpenFullPath = GetPath();
			if (string.IsNullOrWhiteSpace(fileToOpenFullPath))
			{
				ReleaseCOMObject(ref _pptInstance);
				if (hideReferencingWindow)
				{
					referencingWindow?.Show();
				}
				return false;
			}
			_pptPresentations = _pptInstance.Presentations;
			// The deck opens read-only, not as an untitled copy, and in a visible window.
			_pptPres = _pptPresentations.Open(fileToOpenFullPath, MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoTrue);
			// This runs before the releases below because it reads both _pptPres and _pptInstance.
			SetPresentationWindowState();
			// These calls release this object's references and set each field to null, so
			// _pptInstance is null once Start returns.
			ReleaseCOMObject(ref _pptPres);
			ReleaseCOMObject(ref _pptPresentations);
			ReleaseCOMObject(ref _pptInstance);
			return true;
		}

		public async Task StartTrackings()
		{
			// First() throws if the presentation has no slides.
			_onSlideChanged?.Invoke(_logicalPresentation.Id, _logicalPresentation.MobileId, _logicalPresentation.PresentationSlides.First().KeyMessage.KeyMessageId, "PowerPoint", ClmPresentState.Present, true);

			// Training presentations start preview mode instead of publishing the present-state
			// event and starting call mode.
			if (_logicalPresentation.IsTraining)
			{
				ICallReportService callReportService = ServiceLocator.Current.GetInstance<ICallReportService>();
				if (callReportService != null)
				{
					await callReportService.StartPreviewMode();
				}
			}
			_kmTracker.PresentMode = ClmPresentState.Present;
			await _kmTracker.StartViewingNewSlide(_logicalPresentation.PresentationSlides[0].KeyMessage, _logicalPresentation);

			if (!_logicalPresentation.IsTraining)
			{
				_eventAggregator.GetEvent<ClmPlayerPresentStateChangedEvent>().Publish(new ClmPlayerWindowInfo(IntPtr.Zero, CLM_PLAYER_WINDOW_STATE.PRESENT_MODE)
				{
					PresentationId = _logicalPresentation.Id
				});

				// Start call mode from the external app
				StartCallModeFromExternalApp startCallModeFromExternalApp = new StartCallModeFromExternalApp();

				await startCallModeFromExternalApp.StartCallModeAsync();
			}

			// Published on every run with false as the second argument, after the training and
			// non-training steps.
			_eventAggregator.GetEvent<ClmPlayerCloseAndSaveEvent>().Publish(new ClmPlayerCloseAndSaveParams(_logicalPresentation.Id, false));

		}

		private void SetPresentationWindowState()
		{
			// Without an opened presentation there is no window to adjust.
			if (_pptPres == null)
			{
				return;
			}
			DocumentWindows documentWindows = _pptPres.Windows;
			// The COM Windows collection is 1-based, so index 1 is the first document window.
			DocumentWindow documentWindow = documentWindows[1];
			// The window is set to normal first, and only then to its final state.
			documentWindow.WindowState = PpWindowState.ppWindowNormal;
			documentWindow.WindowState = _startingWindowState == StartingWindowState.Maximized ? PpWindowState.ppWindowMaximized : PpWindowState.ppWindowNormal;
			documentWindow.Activate();
			_pptInstance.Activate();
			ReleaseCOMObject(ref documentWindow);
			ReleaseCOMObject(ref documentWindows);
		}

		/// <summary>
		/// Null input is ignored, and the caller's reference is set to null after the release so
		/// the same object is not used or released again.
		/// </summary>
		private static void ReleaseCOMObject<T>(ref T comObject) where T : class //Verified: we’re using this only for the PPT object, so it should always be a COM object
		{
			if (comObject == null)
			{
				return;
			}
			Marshal.FinalReleaseComObject(comObject);
			comObject = default(T);
		}

		private string GetPath()
		{
			// Only the first slide's key message folder is searched.
			string keyMessageDirectory = ClmUtils.GetKeyMsgMediaRootFolderPath(_logicalPresentation.PresentationSlides.First().KeyMessage);
			var kmFiles = _fileSystemService.GetFolderContents(keyMessageDirectory);
			var fileToOpen = string.Empty;
			foreach (FileInfo file in kmFiles)
			{
				// The first .pptx in the listing's order is chosen, with the extension compared
				// case-insensitively, so "Deck.PPTX" also matches.
				if (file.Extension.Equals(".pptx", StringComparison.OrdinalIgnoreCase))
				{
					fileToOpen = file.FullName;
					break;
				}
			}
			// When no file matches, the empty string is passed to the short-path conversion, and
			// Start treats a null or blank result as having no deck.
			return _fileSystemService.ToShortPath_8point3_Name(fileToOpen);
		}

		public void Close()
		{
		}

		public static bool IsPPTInstalled()
		{
			try
			{
				// Only checks that the ProgID is registered, without starting PowerPoint; any
				// exception is logged and reported as false.
				return Type.GetTypeFromProgID("Powerpoint.Application") != null;
			}
			catch (Exception e)
			{
				new LogUtils().Error(e.ToString());
				return false;
			}
		}

		public IKeyMessageTracker GetKeyMessageTracker()
		{
			return _kmTracker;
		}

		public void Activate()
		{
			_pptInstance?.Activate();
		}

		public LogicalPresentation Presentation
		{
			get
			{
				return _logicalPresentation;
			}
		}

		public bool IsShowingModalOrPrompt { get; set; }
	}
}
