/*
 * Reads, saves and uploads attachment field content for records identified by object name, object
 * ID and field name. Downloaded bytes can also be fetched by file handle. GenerateUploadFilePath
 * builds a path from a device ID, a field name, an extension (txt by default) and an optional
 * object ID. The staging upload methods take a path together with string or byte content.
 */
namespace Tortenex.CrmDesktop.Common.Interfaces.Services;

using System.Collections.Generic;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Models.Services;

public interface IAttachmentFieldService
{
    void EnsureDatabaseStatus();
    /// <summary>
    /// The byte variant is keyed by an MD5 hash, while the string variant takes a file handle.
    /// </summary>
    Task<byte[]> GetAttachmentFieldBytes(string objectName, string objectId, string fieldName, string md5Hash);
    Task<string> GetAttachmentFieldString(string objectName, string objectId, string fieldName, string fileHandle);
    bool SaveAttachmentField(string objectName, string objectId, string fieldName, byte[] fileBytes, string uploadPath = "");
    byte[] GetAttachmentFieldBytesForUpload(string uploadPath);
    Task TriggerCleanupAndDownloadNewAttachmentFields();
    Task<byte[]> DownloadAttachmentFieldAsByte(string objectName, string objectId, string fieldName);

    Task<List<AttachmentFieldMetadata>> GetAttachmentFieldMetadata(string objectName,
        HashSet<string> ids,
        HashSet<string> fieldNames);

    List<AttachmentFieldMetadata> GetAttachmentFieldMetadataHPCR(HashSet<string> fileHandles);
    string GenerateUploadFilePath(string deviceId, string fieldName, string extension = "txt", string objectId = null);
    Task<bool> UploadStringAttachmentFieldToStaging(string path, string uploadContent);
    Task<bool> UploadBytesAttachmentFieldToStaging(string path, byte[] bytes);
    byte[] GetDownloadedBytesForFileHandle(string fileHandle);
}
