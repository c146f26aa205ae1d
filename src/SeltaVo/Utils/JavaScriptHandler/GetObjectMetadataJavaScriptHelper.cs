/*
 * Answers a request for one object's metadata. It reads "objectName" from the payload, maps it to
 * a Vault name and looks up that object's describe result. If found, it sends a JSON reply through
 * the callback: success, an optional messageId, and an entry under RESPONSE_DATA_HEADER_ARG_NAME
 * holding the name as given plus a name-sorted list of fields, each with a name and a data type. A
 * missing name or an unknown object goes through setError and runErrorCallBack instead of a normal
 * reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Interfaces;

namespace SeltaVo.Utils.JavaScriptHandler
{
    public class GetObjectMetadataJavaScriptHelper : MyInsightsJavaScriptHelpers2
    {
        private const string FIELDNAME_KEY = "name";
        private const string OBJECTNAME_KEY = "object";
        private const string FIELDS_KEY = "fields";
        private const string FIELD_DATATYPE_KEY = "dataType";

        private readonly ICcmTranslator _ccmTranslator;

        public GetObjectMetadataJavaScriptHelper(Dictionary<string, object> requestPayload, IJavaScriptHelpersManager javaScriptHelpersManager, ICcmTranslator ccmTranslator)
        : base(requestPayload, javaScriptHelpersManager, null)
        {
            _ccmTranslator = ccmTranslator;
        }

        public override Task RunRequest()
        {
            if (!_requestPayload.TryGetValue("objectName", out var objectNameObj) || objectNameObj is null)
            {
                // The error arguments are the command name, the "object" key and the whole payload
                // as a string.
                this.setError(JSHelperError.BigFragments.MISSING_PARAMETER, new[] { "getObjectMetadata", OBJECTNAME_KEY, getRequestPayloadString() });
                this.runErrorCallBack(_javaScriptHelpersManager);
                return Task.CompletedTask;
            }

            // Important: Do not use SObjectBuilder.GetRealSobjectName() to convert the object name. The metadata is returned with the original object name in the response args.
            string objectName = objectNameObj.ToString();
            // If there is no translator, or it returns null, the given name is used unchanged as
            // the Vault name.
            string vaultObjectName = _ccmTranslator?.ObjectToVault(objectName) ?? objectName;

            var desObj = metadata.GetDescribeObjectResult(vaultObjectName);
            if (desObj != null)
            {
                RunCallBack(BuildObjectMetadataResponse(desObj, objectName, _ccmTranslator), _javaScriptHelpersManager);
            }
            else
            {
                // An object with no describe result is reported as UNEXPECTED_EXCEPTION, with the
                // command name and the requested name.
                this.setError(JSHelperError.BigFragments.UNEXPECTED_EXCEPTION, new[] { "getObjectMetadata", objectName });
                this.runErrorCallBack(_javaScriptHelpersManager);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        ///  Returns the object name with the fields. For each field the object will have field name and type.
        /// </summary>
        /// <param name="desc"></param>
        /// <returns></returns>
        private string BuildObjectMetadataResponse(global::Metadata.SeltaVo.Metadata.VaultObject.DescribeObjectResult desc, string originalObjectName, ICcmTranslator ccmTranslator)
        {
            Dictionary<string, object> retVal = new Dictionary<string, object>();
            retVal.Add("success", true);
            if (this.MessageId != null)
            {
                retVal.Add("messageId", this.MessageId.Value);
            }

            Dictionary<string, object> args = new Dictionary<string, object>();
            var fields = new List<object>();

            args.Add(OBJECTNAME_KEY, originalObjectName);
            // Sorting is by Vault field name, so the output follows Vault order even when
            // translated names would sort differently; Vault names "b" and "a" come out as "a"
            // then "b".
            foreach (global::Metadata.SeltaVo.Metadata.VaultObject.Field fieldDesc in desc.Fields.OrderBy(x => x.Name))
            {
                IList<string> fieldChildrenToAdd = null;
                // A field whose translation returns null still appears, with an empty name.
                Dictionary<string, object> temp = new Dictionary<string, object>() {
                    { FIELDNAME_KEY, ccmTranslator.FieldToSalesforce(desc.Name, fieldDesc.Name, out fieldChildrenToAdd) ?? string.Empty },
                    { FIELD_DATATYPE_KEY, GetFieldDataType(fieldDesc) }
                };
                fields.Add(temp);
            }
            args.Add(FIELDS_KEY, fields);

            retVal.Add(ExternalServiceJavaScriptHelper.RESPONSE_DATA_HEADER_ARG_NAME, args);
            return Newtonsoft.Json.JsonConvert.SerializeObject(retVal);
        }

        private string GetFieldDataType(global::Metadata.SeltaVo.Metadata.VaultObject.Field field)
        {
            // Underscores are removed from the type's text, so a type whose text is "A_B" is
            // reported as "AB".
            return field.Type.ToString().Replace("_", string.Empty);
        }
    }
}
