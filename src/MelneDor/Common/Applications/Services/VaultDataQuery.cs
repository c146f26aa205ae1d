/*
 * Calls the Vault REST API and a separate metadata service over HTTP to describe objects, list
 * object names, run queries, read attachment field text, and create or update records. The
 * endpoint URLs and session token are read from the session context on every call, so they follow
 * the current session; the API version comes from the auth settings. Each request builds a new
 * client with a five-minute timeout. RunQuery turns the JSON response into dictionaries of typed
 * values, using the field descriptions returned with it. CreateNewObject and UpdateObject first
 * upload non-empty attachment text to staging and replace the field value with the staging path,
 * then PUT the record and read back its id. Non-success HTTP statuses throw from
 * EnsureSuccessStatusCode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Utilities;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Interfaces.Models.Auth;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Wrappers;
using SeltaVo.Service;

namespace MelneDor.Common.Applications.Services
{
    public class VaultDataQuery : IVaultDataQuery
    {

        private readonly ILogWrapper _logWrapper;
        private readonly SessionContextProvider _sessionContextProvider;
        private readonly AuthSettings _authSettings;

        public VaultDataQuery(SessionContextProvider sessionContextProvider, AuthSettings authSettings, ILogWrapper logWrapper)
        {
            _sessionContextProvider = sessionContextProvider;
            _authSettings = authSettings;
            _logWrapper = logWrapper;
        }

        /// <summary>
        /// These are evaluated on each use and are null when there is no auth context; string
        /// concatenation treats null as empty.
        /// </summary>
        private string _vaultApiUrl => _sessionContextProvider?.AuthContext?.RestApiParams?.EndPoint;
        private string _appUrl => _sessionContextProvider?.AuthContext?.RestApiParams?.BaseApiAddress;
        private string _sessionId => _sessionContextProvider?.AuthContext?.RestApiParams?.SecurityToken;
        private string _apiVer => _authSettings?.ApiVersion;

        public async Task<DescribeObjectResult> DescribeVObjectAsync(string vObjectName)
        {
            var result = new DescribeObjectResult();

            // A blank name returns an empty result without sending a request.
            if (string.IsNullOrWhiteSpace(vObjectName))
                return result;

            var client = CreateTortenexHttpClient();

            // The device header goes only on this client, which is created for this single call.
            client.DefaultRequestHeaders.Add("device", "CRM_Engage__v");

            using (HttpResponseMessage response = await client.GetAsync(_appUrl + "/api/v1/sync-replication/metadata/objects/details?name=" + vObjectName))
            {
                // A non-success status throws here, and JObject.Parse throws if the body is not a
                // JSON object.
                response.EnsureSuccessStatusCode();
                string content = await response.Content.ReadAsStringAsync();
                var jObj = JObject.Parse(content) as JToken;
                if (jObj != null)
                {
                    result = JsonConvert.DeserializeObject<DescribeObjectResult>(jObj.ToString(), GetJsonErrorHandler());
                }

                return result;
            }
        }

        private JsonSerializerSettings GetJsonErrorHandler()
        {
            // Marks every serialization error as handled, so a bad member is skipped instead of
            // failing the whole result. The two converters are given Unknown as the fallback for
            // FieldType and ControlSectionType. Null values are ignored, so defaults on the target
            // are kept.
            return new JsonSerializerSettings
            {
                Error = (se, ev) => { ev.ErrorContext.Handled = true; },
                Converters =
                {
                    new EnumWithErrorHandlingJsonConverter<FieldType>(FieldType.Unknown),
                    new EnumWithErrorHandlingJsonConverter<global::Metadata.ControlSectionType>(global::Metadata.ControlSectionType.Unknown)
                },
                NullValueHandling = NullValueHandling.Ignore
            };
        }

        public async Task<List<string>> GetObjectNames()
        {
            var result = new List<string>();

            HttpClient client = CreateVaultHttpClient();

            HttpResponseMessage response = await client.GetAsync(_vaultApiUrl + "/" + _apiVer + "/app/vaultcrm/metadata/objects");
            using (response)
            {
                response.EnsureSuccessStatusCode();
                string content = await response.Content.ReadAsStringAsync();

                // Reads the "data" array and keeps only entries whose "name" is a non-null string;
                // a response without "data" gives an empty list.
                if (JObject.Parse(content).TryGetValue("data", out var jDataArr))
                    foreach (var jObjName in jDataArr.Children())
                    {
                        var propName = jObjName["name"];
                        if (propName != null)
                        {
                            var name = propName.Value<string>();
                            if (name != null)
                                result.Add(name);
                        }
                    }

                return result;
            }
        }

        public async Task<Tuple<bool, string>> GetAttachmentFieldValue(string objectName, string objectId, string fieldName)
        {
            // Returns (false, "") for any blank argument, for null or zero-length content, or
            // after logging an exception; otherwise it returns (true, text), with the bytes
            // decoded as UTF-8.
            if (StringExtensions.IsNothing(objectName) || StringExtensions.IsNothing(objectId) ||
                StringExtensions.IsNothing(fieldName))
                return new Tuple<bool, string>(false, string.Empty);

            try
            {
                var attachFldService = ServiceLocator.Current.GetInstance<IAttachmentFieldService>();
                var attFieldValue = await attachFldService.DownloadAttachmentFieldAsByte(objectName, objectId, fieldName);
                if (attFieldValue == null || attFieldValue.Length == 0)
                    return new Tuple<bool, string>(false, string.Empty);
                return new Tuple<bool, string>(true, System.Text.Encoding.UTF8.GetString(attFieldValue));
            }
            catch (Exception ex)
            {
                _logWrapper.WriteException(ex);
            }
            return new Tuple<bool, string>(false, string.Empty);
        }

        public async Task<Tuple<bool, List<Dictionary<string, object>>>> RunQuery(string qry)
        {
            // Stays (false, null) unless the status is SUCCESS or WARNING, ignoring case, and the
            // response has data, a queryDescribe with fields and object, and responseDetails.
            var result = new Tuple<bool, List<Dictionary<string, object>>>(false, null);

            HttpClient client = CreateVaultHttpClient();

            // Asks for the query description. Without "queryDescribe" in the response, the method
            // returns false.
            client.DefaultRequestHeaders.Add("X-VaultAPI-DescribeQuery", "true");

            // The query is sent as a URL-encoded form body, "q=<query>", not in the URL.
            var qryContent = new StringContent("q=" + System.Web.HttpUtility.UrlEncode(qry), System.Text.Encoding.UTF8);
            qryContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");


            HttpResponseMessage response = await client.PostAsync(_vaultApiUrl + "/" + _apiVer + "/query", qryContent);
            using (response)
            {
                response.EnsureSuccessStatusCode();
                string content = await response.Content.ReadAsStringAsync();

                JObject jResponseRoot = JObject.Parse(content);
                if (jResponseRoot.TryGetValue("responseStatus", out var jResponseStatus) &&
                    jResponseStatus.Value<string>() is var responseStatusVal && responseStatusVal != null &&
                    (string.Equals(responseStatusVal, "SUCCESS", StringComparison.CurrentCultureIgnoreCase) ||
                    string.Equals(responseStatusVal, "WARNING", StringComparison.CurrentCultureIgnoreCase)))
                {
                    JToken jData, jQueryDescribe;
                    if (jResponseRoot.TryGetValue("data", out jData) && jResponseRoot.TryGetValue("queryDescribe", out jQueryDescribe))
                    {
                        JToken jFields; // perf: complexity goes from O(records*fields^2) to O(records*fields)
                        if ((jFields = jQueryDescribe.Value<JToken>("fields")) != null && jQueryDescribe.Value<JToken>("object") != null &&
                            jResponseRoot.TryGetValue("responseDetails", out var jRespDetails))
                        {
                            var list = new List<Dictionary<string, object>>();
                            // Builds a lookup by field name once, so each record field finds its
                            // description directly instead of searching the field list. A
                            // duplicate field name makes Add throw outside the per-field try, and
                            // that ends RunQuery.
                            var dictFieldName2Field = new Dictionary<string, Field>();
                            foreach (var fld in jFields.Children())
                                dictFieldName2Field.Add(fld.Value<string>("name"), fld.ToObject<Field>());

                            foreach (JToken jRecord in jData.Children())
                            {
                                var newRecord = new Dictionary<string, object>();
                                foreach (var jKvp in jRecord.Children())
                                {
                                    if (jKvp is JProperty jProp)
                                    {
                                        string fieldName = jProp.Name;
                                        // Record properties that have no description are left out
                                        // of the resulting dictionary.
                                        if (dictFieldName2Field.TryGetValue(fieldName, out var fieldDesc))
                                        {
                                            try
                                            {
                                                object? value = null;
                                                var jValue = jProp.Value;
                                                // An array value is reduced to its first element. An
                                                // empty array throws, and that is caught below, so
                                                // the field is dropped.
                                                if (jValue is JArray jArray)
                                                    jValue = jArray[0];

                                                // A JSON null skips conversion, but the key is still
                                                // added with a null value.
                                                if (jValue.Type != JTokenType.Null)
                                                    switch (fieldDesc.Type)
                                                    {
                                                        case FieldType.Picklist:
                                                            value = jValue.ToObject<string>();
                                                            break;
                                                        case FieldType.Boolean:
                                                            value = jValue.ToObject<bool?>();
                                                            break;
                                                        case FieldType.Number:
                                                            // Whole numbers (scale 0) are read as long and
                                                            // narrowed to int when they fit: 42 becomes int 42,
                                                            // while 3000000000 stays long. Any other scale is
                                                            // read as double.
                                                            if (fieldDesc.Scale == 0)
                                                            {
                                                                value = jValue.ToObject<long?>();
                                                                if (value is long whole && whole >= int.MinValue && whole <= int.MaxValue) value = (int)whole;
                                                            }
                                                            else
                                                                value = jValue.ToObject<double>();
                                                            break;
                                                        default:
                                                            value = jValue.ToObject<string>();
                                                            break;
                                                    }

                                                newRecord.Add(fieldName, value);
                                            }
                                            catch (Exception ex)
                                            {
                                                // A field that fails conversion is logged and left
                                                // out; the rest of the record is kept.
                                                _logWrapper.Error(ex);
                                            }
                                        }
                                    }
                                }
                                // Every record is added, even one with no described fields, so the
                                // list has one entry per data element.
                                list.Add(newRecord);
                            }
                            result = new Tuple<bool, List<Dictionary<string, object>>>(true, list);
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Uploads each listed field's non-empty string value as a txt file to staging and replaces
        /// that value in the caller's dictionary with the staging path. Fields that are absent, not
        /// strings or empty are left alone. The method stops and returns false at the first failed
        /// upload, and fields already replaced stay replaced.
        /// </summary>
        private async Task<bool> ProcessAttachmentFields(Dictionary<string, object> record, HashSet<string> attachmentFields)
        {
            var attachFldService = ServiceLocator.Current.GetInstance<IAttachmentFieldService>();
            var activeDeviceId = ServiceLocator.Current.GetInstance<IClmDeviceIdProvider>().DeviceId;
            foreach (var attachFld in attachmentFields)
            {
                if (record.TryGetValue(attachFld, out var attData) && attData is string attStr && StringExtensions.IsSomething(attStr))
                {
                    string attPath = attachFldService.GenerateUploadFilePath(activeDeviceId, attachFld, "txt");
                    bool attUploaded = await attachFldService.UploadStringAttachmentFieldToStaging(attPath, attStr);
                    if (!attUploaded)
                        return false;
                    record[attachFld] = attPath;
                }
            }

            return true;
        }

        public async Task<Tuple<bool, string>> CreateNewObject(string objectName, Dictionary<string, object> record, HashSet<string> attachmentFields)
        {
            if (string.IsNullOrWhiteSpace(objectName))
                throw new Exception("objectName is null or empty");
            StringContent content;

            // attachmentFields must not be null, because Count is read from it. If an upload
            // fails, the method returns (false, "") without sending the PUT.
            if (attachmentFields.Count > 0 && (!await ProcessAttachmentFields(record, attachmentFields)))
                return new Tuple<bool, string>(false, string.Empty);

            var client = CreateVaultHttpClient();
            // The body is a JSON array that holds the single record; a null record is sent as an
            // empty body.
            content = new StringContent(record == null ? string.Empty : JsonConvert.SerializeObject(new List<Dictionary<string, object>> { record }));
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            // Uses the same PUT URL as UpdateObject; the only difference in the body is the id
            // entry that UpdateObject adds.
            var response = await client.PutAsync($"{_vaultApiUrl}/{_apiVer}/app/vaultcrm/transactions/{objectName}", content);
            using (response)
                return await ParseCreateUpdateRecordResponse(response);
        }

        public async Task<Tuple<bool, string>> UpdateObject(string objectName, string recordId, Dictionary<string, object> record, HashSet<string> attachmentFields)
        {
            if (string.IsNullOrWhiteSpace(objectName))
                throw new Exception("objectName is null or empty");
            StringContent content;

            if (attachmentFields.Count > 0 && (!await ProcessAttachmentFields(record, attachmentFields)))
                return new Tuple<bool, string>(false, string.Empty);

            var client = CreateVaultHttpClient();
            // Writes the id into the caller's dictionary, overwriting any existing "id", so it is
            // serialized with the fields.
            record["id"] = recordId;
            content = new StringContent(record == null ? string.Empty : JsonConvert.SerializeObject(new List<Dictionary<string, object>> { record }));
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            var response = await client.PutAsync($"{_vaultApiUrl}/{_apiVer}/app/vaultcrm/transactions/{objectName}", content);
            using (response)
                return await ParseCreateUpdateRecordResponse(response);
        }

        /// <summary>
        /// Returns (true, id) only when the top-level status is SUCCESS or WARNING, "data" is a
        /// non-empty array, and its first element has status SUCCESS (WARNING is not accepted at
        /// this level) and a data.id string. Only the first element is checked.
        /// </summary>
        private static async Task<Tuple<bool, string>> ParseCreateUpdateRecordResponse(HttpResponseMessage response)
        {
            var result = new Tuple<bool, string>(false, string.Empty);
            response.EnsureSuccessStatusCode();

            JObject jResponseRoot = JObject.Parse(await response.Content.ReadAsStringAsync());
            JToken jCreateUpdateData;
            if (jResponseRoot.TryGetValue("responseStatus", out var jResponseStatus) && jResponseStatus.Value<string>() is var rootResponseStatus && rootResponseStatus != null &&
                (string.Equals(rootResponseStatus, "SUCCESS", StringComparison.CurrentCultureIgnoreCase) ||
                 string.Equals(rootResponseStatus, "WARNING", StringComparison.CurrentCultureIgnoreCase)) &&
                jResponseRoot.TryGetValue("data", out jCreateUpdateData) &&

                jCreateUpdateData is JArray jDataArray && jDataArray.Any() && // <- there must be a data element
                jDataArray[0] is JObject jDataElem && jDataElem.TryGetValue("responseStatus", out var jCreateUpdateStatus) &&
                jCreateUpdateStatus.Value<string>() is var createUpdateStatus && createUpdateStatus != null && string.Equals(createUpdateStatus, "SUCCESS", StringComparison.CurrentCultureIgnoreCase) && jDataElem.TryGetValue("data", out var jStatus) &&
                jStatus is JObject jData && jData.TryGetValue("id", out var objId) && objId.Value<string>() is var recordId && recordId != null)
                result = new Tuple<bool, string>(true, recordId);
            return result;
        }

        private HttpClientWithProxyCredentials CreateVaultHttpClient()
        {
            // 300000 ms is five minutes.
            var client = new HttpClientWithProxyCredentials
            {
                Timeout = TimeSpan.FromMilliseconds(300000)
            };
            client.DefaultRequestHeaders.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));
            // The raw session token is sent as the Authorization value, with no scheme prefix.
            client.DefaultRequestHeaders.Add("Authorization", _sessionId);

            return client;
        }

        private HttpClientWithProxyCredentials CreateTortenexHttpClient()
        {
            // Uses the same timeout as the Vault client, but sends the session and endpoint in
            // X-Vault headers along with the app's formatted version and a capability level.
            var client = new HttpClientWithProxyCredentials
            {
                Timeout = TimeSpan.FromMilliseconds(300000)
            };
            client.DefaultRequestHeaders.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));
            client.DefaultRequestHeaders.Add("X-Vault-Session", _sessionId);
            client.DefaultRequestHeaders.Add("X-Vault-Endpoint", _sessionContextProvider?.AuthContext?.RestApiParams?.XVaultEndPoint);
            client.DefaultRequestHeaders.Add("softwareVersion", RunTimeInfo.FormattedVersion);
            client.DefaultRequestHeaders.Add("capabilityLevel", "3");
            return client;
        }
    }
}
