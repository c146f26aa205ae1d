/*
 * Adds the current session's security token and Vault endpoint as headers on each outgoing Kiota
 * request.
 */
using CommonServiceLocator;
using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Authentication;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Services;

namespace SeltaVo.AI;

/// <summary>
/// Auth provider for Media AI
/// </summary>
public class VaultAuthenticationProvider : IAuthenticationProvider
{
    /// <inheritdoc />
    public Task AuthenticateRequestAsync(RequestInformation request, Dictionary<string, object>? additionalAuthenticationContext = null, CancellationToken cancellationToken = default)
    {
        // The session provider is looked up on every call, so each request uses the session that
        // is current at send time. AuthContext must already be set.
        var sessionContextProvider = ServiceLocator.Current.GetInstance<SessionContextProvider>();
        request.Headers.Add("X-Vault-Session", new[] { sessionContextProvider.AuthContext!.RestApiParams.SecurityToken });
        request.Headers.Add("X-Vault-Endpoint", new[] { sessionContextProvider.AuthContext!.RestApiParams.XVaultEndPoint });
        // No asynchronous work is done, so an already completed task is returned.
        return Task.CompletedTask;
    }
}
