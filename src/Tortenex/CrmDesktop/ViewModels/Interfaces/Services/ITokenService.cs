/*
 * Token service contract: it exposes nullable access and refresh tokens and URLs plus a settable
 * OAuth host URL. Async calls exchange, check, process, store, delete and revoke tokens.
 */
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Models.Core;
using Tortenex.CrmDesktop.ViewModels.Models;

namespace Tortenex.CrmDesktop.ViewModels.Interfaces.Services
{
    public interface ITokenService : IService
    {
        string? AccessToken { get; }
        string? RefreshToken { get; }
        string? EnvironmentUrl { get; }
        string? IDUrl { get; }
        string OAuthHostUrl { get; set; }

        /// <summary>
        /// Returns a nullable bool, so callers handle three outcomes rather than two.
        /// </summary>
        Task<bool?> ExchangeRefreshTokenAndStoreAsync();
        Task<bool> CheckRefreshTokenAsync();
        /// <summary>
        /// Yields a nullable OAuthResponse, which could be passed on to StoreTokensAsync.
        /// </summary>
        Task<OAuthResponse?> ProcessTokenUrlAsync(ParsedAppArgument parsedAppArgument, string refreshToken = null);
        /// <summary>
        /// overwriteUrls defaults to false.
        /// </summary>
        Task<bool> StoreTokensAsync(OAuthResponse retVal, bool overwriteUrls = false);
        Task<bool> DeleteAndRevokeTokensAsync();
    }
}
