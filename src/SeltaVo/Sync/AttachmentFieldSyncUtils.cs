/*
 * Collects attachment field values in a record's field map that look like local paths still
 * awaiting upload. It gets the object's description from the IMetadataProvider resolved through
 * the service locator. It then checks only fields of Attachment type and keeps each value that
 * starts with a slash.
 */
using System.Collections.Generic;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using System.Linq;
using CommonServiceLocator;
using SeltaVo.Utils;
using VaultObject = Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.Sync
{
    public static class AttachmentFieldSyncUtils
    {
        public static HashSet<string> FindPendingUploadsInData(string objectName, Dictionary<string, string> data)
        {
            var pendingUploads = new HashSet<string>();
            if (data == null || data.Count == 0)
            {
                return pendingUploads;
            }

            var describeObjectResult = ServiceLocator.Current.GetInstance<IMetadataProvider>().GetDescribeObjectResult(objectName);
            if (describeObjectResult == null)
            {
                return pendingUploads;
            }

            var fields = describeObjectResult.Fields.Where(x => x.Type == VaultObject.FieldType.Attachment).Select(x => x.Name).ToList();
            foreach (var field in fields)
            {
                // Absent keys, null values and values without a leading slash are skipped, and the
                // HashSet folds the same path held by two fields into one entry.
                if (data.ContainsKey(field) && data[field] != null && data[field].StartsWith("/"))
                {
                    pendingUploads.Add(data[field]);
                }
            }
            return pendingUploads;
        }
    }
}
