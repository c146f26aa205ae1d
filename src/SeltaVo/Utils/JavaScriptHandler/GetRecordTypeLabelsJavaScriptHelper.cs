/*
 * Answers a getRecordTypeLabels request by reading objectName from the payload, normalizing it and
 * translating it to a vault name, checking that metadata can describe it, then returning the
 * object's active types as a map from Salesforce record type name to label. The map is nested
 * under the requested object name and sent as JSON through RunCallBack. A missing or null
 * objectName, or an object with no describe result, sends its own error JSON and stops.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using MelneDor.Common.Applications.Interfaces;
using SeltaVo.Model;
using SeltaVo.Repository;

namespace SeltaVo.Utils.JavaScriptHandler
{
    public class GetRecordTypeLabelsJavaScriptHelper : MyInsightsJavaScriptHelpers2
    {
        private readonly ICcmTranslator _ccmTranslator;

        public GetRecordTypeLabelsJavaScriptHelper(Dictionary<string, object> requestPayload, IJavaScriptHelpersManager javaScriptHelpersManager, ICcmTranslator ccmTranslator)
            : base(requestPayload, javaScriptHelpersManager, null)
        {
            _ccmTranslator = ccmTranslator;
        }

        /// <summary>
        /// The work is synchronous; exactly one callback is sent on every path before a completed
        /// task is returned.
        /// </summary>
        public override Task RunRequest()
        {
            if (!_requestPayload.TryGetValue("objectName", out var objectNameValue) || objectNameValue == null)
            {
                RunCallBack(JavaScriptHelpers.GetMissingParameterJSON("getRecordTypeLabels", "objectName", getRequestPayloadString()), _javaScriptHelpersManager);
                return Task.CompletedTask;
            }

            var sfdcObjectName = SObjectBuilder.GetRealSobjectName(objectNameValue.ToString());
            var translatedObjectName = _ccmTranslator.ObjectToVault(sfdcObjectName);

            var objResult = metadata.GetDescribeObjectResult(translatedObjectName);
            if (objResult == null)
            {
                RunCallBack(JavaScriptHelpers.GetObjectNotAccesibleJSON("getRecordTypeLabels", sfdcObjectName), _javaScriptHelpersManager);
                return Task.CompletedTask;
            }

            // Inactive types are dropped first; ToDictionary throws if two active types translate
            // to the same Salesforce name, so translations must be unique per object.
            var individualRecordTypes = metadata.GetObjectTypes(translatedObjectName)
                .Where(x => x.Active)
                .ToDictionary(
                    recType => _ccmTranslator.ObjectTypeToSalesforce(translatedObjectName, recType.ApiName),
                    recType => recType.Label);

            // For object X with one active type translating to T and labelled "Tee", this
            // serializes to {"success":true,"command":"queryReturn","X":{"T":"Tee"}}.
            var jsonRes = new Dictionary<string, object>
            {
                { "success", true },
                { "command", "queryReturn" },
                { sfdcObjectName, individualRecordTypes }
            };
            // messageId is included only when the request carried one.
            if (MessageId != null)
            {
                jsonRes.Add("messageId", MessageId.Value);
            }

            var serializedResponse = JsonConvert.SerializeObject(jsonRes);
            RunCallBack(serializedResponse, _javaScriptHelpersManager);

            return Task.CompletedTask;
        }
    }
}
