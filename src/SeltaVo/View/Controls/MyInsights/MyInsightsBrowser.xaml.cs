/*
 * Hosts a WebView2 for insights reports and connects it to a VMMyInsightsBrowser data context. On
 * load the control hands the WebView2 to the view model. When CoreWebView2 initializes, the
 * control sets its browser settings, maps the app folder to a virtual host and installs a script
 * shim. From then on, page messages and completed navigations are passed to the view model's
 * commands as raw event args. Unloading detaches those handlers.
 */
using System;
using System.Reflection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common;
using SeltaVo.Service;
using SeltaVo.Utils.JavaScriptHandler;
using SeltaVo.ViewModel.MyInsights;
using WinUI = Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls.MyInsights;

public sealed partial class MyInsightsBrowser
{
    /// <summary>
    /// This is the WebView2 messaging function. The older name below is redefined to call it, so
    /// page script that uses window.external.notify still raises WebMessageReceived.
    /// </summary>
    private const string WEBVIEW2_POSTMESSAGE_FUNCTION_NAME = "window.chrome.webview.postMessage";
    private const string WEBVIEW_POSTMESSAGE_FUNCTION_NAME = "window.external.notify";

    public MyInsightsBrowser()
    {
        this.InitializeComponent();
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // If the DataContext is not a VMMyInsightsBrowser, the cast yields null and the assignment
        // throws. The exception is logged, and the view model receives no WebView.
        try
        {
            (DataContext as VMMyInsightsBrowser).Webview = ReportsWebView;
        }
        catch (Exception ex)
        {
            Logger.WriteException("MyInsightsBrowserLoaded", ex);
        }
    }

    private void MyInsightsBrowser_OnUnloaded(object sender, RoutedEventArgs e)
    {
        Loaded -= UserControl_Loaded;
        // CoreWebView2 handlers are attached only after initialization, so they are removed only
        // when CoreWebView2 exists.
        ReportsWebView.CoreWebView2Initialized -= this.ReportsWebView_OnCoreWebView2Initialized;
        // Prevent memory leak
        if (ReportsWebView.CoreWebView2 != null)
        {
            ReportsWebView.CoreWebView2.WebMessageReceived -= ReportsWebView_OnWebMessageReceived;
            ReportsWebView.CoreWebView2.NavigationCompleted -= ReportsWebView_NavigationCompleted;
            ReportsWebView.CoreWebView2.NewWindowRequested -= WebView2Extensions.HandleNewWindowInBrowser;
        }
    }

    private async void ReportsWebView_OnCoreWebView2Initialized(WinUI.WebView2 sender, CoreWebView2InitializedEventArgs args)
    {
        // The filter "*" across every resource context makes WebResourceRequested fire for every
        // request this view makes.
        ReportsWebView.CoreWebView2.AddWebResourceRequestedFilter("*",
                                                            Microsoft.Web.WebView2.Core.CoreWebView2WebResourceContext.All);
        ReportsWebView.CoreWebView2.WebMessageReceived += ReportsWebView_OnWebMessageReceived;
        ReportsWebView.CoreWebView2.NewWindowRequested += WebView2Extensions.HandleNewWindowInBrowser;
        ReportsWebView.CoreWebView2.NavigationCompleted += ReportsWebView_NavigationCompleted;
        ReportsWebView.CoreWebView2.Settings.AreDevToolsEnabled = true;
        ReportsWebView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
        ReportsWebView.CoreWebView2.Settings.IsScriptEnabled = true;
        ReportsWebView.CoreWebView2.Settings.IsBuiltInErrorPageEnabled = false;
        ReportsWebView.CoreWebView2.Settings.IsWebMessageEnabled = true;
        ReportsWebView.CoreWebView2.Settings.IsStatusBarEnabled = false;
        ReportsWebView.CoreWebView2.Settings.IsZoomControlEnabled = false;

        // A URL whose host is HomeFolder resolves to files in the directory of the running
        // assembly.
        string executingDirectory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        ReportsWebView.CoreWebView2.SetVirtualHostNameToFolderMapping(
            "HomeFolder", executingDirectory, Microsoft.Web.WebView2.Core.CoreWebView2HostResourceAccessKind.Allow);
        // This script runs before page script in every new document and redefines
        // window.external.notify to forward its argument to window.chrome.webview.postMessage.
        await ReportsWebView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(
            $"eval(\"{WEBVIEW_POSTMESSAGE_FUNCTION_NAME} = function(request) {{ {WEBVIEW2_POSTMESSAGE_FUNCTION_NAME}(request); }};\")");
    }

    /// <summary>
    /// Without a VMMyInsightsBrowser data context, completed navigations are ignored.
    /// </summary>
    private void ReportsWebView_NavigationCompleted(Microsoft.Web.WebView2.Core.CoreWebView2 sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs args)
    {
        (DataContext as VMMyInsightsBrowser)?.NavigationCompletedCommand.Execute(args);
    }

    /// <summary>
    /// Each message a page posts is handed to ScriptNotifyCommand with its event args. It is
    /// dropped if the data context is not a VMMyInsightsBrowser.
    /// </summary>
    private void ReportsWebView_OnWebMessageReceived(Microsoft.Web.WebView2.Core.CoreWebView2 sender, Microsoft.Web.WebView2.Core.CoreWebView2WebMessageReceivedEventArgs args)
    {
        (DataContext as VMMyInsightsBrowser)?.ScriptNotifyCommand.Execute(args);
    }
}
