/*
 * Serves record and metadata requests by passing them to an IVaultDataQuery client and reshaping
 * its tuple results into SuccessResponse, QueryResult<JToken> and dictionary forms. Three caches
 * sit in front of the client: per-record field values in _qryCache, object descriptions in a
 * case-insensitive dictionary, and the list of object names. The two ClearCache implementations
 * split these, so clearing data caches leaves metadata caches in place and the reverse. Create,
 * update and attachment validation return failure results instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Metadata.SeltaVo.Metadata.VaultObject;
using Newtonsoft.Json.Linq;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Interfaces.Models;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Enums.Api;
using Tortenex.CrmDesktop.Common.Models.Services;
using System.Collections.Concurrent;
using CommonServiceLocator;

namespace MelneDor.Common.Applications.Services;

public class VaultDataService : IVaultDataService, IVaultMetadataService
{
    private ILogWrapper _logWrapper;
    private readonly IVaultDataQuery _dataClient;
    /// <summary>
    /// Searched linearly. QueryAsyncCached keeps one entry per object id and object name pair and
    /// replaces that entry whenever it refreshes it.
    /// </summary>
    private readonly List<QueryCacheObj> _qryCache = new();
    private List<string> _globalVObjectNamesCache;
    /// <summary>
    /// Created lazily by DescribeAsyncCached and reset to null by the metadata ClearCache, so the
    /// next describe builds a fresh dictionary.
    /// </summary>
    private ConcurrentDictionary<string, DescribeObjectResult> _describeVObjectCache;
    private readonly string[] ALLOWED_APPROVED_DOC_ATTACH_FIELDS = new[]
    {
        "email_html_file__v",
        "email_template_fragment_html_file__v",
        "email_fragment_html_file__v"
    };
    
    public VaultDataService(IVaultDataQuery dataClient, ILogWrapper logWrapper)
    {
        _dataClient = dataClient;
        _logWrapper = logWrapper;
    }

    /// <summary>
    /// Which cache is cleared depends on the interface the caller holds: this one drops record
    /// values, the metadata one drops names and descriptions.
    /// </summary>
    void IVaultDataService.ClearCache()
    {
        _qryCache.Clear();
    }

    void IVaultMetadataService.ClearCache()
    {
        _globalVObjectNamesCache = null;
        _describeVObjectCache = null;
    }

    /// <summary>
    /// Id is filled only when the client reports success. A null response gives Success false with
    /// no Id.
    /// </summary>
    public async Task<SuccessResponse> CreateAsync(string objectName, Dictionary<string, object> record, HashSet<string> attachmentFields)
    {
        try
        {
            var response = await _dataClient.CreateNewObject(objectName, record, attachmentFields);
            
            return new SuccessResponse
            {
                Success = response?.Item1 ?? false,
                Id = response?.Item1 == true ? response?.Item2 : null
            };
        }
        catch (Exception ex)
        {
            // The exception is logged at Info level and its message is returned in Errors.
            _logWrapper?.Info(ex.Message);
            
            return new SuccessResponse
            {
                Success = false,
                Errors = ex.Message
            };
        }
    }

    private async Task<DescribeObjectResult> DescribeAsync(string objectName)
    {
        try
        {
            return await _dataClient.DescribeVObjectAsync(objectName);
        }
        catch (Exception ex)
        {
            _logWrapper?.Info(ex.Message);
        }
        // A failed describe yields null, which DescribeAsyncCached does not cache.
        return null;
    }

    public async Task<DescribeObjectResult> DescribeAsyncCached(string objectName)
    {
        if (_describeVObjectCache == null)
        {
            // Case-insensitive keys, so "Account__v" and "account__v" share one entry.
            _describeVObjectCache = new ConcurrentDictionary<string, DescribeObjectResult>(StringComparer.InvariantCultureIgnoreCase);
        }

        if (!_describeVObjectCache.ContainsKey(objectName))
        {
            var result = await DescribeAsync(objectName);
            // A null result is returned without caching, so the object is described again on the
            // next call.
            if (result == null)
            {
                return null;
            }
            _describeVObjectCache.TryAdd(objectName, result);
        }

        return _describeVObjectCache[objectName];
    }

    public async Task<List<string>> GetObjectNamesAsyncCached()
    {
        // Because of ??=, a null list from the client leaves the cache empty, and the next call
        // asks the client again.
        return _globalVObjectNamesCache ??= await _dataClient.GetObjectNames();
    }
    
    public async Task<QueryResult<JToken>> QueryAsync(string qry)
    {
        var queryResult = await _dataClient.RunQuery(qry);
        // Both a null tuple and a false Item1 give a null result rather than an empty one.
        if (queryResult == null || !queryResult.Item1)
        {
            return null;
        }
        
        var result = new QueryResult<JToken>
        {
            Records = new List<JToken>()
        };

        foreach (var dataRow in queryResult.Item2)
        {
            try
            {
                // A row that JToken.FromObject cannot convert is logged and skipped, so Records
                // can hold fewer entries than rows returned.
                result.Records.Add(JToken.FromObject(dataRow));
            }
            catch (Exception ex)
            {
                _logWrapper.Info(ex.ToString());
            }
        }
        
        return result;
    }

    public async Task<JToken> GetAttachmentFieldValue(string objectName, string objectId, string fieldName, string fileHandle)
    {
        var queryResult = await _dataClient.GetAttachmentFieldValue(objectName, objectId, fieldName);
        if (queryResult == null || !queryResult.Item1)
        {
            return null;
        }

        // Item2 is wrapped as a JValue; a null tuple or a false Item1 gives null instead.
        return new JValue(queryResult.Item2);
    }

    public async Task<Dictionary<string, object>> QueryAsyncCached(
        IEnumerable<string> fields,
        string objName, 
        string objId, 
        string whereField = "id")
    {
        if (fields == null || string.IsNullOrEmpty(objName) || string.IsNullOrEmpty(objId) || string.IsNullOrEmpty(whereField))
        {
            return null;
        }

        // A cache hit needs every requested field to be present. With {name, status} cached,
        // asking for {name} is served from cache, while asking for {name, owner} queries both
        // fields again.
        var cachedResult = _qryCache.FirstOrDefault(x => x.Id.Equals(objId) && x.ObjectName.Equals(objName));
        if (cachedResult != null && 
            cachedResult.Values != null &&
            fields.All(x => cachedResult.Values.ContainsKey(x)))
        {
            return cachedResult.Values;
        }

        var qry = $"SELECT {string.Join(",", fields)} FROM {objName} WHERE {whereField}='{EscapeStringLiteral(objId)}'";
        var query = await QueryAsync(qry);
        // A missing or empty result returns null and leaves any existing cache entry as it was.
        if (query?.Records == null || !query.Records.Any())
        {
            return null;
        }
        
        var result = new QueryCacheObj { Id = objId, ObjectName = objName, Values = new Dictionary<string, object>() };
        // Old values are copied in first and then overwritten by the fresh query. The old entry is
        // removed, so the pair keeps a single, merged entry.
        if (cachedResult != null)
        {
            if (cachedResult.Values != null)
            {
                foreach (var val in cachedResult.Values)
                {
                    result.Values.Add(val.Key, val.Value);
                }    
            }
            _qryCache.Remove(cachedResult);
        }
        
        foreach (var field in fields)
        {
            object value = null;
            try
            {
                // A missing field throws here and is logged, leaving the field cached as null.
                value = query.Records.FirstOrDefault().Value<JValue>(field).Value;
            }
            catch (Exception ex)
            {
                _logWrapper?.Error(ex);
            }

            if (result.Values.ContainsKey(field))
            {
                result.Values[field] = value;
            }
            else
            {
                result.Values.Add(field, value);
            }   
        }
        
        _qryCache.Add(result);
        return result.Values;
    }

    private static string EscapeStringLiteral(string value)
    {
        // Backslashes are doubled before quotes are escaped; in the reverse order the backslash
        // added for a quote would itself be doubled. For example, a'b\c becomes a\'b\\c.
        return value.Replace("\\", "\\\\").Replace("'", "\\'");
    }

    public async Task<QueryResult<JToken>> QueryAsyncRaw(string qry)
    {
        return await QueryAsync(qry);
    }

    public Task<QueryResult<JToken>> QueryContinuationAsync(string nextRecordsUrl)
    {
        // Always returns a completed task holding null, so callers get no further page of records.
        return Task.FromResult<QueryResult<JToken>>(null);
    }
    
    public async Task<SuccessResponse> UpdateAsync(string objectName, string recordId, Dictionary<string, object> record, HashSet<string> attachmentFields)
    {
        try
        {
            // Handles the response and any exception the same way as CreateAsync.
            var response = await _dataClient.UpdateObject(objectName, recordId, record, attachmentFields);
            
            return new SuccessResponse
            {
                Success = response?.Item1 ?? false,
                Id = response?.Item1 == true ? response?.Item2 : null
            };
        }
        catch (Exception ex)
        {
            _logWrapper?.Info(ex.Message);
            
            return new SuccessResponse
            {
                Success = false,
                Errors = ex.Message
            };
        }
    }

    public async Task<(AttachmentFieldValidationResult Result, string FailedId)> ValidateAttachmentFields(string objectName, HashSet<string> ids, HashSet<string> fieldNames, HashSet<string> fileHandles)
    {
        try
        {
            // The service is resolved on every call.
            var metadataService = ServiceLocator.Current.GetInstance<IAttachmentFieldService>();
            var attachmentFieldMetadata = await metadataService.GetAttachmentFieldMetadata(objectName, ids, fieldNames);
            // A null or empty metadata list is reported as MissingData.
            if (attachmentFieldMetadata == null || attachmentFieldMetadata.Count == 0)
            {
                return (AttachmentFieldValidationResult.MissingData, null);
            }
            
            foreach (var fieldMeta in attachmentFieldMetadata)
            {
                var result = ClmApiDataServiceShared.ValidateAttachmentFieldMeta(objectName, fieldMeta); 
                if (AttachmentFieldValidationResult.NoErrors != result)
                {
                    // The first field that fails stops the loop and returns its result with that
                    // field's Id; later fields are not checked.
                    return (result, fieldMeta.Id);
                }
            }

            return (AttachmentFieldValidationResult.NoErrors, null);
        }
        catch (Exception ex)
        {
            _logWrapper.WriteException(ex);
            // Any exception is logged and reported as Exception with no Id.
            return (AttachmentFieldValidationResult.Exception, null);
        }
    }
}
