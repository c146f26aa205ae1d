/*
 * Holds the settings for a REST request: endpoint, token, username, vault id and base API address.
 * It removes a trailing slash from the base address, derives a host-only URL from the endpoint and
 * publishes RestApiRequestContextChangedEvent after an overlay. Create builds an instance marked
 * Success; UpdateSecurityToken swaps the token without publishing.
 */
using CommonServiceLocator;
using Prism.Events;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Wrappers;

#pragma warning disable IDE0005
using System;
#pragma warning restore IDE0005

namespace MelneDor.Common.Parameters
{
    public class RestApiRequestContext : ParametersBase, IRestApiRequestContext
    {
        public string EndPoint { get; private set; }
        public string SecurityToken { get; private set; }
        public string VaultUsername { get; private set; }
        
        public string XVaultEndPoint
        {
            get
            {
                if (EndPoint.IsNothing()) { return string.Empty; }
                
                try
                {
                    Uri uriObject = new Uri(EndPoint);
                    return "https://"+uriObject.Host;
                }
                catch { }
                
                // Reached when Uri throws, as for the relative text "h.example/api"; the endpoint
                // is then returned unchanged.
                return EndPoint;
            }
        }

        private string _baseApi;

        public string BaseApiAddress
        {
            get => _baseApi;
            set
            {
                if (!string.IsNullOrEmpty(value) && value.EndsWith("/"))
                {
                    _baseApi = value.Substring(0, value.Length - 1);
                }
                else
                {
                    _baseApi = value;
                }
            }
        }

        public RestApiRequestContext() { }

        public static IRestApiRequestContext Create(string endPoint, string token, string username, string baseApiAddress, string vaultId)
        {
            IRestApiRequestContext v = new RestApiRequestContext()
            {
                EndPoint = endPoint,
                SecurityToken = token,
                VaultUsername = username,
                BaseApiAddress = baseApiAddress,
                VaultId = vaultId,
                ParsingStatus = HostAppExecutionParamsParsingStatus.Success
            };
            return v;
        }

        /// <summary>
        /// Unlike the other values it has a public setter, so it can change without an overlay or
        /// an event.
        /// </summary>
        public string VaultId
        { 
            get; set; 
        }

        public void UpdateSecurityToken(string securityToken)
        {
            // No event is published and ParsingStatus is untouched, so subscribers to
            // RestApiRequestContextChangedEvent are not told of the new token.
            SecurityToken = securityToken;
        }

        protected override void OverlayInner(IParameters newParams, bool deepOverlay)
        {
            if (newParams == null)
            {
                return;
            }

            IRestApiRequestContext restCtx = newParams as IRestApiRequestContext;

            if (restCtx == null)
            {
                return;
            }

            // Every value is copied even when null; BaseApiAddress goes through its setter again,
            // which may remove one more trailing slash.
            SecurityToken = restCtx.SecurityToken;
            EndPoint = restCtx.EndPoint;
            VaultUsername = restCtx.VaultUsername;
            VaultId = restCtx.VaultId;
            BaseApiAddress = restCtx.BaseApiAddress;
        }

        protected override void PublishEvent()
        {
            // The aggregator is resolved through the service locator on every publish.
            var eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            eventAggregator.GetEvent<RestApiRequestContextChangedEvent>().Publish(this);
        }
    }
}
