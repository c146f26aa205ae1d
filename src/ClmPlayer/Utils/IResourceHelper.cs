/*
 * Handles WebView2 web resource requests against an environment, reports a media path, and cleans
 * up.
 */
using Microsoft.Web.WebView2.Core;

namespace ClmPlayer.Utils;

public interface IResourceHelper
{
    bool ProcessWebResourceRequest(CoreWebView2WebResourceRequestedEventArgs e, CoreWebView2Environment _CoreWebView2Environment);

    string GetMediaResourcePath();

    public void CleanUp();

}
