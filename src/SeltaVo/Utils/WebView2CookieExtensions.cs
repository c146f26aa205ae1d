using Microsoft.Web.WebView2.Core;
namespace SeltaVo.Utils
{
    public static class WebView2CookieExtensions
    {
        /// <summary>
        /// Sets the authentication cookie for the Vault web UI (vvtk_{env})
        /// based on the given session ID.
        /// Note: This needs to be called before WebView2 starts navigating
        /// </summary>
        /// <param name="coreWebView2"></param>
        /// <param name="sessionId"></param>
        /// <param name="vaultHost"></param>
        public static void AddVaultAuthCookies(this CoreWebView2 coreWebView2, string sessionId, string vaultHost)
        {
            // Splits "env.domain" into the environment prefix and a domain starting with the dot;
            // a host without a dot throws here.
            var vaultHostSplitIndex = vaultHost.IndexOf('.');
            var vaultEnv = vaultHost.Substring(0, vaultHostSplitIndex);
            var vaultDomain = vaultHost.Substring(vaultHostSplitIndex);

            var cookies = coreWebView2.CookieManager;
            // Cookie name depends on the environment, e.g. host "abc.example.com" gives "vvtk_abc"
            // for ".example.com".
            var vaultSessionCookie = cookies.CreateCookie(@$"vvtk_{vaultEnv}", sessionId, vaultDomain, "/");
            // Set these cookies to secure and HTTP-only to match the behavior of Vault server.
            vaultSessionCookie.IsSecure = true;
            vaultSessionCookie.IsHttpOnly = true;
            // Must run before navigation so the first request already carries the session.
            cookies.AddOrUpdateCookie(vaultSessionCookie);
        }
    }

}
