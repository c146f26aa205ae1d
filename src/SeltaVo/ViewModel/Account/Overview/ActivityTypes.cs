/*
 * Two enums classify account overview activities: ActivityType for the kind of activity and
 * SubActivityType for finer detail kinds, and both include a Blank member.
 */
namespace SeltaVo.ViewModel.Account.Overview;

public enum ActivityType
{
    Call,
    ApprovedEmail,
    MultiChannel,
    MedicalInquiry,
    MedicalEvent,
    CalendarEvent,
    Order,
    InventoryMonitoring,
    Publication,
    ClinicalTrial,
    Marketing,
    Case,
    OutboundAttempt,
    Blank
}

/// <summary>
/// No values are assigned, so each member's number is its position; inserting a member shifts every
/// later one.
/// </summary>
public enum SubActivityType
{
    Address,
    Building,
    Product,
    Samples,
    Disc,
    Document,
    EmailAddress,
    Delivered,
    Bounce,
    Click,
    Download,
    EmailOpen,
    DNE,
    View,
    Globe,
    Mail,
    Phone,
    Calendar,
    Ship,
    Person,
    Blank,
    CLM,
    CLMWithImage,
    CoBrowse,
    Ellipse,
    Warning,
    Case,
    Note,
    BulletedList
}
