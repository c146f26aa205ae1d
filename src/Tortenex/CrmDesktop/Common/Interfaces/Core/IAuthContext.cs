/*
 * Adds the Vault ids, server addresses and REST request context used for authenticated calls to
 * the parameter set.
 */
namespace Tortenex.CrmDesktop.Common.Interfaces.Core;

public interface IAuthContext : IParameters
{
    string VaultUserId { get; }
    string MCServerURL { get; }
    string MSAuthServerUrl { get; }
    string MCContextRoot { get; }
    IRestApiRequestContext RestApiParams { get; }
    string VaultId { get; }
}
