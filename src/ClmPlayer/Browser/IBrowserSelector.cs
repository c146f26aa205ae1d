/*
 * Exposes whether a WebView2 runtime is installed, and a cache-clearing operation.
 */
namespace ClmPlayer.Browser;

public interface IBrowserSelector
{
    bool IsWebview2RuntimeInstalled { get; }

    void ClearCache();
}
