/*
 * Answers a page script's getMessages request. It reads an array of message requests from the
 * request payload and resolves each entry's text through the message service. It then sends a JSON
 * reply with success, messages and messageId through RunCallBack and starts an automatic send. The
 * message service comes from the service locator at construction. The payload, helpers manager and
 * data service are kept in inherited fields that RunRequest and RunCallBack use.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Sync;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Newtonsoft.Json.Linq;

namespace SeltaVo.Utils.JavaScriptHandler
{
    /// <summary>
    /// Implementation of the Java API getMessages() for myinsights-messages
    /// contract javascript library.
    /// </summary>
    public class MyInsightsMessagesJsHelper : MyInsightsJavaScriptHelpers2
    {
        /// <summary>
        /// Shape of one entry in the request array; Newtonsoft fills it by matching JSON property
        /// names to these properties without regard to case.
        /// </summary>
        public class MessageRequest
        {
            public string Name { get; set; }
            public string Group { get; set; }
            /// <summary>
            /// Fallback text passed to the message service together with name and group; it is not
            /// echoed back in the response.
            /// </summary>
            public string Default { get; set; }
        }

        /// <summary>
        /// One entry of the reply's messages array, serialized with the lower-case keys name, group
        /// and text.
        /// </summary>
        public class MessageResponse
        {
            public MessageResponse(MessageRequest request, string text)
            {
                Name = request.Name;
                Group = request.Group;
                Text = text;
            }

            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("group")]
            public string Group { get; set; }

            [JsonProperty("text")]
            public string Text { get; set; }
        }

        public const string GET_MESSAGES_FUNCTION_NAME = "getMessages";
        private const string MESSAGES_JSON_KEY = "messages";

        private IMessageService _messageService;

        public MyInsightsMessagesJsHelper(Dictionary<string, object> requestPayload, IJavaScriptHelpersManager javaScriptHelpersManager, IDataService dataSrc)
        {
            _requestPayload = requestPayload;
            _javaScriptHelpersManager = javaScriptHelpersManager;
            _dataSrc = dataSrc;

            _messageService = ServiceLocator.Current.GetInstance<IMessageService>();
        }

        public override Task RunRequest()
        {
            var messagesResponse = new List<MessageResponse>();
            // Becomes true only after at least one entry is resolved, so an empty array or a
            // payload value that is not a JArray replies with success false and no messages.
            var success = false;

            try
            {
                var requestParams = getPayloadValue(TOKEN_JSON_KEY) as JArray;
                if (requestParams != null)
                {
                    foreach (var messageRequestRaw in requestParams)
                    {
                        var request = messageRequestRaw.ToObject<MessageRequest>();
                        var text = _messageService.GetMessageText(request.Name, request.Group, request.Default);
                        messagesResponse.Add(new MessageResponse(request, text));
                        success = true;
                    }
                }
            }
            catch (Exception e)
            {
                success = false;
                // A failure on any entry discards the entries already resolved, so the reply is
                // all or nothing.
                messagesResponse = new List<MessageResponse>();
                Logger.WriteException(nameof(MyInsightsMessagesJsHelper), e);
            }

            var outputJson = new Dictionary<string, object>
            {
                {"success", success},
                {MESSAGES_JSON_KEY, messagesResponse},
                {"messageId", MessageId}
            };
            // The reply is sent on success and failure alike and carries MessageId so the script
            // can match it to its request.
            RunCallBack(JsonConvert.SerializeObject(outputJson), _javaScriptHelpersManager);
            Sync.RealTimeSyncUtils.TriggerAutoSend();

            // All work above is synchronous; the returned task is already complete.
            return Task.CompletedTask;
        }
    }
}
