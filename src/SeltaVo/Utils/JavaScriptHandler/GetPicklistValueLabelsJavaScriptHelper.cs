/*
 * Answers a getPicklistValueLabels request by reading objectName and field from the request
 * payload, normalizing the object name and translating object and field names to vault names
 * through the translator, then finding the field in metadata and returning its active picklist
 * values as JSON through RunCallBack. The checks run in a fixed order: missing parameter,
 * undescribed object, unknown field, then non-picklist field. Each failed check sends its own
 * error JSON and stops. The success shape depends on TranslatesFromSfdc: either a value-to-label
 * map keyed by Salesforce values, or a list of name/label/isActive objects using vault names.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using MelneDor.Common.Applications.Interfaces;
using SeltaVo.Model;
using SeltaVo.Repository;

namespace SeltaVo.Utils.JavaScriptHandler
{
    public class GetPicklistValueLabelsJavaScriptHelper : MyInsightsJavaScriptHelpers2
    {
        private readonly ICcmTranslator _ccmTranslator;

        /// <summary>
        /// The base receives null as its third argument; the translator stored here does every name
        /// mapping in both directions.
        /// </summary>
        public GetPicklistValueLabelsJavaScriptHelper(Dictionary<string, object> requestPayload, IJavaScriptHelpersManager javaScriptHelpersManager, ICcmTranslator ccmTranslator)
            : base(requestPayload, javaScriptHelpersManager, null)
        {
            _ccmTranslator = ccmTranslator;
        }

        public override Task RunRequest()
        {
            // All work is synchronous, so every path sends exactly one callback and returns an
            // already completed task; a key that is present but null counts as missing.
            if (!_requestPayload.TryGetValue("objectName", out var objectNameValue) || objectNameValue == null)
            {
                RunCallBack(JavaScriptHelpers.GetMissingParameterJSON("getPicklistValueLabels", "objectName", getRequestPayloadString()), _javaScriptHelpersManager);
                return Task.CompletedTask;
            }

            if (!_requestPayload.TryGetValue("field", out var fieldValue) || fieldValue == null)
            {
                RunCallBack(JavaScriptHelpers.GetMissingParameterJSON("getPicklistValueLabels", "field", getRequestPayloadString()), _javaScriptHelpersManager);
                return Task.CompletedTask;
            }

            // The normalized name, not the vault name, is used in error messages and as the
            // top-level response key, so the caller sees the name it asked with.
            var sfdcObjectName = SObjectBuilder.GetRealSobjectName(objectNameValue.ToString());
            var vaultObjectName = _ccmTranslator.ObjectToVault(sfdcObjectName);

            // A null describe result is treated as the object being inaccessible.
            var describeResult = metadata.GetDescribeObjectResult(vaultObjectName);
            if (describeResult == null)
            {
                RunCallBack(JavaScriptHelpers.GetObjectNotAccesibleJSON("getPicklistValueLabels", sfdcObjectName), _javaScriptHelpersManager);
                return Task.CompletedTask;
            }

            // The field name keeps the caller's spelling for the response key and errors, and is
            // translated against the normalized object name.
            var sfdcFieldName = fieldValue.ToString();
            var vaultFieldName = _ccmTranslator.FieldToVault(sfdcObjectName, sfdcFieldName);
            var field = metadata.GetObjectField(vaultFieldName, vaultObjectName, true);
            if (field == null)
            {
                RunCallBack(JavaScriptHelpers.GetBadFieldNamesJSON("getPicklistValueLabels", new[] { sfdcFieldName }), _javaScriptHelpersManager);
                return Task.CompletedTask;
            }

            // Only fields typed Picklist go on; other field types get a dedicated error rather
            // than an empty list.
            if (field.Type != FieldType.Picklist)
            {
                RunCallBack(JavaScriptHelpers.GetNotPicklistFieldJSON("getPicklistValueLabels", sfdcFieldName), _javaScriptHelpersManager);
                return Task.CompletedTask;
            }

            string serializedResponse;
            if (_ccmTranslator.TranslatesFromSfdc)
            {
                var picklistMap = new Dictionary<string, string>();

                foreach (var pickVal in field.ActivePicklistValues)
                {
                    // Vault value names are translated back to Salesforce values; when
                    // IsSomething(true) rejects the label, the translated value doubles as its own
                    // label.
                    var sfdcPicklistValue = _ccmTranslator.PicklistValueToSalesforce(vaultObjectName, vaultFieldName, pickVal.Name);
                    var label = pickVal.Label.IsSomething(true) ? pickVal.Label : sfdcPicklistValue;
                    // Indexer assignment means two vault values translating to the same Salesforce
                    // value do not throw; the later one's label wins.
                    picklistMap[sfdcPicklistValue] = label;
                }

                // For object X, field F and one value A labelled "Alpha", this serializes to
                // {"success":true,"X":{"F":{"A":"Alpha"}},"command":"queryReturn"}.
                var jsonRes = new Dictionary<string, object>
                {
                    { "success", true },
                    { sfdcObjectName, new Dictionary<string, object>
                        {
                            { sfdcFieldName, picklistMap }
                        }
                    },
                    { "command", "queryReturn" }
                };
                // messageId is added only when one exists, so requests without it get no such key
                // at all.
                if (MessageId != null)
                {
                    jsonRes.Add("messageId", MessageId.Value);
                }

                serializedResponse = JsonConvert.SerializeObject(jsonRes);
            }
            else
            {
                // Here names stay untranslated vault names, the label falls back to the name, and
                // IsActive is copied from each value's Active flag.
                var picklist = new Dictionary<string, List<PicklistValueResponse>>
                {
                    {
                        sfdcFieldName, field.ActivePicklistValues.Select(pickVal => new PicklistValueResponse
                        {
                            Name = pickVal.Name,
                            Label = pickVal.Label.IsSomething(true) ? pickVal.Label : pickVal.Name,
                            IsActive = pickVal.Active
                        }).ToList()
                    }
                };

                var jsonRes = new Dictionary<string, object>
                {
                    { sfdcObjectName, picklist },
                    { "success", true },
                    { "command", "queryReturn" }
                };
                if (MessageId != null)
                {
                    jsonRes.Add("messageId", MessageId.Value);
                }

                serializedResponse = JsonConvert.SerializeObject(jsonRes);
            }

            RunCallBack(serializedResponse, _javaScriptHelpersManager);
            return Task.CompletedTask;
        }

        /// <summary>
        /// JsonProperty sets the lower-case keys name, label and isActive in the serialized list
        /// entries.
        /// </summary>
        private class PicklistValueResponse
        {
            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("label")]
            public string Label { get; set; }

            [JsonProperty("isActive")]
            public bool IsActive { get; set; }
        }
    }
}
