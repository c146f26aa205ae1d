/*
 * Declares an asynchronous account search that takes two session identifiers and a search term.
 */
using Tortenex.CrmDesktop.Services.Dto.GlobalAccountSearch;

namespace Tortenex.CrmDesktop.Services.Interfaces
{
    public interface IGlobalAccountSearchService
    {
        /// <summary>
        /// The location and person-account filters default to null, and maxRecords defaults to 50.
        /// </summary>
        Task<GlobalAccountSearchResponseDto> GlobalAccountSearchAsync(
            string sessionId,
            string networkSessionId,
            string searchTerm,
            string location = null,
            bool? isPersonAccount = null,
            int maxRecords = 50);
    }
}
