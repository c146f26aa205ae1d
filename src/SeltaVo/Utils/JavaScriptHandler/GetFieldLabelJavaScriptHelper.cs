using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Interfaces;
using SeltaVo.Model;
using SeltaVo.Repository;

namespace SeltaVo.Utils.JavaScriptHandler
{
    /// <summary>
    /// Returns the label for a given list of fields on the given object.
    /// </summary>
    public class GetFieldLabelJavaScriptHelper : MyInsightsJavaScriptHelpers2
    {
        private readonly ICcmTranslator _ccmTranslator;

        /// <summary>
        /// Returns the label for a given list of fields on the given object.
        /// </summary>
        /// <param name="requestPayload">The payload associated with the command. See documentation for supported payloads for a given command.</param>
        /// <param name="javaScriptHelpersManager">Interface used by the JavaScriptHelpers class to interact indirectly with JavaScriptHandler.</param>
        /// <param name="ccmTranslator">CCM translator used to convert the object and field names to Vault format.</param>
        public GetFieldLabelJavaScriptHelper(Dictionary<string, object> requestPayload, IJavaScriptHelpersManager javaScriptHelpersManager, ICcmTranslator ccmTranslator)
        : base(requestPayload, javaScriptHelpersManager, null)
        {
            _ccmTranslator = ccmTranslator;
        }

        public override Task RunRequest()
        {
            if (!_requestPayload.TryGetValue("objectName", out var objectNameObj) || objectNameObj is null)
            {
                RunCallBack(JavaScriptHelpers.GetMissingParameterJSON("getFieldLabel", "objectName", getRequestPayloadString()), _javaScriptHelpersManager);
                return Task.CompletedTask;
            }

            if (!_requestPayload.TryGetValue(FIELDS_FIELD_NAME, out var fieldsObj) || fieldsObj is null)
            {
                RunCallBack(JavaScriptHelpers.GetMissingParameterJSON("getFieldLabel", FIELDS_FIELD_NAME, getRequestPayloadString()), _javaScriptHelpersManager);
                return Task.CompletedTask;
            }

            string objectName = SObjectBuilder.GetRealSobjectName(objectNameObj.ToString());
            string vaultObjectName = _ccmTranslator.ObjectToVault(objectName);
            AnalyticsJavaScriptHelpers analyticsJsHelpers = null;
            if (AnalyticsJavaScriptHelpers.IsAccountsSalesSummaryInsightsObject(objectName))
            {
                analyticsJsHelpers = new AnalyticsJavaScriptHelpers();
            }
            else if (metadata.GetDescribeObjectResult(vaultObjectName) == null)
            {
                RunCallBack(JavaScriptHelpers.GetObjectNotAccesibleJSON("getFieldLabel", objectName), _javaScriptHelpersManager);
                return Task.CompletedTask;
            }

            Dictionary<string, object> retVal = new Dictionary<string, object>();
            List<string> invalidFields = new List<string>();
            foreach (string s in fieldsObj.ToString().Replace("[", "").Replace("]", "").Replace("\"", "").Split(','))
            {
                if (!string.IsNullOrEmpty(s))
                {
                    string fieldName = s.Trim();
                    string vaultFieldName = _ccmTranslator.FieldToVault(objectName, fieldName);
                    global::Metadata.SeltaVo.Metadata.VaultObject.Field desField = metadata.GetObjectField(vaultFieldName, vaultObjectName);
                    string label = string.Empty;
                    if (desField == null)
                    {
                        if (AnalyticsJavaScriptHelpers.IsAccountsSalesSummaryInsightsObject(objectName))
                        {
                            // Check if field is present in our metadata-hardcoded class instead. If it exists, the label field will be non-null.
                            label = analyticsJsHelpers?.GetFieldLabel(JavaScriptHelpers.FixIdFieldName(fieldName));
                            if (label == null)
                            {
                                invalidFields.Add(fieldName);
                                continue; // do not add it into the response-args.
                            }
                        }
                        else
                        {
                            invalidFields.Add(fieldName);
                            continue; // do not add it into the response-args.
                        }
                    }
                    else
                    {
                        label = desField.Label;
                    }

                    retVal.Add(fieldName, label);
                }
            }

            if (invalidFields.Any())
            {
                RunCallBack(JavaScriptHelpers.GetBadFieldNamesJSON("getFieldLabel", invalidFields), _javaScriptHelpersManager);
                return Task.CompletedTask;
            }

            Dictionary<string, object> args = new Dictionary<string, object> { { "success", true }, { objectName, retVal } };
            if (this.MessageId != null)
            {
                args.Add("messageId", this.MessageId.Value);
            }
            RunCallBack(Newtonsoft.Json.JsonConvert.SerializeObject(args), _javaScriptHelpersManager);
            return Task.CompletedTask;
        }
    }
}
