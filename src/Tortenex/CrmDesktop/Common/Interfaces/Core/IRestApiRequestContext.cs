namespace Tortenex.CrmDesktop.Common.Interfaces.Core;

/// <summary>
/// Carries the authentication values needed to build REST requests; only the token and the base
/// address can change after creation.
/// </summary>
public interface IRestApiRequestContext : IParameters
{
    /// <summary>
    /// Gets security token of an authentication session.
    /// </summary>
    ///
    string SecurityToken { get; }

    string EndPoint { get; }

    string VaultUsername { get; }

    string VaultId { get; }

    /// <summary>
    /// Gets or sets base URI for API requests which typically contains HOST and API ROOT PATH
    /// </summary>
    string BaseApiAddress { get; set; }

    string XVaultEndPoint { get; }

    /// <summary>
    /// Replaces the session token in place, for example after the session is refreshed, without
    /// rebuilding the rest of the context.
    /// </summary>
    void UpdateSecurityToken(string securityToken);
}
