/*
 * Gets a magic token and user id for the tortenex-link connection on behalf of a page request.
 * RunRequest first checks the internet connection to Vault, then calls the auth endpoint through
 * RequestTortenexLinkAuth and reads a nested data object. Every outcome goes through SendResponse.
 * A missing connection or an HttpRequestException yields code 73 with the no-internet message. A
 * non-SUCCESS status, an empty token or any other exception yields code 72 with the generic
 * message.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using CommonServiceLocator;
using Newtonsoft.Json;
using MelneDor.Common.Applications.Interfaces.Core.Auth;
using MelneDor.Common.Applications.Interfaces.Models.Auth;
using MelneDor.Common.Applications.Services;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Sync;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace SeltaVo.Utils.JavaScriptHandler
{
    public class XpagesGetTortenexLinkAccessTokenHelper : MyInsightsJavaScriptHelpers2
    {
        const string RESPONSE_STATUS_SUCCESS = "SUCCESS";
        const string COMMAND_KEY = "command";
        const string COMMAND_SUCCESS_VALUE = "queryReturn";
        const string MESSAGE_KEY = "message";
        const string CODE_KEY = "code";
        const string DATA_KEY = "data";
        const string MAGIC_TOKEN_KEY = "magic_token";
        const string USER_ID_KEY = "user_id";

        /// <summary>
        /// Sent in the "code" field of failure replies, paired with the matching message below.
        /// </summary>
        const int ERROR_CODE_NO_INTERNET = 73;
        const int ERROR_CODE_GENERIC = 72;
        const string ERROR_MSG_NO_INTERNET = "No Internet connection. Unable to validate Session ID.";
        const string ERROR_MSG_GENERIC = "Unable to obtain valid Session ID.";

        public const string GET_TORTENEX_LINK_ACCESS_TOKEN_FUNCTION_NAME = "getTortenexLinkAccessToken";

        public XpagesGetTortenexLinkAccessTokenHelper(Dictionary<string, object> requestPayload, IJavaScriptHelpersManager javaScriptHelpersManager, IDataService dataSrc)
        {
            _requestPayload = requestPayload;
            _javaScriptHelpersManager = javaScriptHelpersManager;
            _dataSrc = dataSrc;
        }

        public override async Task RunRequest()
        {
            var success = false;
            var errorCode = 0;
            var errorMessage = string.Empty;
            var magicToken = string.Empty;
            var userId = string.Empty;

            try
            {
                // Without a connection, the reply is sent here and no HTTP request is made.
                if (!await ServiceLocator.Current.GetInstance<IAuthService>().HasInternetConnectionToVault())
                {
                    SendResponse(false, magicToken, userId, ERROR_CODE_NO_INTERNET, ERROR_MSG_NO_INTERNET);
                    return;
                }

                var responseJson = await RequestTortenexLinkAuth();
                var jsonObject = JObject.Parse(responseJson);
                var responseStatus = jsonObject?.Value<string>("responseStatus");
                // The token sits two levels down, e.g.
                // {"responseStatus":"SUCCESS","data":{"data":{"magic_token":"m","user_id":"u"}}}.
                // A missing level gives null through the ?. chain, not an exception.
                var data = jsonObject?.Value<JObject>(DATA_KEY)?.Value<JObject>("data");
                magicToken = data?.Value<string>(MAGIC_TOKEN_KEY);
                userId = data?.Value<string>(USER_ID_KEY);

                // Both must hold: a SUCCESS status with an empty magic_token still fails with code
                // 72. userId is not checked and may be null in a successful reply.
                success = string.Equals(responseStatus, RESPONSE_STATUS_SUCCESS, StringComparison.OrdinalIgnoreCase) &&
                          magicToken.IsSomething();

                if (!success)
                {
                    errorCode = ERROR_CODE_GENERIC;
                    errorMessage = ERROR_MSG_GENERIC;
                }
            }
            catch (HttpRequestException e)
            {
                success = false;
                errorCode = ERROR_CODE_NO_INTERNET;
                errorMessage = ERROR_MSG_NO_INTERNET;
                Logger.WriteException("XpagesGetTortenexLinkAccessTokenHelper", e);
            }
            catch (Exception e)
            {
                success = false;
                errorCode = ERROR_CODE_GENERIC;
                errorMessage = ERROR_MSG_GENERIC;
                Logger.WriteException("XpagesGetTortenexLinkAccessTokenHelper", e);
            }

            SendResponse(success, magicToken, userId, errorCode, errorMessage);
        }

        /// <summary>
        /// Sends a GET to "{EndPoint}/{ApiVersion}/app/vaultcrm/connections/tortenex-link/auth"
        /// with the session's security token as the Authorization header. The body is returned
        /// whatever the HTTP status; a non-JSON body makes JObject.Parse in the caller throw, which
        /// is reported as code 72.
        /// </summary>
        private async Task<string> RequestTortenexLinkAuth()
        {
            var settings = ServiceLocator.Current.GetInstance<AuthSettings>();
            var sessionContextProvider = ServiceLocator.Current.GetInstance<SessionContextProvider>();
            var requestUri = sessionContextProvider.AuthContext.RestApiParams.EndPoint + "/" + settings.ApiVersion
                + "/app/vaultcrm/connections/tortenex-link/auth";

            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Get,
                RequestUri = new Uri(requestUri),
                Headers =
                {
                    { "Authorization", sessionContextProvider?.AuthContext?.RestApiParams?.SecurityToken}
                }
            };

            var response = await HttpClientInstanceAuto.Instance.SendAsync(request);

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// On success the command is "queryReturn" and data holds magic_token and user_id. On
        /// failure no command key is set; only message and code are added next to messageId and
        /// success.
        /// </summary>
        private void SendResponse(bool success, string magicToken, string userId, int errorCode, string errorMessage)
        {
            var successResponse = new Dictionary<string, object>
            {
                {"messageId", MessageId},
                {"success", success}
            };
            if (success)
            {
                successResponse[COMMAND_KEY] = COMMAND_SUCCESS_VALUE;
                successResponse["data"] = new Dictionary<string, string>
                {
                    {MAGIC_TOKEN_KEY, magicToken},
                    {USER_ID_KEY, userId}
                };
            }
            else
            {
                successResponse[MESSAGE_KEY] = errorMessage;
                successResponse[CODE_KEY] = errorCode;
            }
            RunCallBack(JsonConvert.SerializeObject(successResponse), _javaScriptHelpersManager);
        }
    }
}
