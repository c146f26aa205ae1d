namespace Metadata.SeltaVo.Metadata.VaultLayout;

/// <summary>
/// Represents a mapping between a vault object type and its layout name.
/// </summary>
public class ObjectTypeMapping
{
    /// <summary>
    /// The vault object type id (e.g., "account__c", "account__v").
    /// </summary>
    public string ObjectTypeId { get; set; } = string.Empty;

    /// <summary>
    /// The layout name for this object type.
    /// </summary>
    public string LayoutName { get; set; } = string.Empty;
}
