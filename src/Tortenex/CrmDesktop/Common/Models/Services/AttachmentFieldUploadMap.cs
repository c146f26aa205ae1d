using SQLite;

namespace Tortenex.CrmDesktop.Common.Models.Services;

/// <summary>
/// Class that represents an attachment uploaded to the record that identifies as an attachment
/// </summary>
[Table("AttachmentFieldUploadMap")]
public class AttachmentFieldUploadMap
{
    /// <summary>
    /// The unique identifier of the attachment uploaded is the hash of the attachment 
    /// </summary>
    public string Md5Hash { get; set; }
    /// <summary>
    /// The file path where the attachment was uploaded to 
    /// </summary>
    [PrimaryKey]
    public string UploadPath { get; set; }
}
