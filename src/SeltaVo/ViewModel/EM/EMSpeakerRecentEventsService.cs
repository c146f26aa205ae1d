/*
 * Fetches the recent events of one speaker within one event from the REST API and deserializes the
 * JSON body into an EMSpeakerRecentEventsResponse. The endpoint and security token come from the
 * session's auth context, and the API version comes from AuthSettings, so a session must exist
 * before the call. The request goes through the shared HttpClientInstance. Any failure is logged
 * and then rethrown to the caller.
 */
using Newtonsoft.Json;
using MelneDor.Common.Applications.Interfaces.Models.Auth;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using SeltaVo.Service;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace SeltaVo.ViewModel.EM
{
    public class EMSpeakerRecentEventsService : IEMSpeakerRecentEventsService
    {
        private readonly ILogWrapper _logWrapper;
        private readonly SessionContextProvider _sessionContextProvider;
        private readonly AuthSettings _authSettings;

        public EMSpeakerRecentEventsService(SessionContextProvider sessionContextProvider, AuthSettings authSettings, ILogWrapper logWrapper)
        {
            _sessionContextProvider = sessionContextProvider;
            _authSettings = authSettings;
            _logWrapper = logWrapper;
        }

        public async Task<EMSpeakerRecentEventsResponse> GetRecentEventsForSpeakerAsync(string eventId, string speakerId)
        {
            try
            {
                var endpoint = _sessionContextProvider.AuthContext.RestApiParams.EndPoint;
                var securityToken = _sessionContextProvider.AuthContext.RestApiParams.SecurityToken;
                
                var url = $"{endpoint}/{_authSettings.ApiVersion}/app/vaultcrm/events-management/events/{eventId}/speaker-selection/speakers/{speakerId}/recent-events";

                using var requestMessage = new HttpRequestMessage(HttpMethod.Get, url);
                // The token becomes the whole Authorization header value; no scheme prefix is
                // added here.
                requestMessage.Headers.Add("Authorization", securityToken);
                using var response = await HttpClientInstance.Instance.SendAsync(requestMessage);
                
                // A non-success status throws HttpRequestException here, before the body is read,
                // and the catch below logs it.
                response.EnsureSuccessStatusCode();
                
                var responseText = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<EMSpeakerRecentEventsResponse>(responseText);
            }
            catch (Exception ex)
            {
                _logWrapper.Error(ex);
                // A bare throw keeps the original exception and its stack trace for the caller.
                throw;
            }
        }
    }
}
