/*
 * Posts a global-account import request to the platform REST endpoint and returns the parsed
 * reply. The base URL is read from the session context once, at construction. The session id goes
 * into the Authorization header on each call, and the request is serialized with Json.NET.
 */
using System.Text;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Services.Base;
using Tortenex.CrmDesktop.Services.Dto.GlobalAccountSearch;
using Tortenex.CrmDesktop.Services.Interfaces;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using SeltaVo.Service;

namespace Tortenex.CrmDesktop.Services.GlobalAccountSearch;

public class GlobalAccountImportService : NetworkServiceBase, IGlobalAccountImportService
{
    private readonly ILogWrapper _logWrapper;
    private readonly string _restUrlBase;
    private readonly IAuthProvider _authProvider;
    private const string _importUrlPart ="/v24.3/app/vaultcrm/v3/external/global-accounts/import";

    public GlobalAccountImportService(ILogWrapper logWrapper, SessionContextProvider sessionContextProvider, IAuthProvider authProvider)
    {
        _logWrapper = logWrapper;
        _authProvider = authProvider;
        _restUrlBase = sessionContextProvider.AuthContext.RestApiParams.EndPoint;
    }

    public async Task<GlobalAccountImportResponseDto> ImportAccountAsync(GlobalAccountImportRequestDto request, GlobalAccountImportSource source)
    {
        GlobalAccountImportResponseDto retVal = null;
        // source is formatted into the query string through its ToString.
        var url = $"{_restUrlBase}{_importUrlPart}?addToTerritorySource={source}";
        var req = new HttpRequestMessage(HttpMethod.Post, url);
        req.Headers.Add("Authorization", _authProvider.SessionId);
        req.Headers.Add("Accept", "application/json");
        req.Headers.Add("Content_Type", "application/json");
        try
        {
#pragma warning disable CC0050
            string jsonContent = Newtonsoft.Json.JsonConvert.SerializeObject(request);
            req.Content = new StringContent(jsonContent, Encoding.UTF8, "application/json");

            using var response = await HttpClientInstance.Instance.SendAsync(req);
            var responseBody = await response.Content.ReadAsStringAsync();
            retVal = await Deserialize<GlobalAccountImportResponseDto>(response);
#pragma warning restore CC0050

             // A reply counts as failed unless its status is exactly "SUCCESS". In that case the
             // raw body is logged, but the parsed reply is still returned to the caller.
             if (retVal == null || retVal.ResponseStatus != "SUCCESS")
                _logWrapper.Error($"GlobalAccountSearch ImportAccounts ERROR: \n{responseBody}", true);
        }
        catch (Exception e)
        {
            // On any exception the error is logged and retVal is returned as it stood, which is
            // null if the failure came before deserialization finished.
            _logWrapper.Error(e);
        }

        return retVal;
    }

}
