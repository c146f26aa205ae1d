/*
 * Abstracts WebView2 environment calls: version string, fixed-version flag and user-data cleanup
 * result.
 */
namespace ClmPlayer.Browser;

public interface ICoreWebView2EnvironmentWrapper
{
    string GetAvailableBrowserVersionString();
    bool IsFixedVersionEnabled();
    bool CleanUpUserDataFolder();
}
