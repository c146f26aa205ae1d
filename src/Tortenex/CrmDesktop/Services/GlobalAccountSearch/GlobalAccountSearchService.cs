/*
 * Runs a global account search by posting the search terms as JSON to the records endpoint. The
 * request is authenticated with both the session id and a network session id passed in by the
 * caller. A reply counts only if it parses, reports success and carries at least one account
 * detail; anything else is logged with the raw body. The method never returns null, because
 * failures and empty results both give a fresh, empty response object.
 */
using System.Net.Http.Json;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Services.Base;
using Tortenex.CrmDesktop.Services.Dto.GlobalAccountSearch;
using Tortenex.CrmDesktop.Services.Interfaces;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using SeltaVo.Service;

namespace Tortenex.CrmDesktop.Services.GlobalAccountSearch;

public class GlobalAccountSearchService : NetworkServiceBase, IGlobalAccountSearchService
{
    private readonly ILogWrapper _logWrapper;
    private readonly string _restUrlBase;
    private const string _success = "success";
    private string _vaultUrlPart = "external/global-accounts/records";

    public GlobalAccountSearchService(ILogWrapper logWrapper, SessionContextProvider sessionContextProvider)
    {
        _logWrapper = logWrapper;
        // The API version and app path are fixed here, so every request from this instance uses
        // the endpoint captured at construction.
        _restUrlBase = sessionContextProvider.AuthContext.RestApiParams.EndPoint + "/v25.2/app/vaultcrm/v2";
    }
    
    public async Task<GlobalAccountSearchResponseDto> GlobalAccountSearchAsync(
        string sessionId,
        string networkSessionId,
        string searchTerm,
        string location = null, 
        bool? isPersonAccount = null,
        int maxRecords = 50)
    {
        var globalAccountSearch = new GlobalAccountSearchResponseDto();

        var endpointUrl = $"{_restUrlBase}/{_vaultUrlPart}";

        var searchRequestBody = new GlobalAccountSearchRequestDto
        {
            accountSearchTerm = searchTerm,
            addressSearchTerm = string.IsNullOrWhiteSpace(location) ? "" : location,
            accountType = isPersonAccount == null ? "ALL" : isPersonAccount.Value ? "HCP" : "HCO"
        };

        var request = new HttpRequestMessage(HttpMethod.Post, endpointUrl);
        request.Content = JsonContent.Create(searchRequestBody);
        request.Headers.Add("Authorization", sessionId);
        request.Headers.Add("X-Network-Session-Id", networkSessionId);
        request.Headers.Add("Accept", "application/json");

        try
        {
            using var response = await HttpClientInstance.Instance.SendAsync(request);
            var responseBody = await response.Content.ReadAsStringAsync();
            
            var searchResults = await Deserialize<GlobalAccountSearchResponseDto>(response, true);
            
            // A successful reply with no account details is also logged as an error and discarded,
            // leaving the empty default.
            if (searchResults != null
                && searchResults.ResponseStatus.IsSameAs(_success)
                && searchResults.AccountDetails?.Length > 0)
            {
                globalAccountSearch = searchResults;
            }
            else
            {
                _logWrapper.Error($"Error getting {request.RequestUri}, Error: {responseBody}", false);
            }
        }
        catch (Exception e)
        {
            _logWrapper.Error(e);
        }

        return globalAccountSearch;
    }
}
