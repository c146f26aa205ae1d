/*
 * Fetches an attendee's recent events for an event over REST and returns them parsed into
 * EMAttendeeRecentEventsResponse. The endpoint and security token come from the session's auth
 * context and the API version from AuthSettings. All three are read on every call, so each request
 * uses the session as it stands at call time. Any failure is logged through ILogWrapper and then
 * rethrown to the caller.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Interfaces.Models.Auth;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using SeltaVo.Service;

namespace SeltaVo.ViewModel.EM
{
    /// <summary>
    /// Service for fetching recent events for attendee selection
    /// </summary>
    public class EMAttendeeRecentEventsService : IEMAttendeeRecentEventsService
    {
        private readonly ILogWrapper _logWrapper;
        private readonly SessionContextProvider _sessionContextProvider;
        private readonly AuthSettings _authSettings;

        public EMAttendeeRecentEventsService(SessionContextProvider sessionContextProvider, AuthSettings authSettings, ILogWrapper logWrapper)
        {
            _sessionContextProvider = sessionContextProvider;
            _authSettings = authSettings;
            _logWrapper = logWrapper;
        }

        public async Task<EMAttendeeRecentEventsResponse> GetRecentEventsForAttendeeAsync(
            string eventId, string objectType, string objectId, string topicId = null)
        {
            try
            {
                // Uses a shared client instance rather than creating and disposing a new
                // HttpClient for each call.
                var httpClient = HttpClientInstance.Instance;
                
                var baseUrl = _sessionContextProvider.AuthContext.RestApiParams.EndPoint;
                var authToken = _sessionContextProvider.AuthContext.RestApiParams.SecurityToken;
                var apiVersion = _authSettings.ApiVersion;

                var apiUrl = $"{baseUrl}/{apiVersion}/app/vaultcrm/events-management/events/{eventId}/attendee-selection/{objectType}/{objectId}/recent-events";
                
                // The query string is added only for a non-empty topicId, so a null or empty value
                // requests the endpoint without a topic filter.
                if (!string.IsNullOrEmpty(topicId))
                {
                    apiUrl += $"?topicId={topicId}";
                }

                using var requestMessage = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, apiUrl);
                // The session token is sent as the whole header value, with no scheme prefix added
                // in front of it.
                requestMessage.Headers.Add("Authorization", authToken);

                using var response = await httpClient.SendAsync(requestMessage);
                // A non-success status throws HttpRequestException, which the catch block below
                // logs and rethrows.
                response.EnsureSuccessStatusCode();
                
                var responseString = await response.Content.ReadAsStringAsync();
                // Returns null if the body is empty or is the JSON literal null.
                return JsonConvert.DeserializeObject<EMAttendeeRecentEventsResponse>(responseString);
            }
            catch (Exception ex)
            {
                _logWrapper.Error(ex);
                // A bare throw rethrows the original exception with its stack trace intact.
                throw;
            }
        }
    }
}
