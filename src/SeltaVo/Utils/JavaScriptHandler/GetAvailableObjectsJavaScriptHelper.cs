using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Interfaces;

namespace SeltaVo.Utils.JavaScriptHandler
{
    /// <summary>
    /// Returns the list of Tortenex Vault objects the mobile app can acess.
    /// </summary>
    public class GetAvailableObjectsJavaScriptHelper : MyInsightsJavaScriptHelpers2
    {
        private readonly ICcmTranslator _ccmTranslator;

        /// <summary>
        /// Returns the list of Tortenex Vault objects the mobile app can acess.
        /// </summary>
        /// <param name="requestPayload">The payload associated with the command. See documentation for supported payloads for a given command.</param>
        /// <param name="javaScriptHelpersManager">Interface used by the JavaScriptHelpers class to interact indirectly with JavaScriptHandler.</param>
        /// <param name="ccmTranslator">CCM translator used to convert the object name from persistent storage format.</param>
        public GetAvailableObjectsJavaScriptHelper(Dictionary<string, object> requestPayload, IJavaScriptHelpersManager javaScriptHelpersManager, ICcmTranslator ccmTranslator)
        : base(requestPayload, javaScriptHelpersManager, null)
        {
            _ccmTranslator = ccmTranslator;
        }

        public override Task RunRequest()
        {
            var objectNames = metadata.GetObjectNames();
            string responseData = BuildAvailableObjectsResponse(objectNames, _ccmTranslator);
            RunCallBack(responseData, _javaScriptHelpersManager);
            return Task.CompletedTask;
        }

        private string BuildAvailableObjectsResponse(IReadOnlyList<string> objects, ICcmTranslator ccmTranslator)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            if (objects != null)
            {
                foreach (string objectName in objects.OrderBy(x => x))
                {
                    data.Add(ccmTranslator.ObjectToSalesforce(objectName), new object());
                }
            }
            var result = new Dictionary<string, object> { { "success", true }, { ExternalServiceJavaScriptHelper.RESPONSE_DATA_HEADER_ARG_NAME, data } };
            if (this.MessageId != null)
            {
                result.Add("messageId", this.MessageId.Value);
            }
            return Newtonsoft.Json.JsonConvert.SerializeObject(result);
        }
    }
}
