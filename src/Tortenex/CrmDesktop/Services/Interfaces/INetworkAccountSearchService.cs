using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Services.Dto.NetworkAccountSearch;

namespace Tortenex.CrmDesktop.Services.Interfaces
{
    /// <summary>
    /// Searches the shared network directory and the vault. Every call carries both a session id
    /// and a network session id.
    /// </summary>
    public interface INetworkAccountSearchService : IService
    {
        /// <summary>
        /// Clears cached results for this session pair. The bool reports the outcome.
        /// </summary>
        Task<bool> InvalidateCache(string sessionId, string networkSessionId);
        Task<NASSearchResultDataDto> SearchNetwork(string sessionId, string networkSessionId, string searchTerm, string location = null, bool? isPersonAccount = null, int maxRecords = 50);

        /// <summary>
        /// Takes the same parameters and defaults as SearchNetwork, including a maxRecords of 50.
        /// </summary>
        Task<NASSearchResultDataDto> SearchVault(string sessionId, string networkSessionId, string searchTerm, string location = null, bool? isPersonAccount = null, int maxRecords = 50);

        Task<NASVaultDetailDataDto> GetVaultAccountDetail(string sessionId, string networkSessionId, string accountId);

        /// <summary>
        /// To import accounts in to the database.
        /// </summary>
        /// <param name="nasAccountImportDto">
        /// Each value contains one country specific list. Each string key is a country code.
        /// </param>
        Task<NASImportResultDto> ImportAccounts(string sessionId, string networkSessionId, NASAccountImportDto nasAccountImportDto);
    }
}
