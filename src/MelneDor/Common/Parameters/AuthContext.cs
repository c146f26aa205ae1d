/*
 * Holds authentication and server settings as change-notifying properties, together with a nested
 * REST request context. Create builds a filled instance already marked Success, so it can serve as
 * the source of an overlay. The inherited Overlay calls OverlayInner to copy values from another
 * IAuthContext, then marks this object Success and calls PublishEvent. PublishEvent sends this
 * instance through AuthContextChangedEvent on the event aggregator that the service locator
 * resolves. The nested REST context is merged only on a deep overlay, and it publishes its own
 * change event before this one.
 */
using System.IO;
using System.Security.Cryptography;
using BitFaster.Caching;
using CommonServiceLocator;
using Prism.Events;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Wrappers;

#pragma warning disable IDE0005
#pragma warning disable CS0618

namespace MelneDor.Common.Parameters
{
    public class AuthContext : ParametersBase, IAuthContext
    {
        /// <summary>
        /// Backing field for RestApiParams. Create replaces it with a new object, while a deep
        /// overlay merges values into the object already stored here.
        /// </summary>
        private IRestApiRequestContext _restApiParams;
        private int _sessionTokenTimeout;
        public int SessionTokenTimeout
        {
            get => _sessionTokenTimeout;
            private set
            {
                // Equal values return early, so PropertyChanged fires only on a real change;
                // string == compares by ordinal value, so assigning the same text again raises
                // nothing.
                if (value == _sessionTokenTimeout) { return; }
                _sessionTokenTimeout = value;
                RaisePropertyChanged(nameof(SessionTokenTimeout));
            }
        }

        private string _mcServerUrl;
        public string MCServerURL
        {
            get => _mcServerUrl;
            private set
            {
                if (value == _mcServerUrl) { return; }
                _mcServerUrl = value;
                RaisePropertyChanged(nameof(MCServerURL));
            }
        }

        private string _mcContextRoot;
        public string MCContextRoot
        {
            get => _mcContextRoot;
            private set
            {
                if (value == _mcContextRoot) { return; }
                _mcContextRoot = value;
                RaisePropertyChanged(nameof(MCContextRoot));
            }
        }

        private string _msAuthServerUrl;
        public string MSAuthServerUrl
        {
            get => _msAuthServerUrl;
            private set
            {
                if (value == _msAuthServerUrl) { return; }
                _msAuthServerUrl = value;
                RaisePropertyChanged(nameof(MSAuthServerUrl));
            }
        }

        private string _vaultUserId;
        public string VaultUserId
        {
            get => _vaultUserId;
            private set
            {
                if (value == _vaultUserId) { return; }
                _vaultUserId = value;
                RaisePropertyChanged(nameof(VaultUserId));
            }
        }

        private string _salesForceProfileId;
        public string SalesForceProfileId
        {
            get => _salesForceProfileId;
            private set
            {
                if (value == _salesForceProfileId) { return; }
                _salesForceProfileId = value;
                RaisePropertyChanged(nameof(SalesForceProfileId));
            }
        }

        private string _vaultId;
        public string VaultId
        {
            get => _vaultId;
            private set
            {
                if (value == _vaultId){ return;}
                _vaultId = value;
                RaisePropertyChanged(nameof(VaultId));
            }
        }

        public IRestApiRequestContext RestApiParams
        {
            get
            {
                // Replaces null with an empty Pending context, so the getter never returns null,
                // even after the private setter has stored null.
                _restApiParams ??= CreateEmpty<RestApiRequestContext>();
                return _restApiParams;
            }
            private set => _restApiParams = value;
        }

        public AuthContext()
        {
            // Seeds an empty Pending REST context, so RestApiParams.Overlay has a target from the
            // start.
            _restApiParams = CreateEmpty<RestApiRequestContext>();
        }

        public static IAuthContext Create(string endPoint, 
            string securityToken, 
            string username, 
            string userId, 
            string baseApiAddress, 
            string mcserverurl, 
            string mccontextroot,
            string msAuthServerUrl,
            string vaultId = null)
        {
            // The initializer runs through the private setters, so each property raises
            // PropertyChanged before anyone can subscribe. vaultId goes both to this object and to
            // the REST context. SessionTokenTimeout and SalesForceProfileId keep their defaults.
            // Success is set so the result passes the status check in ParametersBase.Overlay.
            IAuthContext v = new AuthContext()
            {
                MCContextRoot = mccontextroot,
                MCServerURL = mcserverurl,
                MSAuthServerUrl = msAuthServerUrl,
                VaultUserId = userId,
                VaultId = vaultId,
                RestApiParams = RestApiRequestContext.Create(endPoint, securityToken, username, baseApiAddress, vaultId),
                ParsingStatus = HostAppExecutionParamsParsingStatus.Success
            };
            return v;
        }

        protected override void OverlayInner(IParameters newParams, bool deepOverlay)
        {
            // Overlay already rejects null before it gets here; this check covers any other caller
            // of OverlayInner.
            if (newParams == null)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error("newParams is NULL", true);
                return;
            }

            IAuthContext hostExec = newParams as IAuthContext;
            // A source of another parameter type is logged and skipped, but the base Overlay still
            // marks this object Success and publishes the event afterwards.
            if (hostExec == null)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error("hostAppExecutionParams is NULL", true);
                return;
            }

            // Each value is copied even when it is null or empty, which clears the current one.
            // SalesForceProfileId and SessionTokenTimeout are not copied and keep their values.
            VaultUserId = hostExec.VaultUserId;
            MCServerURL = hostExec.MCServerURL;
            MSAuthServerUrl = hostExec.MSAuthServerUrl;
            MCContextRoot = hostExec.MCContextRoot;
            VaultId = hostExec.VaultId;
            
            // The REST context's own Overlay requires the source context's status to be Success
            // and publishes RestApiRequestContextChangedEvent. A shallow overlay leaves it
            // untouched.
            if (deepOverlay) RestApiParams.Overlay(hostExec.RestApiParams);
        }

        /// <summary>
        /// Keeps the current value unless it is null or whitespace. For example, ("  ", "a") gives
        /// "a", and ("b", "a") gives "b".
        /// </summary>
        private string OverwriteIfNothing(string currentValue, string newValue)
        {
            if (!string.IsNullOrWhiteSpace(currentValue))
            {
                return currentValue;
            }
            return newValue;
        }
        /// <summary>
        /// Keeps the current value when it is at least 1. For example, (0, 30) gives 30, and (5,
        /// 30) gives 5.
        /// </summary>
        private int OverwriteIfLessThanOne(int currentValue, int newValue)
        {
            if (currentValue >= 1)
            {
                return currentValue;
            }
            return newValue;
        }

        /// <summary>
        /// The aggregator is resolved on every call, so ServiceLocator.Current must be set up
        /// before any overlay happens.
        /// </summary>
        protected override void PublishEvent()
        {
            var eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            eventAggregator.GetEvent<AuthContextChangedEvent>().Publish(this);
        }
    }
}
