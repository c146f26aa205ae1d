/*
 * Shows an owned, fixed-size window whose WebView2 opens a sign-in page and watches its
 * navigations for the com.tortenex.vaultcrm scheme. ShowAuthWebPageAsync returns a task that
 * completes with (true, uri) when a navigation to that scheme starts, or with (false, null) if the
 * window closes first.
 */
using Microsoft.UI.Xaml;
using System.Threading.Tasks;
using System;
using WinUIEx;

namespace Tortenex.CrmDesktop.Views.Windows;

public sealed partial class AuthBrowserWindow : WindowBase
{
    /// <summary>
    /// This is completed by whichever comes first, the custom-scheme navigation or the window
    /// closing, and later TrySetResult calls leave the result unchanged.
    /// </summary>
    private readonly TaskCompletionSource<(bool gotToken, Uri callbackUri)> _tcs
        = new TaskCompletionSource<(bool, Uri)>();

    public AuthBrowserWindow(WindowBase ownerWindow) : base()
    {
        InitializeComponent();

        IsMaximizable = false;
        IsResizable = false;
        IsMinimizable = false;
        Title = global::Tortenex.CrmDesktop.Common.Features.Universal.AppTitle;
        this.SetIcon("VaultLogo.ico");
        ChangePresenter(Microsoft.UI.Windowing.AppWindowPresenterKind.Overlapped);
        SetOwner(ownerWindow, true, true);

        WebView.NavigationStarting += WebView_NavigationStarting;
        Closed += Window_Closed;
    }

    private void Window_Closed(object sender, WindowEventArgs args)
    {
        _tcs.TrySetResult((false, null));
    }

    private void WebView_NavigationStarting(Microsoft.UI.Xaml.Controls.WebView2 sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs args)
    {
        try
        {
            // If the address cannot be parsed as a Uri, the empty catch ignores the exception and
            // navigation goes on.
            var uri = new Uri(args.Uri);
            if (StringComparer.OrdinalIgnoreCase.Equals(uri.Scheme, "com.tortenex.vaultcrm"))
            {
                args.Cancel = true;
                // The navigation is cancelled so the WebView never loads the redirect, and the
                // result is set before the queued Close runs, so Window_Closed cannot replace it
                // with (false, null).
                _tcs.TrySetResult((true, uri));
                DispatcherQueue.TryEnqueue(Close);
            }
        }
        catch
        {
        }
    }

    protected override void AfterClosed()
    {
        base.AfterClosed();
        WebView.NavigationStarting -= WebView_NavigationStarting;
        Closed -= Window_Closed;
    }

    public Task<(bool gotToken, Uri redirectUri)> ShowAuthWebPageAsync(Uri authUri)
    {
        WebView.Source = authUri;
        Show();
        return _tcs.Task;
    }
}
