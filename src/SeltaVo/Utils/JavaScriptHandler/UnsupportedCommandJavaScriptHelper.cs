/*
 * Answers a command that no other helper handles by sending the page a callback whose success is
 * false.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace SeltaVo.Utils.JavaScriptHandler
{
    public class UnsupportedCommandJavaScriptHelper: MyInsightsJavaScriptHelpers2
    {
        public UnsupportedCommandJavaScriptHelper( Dictionary<string, object> requestPayload, IJavaScriptHelpersManager javaScriptHelpersManager )
            : base(requestPayload, javaScriptHelpersManager, null)
        {
        }

        public override Task RunRequest()
        {
            var requestObject = new Dictionary<string, object>
            {
                {"success", false}
            };

            // The messageId is added only when the request carried one; otherwise the reply holds
            // just the success flag.
            if(MessageId.HasValue)
                requestObject.Add("messageId", MessageId.Value);

            RunCallBack(JsonConvert.SerializeObject(requestObject), _javaScriptHelpersManager);
            return Task.CompletedTask;
        }
    }
}
