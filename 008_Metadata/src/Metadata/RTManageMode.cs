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
    Neither
}
