/*
 * Prepares the address and session cookies for an embedded web view of the territory feedback
 * page. The constructor builds the page URI from the configured server, the version and the
 * current user id. It then writes the session id and the vault URL as cookies for that host and
 * exposes the URI. Missing settings or any exception leave HttpRequestMessage null and set
 * IsErrorState instead.
 */
using System;
using SeltaVo.Model.Align;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.Service;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Windows.Web.Http;
using Windows.Web.Http.Filters;

namespace SeltaVo.ViewModel.Align
{
    public class VMAlignWebView : TortenexObservableObject
    {
        public VMAlignWebView()
        {
            Initialize();
        }

        private void Initialize()
        {
            // Both settings are needed to build the address; without either, the view shows the
            // error state and no cookies are written.
            if (string.IsNullOrWhiteSpace(TortenexSettings.AlignServer) || string.IsNullOrWhiteSpace(TortenexSettings.AlignVersion))
            {
                IsErrorState = true;
                return;
            }

            try
            {
                var alignURIString = $"https://{TortenexSettings.AlignServer}/{TortenexSettings.AlignVersion}/sfdc/territoryFeedback.xhtml?crmUserId={CommFunc.UserId}";

                var alignURI = new Uri(alignURIString);

                // The filter is used only to reach its cookie manager; it is not stored.
                var httpHandler = new HttpBaseProtocolFilter();

                var authProvider = ServiceLocator.Current.GetInstance<IAuthProvider>();

                // Both cookies are scoped to the page's host and the root path, so they apply to
                // any path on that server.
                var sessionCookie = new HttpCookie("X-Vault-Session", alignURI.Host, "/");
                sessionCookie.Value = authProvider.SessionId;
                httpHandler.CookieManager.SetCookie(sessionCookie, false);

                var vaultEndpoint = new HttpCookie("X-Vault-Endpoint", alignURI.Host, "/");
                vaultEndpoint.Value = authProvider.Vault?.Url;
                httpHandler.CookieManager.SetCookie(vaultEndpoint, false);

                HttpRequestMessage = alignURI;
            }
            catch (Exception ex)
            {
                Logger.WriteException("Exception in VMAlignWebView", ex);
                IsErrorState = true;
            }
        }

        private bool _isErrorState;

        private bool _isNavigating;

        public Uri HttpRequestMessage { get; private set; }

        public string Title
        {
            get => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALIGN_FUTURE_ALIGNMENTS,
                MessageCatalogConstants.MSG_CAT_ALIGN, "Future Territory Alignments");
        }

        public string ErrorMessage
        {
            get => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALIGN_FEEDBACK_UNAVAILABLE,
                MessageCatalogConstants.MSG_CAT_ALIGN, "This CRM instance is not set up for feedback");
        }

        public bool IsErrorState
        {
            get => _isErrorState;
            set => SetProperty(ref _isErrorState, value);
        }

        public bool IsNavigating
        {
            get => _isNavigating;
            set => SetProperty(ref _isNavigating, value);
        }
    }
}
