using System.Collections.Generic;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Interfaces;
using SeltaVo.Model;
using SeltaVo.Repository;

namespace SeltaVo.Utils.JavaScriptHandler
{
    /// <summary>
    /// Returns the label and plural label for the list of objects specified.
    /// </summary>
    public class GetObjectLabelsJavaScriptHelper : MyInsightsJavaScriptHelpers2
    {
        private readonly ICcmTranslator _ccmTranslator;

        /// <summary>
        /// Returns the label and plural label for the list of objects specified.
        /// </summary>
        /// <param name="requestPayload">The payload associated with the command. See documentation for supported payloads for a given command.</param>
        /// <param name="javaScriptHelpersManager">Interface used by the JavaScriptHelpers class to interact indirectly with JavaScriptHandler.</param>
        /// <param name="ccmTranslator">CCM translator used to convert the object name to Vault format.</param>
        public GetObjectLabelsJavaScriptHelper(Dictionary<string, object> requestPayload, IJavaScriptHelpersManager javaScriptHelpersManager, ICcmTranslator ccmTranslator)
        : base(requestPayload, javaScriptHelpersManager, null)
        {
            _ccmTranslator = ccmTranslator;
        }

        public override Task RunRequest()
        {
            if (!_requestPayload.TryGetValue("objectName", out var objectNameObj) || objectNameObj is null)
            {
                RunCallBack(JavaScriptHelpers.GetMissingParameterJSON("getObjectLabels", "objectName", getRequestPayloadString()), _javaScriptHelpersManager);
                return Task.CompletedTask;
            }

            string[] objectNames = objectNameObj.ToString().Replace("[", "").Replace("]", "").Replace("\"", "").Split(',');
            #region retVal -> JSON in [ key, [label,labelPlural] format.
            Dictionary<string, object> retVal = new Dictionary<string, object> { { "success", true } };
            if (this.MessageId != null)
            {
                retVal.Add("messageId", this.MessageId.Value);
            }

            foreach (string s in objectNames)
            {
                string objectName = SObjectBuilder.GetRealSobjectName(s.Trim());
                string vaultObjectName = _ccmTranslator.ObjectToVault(objectName);
                var desObj = metadata.GetDescribeObjectResult(vaultObjectName);
                string label = string.Empty;
                string labelPlural = string.Empty;
                if (desObj == null)
                {
                    // conditionally fallback to legacy built-in Analytics object labels, else return error response:
                    if (AnalyticsJavaScriptHelpers.IsAccountsSalesSummaryInsightsObject(objectName))
                    {
                        label = AnalyticsJavaScriptHelpers.GetObjectLabel(objectName, false);
                        labelPlural = AnalyticsJavaScriptHelpers.GetObjectLabel(objectName, true);
                    }
                    else
                    {
                        RunCallBack(GetFailJsonResponse(GetErrorMsg("0011",
                                                                                       new[] { "getObjectLabels", objectName }), "0011"), _javaScriptHelpersManager);
                        return Task.CompletedTask;
                    }
                }
                else
                {
                    label = desObj.Label;
                    labelPlural = desObj.LabelPlural;
                }

                List<object> list = new List<object> { new KeyValuePair<string, string>(label, labelPlural) };
                retVal[SObjectBuilder.GetRealSobjectName(objectName)] = list;
            }
            #endregion

            RunCallBack(Newtonsoft.Json.JsonConvert.SerializeObject(retVal), _javaScriptHelpersManager);
            return Task.CompletedTask;
        }
    }
}
