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
    Pending
}
