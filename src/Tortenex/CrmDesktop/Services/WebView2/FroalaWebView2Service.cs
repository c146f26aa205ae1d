/*
 * Creates one WebView2 environment, with its user data in a WebView2Data subfolder of the common
 * user data folder, and shares it through task completion sources. Callers can await
 * GetEnvironmentAsync or ControlWarmedUpTask whether or not InitializeAsync has run yet. Once the
 * environment exists, a hidden 1x1 control is started on it to warm up the browser process. If
 * creating the environment throws, both tasks fault; if only the warm-up fails,
 * ControlWarmedUpTask completes with false.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Services.Interfaces;

namespace Tortenex.CrmDesktop.Services.WebView2;

public class FroalaWebView2Service : IWebView2Service
{
    private readonly ICommonFolderPathProvider                         _commonFolderPathProvider;
    private readonly TaskCompletionSource<CoreWebView2Environment>     _envTcs = new();
    private readonly TaskCompletionSource<bool>                        _controlWarmupTcs = new();
    private          Microsoft.UI.Xaml.Controls.WebView2?              _dummyWebView;
    private          bool                                              _isInitializing;

    public FroalaWebView2Service(ICommonFolderPathProvider commonFolderPathProvider)
    {
        _commonFolderPathProvider = commonFolderPathProvider;
    }

    public Task<CoreWebView2Environment> GetEnvironmentAsync() => _envTcs.Task;
    
    public Task ControlWarmedUpTask => _controlWarmupTcs.Task;
    
    public async Task InitializeAsync()
    {
        // Guard: skip if already initializing or already initialized
        if (_isInitializing || _envTcs.Task.IsCompleted)
            return;

        // Later calls return at once, even after a failure, because this flag is never cleared and
        // a faulted task also counts as completed.
        _isInitializing = true;

        try
        {
            var userDataFolder = Path.Combine(_commonFolderPathProvider.UserDataFolder, "WebView2Data");
            Directory.CreateDirectory(userDataFolder);

            var options = new CoreWebView2EnvironmentOptions();

            CoreWebView2Environment env = await CoreWebView2Environment.CreateWithOptionsAsync(string.Empty, userDataFolder, options);
            // The environment is published before the warm-up starts, so GetEnvironmentAsync
            // callers are not held up by it.
            _envTcs.TrySetResult(env);

            // Warm up a hidden WebView2 so the browser process is ready
            await WarmupDummyControlAsync(env);
        }
        catch (Exception ex)
        {
            _envTcs.TrySetException(ex);
            _controlWarmupTcs.TrySetException(ex);
        }
    }

    private async Task WarmupDummyControlAsync(CoreWebView2Environment env)
    {
        try
        {
            // The control is kept in a field so it stays referenced after this method returns.
            _dummyWebView = new Microsoft.UI.Xaml.Controls.WebView2
            {
                Width = 1,
                Height = 1,
                Opacity = 0,
                IsHitTestVisible = false
            };

            await _dummyWebView.EnsureCoreWebView2Async(env);

            // Load a minimal HTML to finish initialization
            if (_dummyWebView.CoreWebView2 != null)
                _dummyWebView.CoreWebView2.NavigateToString("<html><body></body></html>");

            _controlWarmupTcs.TrySetResult(true);
        }
        catch (Exception)
        {
            // A failure here completes the task with false instead of faulting it, so awaiting
            // ControlWarmedUpTask does not throw when only the warm-up failed.
            _controlWarmupTcs.TrySetResult(false);
        }
    }
}
