/*
 * Answers the vault data and metadata interfaces from local services resolved through the service
 * locator on every call. Reads go through the query service: SQL text is run there and the rows
 * come back as JSON tokens or as a single dictionary. Creates and updates go to the database
 * service. Attachment reads and checks go to the attachment field service. The class has no
 * fields, so its calls share no state and need no particular order.
 */
namespace MelneDor.Common.Applications.Services {
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using CommonServiceLocator;
    using Interfaces;
    using Interfaces.Models;
    using global::Metadata.SeltaVo.Metadata.VaultObject;
    using Newtonsoft.Json.Linq;
    using Tortenex.CrmDesktop.Common.Interfaces.Services;
    using SeltaVo;
    using Wrappers;

    #endregion

    public class LocalSfdcDataService : IVaultDataService, IVaultMetadataService {
        #region Methods


        /// <summary>
        /// The text is first converted to SQL notation and then run. A null result or a false
        /// success flag gives null rather than an empty result, so callers must check for null.
        /// </summary>
        public async Task<QueryResult<JToken>> QueryAsync(string qry) {
            string sqlQuery = ClmApiDataServiceShared.EnsureSQLNotation(qry);
            var res = await ServiceLocator.Current.GetInstance<IWMDataQuery>().RunQueryOnWM(sqlQuery);

            if(res == null || !res.Item1) {
                return null;
            }

            var records = new List<JToken>();
            var queryRes = new QueryResult<JToken> {
                Records = records
            };

            // Each row is converted on its own. A row that fails conversion is logged at Info
            // level and skipped, so one bad row does not lose the rest of the result.
            foreach(var item in res.Item2) {
                try {
                    records.Add(JToken.FromObject(item));
                } catch(Exception err) {
                    ServiceLocator.Current.GetInstance<ILogWrapper>().Info(err.ToString());
                }
            }

            return queryRes;
        }

        /// <summary>
        /// The local database answers a query with all its records at once and gives no
        /// NextRecordsUrl, so there is never a further page: the answer is an empty, finished page.
        /// </summary>
        public Task<QueryResult<JToken>> QueryContinuationAsync(string nextRecordsUrl) {
            return Task.FromResult(new QueryResult<JToken> {
                Records = new List<JToken>(),
                Done = true
            });
        }

        /// <summary>
        /// The raw form just delegates, so raw and normal queries behave the same here.
        /// </summary>
        public async Task<QueryResult<JToken>> QueryAsyncRaw(string qry) {
            return await QueryAsync(qry);
        }

        public async Task<List<string>> GetObjectNamesAsyncCached() {
            return await ServiceLocator.Current.GetInstance<IWMDataQuery>().GetObjectNames();
        }

        public async Task<DescribeObjectResult> DescribeAsyncCached(string objectName) {
            return await ServiceLocator.Current.GetInstance<IWMDataQuery>().DescribeVObjectAsync(objectName);
        }

        /// <summary>
        /// Builds a single-record SELECT. Single quotes in the id are doubled, so O'Neil becomes
        /// 'O''Neil'. The field list, object name and where field are inserted exactly as given. No
        /// caching happens in this method, and a failed query gives null.
        /// </summary>
        public async Task<Dictionary<string, object>> QueryAsyncCached(IEnumerable<string> fields, string objName, string objId, string whereField = "id") {
            var fieldsStr = string.Join(",", fields);
            var escapedId = objId?.Replace("'", "''");

            string sqlQuery = $"SELECT {fieldsStr} FROM {objName} WHERE {whereField}='{escapedId}'";
            var res = await ServiceLocator.Current.GetInstance<IWMDataQuery>().RunQueryOnWM(sqlQuery);

            if(res == null || !res.Item1) {
                return null;
            }
            // Only the first row is returned, or null when the query matched nothing.
            return res.Item2.FirstOrDefault();
        }

        public async Task<SuccessResponse> UpdateAsync(string objectName, string recordId, Dictionary<string, object> record, HashSet<string> attachmentFields) {
            var res = await ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.ValroNor.IVodDatabaseService>().UpdateObject(objectName, recordId, record, attachmentFields);
            // Success requires a non-null result whose flag is true, and the Id is copied only
            // then. A failed update therefore leaves Id unset.
            var resp = new SuccessResponse {
                Success = res?.Item1 == true
            };
            if(resp.Success)
                resp.Id = res.Item2;
            return resp;
        }

        public async Task<SuccessResponse> CreateAsync(string objectName, Dictionary<string, object> record, HashSet<string> attachmentFields) {
            var res = await ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.ValroNor.IVodDatabaseService>().CreateNewObject(objectName, record, attachmentFields);
            // Same rule as the update: Id is filled in only when the create reports success.
            var resp = new SuccessResponse {
                Success = res?.Item1 == true
            };
            if(resp.Success)
                resp.Id = res.Item2;
            return resp;
        }

        public async Task<JToken> GetAttachmentFieldValue(string objectName, string objectId, string fieldName, string fileHandle) {
            var service = ServiceLocator.Current.GetInstance<IAttachmentFieldService>();
            // The metadata for the one file handle supplies the Md5Hash used to fetch the bytes.
            // If there is no metadata entry, or the bytes are empty, the result is null. Otherwise
            // the bytes are decoded as UTF-8 text.
            var meta = service.GetAttachmentFieldMetadataHPCR(new HashSet<string> { fileHandle }).FirstOrDefault();
            if(meta == null) {
                return null;
            }

            var data = await service.GetAttachmentFieldBytes(objectName, objectId, fieldName, meta.Md5Hash);
            if(data == null || data.Length == 0) {
                return null;
            }

            return new JValue(Encoding.UTF8.GetString(data));
        }

        public async Task<(AttachmentFieldValidationResult Result, string FailedId)> ValidateAttachmentFields(string objectName, HashSet<string> ids, HashSet<string> fieldNames, HashSet<string> fileHandles) {
            try {
                var service = ServiceLocator.Current.GetInstance<IAttachmentFieldService>();
                var meta = service.GetAttachmentFieldMetadataHPCR(fileHandles);
                // There must be exactly one metadata entry per handle. For example, three handles
                // but only two entries give MissingData.
                if(meta == null || meta.Count == 0 || meta.Count != fileHandles.Count) {
                    return (AttachmentFieldValidationResult.MissingData, null);
                }

                // Entries are checked in order and the first failing one stops the loop, returning
                // its result with that entry's Id.
                foreach(var m in meta) {
                    var res = ClmApiDataServiceShared.ValidateAttachmentFieldMeta(objectName, m);
                    if(res != AttachmentFieldValidationResult.NoErrors) {
                        return (res, m.Id);
                    }
                }

                return (AttachmentFieldValidationResult.NoErrors, null);
            } catch(Exception ex) {
                ServiceLocator.Current.GetInstance<ILogWrapper>().WriteException(ex);
                return (AttachmentFieldValidationResult.Exception, null);
            }
        }

        public void ClearCache() {
        }
        #endregion
    }
}
