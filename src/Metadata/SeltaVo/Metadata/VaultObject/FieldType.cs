using System.Runtime.Serialization;

namespace Metadata.SeltaVo.Metadata.VaultObject;

/// <summary>
/// The EnumMember values are the text forms. They match the member names except for Id, which is
/// written as "ID".
/// </summary>
public enum FieldType
{
    [EnumMember(Value="String")]
    String,

    [EnumMember(Value="AnyType")]
    AnyType,

    [EnumMember(Value="Boolean")]
    Boolean,

    [EnumMember(Value="Component")]
    Component,

    [EnumMember(Value="Date")]
    Date,

    [EnumMember(Value="DateTime")]
    DateTime,

    [EnumMember(Value="ID")]
    Id,

    [EnumMember(Value="LongText")]
    LongText,

    [EnumMember(Value="Lookup")]
    Lookup,

    [EnumMember(Value="Number")]
    Number,

    [EnumMember(Value="Object")]
    Object,

    [EnumMember(Value="Picklist")]
    Picklist,
    
    [EnumMember(Value="RichText")]
    RichText,

    [EnumMember(Value="Attachment")]
    Attachment,

    // Types the record loaders and the number parsing tell apart (DataService, ParseUtils).
    [EnumMember(Value="Time")]
    Time,

    [EnumMember(Value="Currency")]
    Currency,

    /// <summary>
    /// What EnumWithErrorHandlingJsonConverter gives for a type name that is none of the above.
    /// </summary>
    Unknown,

    /// <summary>
    /// An email field; the scheduler sidebar filters it as text (SidebarFilterConstants).
    /// </summary>
    [EnumMember(Value="Email")]
    Email,

    /// <summary>
    /// The territory field that the NAW detail page builds in code (DescribeNAWDetailPage).
    /// </summary>
    Territory,

    /// <summary>
    /// An address field: the medical inquiry address block copies it (MedicalInqSection) and the related
    /// list editor gives it a double-width column (TortenexRelatedListEdit).
    /// </summary>
    [EnumMember(Value="Address")]
    Address
}
