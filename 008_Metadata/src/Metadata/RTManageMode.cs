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
    // VMChildAccount.getDCRModeByRT: a child or parent record type is missing (Unknown), the
    // change goes through a DCR (DCR), or the child account is kept locally (LocalBased).
    Unknown,
    DCR,
    LocalBased
}
