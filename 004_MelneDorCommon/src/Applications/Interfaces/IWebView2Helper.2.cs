using Microsoft.Web.WebView2.Core;
using Tortenex.CrmDesktop.Common.Features;
using Windows.Foundation;

namespace MelneDor.Common.Applications.Interfaces;

/// <summary>
/// Shared WebView2 environment and launch settings.
/// </summary>
public interface IWebView2Helper
{
    /// <summary>
    /// One environment shared by all WebView2 instances, whatever their user data folder.
    /// </summary>
    IAsyncOperation<CoreWebView2Environment> GetUserDataFolderAgnosticEnvironment();
    List<string> WebView2Params { get; }
    bool UseHardwareAccelerationWhenAvailable { get; }
}
