/*
 * Exposes the signed-in user's auth domain, user name, access and refresh tokens and device id.
 * Initialize takes the domain and user name. Credentials are stored, retrieved, checked and
 * deleted by CredentialType, for the current user or for all users. The current-user delete may
 * name types to skip, null by default.
 */
using Tortenex.CrmDesktop.Common.Interfaces;

namespace MelneDor.Common.Applications.Interfaces.Core;

public interface IAuthTokenService : IService
{
    string AuthorizationDomain { get; }
    string Username { get; }
    string AccessToken { get; }
    string RefreshToken { get; }
    string DeviceId { get; }
    void Initialize(string authDomain, string username);
    Task<string> RetrieveCredentialAsync(CredentialType credentialType);
    Task<bool> CheckRefreshTokenAsync();
    Task<bool> StoreCredentialAsync(CredentialType credentialType, string tokenToStore);
    Task<bool> DeleteAndRevokeForCurrentUser(IEnumerable<CredentialType> credentialsToSkipDelete = null);
    Task<bool> DeleteAndRevokeForAllUsers();
}
