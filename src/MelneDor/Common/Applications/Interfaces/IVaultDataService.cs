/*
 * Reads and writes vault records as JSON tokens. It runs queries, follows continuation URLs and
 * fetches chosen fields of one record with caching. It also creates and updates records with
 * attachment fields, reads an attachment value, and validates attachment fields across sets of
 * ids, field names and file handles.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using MelneDor.Common.Applications.Interfaces.Models;

namespace MelneDor.Common.Applications.Interfaces;

public interface IVaultDataService
{
    Task<QueryResult<JToken>> QueryAsync(string qry);
    Task<QueryResult<JToken>> QueryContinuationAsync(string nextRecordsUrl);
    Task<QueryResult<JToken>> QueryAsyncRaw(string qry);
    /// <summary>
    /// whereField names the field matched against objId; it defaults to id.
    /// </summary>
    Task<Dictionary<string, object>> QueryAsyncCached(IEnumerable<string> fields, string objName, string objId, string whereField = "id");
    Task<SuccessResponse> UpdateAsync(string objectName, string recordId, Dictionary<string, object> record, HashSet<string> attachmentFields);
    Task<SuccessResponse> CreateAsync(string objectName, Dictionary<string, object> record, HashSet<string> attachmentFields);
    Task<JToken> GetAttachmentFieldValue(string objectName, string objectId, string fieldName, string fileHandle);
    /// <summary>
    /// FailedId goes with Result and is the Id of the first record whose attachment field failed.
    /// </summary>
    Task<(AttachmentFieldValidationResult Result, string FailedId)> ValidateAttachmentFields(string objectName, HashSet<string> ids, HashSet<string> fieldNames, HashSet<string> fileHandles);
    void ClearCache();
}
