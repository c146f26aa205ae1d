using System.Xml.Serialization;

namespace Metadata;

/// <summary>
/// None is the default (0), and it is a different value from Neither.
/// </summary>
public enum RTManageMode
{
    None,
    NetworkManaged,
    CRMManaged,
    Neither,
    // VMChildAccount.getDCRModeByRT: a child or parent record type is missing or the ends do not
    // fit in the wizard (Unknown: neither side may change it), the change goes through a DCR
    // (DCR: network-managed), or the child account is kept in the CRM (LocalBased: CRM-managed).
    Unknown = Neither,
    DCR = NetworkManaged,
    LocalBased = CRMManaged,

    // The names the DCR view models and pages read for the four modes above.
    // Not a record-type based org: a user who may create writes a new record directly
    // (VMBaseDCR EditMode, TortenexPageField CanCreate); VMNAWDetail reads it as Undefined.
    Undefined = None,
    EditMode = None,
    CanCreate = None,
    // CRM-managed record type: no DCR is made, fields are edited directly (VMBaseDCR
    // SpecialAccess, TortenexPageField CanUpdatePublic, VMNAWDetail IsCRMManagedAccount), and a
    // local id of a record not yet sent is left off the DCR (VMAddress, VMAccountDetail).
    NetworkCustomerMaster = CRMManaged,
    SpecialAccess = CRMManaged,
    CanUpdatePublic = CRMManaged,
    RTMANAGED = CRMManaged,
    RequestForExist = CRMManaged,
    // Network-managed record type: new accounts go through DCRs only (VMNAWDetail,
    // DescribeNAWDetailPage network mode).
    NetworkCustomerProspect = NetworkManaged,
    RecordType = NetworkManaged,
    // Managed by neither: the record is read-only, a save writes nothing and makes no DCR.
    ReadOnly = Neither,
    hcpCreateReadOnly = Neither
}
