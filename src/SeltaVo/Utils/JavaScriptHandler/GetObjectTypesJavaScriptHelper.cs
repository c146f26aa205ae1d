using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using MelneDor.Common.Applications.Interfaces;
using SeltaVo.Model;
using SeltaVo.Repository;

namespace SeltaVo.Utils.JavaScriptHandler
{
    /// <summary>
    /// Returns the list of active object types of the given object. It includes the id, name, and label for each object type.
    /// </summary>
    public class GetObjectTypesJavaScriptHelper : MyInsightsJavaScriptHelpers2
    {
        private readonly ICcmTranslator _ccmTranslator;

        /// <summary>
        /// Returns the list of active object types of the given object. It includes the id, name, and label for each object type.
        /// </summary>
        /// <param name="requestPayload">The payload associated with the command. See documentation for supported payloads for a given command.</param>
        /// <param name="javaScriptHelpersManager">Interface used by the JavaScriptHelpers class to interact indirectly with JavaScriptHandler.</param>
        /// <param name="ccmTranslator">CCM translator used to convert the object name to Vault format.</param>
        public GetObjectTypesJavaScriptHelper(Dictionary<string, object> requestPayload, IJavaScriptHelpersManager javaScriptHelpersManager, ICcmTranslator ccmTranslator)
        : base(requestPayload, javaScriptHelpersManager, null)
        {
            _ccmTranslator = ccmTranslator;
        }

        public override Task RunRequest()
        {
            if (!_requestPayload.TryGetValue("objectName", out var objectNameObj) || objectNameObj is null)
            {
                RunCallBack(JavaScriptHelpers.GetMissingParameterJSON("getObjectTypes", "objectName", getRequestPayloadString()), _javaScriptHelpersManager);
                return Task.CompletedTask;
            }

            string objectName = SObjectBuilder.GetRealSobjectName(objectNameObj.ToString());
            string vaultObjectName = _ccmTranslator.ObjectToVault(objectName);
            var desObj = metadata.GetDescribeObjectResult(vaultObjectName);
            if (desObj == null)
            {
                RunCallBack(JavaScriptHelpers.GetObjectNotAccesibleJSON("getObjectTypes", objectName), _javaScriptHelpersManager);
                return Task.CompletedTask;
            }

            /*
                Structure of ObjectTypeResponse - [{"id":"03730000001gxRwAAI","name":"Meeting","label":"Meeting","isActive":true}, ...]
            */
            List<ObjectTypeResponse> types = metadata.GetObjectTypes(vaultObjectName, ObjectTypeFilter.All)
                                                .Where(ot => ot.IsActive)
                                                .Select(ot => new ObjectTypeResponse() { Id = ot.Id, Name = ot.ApiName, IsActive = ot.IsActive, Label = ot.Label })
                                                .ToList();

            var retVal = new Dictionary<string, object> { { "success", true }, { objectName, types } };
            if (this.MessageId != null)
            {
                retVal.Add("messageId", this.MessageId.Value);
            }

            RunCallBack(Newtonsoft.Json.JsonConvert.SerializeObject(retVal), _javaScriptHelpersManager);
            return Task.CompletedTask;
        }

        private class ObjectTypeResponse
        {
            [JsonProperty("id")]
            public string Id { get; set; }
            [JsonProperty("name")]
            public string Name { get; set; }
            [JsonProperty("label")]
            public string Label { get; set; }
            [JsonProperty("isActive")]
            public bool IsActive { get; set; }
        }
    }
}
