/*
 * Queries and updates network account records over a REST API. Every public call builds a request
 * against a base URL fixed at construction, adds the caller's session and network session headers,
 * sends it through the shared HttpClientInstance client and parses the reply with the base class's
 * Deserialize. A reply counts as good only when its status reads as success and it carries data;
 * otherwise the request URL or the raw body is logged. Exceptions are caught and logged rather
 * than rethrown, so each method then returns its starting value. SearchNetwork and SearchVault
 * differ only in the path they pass to the shared Search helper.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Services.Base;
using Tortenex.CrmDesktop.Services.Dto.NetworkAccountSearch;
using Tortenex.CrmDesktop.Services.Interfaces;
using MelneDor.Common.Applications.Services;
using Tortenex.CrmDesktop.Services.VaultApi;
using MelneDor.Common.Wrappers;
using SeltaVo.Service;

namespace Tortenex.CrmDesktop.Services.VaultApi;

public class NetworkAccountSearchService(ILogWrapper LogWrapper, SessionContextProvider sessionContextProvider) : NetworkServiceBase, INetworkAccountSearchService
{
    private readonly ILogWrapper                _logWrapper = LogWrapper;
    /// <summary>
    /// This is read once when the service is built, so every later request uses the endpoint the
    /// auth context held at that moment, with the API version segment fixed in this base.
    /// </summary>
    private readonly string                     _restUrlBase = sessionContextProvider.AuthContext.RestApiParams.EndPoint + "/v25.2/app/vaultcrm";
    private const    string                     _vaultUrlPart = "network-account/sources/vault/records";
    private const    string                     _networkUrlPart = "external/network-account/sources/network/records";
    private const    string                     _importUrlPart = "external/connections/multi-channel/network-accounts/actions/async-import";
    private const    string                     _success = "success";

    public async Task<bool> InvalidateCache(string sessionId, string networkSessionId)
    {
        bool retVal = false;
        string url = $"{_restUrlBase}/network-account/cache-invalidation";
        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.Add(AUTHORIZATION_HEADER, sessionId);
        request.Headers.Add(NETWORK_SESSION_HEADER, networkSessionId);
        request.Headers.Add(ACCEPT_HEADER, NETWORK_SERVICE_HEADER_DEFAULT);
        request.Headers.Add(CONTENT_TYPE_HEADER, NETWORK_SERVICE_HEADER_DEFAULT); 
  
        try
        {
            using HttpResponseMessage response = await HttpClientInstance.Instance.SendAsync(request);
            NASCacheInvalidationResponseDto? responseData = await this.Deserialize<NASCacheInvalidationResponseDto>(response);

            // This is true only when a reply was parsed, its status matches success and Data is
            // exactly true. A false or missing Data counts as failure and is logged.
            retVal = responseData != null && responseData.ResponseStatus.IsSameAs(_success) && 
                responseData?.Data == true;

            if (!retVal)
            {
                _logWrapper.Error($"Error getting {request.RequestUri}");
            }
        }
        catch (Exception e)
        {
            _logWrapper.Error(e);
        }

        return retVal;
    }

    public async Task<NASSearchResultDataDto?> SearchNetwork(string sessionId, string networkSessionId, string searchTerm, string? location = null, bool? isPersonAccount = null, int maxRecords = 50)
    {
        return await Search(_networkUrlPart, sessionId, networkSessionId, searchTerm, location, isPersonAccount, maxRecords);
    }

    public async Task<NASSearchResultDataDto?> SearchVault(string sessionId, string networkSessionId, string searchTerm, string? location = null, bool? isPersonAccount = null, int maxRecords = 50)
    {
        return await Search(_vaultUrlPart, sessionId, networkSessionId, searchTerm, location, isPersonAccount, maxRecords);
    }

    public async Task<NASVaultDetailDataDto?> GetVaultAccountDetail(string sessionId, string networkSessionId, string accountId)
    {
        NASVaultDetailDataDto? retVal = null;
        string url = $"{_restUrlBase}/network-account/profile-view/{accountId}";
        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.Add(AUTHORIZATION_HEADER, sessionId);
        request.Headers.Add(NETWORK_SESSION_HEADER, networkSessionId);
        request.Headers.Add(ACCEPT_HEADER, "*/*"); // these specific headers are needed in order for NAS to work

        try
        {
            using HttpResponseMessage response = await HttpClientInstance.Instance.SendAsync(request);
            NASVaultDetailResponseDto? responseData = await this.Deserialize<NASVaultDetailResponseDto>(response);
            if (responseData != null && responseData.ResponseStatus.IsSameAs(_success) &&
                responseData?.Data != null)
            {
                retVal = responseData.Data;
            }
            else
            {
                _logWrapper.Error($"Error getting {request.RequestUri}");
            }
        }
        catch (Exception e)
        {
            _logWrapper.Error(e);
        }

        return retVal;
    }

    public async Task<NASImportResultDto?> ImportAccounts(string sessionId, string networkSessionId, NASAccountImportDto nasAccountImportDto)
    {
        NASImportResultDto? retVal = null;
        string url = $"{_restUrlBase}/{_importUrlPart}";
        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);
        request.Headers.Add(AUTHORIZATION_HEADER, sessionId);
        request.Headers.Add(NETWORK_SESSION_HEADER, networkSessionId);
        request.Headers.Add(ACCEPT_HEADER, NETWORK_SERVICE_HEADER_DEFAULT);
        request.Headers.Add(CONTENT_TYPE_HEADER, NETWORK_SERVICE_HEADER_DEFAULT); 
  
        try
        {
            // The caller's DTO is changed in place: SearchTerm and Location are URL-encoded before
            // serialization, so after the call they hold encoded text. For example, "new york"
            // becomes "new+york".
            nasAccountImportDto.SearchTerm = WebUtility.UrlEncode(nasAccountImportDto.SearchTerm);
            nasAccountImportDto.Location = WebUtility.UrlEncode(nasAccountImportDto.Location);
            request.Content = new StringContent(JsonConvert.SerializeObject(nasAccountImportDto));
            
            using HttpResponseMessage response = await HttpClientInstance.Instance.SendAsync(request);
            // The raw body is read first so it can be written to the debug error log if the import
            // is not reported as a success.
            string responseBody = await response.Content.ReadAsStringAsync(); 
            retVal = await this.Deserialize<NASImportResultDto>(response, isDebugMode:  true);
            // This check differs from the other methods: it compares against an exact,
            // case-sensitive "SUCCESS" and still returns the parsed DTO when the status is a
            // failure, so callers must check ResponseStatus themselves.
            if (retVal == null || retVal.ResponseStatus != "SUCCESS")
            {               
                _logWrapper.Error($"ImportAccounts ERROR: \n" + responseBody, isDebugMode: true);
            }
        }
        catch (Exception e)
        {
            _logWrapper.Error(e);
        }

        return retVal;
    }
    
    /// <summary>
    /// Both searches use this helper to build the GET query string, send it and, on success, call
    /// MapDetails on the returned data. It never returns null, because any failure yields the
    /// fresh, empty NASSearchResultDataDto created below.
    /// </summary>
    private async Task<NASSearchResultDataDto> Search(string urlPart, string sessionId, string networkSessionId, string searchTerm, string? location = null, bool? isPersonAccount = null, int maxRecords = 50)
    {
        NASSearchResultDataDto retVal = new NASSearchResultDataDto();
        // For example, searchTerm "acme labs" with the default maxRecords gives
        // ".../records?searchTerm=acme+labs&maxRows=50". Location and isPersonAccount are appended
        // only when supplied.
        string url = $"{_restUrlBase}/{urlPart}?searchTerm={WebUtility.UrlEncode(searchTerm)}&maxRows={maxRecords}";
        if (location.IsSomething())
        {
            url +=  $"&location={WebUtility.UrlEncode(location)}";
        }
        if (isPersonAccount != null)
        {
            // A bool formats as True or False, so this sends isPersonAccount=True or
            // isPersonAccount=False.
            url +=  $"&isPersonAccount={isPersonAccount}";
        }
        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.Add(AUTHORIZATION_HEADER, sessionId);
        request.Headers.Add(NETWORK_SESSION_HEADER, networkSessionId);
        request.Headers.Add(ACCEPT_HEADER, "*/*"); // these specific headers are needed in order for NAS to work

        try
        {
            using HttpResponseMessage response = await HttpClientInstance.Instance.SendAsync(request);
            NASSearchResultDto? responseData = await this.Deserialize<NASSearchResultDto>(response);

            // A successful reply with zero search results also falls into the else branch. An
            // empty search is therefore logged as an error and returns the empty default.
            if (responseData != null && responseData.ResponseStatus.IsSameAs(_success) &&
                responseData?.Data is { SearchResults.Length: > 0 })
            {
                retVal = responseData.Data;
                retVal?.MapDetails();
            }
            else
            {
                _logWrapper.Error($"Error getting {request.RequestUri}");
            }
        }
        catch (Exception e)
        {
            _logWrapper.Error(e);
        }

        return retVal;
    }
}
