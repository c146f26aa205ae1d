/*
 * A view-model base for one content item in a remote CLM session. It holds the key message, the
 * session, a file-system service and a browser wrapper, and exposes localized status texts to the
 * view. The constructor stores its inputs, resolves the message service, creates the no-slides
 * zero-data view-model and then calls the virtual InitPath. Init supplies the browser, and
 * Activate relies on it: Activate sets the active flag and either runs ActivateExecution at once
 * or defers it until the browser raises BrowserReady, while DeActivate clears the flag and removes
 * that pending handler. Most hooks here are empty or return defaults.
 */
using ClmPlayer.Browser;
using ClmPlayer.Metadata;
using ClmPlayer.Utils;
using ClmPlayer.View.Controls;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using System;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Data.Dao;
using SeltaVo.Settings;
using MessageManager = ClmPlayer.Utils.MessageManager;
using static System.Net.Mime.MediaTypeNames;

namespace ClmPlayer.ViewModel
{
    public class VmRemoteClmContentItem : VMBase
    {
        public LogicalKeyMessage KeyMessage { get; set; }
        public string Sub_Presentation_vod__c { get; set; }
        protected RemoteClmWebBrowser _remoteClmPlayerWebBrowser;
        bool _isActive;
        public bool IsActive
        {
            get { return _isActive; }
        }

        bool _isPlaceholder = false;

		protected IFileSystemService _fileSystemHelper;
        IMessageService _messageService;
		public string ContentNotSupportedErrorMsg
        {
            get
            {
                // Uses the static MessageManager with a fallback text, whereas ContentNoSlidesMsg
                // goes through the injected message service.
                return MessageManager.GetMessageWithDefault(ConstantsClm.MSG_MediaNotSupported, "Content type not supported");
            }
        }

        public string ContentNoSlidesMsg
        { 
            get
            {
                // Looks up the text by message key and CLM category in the service resolved in the
                // constructor, falling back to "No Slides".
                return _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_NO_SLIDES, MessageCatalogConstants.MSG_CAT_CLM, "No Slides");
            }
        }

        public string ContactHostErrorMsg
        {
            get
            {
                return MessageManager.GetMessageWithDefault(ConstantsClm.MSG_ContactHostError, "Please contact the host");
            }
        }

        public string NotContentMsg
        {
            get
            {
                return MessageManager.GetMessageWithDefault(ConstantsClm.MSG_SelectSlideToShareEngage, "Please select a slide on the left to begin sharing");
            }
        }

        public bool IsPlaceholder { 
            get
            {
                return _isPlaceholder;
            }
            set
            {
                _isPlaceholder = value;
            }
        }

        public bool HasSubPresentation
        {
            get
            {
                // An empty string counts as no sub-presentation, the same as null.
                return !String.IsNullOrEmpty(Sub_Presentation_vod__c);
            }
        }

        public bool IsViewed { get; set; }

        public ImageSource ImageSrc { get; set; }
        public FrameworkElement Browser
        {
            get
            {
                // Yields null until Init has supplied a browser.
                return _remoteClmPlayerWebBrowser?.GetBrowserFrameworkElement();
            }
        }

        public bool IsEmptyNoSlides { get; internal set; }

        IVMNoSlidesZeroDataStateControl _noSlidesZeroDataStateVM;
        public IVMNoSlidesZeroDataStateControl NoSlidesZeroDataStateVM {
            get
            {
                return _noSlidesZeroDataStateVM;
            }
            set
            {
                // Unlike the other settable properties, assignment here goes through
                // VMBase.SetProperty.
                SetProperty(ref _noSlidesZeroDataStateVM, value);
            }
        }

        readonly IRemoteClmSession _remoteClmSession;

        public VmRemoteClmContentItem(IRemoteClmSession remoteClmSession, LogicalKeyMessage keyMsg, IFileSystemService fileSystemHelper)
        {
            _remoteClmSession = remoteClmSession;
            KeyMessage = keyMsg;
			_fileSystemHelper =  fileSystemHelper;
            _messageService = ServiceLocator.Current.GetInstance<IMessageService>();

            NoSlidesZeroDataStateVM = new VMNoSlidesZeroDataStateControl();

			// InitPath is virtual and runs from the base constructor, so an override executes
			// before the derived constructor body; it can rely on KeyMessage and
			// _fileSystemHelper, which are assigned above.
			InitPath();

        }

		public virtual void Init(RemoteClmWebBrowser webBrowser)
		{
			_remoteClmPlayerWebBrowser = webBrowser;
		}

		public virtual void DeActivate(VmRemoteClmContentItem nextItem = null)
        {
            // Clears the flag and detaches any pending BrowserReady subscription from Activate.
            _isActive = false;
            if (_remoteClmPlayerWebBrowser != null)
            {
                _remoteClmPlayerWebBrowser.BrowserReady -= _clmPlayerWebBrowser_BrowserReady;
            }
        }

        public virtual async void Activate()
        {
            _isActive = true;

            // Requires Init to have been called, since the browser is used directly here.
            if(_remoteClmPlayerWebBrowser.IsBrowserReady())
            {
                ActivateExecution();
            }
            else
            {
				// Deferred path: the handler runs ActivateExecution once the browser signals
				// readiness, unless DeActivate detaches it first.
				_remoteClmPlayerWebBrowser.BrowserReady += _clmPlayerWebBrowser_BrowserReady;

			}
        }

        private void _clmPlayerWebBrowser_BrowserReady(object sender, EventArgs e)
        {
			// Unsubscribing before running keeps this a one-shot handler, so a later BrowserReady
			// does not repeat activation.
			_remoteClmPlayerWebBrowser.BrowserReady -= _clmPlayerWebBrowser_BrowserReady;
			ActivateExecution();
		}

		protected  virtual async void ActivateExecution()
        {
        }

        public virtual void Refresh()
        {
            
        }

        public String GetKeyMsgPath()
        {
            // The media root folder is derived from KeyMessage alone, through ClmUtils.
            return ClmUtils.GetKeyMsgMediaRootFolderPath(KeyMessage);
		}

        public virtual void InitPath()
        {
        }

        public virtual string GetMediaTypeSting()
        {
            return String.Empty;
        }

        public virtual MEDIA_TYPE GetMediaType()
        {
            return MEDIA_TYPE.Unknown;
        }

        public virtual void DisableContent()
        { 
        }

        public virtual void Rotate(RotateAction rotateAction)
        {
          
        }

        public virtual void CleanUp()
        {
            NoSlidesZeroDataStateVM?.CleanUp();
            // Because of the null-conditional call above, a second CleanUp finds null and only
            // reassigns null.
            NoSlidesZeroDataStateVM = null;
        }

    }
}
