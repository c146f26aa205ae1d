/*
 * Client for the remote-meeting REST endpoints used by the host app. Most calls go through the
 * base class's RetryRequestAsync or RetryRequest. Each of those gets an API version and a lambda
 * that sends one request on the HttpClient it is given. The Teams create and update calls instead
 * build a client directly and catch every exception. Endpoint paths are picked from the caller's
 * RestApiVersion or the IsVersion2RestApis feature flag. In the retried calls, ids placed in a
 * path are URL-encoded.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using DataModelsShared.RemoteMeeting;
using Newtonsoft.Json;
using MelneDor.Common.Wrappers;
using CommunityToolkit.Mvvm.Messaging;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using MelneDor.HostApp.Applications.Models;
using MelneDor.Common.Applications.MeetingSettings;
using Tortenex.CrmDesktop.Views.Windows;
using MelneDor.Common.Applications.Services;
using Tortenex.CrmDesktop.Common.MeetingSessionActivities;
using MelneDor.Common.Parameters;

namespace MelneDor.HostApp.Applications.Services;

/// <summary>
/// remote meeting restApi client
/// </summary>
public class RemoteMeetingRestApiClient : BaseRestApiClient, IMSTeamsRemoteMeetingService
{
    public string? MeetingUUID { get; set; } = null;
    /// <summary>
    /// Constructor
    /// </summary>
    public RemoteMeetingRestApiClient(SessionContextProvider sessionContextProvider, ILogWrapper logWrapper, HttpMessageHandler httpMessageHandler, IFeatureFlags featureFlags)
        : base(sessionContextProvider, logWrapper, httpMessageHandler, featureFlags)
    {
        if (logWrapper == null) throw new ArgumentNullException(nameof(logWrapper));
    }

    public async Task<MSTeamsChangeResponse> CreateMSTeamsMeeting(MSTeamsCreateRequest msTeamsCreateRequest)
    {
        // Starts as a FAILURE response, so an exception while building the client, sending or
        // reading leaves callers with this value.
        var retVal = new MSTeamsChangeResponse { Status = "FAILURE" };

        try
        {
            var httpClient =
                CreateHttpClient(_SessionContextProvider.AuthContext.RestApiParams, RestApiVersion.Version3);
            var httpContent = new StringContent(JsonConvert.SerializeObject(msTeamsCreateRequest), Encoding.UTF8,
                "application/json");
            var httpResponse = await httpClient.PostAsync("hcp-proxy/engage-meeting/remote-meetings", httpContent);
            var responseString = await httpResponse.Content.ReadAsStringAsync();

            // The body is deserialized whatever the HTTP status. The status code is then copied
            // onto the result so callers can tell an error reply from a success.
            retVal = JsonConvert.DeserializeObject<MSTeamsChangeResponse>(responseString);
            retVal.ResponseCode = (int)httpResponse.StatusCode;
        }
        catch (Exception ex)
        {
            _logWrapper.Error(ex);
        }

        return retVal;
    }
    
    /// <summary>
    /// Same flow as CreateMSTeamsMeeting, but it uses PUT and appends meetingUuid to the path as
    /// given.
    /// </summary>
    public async Task<MSTeamsChangeResponse> UpdateMSTeamsMeeting(string meetingUuid, MSTeamsUpdateRequest msTeamsUpdateRequest)
    {
        var retVal = new MSTeamsChangeResponse { Status = "FAILURE" };

        try
        {
            var httpClient =
                CreateHttpClient(_SessionContextProvider.AuthContext.RestApiParams, RestApiVersion.Version3);
            var httpContent = new StringContent(JsonConvert.SerializeObject(msTeamsUpdateRequest), Encoding.UTF8,
                "application/json");
            var httpResponse = await httpClient.PutAsync("hcp-proxy/engage-meeting/remote-meetings/" + meetingUuid, httpContent);
            var responseString = await httpResponse.Content.ReadAsStringAsync();

            retVal = JsonConvert.DeserializeObject<MSTeamsChangeResponse>(responseString);
            retVal.ResponseCode = (int)httpResponse.StatusCode;
        }
        catch (Exception ex)
        {
            _logWrapper.Error(ex);
        }

        return retVal;
    }

    /// <summary>
    /// Shows the share-link dialog over parentWindow and returns its result. Any exception is
    /// logged through the service locator's logger and reported as false.
    /// </summary>
    public async Task<bool> ShareMSTeamsLink(string userId, string callId, string link, WindowBase parentWindow)
    {
        try
        {
            return await ShareLinkWindow.ShowDialog(new ShareLinkProperties(link, userId, callId), parentWindow);
        }
        catch (Exception ex)
        {
            CommonServiceLocator.ServiceLocator.Current.GetInstance<ILogWrapper>().Error(ex);
        }

        return false;
    }

    /// <summary>
    /// Get a meeting
    /// </summary>
    public Task<RemoteMeetingModel?> Get(string meetingId)
    {
        _logWrapper.Info("RemoteMeetingRestApiClient 'Get' is called");
        // With the flag on, the proxy path is sent on a Version2 client; otherwise the
        // remoteMeetings path is sent on a Version1 client. Both ask for host info.
        if (_featureFlags.IsVersion2RestApis) // versions 201 and up
        {
            return RetryRequestAsync<RemoteMeetingModel>(RestApiVersion.Version2,
                httpClient => httpClient.GetAsync("hcp-proxy/engage-meeting/meetings/" + WebUtility.UrlEncode(meetingId) + // cspell: ignore hcp-proxy
                                                  "?includeHostInfo=true"));
        }
        return RetryRequestAsync<RemoteMeetingModel>(RestApiVersion.Version1,
            httpClient => httpClient.GetAsync("remoteMeetings/meetings/" + WebUtility.UrlEncode(meetingId) + 
                                              "?includeHostInfo=true"));
    }

    /// <summary>
    /// Get join details for the meeting
    /// </summary>
    public Task<JoinDetailsModel?> GetJoinDetails(string meetingId, RestApiVersion restApiVersion)
    {
        _logWrapper.Info("RemoteMeetingApiClient 'GetJoinDeatils' is called for meetId: " + meetingId);

        // This logic is here for backwards compatibility.
        if (restApiVersion is RestApiVersion.Version3 or RestApiVersion.Version2)
        {
            return RetryRequestAsync<JoinDetailsModel>(restApiVersion, httpClient =>
                // Calling as a version2 rest API since it specifies name vs. id, and we still 
                // support versions below 201, thus we need to redirect to version1 rest api when configured on the server.
                httpClient.GetAsync("hcp-proxy/engage-meeting/join-details/" + WebUtility.UrlEncode(meetingId)));
        }

        if (_featureFlags.IsVersion2RestApis) // version 201 and up
        {
            return RetryRequestAsync<JoinDetailsModel>(RestApiVersion.Version2, httpClient =>
                // Calling as a version2 rest API since it specifies name vs. id, and we still 
                // support versions below 201, thus we need to redirect to version1 rest api when configured on the server.
                httpClient.GetAsync("hcp-proxy/engage-meeting/join-details/" + WebUtility.UrlEncode(meetingId)));
        }

        // Legacy path used when neither the argument nor the flag selects version 2 or later.
        return RetryRequestAsync<JoinDetailsModel>(RestApiVersion.Version1,
            httpClient => httpClient.GetAsync($"remoteMeetings/join-details/{WebUtility.UrlEncode(meetingId)}"));
    }

    public Task<ResponseWithHeaders> GetWithHeaders(string meetingId, RestApiVersion restApiVersion)
    {
        var url = string.Empty;
        // The proxy path is chosen if the flag is on or the caller asks for Version2 or Version3.
        // For example, flag off with Version1 gives the remoteMeetings path with
        // includeHostInfo=true, which the proxy path here omits. Either way, the caller's
        // restApiVersion is the version passed to the retry helper.
        if (_featureFlags.IsVersion2RestApis || restApiVersion == RestApiVersion.Version2 || restApiVersion == RestApiVersion.Version3)
        {
            url = $"hcp-proxy/engage-meeting/meetings/{WebUtility.UrlEncode(meetingId)}";
        }
        else
        {
            url = $"remoteMeetings/meetings/{WebUtility.UrlEncode(meetingId)}?includeHostInfo=true";
        }
        _logWrapper.Info($"RemoteMeetingRestApiClient 'GetWithHeaders' with url=[{url}]");
        return RetryRequestWithHeadersAsync<RemoteMeetingModel?>(restApiVersion,
            httpClient => httpClient.GetAsync(url));
    }
    
    /// <summary>
    /// Update remote meeting status for a meeting instance
    /// </summary>
    public Task<bool> UpdateRemoteMeetingStatus(string meetingId, IGetTortenexMeetingType getMeetingType)
    {
        // A null or invalid meeting type sends nothing and yields false.
        if (getMeetingType == null || getMeetingType.HasValidType == false)
        {
            _logWrapper.Debug(
                $"RemoteMeetingRestApiClient 'UpdateRemoteMeetingStatus' is called with INVALID GetMeetingType");
            return Task.FromResult(false);
        }

        _logWrapper.Info(
            $"RemoteMeetingRestApiClient 'UpdateRemoteMeetingStatus' is called to set for the CallId/EventId:{meetingId}. Webinar={getMeetingType.IsWebinarType}, Meeting={getMeetingType.IsMeetingType}, Event={getMeetingType.IsEventType}");

        // Checks run in the order webinar, event, meeting, so the first true flag decides.
        // Webinars and events hit the same webinarStatus endpoint and differ only in the header
        // that carries the id. Meetings use remoteMeetingStatus. Each sends a PUT with no body on
        // Version1.
        if (getMeetingType.IsWebinarType)
        {
            return RetryRequest(RestApiVersion.Version1, httpClient =>
            {
                // The id goes in a request header rather than in the path.
                httpClient.DefaultRequestHeaders.Add("EventId", meetingId);
                return httpClient.PutAsync("sfremotemeetings/webinarStatus", null);
            });
        }

        if (getMeetingType.IsEventType)
        {
            return RetryRequest(RestApiVersion.Version1, httpClient =>
            {
                httpClient.DefaultRequestHeaders.Add("MeetingId", meetingId);
                return httpClient.PutAsync("sfremotemeetings/webinarStatus", null);
            });
        }

        if (getMeetingType.IsMeetingType)
        {
            return RetryRequest(RestApiVersion.Version1, httpClient =>
            {
                httpClient.DefaultRequestHeaders.Add("CallId", meetingId);
                return httpClient.PutAsync("sfremotemeetings/remoteMeetingStatus", null);
            });
        }

        // Reached when the type is valid but none of the three flags is set.
        return Task.FromResult(false);
    }
    
    /// <summary>
    /// Prefers the display name from the service-located user info provider. If the provider, its
    /// settings or the name is null, it falls back to the username in the session's REST
    /// parameters.
    /// </summary>
    public string GetUsersFullname()
    {
        return CommonServiceLocator.ServiceLocator.Current.GetInstance<
            Tortenex.CrmDesktop.Common.Interfaces.Auth.IUserInfoProvider>()?.Settings?.UserDisplayName ?? 
               _SessionContextProvider.AuthContext.RestApiParams.VaultUsername;
    }
    
    public async Task<EngageMetadata> GetEngageMetadata()
    {
        _logWrapper.Info("RemoteMeetingRestApiClient 'GetFeatureFlags' is called");

        var engageMetadata = await RetryRequestAsync<EngageMetadata>(RestApiVersion.Version1,
            httpClient => httpClient.GetAsync("app/vaultcrm/events-management/events/remote-meetings/metadata"),  
            true, 2, 120, true);

        // A null result from the retry helper is replaced by an empty EngageMetadata, so callers
        // never receive null.
        return engageMetadata ?? new EngageMetadata();
    }
    
    public class UserfullNameModel
    {
        /// <summary>
        /// Newtonsoft maps the JSON field fullName onto this property.
        /// </summary>
        [JsonProperty("fullName")] public string FullName { get; set; }
    }
    
    /// <summary>
    /// Sends combined meeting activities json to engage rest api
    /// </summary>
    public Task<MeetingActivitiesPostResponse> PostMeetingActivity(string meetingId, MeetingActivitiesPostBody meetingActivitiesPostBody)
    {
        // The body is serialized with default Newtonsoft settings, so null properties are written
        // as JSON nulls, unlike the schedule and attendee calls.
        return RetryRequestAsync<MeetingActivitiesPostResponse>(RestApiVersion.Version3, async httpClient =>
        {
            var content = new StringContent(JsonConvert.SerializeObject(meetingActivitiesPostBody), 
                Encoding.UTF8, "application/json");
            return await httpClient.PostAsync($"hcp-proxy/engage-meeting/meetings/{WebUtility.UrlEncode(meetingId)}/meeting-activities", content);
        });
    }

    /// <summary>
    /// Sends combined meeting instance json to engage rest api
    /// </summary>
    public Task<MeetingInstancePostResponse> CreateMeetingInstance(string meetingId, MeetingInstancePostBody meetingInstancePostBody)
    {
        // Posts to the instances collection under the given meeting.
        return RetryRequestAsync<MeetingInstancePostResponse>(RestApiVersion.Version3, async httpClient =>
        {
            var content = new StringContent(JsonConvert.SerializeObject(meetingInstancePostBody), 
                Encoding.UTF8, "application/json");
            return await httpClient.PostAsync($"hcp-proxy/engage-meeting/meetings/{WebUtility.UrlEncode(meetingId)}/instances", content);
        });
    }
    /// <summary>
    /// Sends combined session activities json to engage rest api
    /// </summary>
    public Task<MeetingSessionPostResponse> PostSessionActivity(string meetingId, string meetingInstanceId, string sessionId,  MeetingSessionPostBody sessionPostBody)
    {
        return RetryRequestAsync<MeetingSessionPostResponse>(RestApiVersion.Version3, async httpClient =>
        {
            var content = new StringContent(JsonConvert.SerializeObject(sessionPostBody), 
                Encoding.UTF8, "application/json");
            // Each of the three ids is encoded separately, so a character such as '/' inside an id
            // becomes an escape sequence instead of a path separator.
            return await httpClient.PostAsync($"hcp-proxy/engage-meeting/meetings/{WebUtility.UrlEncode(meetingId)}/instances/{WebUtility.UrlEncode(meetingInstanceId)}/sessions/{WebUtility.UrlEncode(sessionId)}/session-activities", content);
        });
    }
    
    /// <summary>
    /// Creates a new remote meeting
    /// </summary>
    public Task<ScheduleMeetingResponse> ScheduleMeeting(ScheduleMeetingRequest scheduleMeetingRequest)
    {
        return RetryRequestAsync<ScheduleMeetingResponse>(RestApiVersion.Version3, async httpClient =>
        {
            // Nulls are left out of the JSON and dates are written in ISO 8601 as UTC. For
            // example, a Local-kind DateTime of 09:00 in a UTC+2 zone is sent as 07:00Z.
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateTimeZoneHandling =  DateTimeZoneHandling.Utc
            };
            var content = new StringContent(JsonConvert.SerializeObject(scheduleMeetingRequest, settings), 
                Encoding.UTF8, "application/json");
            return await httpClient.PostAsync("hcp-proxy/engage-meeting/meetings",content);
        });
    }
    
    /// <summary>
    /// Updates a remote meeting
    /// </summary>
    public Task<ScheduleMeetingResponse> UpdateMeeting(ScheduleMeetingRequest scheduleMeetingRequest, string meetingId)
    {
        // Same serializer settings as ScheduleMeeting, but it uses PUT against the encoded meeting
        // path.
        return RetryRequestAsync<ScheduleMeetingResponse>(RestApiVersion.Version3, async httpClient =>
        {
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateTimeZoneHandling =  DateTimeZoneHandling.Utc
            };
            var content = new StringContent(JsonConvert.SerializeObject(scheduleMeetingRequest, settings), 
                Encoding.UTF8, "application/json");
            return await httpClient.PutAsync("hcp-proxy/engage-meeting/meetings/"+ WebUtility.UrlEncode(meetingId),content);
        });
    }
    
    /// <summary>
    /// Deletes an existing remote meeting
    /// </summary>
    public Task<DeleteMeetingResponse> DeleteMeeting(string meetingId)
    {
        // The request carries no body; the meeting is named only by its encoded id in the path.
        return RetryRequestAsync<DeleteMeetingResponse>(RestApiVersion.Version3,
            async httpClient => 
                await httpClient.DeleteAsync("hcp-proxy/engage-meeting/meetings/"+WebUtility.UrlEncode(meetingId)));
    }
    
    /// <summary>
    /// Adds attendees to a meeting
    /// </summary>
    public Task<AttendeesAddResponse> AddAttendees(AttendeesAddRequest attendeesAddRequest, string meetingId)
    {
        return RetryRequestAsync<AttendeesAddResponse>(RestApiVersion.Version3, async httpClient =>
        {
            // Only nulls are dropped here; dates keep Newtonsoft's default handling.
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };
            var content = new StringContent(JsonConvert.SerializeObject(attendeesAddRequest, settings), 
                Encoding.UTF8, "application/json");
            return await httpClient.PostAsync($"hcp-proxy/engage-meeting/meetings/{WebUtility.UrlEncode(meetingId)}/attendees",content);
        });
    }
    
    /// <summary>
    /// Deletes an attendee from a meeting
    /// </summary>
    public Task<DeleteAttendeeResponse> DeleteAttendee(string meetingId, string urlIdentifyer)
    {
        // The attendee is identified by urlIdentifyer, which is encoded like the meeting id.
        return RetryRequestAsync<DeleteAttendeeResponse>(RestApiVersion.Version3,
            async httpClient => 
                await httpClient.DeleteAsync($"hcp-proxy/engage-meeting/meetings/{WebUtility.UrlEncode(meetingId)}/attendees/{WebUtility.UrlEncode(urlIdentifyer)}"));
    }
    
    /// <summary>
    /// Get Engage Groups
    /// </summary>
    public Task<EngageGroupPermissions> GetPermissions()
    {
        // Plain GET with no parameters on a Version3 client.
        return RetryRequestAsync<EngageGroupPermissions>(RestApiVersion.Version3,
            async httpClient => 
                await httpClient.GetAsync("hcp-proxy/engage-meeting/permissions"));
    }
}
