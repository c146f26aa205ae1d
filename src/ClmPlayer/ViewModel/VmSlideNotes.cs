/*
 * Shows slide notes in an embedded WebView2 as HTML under a dark or light CSS head chosen at
 * construction. The browser is created in the constructor, its core is initialized asynchronously,
 * and browser features are restricted there. Web links are diverted to the system browser instead
 * of loading in place. After each completed navigation a script is injected that reports
 * right-clicks back as a web message. That message opens the app's own context menu, whose Copy
 * and Select All commands run editing commands inside the page. CleanUp unhooks the handlers and
 * closes the browser.
 */
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.UI;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using ClmPlayer.Properties;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Microsoft.Web.WebView2.Core;
using SeltaVo.Settings;
using MelneDor.Common.Applications.Interfaces;
using CommonServiceLocator;
using MelneDor.Common.Applications.Infrastructure;
using CommunityToolkit.Mvvm.Input;

namespace ClmPlayer.ViewModel
{
    public class VmSlideNotes : VMBase
    {
        /// <summary>
        /// Dark-theme head inserted as {0} of SLIDE_NOTES_HTML_FORMAT; its body background matches
        /// the scrollbar track.
        /// </summary>
        const string SLIDE_NOTES_HEAD_STRING = @"<head><style>
/* selected text and background color */
::selection {
color: rgba(255, 255, 255, 0.6);background: rgba(0, 122, 255, 0.3);
}

/* body style */
body {
background-color: #252528;
font-family: Arial;
font-size: 13px;
font-weight: normal;
font-stretch: normal;
font-style: normal;
line-height: 1.23;
letter-spacing: normal;
color: rgba(255, 255, 255, 0.85);
}

/* scrollbar style */
/* width */
/* height */
::-webkit-scrollbar {
  width: 2px;
  height: 2px;
}

/* Track */
::-webkit-scrollbar-track {
  background: #252528;
}

/* Handle */
::-webkit-scrollbar-thumb {
background: rgba(255, 255, 255, 0.45); 
}

/* Handle on hover */
::-webkit-scrollbar-thumb:hover
{
background: rgba(255, 255, 255, 0.45);
}
</style></head>";

        // Notes pane light theme CSS.
        const string SLIDE_NOTES_HEAD_STRING_LIGHT_THEME = @"<head><style>
/* selected text and background color */
::selection {
color: rgba(255, 255, 255, 0.6);background: rgba(0, 122, 255, 0.3);
}

/* body style */
body {

background-color: rgba(0,0,0,0.0);
color: var(--light-fill-color-text-primary, rgba(0, 0, 0, 0.90));
font-feature-settings: 'rclt' off;
font-family: Segoe UI;
font-size: 14px;
font-style: normal;
font-weight: 400;
line-height: 20px; /* 142.857% */

}

/* scrollbar style */
/* [EVLEVIK-199328]: was copy-pasted from the dark theme block (white thumb), nearly invisible on a light panel.
   Thumb color flips to black at the same ~45% alpha already used here, matching WinUI Fluent's real
   ScrollBarThumbFill token (ControlStrongFillColorDefault = #72000000). Track stays transparent, matching
   Fluent's own ScrollBar (no flat track color natively). */
/* width */
/* height */
::-webkit-scrollbar {
  width: 6px;
  height: 6px;
}

/* Track */
::-webkit-scrollbar-track {
  background: transparent;
}

/* Handle */
::-webkit-scrollbar-thumb {
background: rgba(0, 0, 0, 0.45);
}

/* Handle on hover */
::-webkit-scrollbar-thumb:hover
{
background: rgba(0, 0, 0, 0.6);
}
</style></head>";
        /// <summary>
        /// {0} is the theme head and {1} the notes markup, inserted as-is so the notes are rendered
        /// as HTML.
        /// </summary>
        const string SLIDE_NOTES_HTML_FORMAT = @"<html>
{0}{1}</html>
";
        /// <summary>
        /// Must equal exactly the string the injected script posts on right-click.
        /// </summary>
        const string ACTION_CONTEXT_MENU = "command: contextMenu";
        #region Member Variables

        private string slideNotes;
        private IMessageService _messageService;
        private bool _isContextMenuOpen;
        private bool _isLoaded;
        /// <summary>
        /// Fixed at construction; picks which CSS head GetFormattedHtmlString uses.
        /// </summary>
        bool _useLightTheme;

        #endregion

        #region Public Properties

        /// <summary>
        /// After ShowSlideNotes this holds the complete formatted document, not the raw notes.
        /// </summary>
        public string SlideNotes
        {
            get => slideNotes;
            set => SetProperty(ref slideNotes, value);
        }

        /// <summary>
        /// Set to true on the UI thread once InitBrowser has finished configuring the core.
        /// </summary>
        public bool IsLoaded
        {
            get => _isLoaded;
            set => SetProperty(ref _isLoaded, value);
        }

        public Microsoft.UI.Xaml.Controls.WebView2 Browser
        {
            get;
            protected set;
        }

        public bool IsContextMenuOpen
        {
            get => _isContextMenuOpen;
            set => SetProperty(ref _isContextMenuOpen, value);
        }

        /// <summary>
        /// Looked up in the message catalog on each read, with "Copy" as the default.
        /// </summary>
        public string CopySlideNotesLabel
        {
            get
            {
                return _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_COPY, MessageCatalogConstants.MSG_CAT_CLM, "Copy");
            }
        }

        public string SelectAllSlideNotesLabel
        {
            get
            {
                return _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_SELECT_ALL, MessageCatalogConstants.MSG_CAT_CLM, "Select All");
            }
        }

        public RelayCommand CopySlideNotesCommand { get; private set; }
        public RelayCommand SelectAllSlideNotesCommand { get; private set; }
        #endregion

        #region Constructor
        /// <summary>
        /// InitBrowser is async void, so the constructor returns before the WebView2 core exists.
        /// </summary>
        public VmSlideNotes(IMessageService messageService, bool useLightTheme = false)
        {
            _messageService = messageService;
            _useLightTheme = useLightTheme;

            // Init the browser
            Browser = new Microsoft.UI.Xaml.Controls.WebView2();
            InitBrowser();

            this.SelectAllSlideNotesCommand = new RelayCommand(SelectAllSlideNotes);
            this.CopySlideNotesCommand = new RelayCommand(CopySlideNotes);
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Creates the core only if it is missing, then loads the current notes, restricts settings
        /// and attaches the event handlers.
        /// </summary>
        public async void InitBrowser()
        {
            if (Browser.CoreWebView2 == null)
            {
                // Get explicit environment with shared user data folder
                var browser = Browser;
                var env = await CommonServiceLocator.ServiceLocator.Current
                    .GetInstance<IWebView2Helper>().GetUserDataFolderAgnosticEnvironment();

                if (this.Browser == null) return;
                await browser.EnsureCoreWebView2Async(env);
            }

            if (this.Browser == null) return;
            // Loads the formatted notes if ShowSlideNotes has already run, otherwise an empty
            // document.
            this.Browser.NavigateToString(!string.IsNullOrEmpty(SlideNotes) ? SlideNotes : string.Empty);

            // Dev tools, the built-in context menu, host objects, script dialogs, error page,
            // status bar and zoom are all turned off; the context menu is replaced by the app's
            // own one.
            this.Browser.CoreWebView2.Settings.AreDevToolsEnabled = false;
            this.Browser.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            this.Browser.CoreWebView2.Settings.AreHostObjectsAllowed = false;
            this.Browser.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;
            this.Browser.CoreWebView2.Settings.IsBuiltInErrorPageEnabled = false;
            this.Browser.CoreWebView2.Settings.IsStatusBarEnabled = false;
            this.Browser.CoreWebView2.Settings.IsZoomControlEnabled = false;

            // Block in-WebView navigation and open http/https links in the system browser instead.
            // This handles both user clicks and JS-triggered navigations (window.open / location.href).
            this.Browser.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;
            this.Browser.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;
            this.Browser.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
            this.Browser.CoreWebView2.NavigationStarting += CoreWebView2_NavigationStarting;

            // Marshalled to the UI thread because IsLoaded is a bound property.
            Tortenex.CrmDesktop.Common.Utilities.DispatcherHelper.CheckBeginInvokeOnUi(() => { IsLoaded = true; });
        }

        private void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            // JS window.open / target="_blank" — intercept and open in system browser instead.
            e.Handled = true;
            // Setting Handled stops WebView2 from opening its own window; the URI is still
            // validated in LaunchExternalLink.
            LaunchExternalLink(e.Uri);
        }

        private void CoreWebView2_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // Intercept direct address-bar / element.click links and JS location.href navigations.
            if (e.Uri == null) return;

            // Only http and https are cancelled; other schemes proceed, which lets the document
            // loaded by NavigateToString display.
            if (e.Uri.StartsWith("http://", System.StringComparison.OrdinalIgnoreCase) ||
                e.Uri.StartsWith("https://", System.StringComparison.OrdinalIgnoreCase))
            {
                e.Cancel = true;
                LaunchExternalLink(e.Uri);
            }
        }

        private void LaunchExternalLink(string uri)
        {
            // Only web links are handed to the system browser.
            if (!Uri.TryCreate(uri, UriKind.Absolute, out Uri parsedUri) ||
                (parsedUri.Scheme != Uri.UriSchemeHttp && parsedUri.Scheme != Uri.UriSchemeHttps))
            {
                return;
            }

            try
            {
                // UseShellExecute hands the URL to the operating system, which opens the default
                // browser.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(parsedUri.AbsoluteUri) { UseShellExecute = true });
            }
            catch (System.Exception ex)
            {
                // Failures are logged rather than thrown, because this runs inside a WebView2
                // event handler.
                Logger.WriteException(ex);
            }
        }

        private void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // Runs after every completed navigation because each new document starts without the
            // listener; the returned task is discarded.
            _ = this.Browser.ExecuteScriptAsync(GetInjectableJS());
        }

        private void CoreWebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                // Read and handled inside the try, so an exception is logged instead of leaving
                // the event handler.
                string message = e?.TryGetWebMessageAsString();

                if (string.IsNullOrEmpty(message))
                    return;

                // Any other message is ignored.
                if (message == ACTION_CONTEXT_MENU)
                {
                    IsContextMenuOpen = true;
                }
            }
            catch (Exception exception)
            {
                Logger.WriteException(exception);
            }
        }

        /// <summary>
        /// Uses the existing core if it is ready, otherwise creates it first with the
        /// shared-environment setup, then loads SlideNotes.
        /// </summary>
        private async void LoadSlideNotes()
        {
            if (Browser.CoreWebView2 == null)
            {
                // Get explicit environment with shared user data folder
                var browser = Browser;
                var env = await CommonServiceLocator.ServiceLocator.Current
                    .GetInstance<IWebView2Helper>().GetUserDataFolderAgnosticEnvironment();

                if (this.Browser == null) return;
                await browser.EnsureCoreWebView2Async(env);
            }

            try
            {
                // Navigation errors are logged and not rethrown.
                Browser.NavigateToString(SlideNotes);
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
        }

        public void ShowSlideNotes(string slideNotes)
        {
            // LoadSlideNotes is async void, so this returns before the page has loaded.
            SlideNotes = GetFormattedHtmlString(slideNotes);
            LoadSlideNotes();
        }

        private string GetFormattedHtmlString(string slideNotes)
        {
            // Dark theme with notes "<p>Hi</p>" gives "<html>", a line break, the dark head,
            // "<p>Hi</p></html>" and a final line break.
            return string.Format(SLIDE_NOTES_HTML_FORMAT,
                _useLightTheme ? SLIDE_NOTES_HEAD_STRING_LIGHT_THEME : SLIDE_NOTES_HEAD_STRING,
                slideNotes);
        }

        /// <summary>
        /// The script is wrapped in a double-quoted eval literal, so it must not contain double
        /// quotes; it uses single quotes throughout. It attaches a capture-phase contextmenu
        /// listener on window that posts ACTION_CONTEXT_MENU.
        /// </summary>
        string GetInjectableJS()
        {
            // Package it into an eval call:
            return string.Format("eval(\"{0}\")",
                "function SetupNaviTriggersCLM(){  var elem = document.body;  SetupEventCLM( window, 'contextmenu', true, OnNaviTriggersCLMContextMenu);}function SetupEventCLM( elem, event, useCapture, handler ){  elem.removeEventListener( event, handler );  elem.addEventListener( event, handler, useCapture );}SetupNaviTriggersCLM();function OnNaviTriggersCLMContextMenu(){  window.chrome.webview.postMessage( 'command: contextMenu' );}");
        }

        private void CopySlideNotes()
        {
            // Closes the custom menu before the command acts on the page's current selection.
            IsContextMenuOpen = false;
            this.Browser.ExecuteScriptAsync("document.execCommand(\"Copy\");");
        }
        /// <summary>
        /// Same pattern as CopySlideNotes, selecting all text in the notes page.
        /// </summary>
        private void SelectAllSlideNotes()
        {
            IsContextMenuOpen = false;
            this.Browser.ExecuteScriptAsync("document.execCommand(\"SelectAll\");");
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Handlers are detached before Close so no event reaches this object afterwards; Browser
        /// then becomes null, which the async loaders check.
        /// </summary>
        private void DisposeBrowser()
        {
            try
            {
                if (Browser != null)
                {
                    if (this.Browser.CoreWebView2 != null)
                    {
                        this.Browser.CoreWebView2.NavigationCompleted -= CoreWebView2_NavigationCompleted;
                        this.Browser.CoreWebView2.WebMessageReceived -= CoreWebView2_WebMessageReceived;
                        this.Browser.CoreWebView2.NewWindowRequested -= CoreWebView2_NewWindowRequested;
                        this.Browser.CoreWebView2.NavigationStarting -= CoreWebView2_NavigationStarting;
                    }
                    this.Browser.Close();
                    this.Browser = null;
                }
            }
            catch (Exception exception)
            {
                Logger.WriteException(exception);
            }
        }
        #endregion

        #region ICleanUp Functions
        public void CleanUp()
        {
            // Drops the commands before the browser is disposed.
            SelectAllSlideNotesCommand = null;
            CopySlideNotesCommand = null;
            DisposeBrowser();
        }
        #endregion
    }
}
