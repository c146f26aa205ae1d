using SQLite;

namespace Tortenex.CrmDesktop.Common.Models.Services;

/// <summary>
/// Class representing an attachment that is saved to the app
/// </summary>
[Table("AttachmentFieldInfo")]
public class AttachmentFieldInfo
{
    /// <summary>
    /// The unique identifier of the attachment is the hash of the attachment 
    /// </summary>
    [PrimaryKey]
    public string Md5Hash { get; set; }
    /// <summary>
    /// Bytes of the attachment
    /// </summary>
    [NotNullColumn]
    public byte[] FileBytes { get; set; }
}
