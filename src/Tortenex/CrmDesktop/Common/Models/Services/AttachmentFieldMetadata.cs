namespace Tortenex.CrmDesktop.Common.Models.Services;

/// <summary>
/// Class representing an attachment's metadata
/// </summary>
public class AttachmentFieldMetadata
{
    /// <summary>
    /// The unique identifier of the attachment is the hash of the bytes
    /// </summary>
    public string Id { get; set; }
    /// <summary>
    /// The name of the field that the attachment belongs to 
    /// </summary>
    public string FieldName { get; set; }
    /// <summary>
    /// The name of the file that the attachment points to
    /// </summary>
    public string FileName { get; set; }
    /// <summary>
    /// The MD5 hash of the attachment
    /// </summary>
    public string Md5Hash { get; set; }
    /// <summary>
    /// The MIME type of the attachment
    /// </summary>
    public string MimeType { get; set; }
    /// <summary>
    /// The size of the attachment in bytes
    /// </summary>
    public long? FileSize { get; set; }
}
