/*
 * Opens pages of the configured server in the system's default handler for the URI. Each public
 * entry point derives a relative path, either from an object name and id or from a tab label found
 * in the describe-tab metadata, and passes it to OpenUrl. OpenUrl checks the network, joins the
 * path to the server URL from settings and launches it. When no specific path can be derived, the
 * entry points fall back to the home page path.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.System;
using Microsoft.UI.Xaml;
using Newtonsoft.Json;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Services.Core.Settings;
using Tortenex.CrmDesktop.ValroNor;
using MelneDor.Common.Wrappers;
using SeltaVo.Settings;
using SeltaVo.View.Controls;

namespace SeltaVo.Service
{
    /// <summary>
    /// Implementation of GoOnline that uses the SFDC URL included in settings.
    /// </summary>
    public class GoOnlineService : IGoOnlineService
    {
        /// <summary>
        /// The fallback path used whenever no object or tab path can be derived.
        /// </summary>
        public const string HomePageUrl = "/ui/#app/page/home";
        private readonly INetworkWrapper _networkWrapper;
        private readonly TortenexSyncCommonProvider _syncCommonProvider;
        private readonly IMetadataProvider _metadataProvider;

        public GoOnlineService(INetworkWrapper networkWrapper, TortenexSyncCommonProvider syncCommonProvider, IMetadataProvider metadataProvider)
        {
            _networkWrapper = networkWrapper;
            _syncCommonProvider = syncCommonProvider;
            _metadataProvider = metadataProvider;
        }

        public async Task<bool> OpenUrl(string relativeUrl)
        {
            // The network check runs before the argument checks, so the warning dialog appears
            // even when the URL would later be rejected.
            if (!_networkWrapper.IsNetworkAvailable())
            {
                // If there is no network connection let the user know
                new TortenexWarningOKCancel(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_NO_CONNECTION2, MessageCatalogConstants.MSG_CAT_TABLET, "You are not connected to the internet or the server couldn't be reached.\r\nPlease try again when you are connected."), null).Show();
                return false;
            }

            if (string.IsNullOrEmpty(relativeUrl))
            {
                return false;
            }

            var serverUrl = _syncCommonProvider.Settings?.SfdcUrl;

            if (string.IsNullOrEmpty(serverUrl))
            {
                return false;
            }

            var launchUri = new Uri(new Uri(serverUrl), relativeUrl);
            var launcherOptions = new LauncherOptions()
            {
                DesiredRemainingView = Windows.UI.ViewManagement.ViewSizePreference.UseNone
            };
            return await Launcher.LaunchUriAsync(launchUri, launcherOptions);
        }

        public Task<bool> GoOnline(string objectName, string objectId)
        {
            var relativeUrl = GetObjectUrl(objectName, objectId);
            // GetObjectUrl returns null only for an empty object name, which is the case that
            // falls back to the home page.
            return OpenUrl(relativeUrl ?? HomePageUrl);
        }

        public Task<bool> OpenHomePage()
        {
            return OpenUrl(HomePageUrl);
        }

        public Task<bool> OpenTabOrHomePage(string tabLabel)
        {
            var url = GetTabUrl(tabLabel) ?? HomePageUrl;
            return OpenUrl(url);
        }

        public Task<bool> OpenTabOrAnalytics(string tabLabel)
        {
            var url = GetTabUrl(tabLabel);
            // An empty tab URL also falls through to analytics. In OpenTabOrHomePage, only a null
            // URL falls back; an empty URL reaches OpenUrl and returns false.
            if (!string.IsNullOrEmpty(url))
            {
                return OpenUrl(url);
            }
            return OpenAnalytics();
        }

        public Task<bool> OpenAnalytics()
        {
            return OpenHomePage();
        }

        private string GetObjectUrl(string objectName, string id)
        {
            if (string.IsNullOrEmpty(objectName))
            {
                return null;
            }

            if (!string.IsNullOrEmpty(id))
            {
                // For example, "account__v" and "001" produce "/ui/#object/account__v/001".
                return $"/ui/#object/{objectName}/{id}";
            }
            return $"/ui/#object/{objectName}";
        }

        private string GetTabUrl(string label)
        {
            var describeTabList = _metadataProvider.GetDescribeTabs();
            if (describeTabList == null)
            {
                return null;
            }
            // The first tab whose label matches exactly is used; when none matches, the result is
            // null.
            var tab = describeTabList.tabs.FirstOrDefault(t => t.label == label);
            return tab?.url;
        }
    }
}
