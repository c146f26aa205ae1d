/*
 * Hosts a rich-text editor page in a WebView2 and keeps the RichText dependency property in sync
 * with it. Once the core WebView2 is ready, the initialized handler configures it, builds an
 * AddCKEditorControl helper and navigates to HTML made from RichText. Messages posted back by the
 * page either replace RichText or ask the host to paste from the system clipboard. A shared lock
 * flag stops a RichText change that came from the page from reloading the page. Cleanup detaches
 * the handlers.
 */
using System.Reflection;
using CommonServiceLocator;
using Microsoft.Web.WebView2.Core;
using System;
using System.IO;
using Windows.ApplicationModel.DataTransfer;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using MelneDor.Common.Applications.Interfaces;
using SeltaVo.Service;
using SeltaVo.Utils.JavaScriptHandler;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Email;

// ReSharper disable once CheckNamespace
namespace SeltaVo.View.Controls
{
    public sealed partial class TortenexCKEditorControl
    {
        public static readonly DependencyProperty RichTextProperty =
            DependencyProperty.Register("RichText", typeof(string), typeof(TortenexCKEditorControl),
                new PropertyMetadata(null, RichTextPropertyChanged));

        private const string WEBVIEW2_POSTMESSAGE_FUNCTION_NAME = "window.chrome.webview.postMessage";

        private const string WEBVIEW_POSTMESSAGE_FUNCTION_NAME = "window.external.notify";

        private bool _lockChangeExecution;

        private AddCKEditorControl? _addCKEditorControl;

        /// <summary>
        /// Setting RichText through this property also marks the view model's model as changed.
        /// Values written by a binding go straight to SetValue and skip this setter, so they do not
        /// set that flag.
        /// </summary>
        public string RichText
        {
            get => (string)GetValue(RichTextProperty);
           
            set
            {
                if (RichText != value)
                {
                    SetValue(RichTextProperty, value);
                    // DataContext can still be null before the control is loaded, so the flag is
                    // only set when a VMBase is present.
                    var vmBase = DataContext as VMBase;
                    // wait for datacontext its null before it loaded
                    if (vmBase != null)
                    {
                        vmBase.Model.IsChanged_vod = true;
                    }
                }
            }
        }


        public TortenexCKEditorControl()
        {
            this.InitializeComponent();
            this.ckEditorWebView.CoreWebView2Initialized += CkEditorWebViewOnCoreWebView2Initialized;
        }

        private async void CKEditorWebView_NavigationCompleted(CoreWebView2 coreWebView2,
            CoreWebView2NavigationCompletedEventArgs args)
        {
            ckEditorWebView.Focus(FocusState.Programmatic);
            object[] argsList = [];
            await ckEditorWebView.ExecuteScriptFunctionAsync("AddCKEditorFunc", argsList);
        }

        private async void CKEditorWebView_GotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is WebView2 webView2 && this._addCKEditorControl != null)
                await this._addCKEditorControl.WebViewGotFocus(webView2);
        }

        /// <summary>
        /// Reloads the editor page whenever RichText changes, unless the change came from the page
        /// itself. If the core WebView2 does not exist yet, nothing happens here, and the
        /// initialized handler later navigates with the current RichText.
        /// </summary>
        private static void RichTextPropertyChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if (dependencyObject is not TortenexCKEditorControl control)
                return;

            // The message handler holds this flag while it writes RichText, so the page's own edit
            // is not navigated back into it.
            if (control._lockChangeExecution)
                return;
            control._lockChangeExecution = true;

            if (control.ckEditorWebView.CoreWebView2 != null)
            {
                string html = control.GetHtmlString();
                control.ckEditorWebView.CoreWebView2.NavigateToString(html);
            }

            control._lockChangeExecution = false;
        }

        /// <summary>
        /// The page's messages are split at the first underscore. For example,
        /// "0_&lt;p&gt;Hi&lt;/p&gt;" gives status 0 and sets RichText to "&lt;p&gt;Hi&lt;/p&gt;". A
        /// status that does not parse as a number is read as 0.
        /// </summary>
        private async void CKEditorWebView_OnWebMessageReceived(CoreWebView2 coreWebView2,
            CoreWebView2WebMessageReceivedEventArgs args)
        {
            if (this._lockChangeExecution)
                return;
            // The flag stays set across the clipboard awaits below, so messages that arrive during
            // a paste are dropped.
            this._lockChangeExecution = true;

            string messageValue = args.TryGetWebMessageAsString();
            if (messageValue != null && !messageValue.StartsWith("Paste"))
            {
                string[] strArray = messageValue.Split("_".ToCharArray(), 2);
                int.TryParse(strArray[0], out int status);
                if (status == 0)
                    this.RichText = strArray[1];
            }
            else if (messageValue != null)
            {
                try
                {
                    // For paste requests, the part after the underscore is the request type. For
                    // example, "Paste_3" gives type 3 and passes "3" back to the page's paste
                    // function.
                    string[] args1 = messageValue.Split("_".ToCharArray(), 2);
                    int.TryParse(args1[1], out int messageType);
                    if (messageType >= 0)
                    {
                        var clipboardContent = Clipboard.GetContent();
                        // HTML clipboard data is reduced to its fragment before it is handed to
                        // the page. Text is only used when no HTML format is on the clipboard.
                        if (clipboardContent.Contains(StandardDataFormats.Html))
                        {
                            // Prefer HTML as it is capable of displaying Images/Text Styling
                            string content = await clipboardContent.GetHtmlFormatAsync();
                            if (!string.IsNullOrEmpty(content))
                            {
                                string clipboardData = HtmlFormatHelper.GetStaticFragment(content);
                                if (!string.IsNullOrEmpty(clipboardData))
                                    await ckEditorWebView.ExecuteScriptFunctionAsync("pasteHTMLCtl",
                                        [args1[1], clipboardData]);
                            }
                        }
                        else if (clipboardContent.Contains(StandardDataFormats.Text))
                        {
                            // If HTML content is not available, try text content
                            string clipboardData = await clipboardContent.GetTextAsync();
                            if (!string.IsNullOrEmpty(clipboardData))
                                await ckEditorWebView.ExecuteScriptFunctionAsync("pasteTextCtl",
                                    [args1[1], clipboardData]);
                        }
                    }
                }
                catch
                {
                    /* NOP */
                }
            }

            this._lockChangeExecution = false;
        }

        /// <summary>
        /// Creates the core WebView2 in the environment supplied by IWebView2Helper. This raises
        /// CoreWebView2Initialized, which sets up the page. Any failure is logged and not rethrown.
        /// </summary>
        private async void CKEditorControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ckEditorWebView != null)
                {
                    var webView2Helper = ServiceLocator.Current.GetInstance<IWebView2Helper>();
                    var sharedEnvironment = await webView2Helper.GetUserDataFolderAgnosticEnvironment();
                    await ckEditorWebView.EnsureCoreWebView2Async(sharedEnvironment);
                    await ckEditorWebView.ExecuteScriptFunctionAsync("AddCKEditorFunc", []);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException("CKEditorControl_Loaded", ex);
            }
        }

        /// <summary>
        /// When the editor loses focus and the helper has mappings, the page is asked for its
        /// contents. The reply arrives through the web message handler.
        /// </summary>
        private async void CKEditorWebView_LostFocus(object sender, RoutedEventArgs e)
        {
            // _addCKEditorControl is set only in the initialized handler. If focus is lost before
            // that, no contents are requested.
            if (ckEditorWebView != null && _addCKEditorControl != null && _addCKEditorControl.Mapping.Count > 0)
            {
                try
                {
                    object[] argsList = [];
                    await ckEditorWebView.ExecuteScriptFunctionAsync("GetAddCKEditorControlContents", argsList);
                }
                catch (Exception exception)
                {
                    Logger.WriteException("CKEditorWebView_LostFocus", exception);
                }
            }
        }

        /// <summary>
        /// Runs once the core WebView2 exists, and sets up all the page-dependent state. The
        /// message and navigation handlers must be attached before the first navigation at the end,
        /// or the first messages and the AddCKEditorFunc call after load would be missed.
        /// </summary>
        private async void CkEditorWebViewOnCoreWebView2Initialized(WebView2 sender,
            CoreWebView2InitializedEventArgs args)
        {
            _addCKEditorControl = new AddCKEditorControl();
            _addCKEditorControl.AdditionalStyleElements.Add("html, body {overflow-x:hidden;}\n");

            // Every resource request from every context is routed to WebResourceRequested.
            ckEditorWebView.CoreWebView2.AddWebResourceRequestedFilter("*",
                CoreWebView2WebResourceContext.All);
            ckEditorWebView.CoreWebView2.WebMessageReceived += CKEditorWebView_OnWebMessageReceived;
            ckEditorWebView.CoreWebView2.NavigationCompleted += CKEditorWebView_NavigationCompleted;
            CoreWebView2 coreWebView = ckEditorWebView.CoreWebView2;
            coreWebView.Settings.AreDevToolsEnabled = true;
            coreWebView.Settings.AreDefaultContextMenusEnabled = false;
            coreWebView.Settings.IsScriptEnabled = true;
            coreWebView.Settings.IsBuiltInErrorPageEnabled = false;
            coreWebView.Settings.IsWebMessageEnabled = true;
            coreWebView.Settings.IsStatusBarEnabled = false;
            coreWebView.Settings.IsZoomControlEnabled = false;


            coreWebView.Profile.PreferredColorScheme = CoreWebView2PreferredColorScheme.Light;

            string folderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Pages can load files from the assembly's folder through the host name "HomeFolder".
            coreWebView.SetVirtualHostNameToFolderMapping("HomeFolder", folderPath,
                CoreWebView2HostResourceAccessKind.Allow);

            // Lets page script that calls window.external.notify reach WebMessageReceived by
            // forwarding to window.chrome.webview.postMessage. The script is registered before the
            // first navigation, so it is in place on every document.
            await coreWebView.AddScriptToExecuteOnDocumentCreatedAsync(@"eval(""window.external.notify = function(request) { window.chrome.webview.postMessage(request); };"")");
            
            try
            {
                var htmlString = GetHtmlString();
                ckEditorWebView.NavigateToString(htmlString);
            }
            catch (Exception ex)
            {
                Logger.WriteException("TortenexCKEditorControl", ex);
            }
        }

        /// <summary>
        /// Detaches the handlers this control attached. The CoreWebView2 handlers can only be
        /// removed if the core WebView2 was created.
        /// </summary>
        public void Cleanup()
        {
            this.Loaded -= CKEditorControl_Loaded;
            if (ckEditorWebView != null)
            {
                this.ckEditorWebView.GotFocus -= CKEditorWebView_GotFocus;
                this.ckEditorWebView.LostFocus -= CKEditorWebView_LostFocus;
                this.ckEditorWebView.CoreWebView2Initialized -= CkEditorWebViewOnCoreWebView2Initialized;
                if (ckEditorWebView.CoreWebView2 != null)
                {
                    this.ckEditorWebView.CoreWebView2.WebMessageReceived -= CKEditorWebView_OnWebMessageReceived;
                    this.ckEditorWebView.CoreWebView2.NavigationCompleted -= CKEditorWebView_NavigationCompleted;
                }
            }
        }

        /// <summary>
        /// Builds the page as the helper's header HTML followed by RichText rendered by the helper.
        /// Before initialization there is no helper, so it returns an empty string.
        /// </summary>
        public string GetHtmlString()
        {
            if (_addCKEditorControl == null)
            {
                return string.Empty;
            }

            string contents = _addCKEditorControl.GetRichEditCtrlHtml(RichText, 0, 0);
            return _addCKEditorControl.GetHeaderHtml() + contents;
        }
    }
}
