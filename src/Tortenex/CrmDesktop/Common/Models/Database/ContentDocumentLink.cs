/*
 * Holds one content-document link row as plain string properties, including its flags and
 * timestamp, with no behavior.
 */
namespace Tortenex.CrmDesktop.Common.Models.Database;

public class ContentDocumentLink
{
    public string Id { get; set; }
    public string IsChanged_vod { get; set; }
    public string IsNew_vod { get; set; }
    public string LinkedEntityId { get; set; }
    public string ContentDocumentId { get; set; }
    public string IsDeleted { get; set; }
    public string SystemModstamp { get; set; }
    public string ShareType { get; set; }
    public string Visibility { get; set; }
}
