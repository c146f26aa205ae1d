namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// The lowercase members read like field names, so converting by name yields those strings.
/// </summary>
public enum DCRFieldType
{
    None,
    dcr__v,
    dcr_editable__v,
    dcr_required__v,
    dcr_editable_required__v,
    // The kinds of change-request marker a page field shows (DCRInfo): a change-request field, a required one,
    // one with modify history or a change request, and a field with a change still pending.
    DCR,
    Required,
    ModifyHistory,
    DCRRequest,
    Pending,
    // Field types the SeltaVo callers read: consent-capture fields (VMConsentSource), the editability
    // rules of VMField.CheckRequired/GetDCRFieldType, the plan/address/read-only cases of
    // TortenexPageField, the user-assignment types of DescribeNAWDetailPage and the network/both
    // types of VMBaseDCR.
    Editable,
    Sensitive,
    History,
    Immutable,
    Always_Editable,
    Never_Editable,
    Globally_Editable,
    Editable_When_DCR_Key_Field_Changed,
    Editable_When_Any_Other_Field_Changed,
    Plan,
    NewPlanCreatedByCurrentUser,
    ReadOnlyOrCal,
    Address,
    NewUserAssigned,
    OldUserAssigned,
    Network,
    Both
}
