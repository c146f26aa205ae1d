/*
 * Answers a page request for the current Vault session without any network call. RunRequest reads
 * the session id from IAuthProvider and the instance URL from the session context. Success depends
 * only on the session id being non-empty. The reply carries sessionId, instanceUrl and an
 * isSandbox flag, or an "error" command with a fixed message. It is passed to RunCallBack, then an
 * auto-send is triggered.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using CommonServiceLocator;
using Newtonsoft.Json;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Sync;
using Newtonsoft.Json.Linq;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Newtonsoft.Json.Serialization;

namespace SeltaVo.Utils.JavaScriptHandler
{
    public class XpagesGetVaultSessionHelper : MyInsightsJavaScriptHelpers2
    {
        public const string GET_VAULT_SESSION_FUNCTION_NAME = "getVaultSessionId";
        const string MESSAGE_KEY = "message";
        const string COMMAND_KEY = "command";
        const string COMMAND_SUCCESS_VALUE = "queryReturn";
        const string COMMAND_ERROR_VALUE = "error";
        const string DATA_KEY = "data";
        const string SESSION_ID_KEY = "sessionId";
        const string INSTANCE_URL_KEY = "instanceUrl";
        const string ISSANDBOX_KEY = "isSandbox";
        public XpagesGetVaultSessionHelper(Dictionary<string, object> requestPayload, IJavaScriptHelpersManager javaScriptHelpersManager, IDataService dataSrc)
        {
            _requestPayload = requestPayload;
            _javaScriptHelpersManager = javaScriptHelpersManager;
            _dataSrc = dataSrc;
        }

        public override async Task RunRequest()
        {
            var success = false;
            var sessionId = string.Empty;
            var instanceUrl = string.Empty;
            try
            {
                var authService = ServiceLocator.Current.GetInstance<IAuthProvider>();
                var sessionContextProvider = ServiceLocator.Current.GetInstance<SessionContextProvider>();
                sessionId = authService.SessionId;
                // If reading the endpoint throws, the catch reports failure even though a session
                // id was already read.
                instanceUrl = sessionContextProvider.AuthContext.RestApiParams.XVaultEndPoint;
                // instanceUrl is not checked, so an empty URL is still reported with success when
                // a session id exists.
                success = sessionId.IsSomething();
            }
            catch (Exception e)
            {
                success = false;
                Logger.WriteException("XpagesGetSsoAccessTokenHelper", e);
            }
            var successResponse = new Dictionary<string, object>
            {
                {"success", success},
                {"messageId", MessageId},
                {COMMAND_KEY, COMMAND_SUCCESS_VALUE}
            };
            if (success)
            {
                successResponse["data"] = new Dictionary<string, string>
                {
                    {SESSION_ID_KEY, sessionId},
                    {INSTANCE_URL_KEY, instanceUrl},
                    {ISSANDBOX_KEY, string.Equals(CommFunc.OrgType, "Sandbox", StringComparison.OrdinalIgnoreCase).ToString().ToLower()}
                };
            }
            else
            {
                // Replaces the "queryReturn" set above, so a failure carries the "error" command
                // with a fixed message.
                successResponse[COMMAND_KEY] = COMMAND_ERROR_VALUE;
                successResponse[MESSAGE_KEY] = "Failed to retrieve Vault Session ID.";
            }
            RunCallBack(JsonConvert.SerializeObject(successResponse), _javaScriptHelpersManager);
            RealTimeSyncUtils.TriggerAutoSend();
        }
    }
}
