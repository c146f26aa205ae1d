/*
 * Creates or updates a record from a dictionary that maps field names to values. The object's
 * describe metadata decides which entries are applied, and the record is saved through a data
 * service. Both public methods return (success, id), and any rejected input or failed step gives
 * (false, ""). Text values for attachment fields are written to local files first, and their
 * dictionary entries are replaced with the file paths. Because this happens before the field loop,
 * the path, not the text, is what gets set on the record.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.ValroNor;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Sync;
using SeltaVo.Utils;

namespace SeltaVo.Service;

public class VodDatabaseService : IVodDatabaseService
{
    private IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

    public async Task<Tuple<bool, string>> CreateNewObject(string SObjectName, Dictionary<string, object> data, HashSet<string> attachmentFields)
    {
        // An empty dictionary is rejected before any metadata lookup is done.
        if (string.IsNullOrEmpty(SObjectName) || data == null || data.Count == 0)
        {
            return new Tuple<bool, string>(false, string.Empty);
        }
        var desc = _metadataProvider.GetDescribeObjectResult(SObjectName);
        if (desc == null)
        {
            return new Tuple<bool, string>(false, string.Empty);
        }

        // get the ObjectType__v if it exists as this is needed for CreateNewInstance
        string typeName = null;
        // The type name is used only when the value is a string. Any other type leaves typeName
        // null.
        if (data.TryGetValue("object_type__v", out object objectTypeVal) && objectTypeVal is string ot)
        {
            typeName = ot;
        }

        var ds = DataServiceFactory.GetInstance();
        ds.ObjectName = SObjectName;
        // SelectFields starts empty and collects only the names of fields whose value was actually
        // applied.
        ds.SelectFields = new HashSet<string>();

        // The new instance is built before the attachments are processed, so its id is available
        // to name the attachment files.
        SObject sObj = SObjectBuilder.CreateNewInstance(SObjectName, typeName);

        // An empty attachment set skips the device-id lookup and the file writes completely.
        bool processingFailed = attachmentFields.Count > 0 ? !await ProcessAttachmentFields(sObj.id, SObjectName, data, attachmentFields) : false;
        if (processingFailed)
        {
            return new Tuple<bool, string>(false, string.Empty);
        }

        foreach (Field field in desc.Fields)
        {
            // Dictionary keys that match no field in the describe are ignored. A matching field
            // counts only if SetValueInSobjFromObj returns true.
            if (data.ContainsKey(field.Name) && ObjectToSObjectValueHelper.SetValueInSobjFromObj(sObj, field, data[field.Name]))
            {
                ds.SelectFields.Add(field.Name);
            }
        }

        if (ds.Save(sObj, null))
        {
            return new Tuple<bool, string>(true, sObj.id);
        }

        return new Tuple<bool, string>(false, string.Empty);
    }

    public async Task<Tuple<bool, string>> UpdateObject(string SObjectName, string objectId, Dictionary<string, object> data, HashSet<string> attachmentFields)
    {
        // The checks run in this order: record lookup, then describe, then data. An unknown id
        // therefore fails before the empty-data check is reached.
        var sObj = DataServiceUtils.GetObjectFromId(SObjectName, objectId);
        if (sObj == null)
        {
            return new Tuple<bool, string>(false, string.Empty);
        }

        var desc = _metadataProvider.GetDescribeObjectResult(SObjectName);
        if (desc == null)
        {
            return new Tuple<bool, string>(false, string.Empty);
        }

        if (data == null || data.Count == 0)
        {
            return new Tuple<bool, string>(false, string.Empty);
        }

        bool processingFailed = attachmentFields.Count > 0 ? !await ProcessAttachmentFields(objectId, SObjectName, data, attachmentFields) : false;
        if (processingFailed)
        {
            return new Tuple<bool, string>(false, string.Empty);
        }

        var ds = DataServiceFactory.GetInstance();
        ds.ObjectName = SObjectName;
        ds.SelectFields = new HashSet<string>();
        foreach (Field field in desc.Fields)
        {
            if (data.ContainsKey(field.Name) && ObjectToSObjectValueHelper.SetValueInSobjFromObj(sObj, field, data[field.Name]))
            {
                ds.SelectFields.Add(field.Name);
                // The changed flag is set only when at least one field was applied. If none were
                // applied, Save still runs, with an empty SelectFields.
                sObj.IsChanged_vod = true;
            }
        }

        if (ds.Save(sObj, null))
        {
            return new Tuple<bool, string>(true, sObj.id);
        }

        return new Tuple<bool, string>(false, string.Empty);
    }

    private async Task<bool> ProcessAttachmentFields(string objectId, string sObjectName, Dictionary<string, object> record, HashSet<string> attachmentFields)
    {
        var attachFldService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IAttachmentFieldService>();
        // The device id is fetched once per call and is used in every generated file path.
        var deviceId = await CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncDownloadWebApiClient>().GetDeviceIDAsync();
        foreach (string field in attachmentFields)
        {
            if (record.TryGetValue(field, out object value))
            {
                // Only string values that pass IsSomething are written to files. Any other value
                // is left as given.
                if (value is string textFieldContent && textFieldContent.IsSomething())
                {
                    string localPath = attachFldService.GenerateUploadFilePath(deviceId, field, "txt");
                    // The text is stored as UTF-8 bytes at a generated path ending in "txt".
                    if (!attachFldService.SaveAttachmentField(sObjectName, objectId, field, System.Text.Encoding.UTF8.GetBytes(textFieldContent), localPath))
                    {
                        // The first failed save stops the loop. Fields handled before it have
                        // already been rewritten to paths.
                        return false;
                    }
                    // This overwrites the caller's own dictionary entry with the local path. The
                    // caller sees the path after the call returns, even if the save later fails.
                    record[field] = localPath;
                }
            }
        }
        return true;
    }
}
