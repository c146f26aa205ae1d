/*
 * Provides a WebView2 environment asynchronously, plus an initialization call and a task that
 * tracks control warm-up.
 */
using Microsoft.Web.WebView2.Core;

namespace Tortenex.CrmDesktop.Services.Interfaces
{
    public interface IWebView2Service
    {
        Task ControlWarmedUpTask { get; }
        Task<CoreWebView2Environment> GetEnvironmentAsync();
        Task InitializeAsync();
    }
}
