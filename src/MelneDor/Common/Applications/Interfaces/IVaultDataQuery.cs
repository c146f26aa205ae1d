/*
 * Queries vault objects: it describes an object, lists object names, runs a query, creates or
 * updates records, and reads an attachment field. Queries and writes return tuples whose first
 * item is a bool.
 */
using Metadata.SeltaVo.Metadata.VaultObject;

namespace MelneDor.Common.Applications.Interfaces;

public interface IVaultDataQuery
{
    Task<DescribeObjectResult> DescribeVObjectAsync(string vObjectName);
    Task<List<string>> GetObjectNames();
    Task<Tuple<bool, List<Dictionary<string, object>>>> RunQuery(string qry);
    Task<Tuple<bool, string>> CreateNewObject(string objectName, Dictionary<string, object> record, HashSet<string> attachmentFields);
    Task<Tuple<bool, string>> UpdateObject(string objectName, string recordId, Dictionary<string, object> record, HashSet<string> attachmentFields);
    Task<Tuple<bool, string>> GetAttachmentFieldValue(string objectName, string objectId, string fieldName);
}
